/*
 * Calls WebCommon's public methods directly in the test process, against the database and external
 * service data files the running site uses. Some tests set a current HttpContext or session value
 * to reach code that needs one, and they clear it in a finally block because later tests expect
 * none. Culture-sensitive calls run through InCulture, which restores the thread culture
 * afterwards. Tests that place orders or register settings leave rows and data-file lines behind.
 * Each such test finds its own rows by a unique remark or a fixed customer code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;
using Xunit;

// WebCommon's public calls (W1-W16), in process against the running program's database and CRM stand-in.
public class WebCommonTests
{
    // Mono's System.Net reads its settings on first use, which fails while a test's HttpContext stands in for a hosted site.
    static WebCommonTests()
    {
        // Clearing the context first lets the proxy and service point lookups below force that
        // first settings read while no hosted site is present.
        HttpContext.Current = null;
        WebRequest.Create(Site.Url).Proxy.GetType();
        ServicePointManager.FindServicePoint(new Uri(Site.Url)).GetType();
    }

    /// <summary>
    /// Without WO_RUN a fixed temp folder is used; its crm subfolder holds the files the external
    /// service writes.
    /// </summary>
    static readonly string CrmData = Path.Combine(Environment.GetEnvironmentVariable("WO_RUN") ?? "/tmp/weborder-run", "crm");

    static T InCulture<T>(string name, Func<T> call)
    {
        // The culture is restored in finally, so a failing assert inside call cannot leak it into
        // other tests on the thread.
        CultureInfo before = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
        try { return call(); }
        finally { Thread.CurrentThread.CurrentCulture = before; }
    }

    [Fact]
    public void W1_validateSessionLoginDateTime_accepts_a_login_of_the_last_five_minutes()
    {
        // One minute ago passes, six minutes fails, and a null login time returns false rather
        // than throwing.
        Assert.True(WebCommon.validateSessionLoginDateTime(DateTime.Now.AddMinutes(-1)));
        Assert.False(WebCommon.validateSessionLoginDateTime(DateTime.Now.AddMinutes(-6)));
        Assert.False(WebCommon.validateSessionLoginDateTime(null));
    }

    [Fact]
    public void W2_setConfigVariable_and_setuserconfigsettings_load_the_seeded_settings()
    {
        // Each field is first set to a value the seed never holds, so the asserts prove
        // setConfigVariable loaded them.
        WebCommon.maxItemAllowed = -1;
        WebCommon.companyids = "";
        WebCommon.WOCreditDaysExceedLock_47 = "";
        WebCommon.WOCShowAvailableStockColumnInOrderPage_17 = -1;
        WebCommon.WOLOVBoxpackStatus = false;
        WebCommon.setConfigVariable();
        Assert.Equal(25, WebCommon.maxItemAllowed);
        Assert.Equal(30, WebCommon.AllowExpiryDaysSA);
        Assert.Equal("1,2", WebCommon.companyids);
        Assert.Equal("C", WebCommon.WOCreditDaysExceedLock_47);
        Assert.Equal(1, WebCommon.WOCShowAvailableStockColumnInOrderPage_17);
        Assert.True(WebCommon.WOLOVBoxpackStatus);

        // Users 11 and 1001 get opposite values for the same two settings, showing the second call
        // overwrites the first.
        WebCommon.setuserconfigsettings(11);
        Assert.Equal(1, WebCommon.WOCProductEntryDescending_1);
        Assert.Equal(0, WebCommon.WOCDirectSaveCart_42);
        WebCommon.setuserconfigsettings(1001);
        Assert.Equal(0, WebCommon.WOCProductEntryDescending_1);
        Assert.Equal(1, WebCommon.WOCDirectSaveCart_42);
        // After 1001 left it at 1, a user with no settings reads 0, so missing settings reset
        // rather than keep the last user's value.
        WebCommon.setuserconfigsettings(12);   // no settings of his own
        Assert.Equal(0, WebCommon.WOCDirectSaveCart_42);
    }

    [Fact]
    public void W3_ScheduleChecking_gives_the_schedule_message_and_whether_its_time_has_passed()
    {
        string message = "";
        // passed starts as the opposite of the expected result, so the assert can only pass if
        // ScheduleChecking sets it.
        bool passed = !(DateTime.Now > DateTime.Today.AddHours(18));
        WebCommon.ScheduleChecking(ref message, ref passed);
        Assert.Equal("Orders placed after 6 PM are processed on the next working day.", message);
        Assert.Equal(DateTime.Now > DateTime.Today.AddHours(18), passed);
    }

    [Fact]
    public void W4_RequestWebOrderSummaryToCRM_sends_the_order_group_in_the_licensed_edition()
    {
        string remark = "W4 " + Guid.NewGuid();
        // Placing a fresh order gives a new group whose upload flag is still 0.
        WebPlaceOrderTests.Order order = WebPlaceOrderTests.Place("1001", WebPlaceOrderTests.Cart("[{\"C\":\"102\",\"Q\":3.0}]"), remark);
        DataRow header = Site.Db("select soh_group_seqno, soh_amount, soh_data_uploaded_in_crm from salesorder_header where soh_remarks=@p0", remark).Rows[0];
        string group = header["soh_group_seqno"].ToString();
        Assert.Equal(0, Convert.ToInt32(header["soh_data_uploaded_in_crm"]));
        try
        {
            Site.Context().Session["WOSkewCode"] = "WBOEO";
            WebCommon.RequestWebOrderSummaryToCRM(group);
        }
        finally
        {
            // Clears the context Site.Context set up, so later tests run without a session.
            HttpContext.Current = null;
        }
        Assert.Equal(1, Convert.ToInt32(Site.Db("select soh_data_uploaded_in_crm from salesorder_header where soh_remarks=@p0", remark).Rows[0][0]));
        // The service appends one JSON object per line; Single picks this group's object and fails
        // if it was sent twice.
        JObject sent = File.ReadAllLines(Path.Combine(CrmData, "web_order_summaries.jsonl")).Select(JObject.Parse)
            .Single(s => (string)s["cwos_soh_group_seqno"] == group);
        Assert.Equal(Convert.ToDouble(header["soh_amount"]), (double)sent["cwos_soh_amount"]);
        // The cart holds one product from one company, so the bill collection is just its bill
        // number.
        Assert.Equal(order.BillNo.ToString(), (string)sent["cwos_soh_billno_collection"]);
        Assert.Equal(50001, (long)sent["cwos_crm_cust_code"]);
        Assert.Equal(102, (int)JArray.Parse((string)sent["cwos_order_data"])[0]["prod_code"]);
    }

    [Fact]
    public void W5_RequestQRBarcodeGenerate_returns_a_QR_PNG_as_base64()
    {
        DataTable answer = WebCommon.RequestQRBarcodeGenerate("upi://pay?pa=sunrisepharma@okbank&am=100.00&cu=INR");
        // The base64 text comes back in the first row's Base64Value column.
        byte[] png = Convert.FromBase64String(answer.Rows[0]["Base64Value"].ToString());
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, png.Take(8).ToArray());
    }

    [Fact]
    public void W6_RegisterWebServerSetting_registers_the_site_and_keeps_the_CRM_record_locally()
    {
        // The registered service address keeps this request's scheme, host and port and swaps the
        // page for orderservice.svc.
        Site.Context("http://127.0.0.1:8080/Login.aspx");
        try { WebCommon.RegisterWebServerSetting(); }
        finally { HttpContext.Current = null; }
        DataTable local = Site.Db("select ccwsd_crm_id, ccwsd_display_company_name from crm_customer_webserver_setting_detail where ccwsd_crm_cust_code=50001");
        Assert.Single(local.Rows);
        // The local copy must hold a positive CRM id, which must equal the one in the service's
        // own record below.
        Assert.True(Convert.ToInt64(local.Rows[0]["ccwsd_crm_id"]) > 0);
        Assert.Equal("Sunrise Pharma Distributors", local.Rows[0]["ccwsd_display_company_name"]);
        JObject registered = JArray.Parse(File.ReadAllText(Path.Combine(CrmData, "webserver_settings.json"))).Cast<JObject>()
            .Single(r => (long)r["ccwsd_crm_cust_code"] == 50001);
        Assert.Equal("http://127.0.0.1:8080/orderservice.svc", (string)registered["ccwsd_service_url"]);
        Assert.Equal((long)registered["ccwsd_crm_id"], Convert.ToInt64(local.Rows[0]["ccwsd_crm_id"]));
    }

    [Fact]
    public void W7_UpdateRMDataFromCRM_stores_nothing_when_the_licence_server_refuses()
    {
        string sql = "select rm_data, rm_created_date from registration_master where rm_customerid=50001";
        // The row is captured before both calls and compared whole afterwards, so neither call may
        // change it.
        object[] before = Site.Db(sql).Rows[0].ItemArray;
        WebCommon.UpdateRMDataFromCRM(false);
        WebCommon.UpdateRMDataFromCRM(true);
        Assert.Equal(before, Site.Db(sql).Rows[0].ItemArray);
        Assert.Equal(DBNull.Value, before[0]);
    }

    [Fact]
    public void W8_crmLogin_signs_in_a_CRM_user()
    {
        CRMDataContract.objCRMLogin login = new CRMDataContract.objCRMLogin { UserName = "crmuser", Password = "crm123" };
        CRMDataContract.objCRMLogin answer = WebCommon.crmLogin(ref login);
        Assert.False(answer.Error);
        Assert.Equal("Login successful.", answer.Message);
    }

    [Fact]
    public void W9_jsonToDataTable_reads_rows_and_columns()
    {
        // Column names come from the objects' keys, and 2.5 keeps its fraction.
        DataTable dt = WebCommon.jsonToDataTable("[{\"C\":\"101\",\"Q\":2.5},{\"C\":\"105\",\"Q\":1.0}]");
        Assert.Equal(new[] { "C", "Q" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(2, dt.Rows.Count);
        Assert.Equal("105", dt.Rows[1]["C"]);
        Assert.Equal(2.5, Convert.ToDouble(dt.Rows[0]["Q"]));
    }

    [Fact]
    public void W10_getContentType_maps_file_extensions()
    {
        // Matching ignores case, xlsx maps to the older Excel type, and an unknown extension gives
        // "".
        Assert.Equal("application/pdf", WebCommon.getContentType("PDF"));
        Assert.Equal("application/vnd.ms-excel", WebCommon.getContentType("xlsx"));
        Assert.Equal("application/csv", WebCommon.getContentType("csv"));
        Assert.Equal("image/png", WebCommon.getContentType("png"));
        Assert.Equal("", WebCommon.getContentType("exe"));
    }

    [Fact]
    public void W11_getExcelData_reads_a_CSV_file_keeping_quoted_commas()
    {
        string file = Path.Combine(Path.GetTempPath(), "wo-upload-" + Guid.NewGuid() + ".csv");
        // The second field holds a comma inside quotes, which must not split it into an extra
        // column.
        File.WriteAllText(file, "Code,Name,Qty\n101,\"Paracetamol, 500mg\",5\n105,Surgical Gloves Medium,2\n");
        try
        {
            DataTable dt = WebCommon.getExcelData(file);
            Assert.Equal(new[] { "Code", "Name", "Qty" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, dt.Rows.Count);
            // The quotes stay in the value; they only keep the comma from splitting the field.
            Assert.Equal("\"Paracetamol, 500mg\"", dt.Rows[0]["Name"]);
            Assert.Equal("2", dt.Rows[1]["Qty"]);
            // Appending fails if getExcelData left the file open.
            File.AppendAllText(file, "106,Cotton Bandage 10cm,1\n");   // the upload is not left locked
        }
        finally { File.Delete(file); }
    }

    /// <summary>
    /// Three bills, two for the same customer, with typed columns so searches compare strings,
    /// decimals and dates.
    /// </summary>
    static DataTable Bills()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("billno", typeof(string));
        dt.Columns.Add("customer", typeof(string));
        dt.Columns.Add("amount", typeof(decimal));
        dt.Columns.Add("billdate", typeof(DateTime));
        dt.Rows.Add("501", "Green Cross Pharmacy", 858.90m, new DateTime(2026, 3, 5));
        dt.Rows.Add("502", "City Medicals", 1286.25m, new DateTime(2026, 5, 3));
        dt.Rows.Add("503", "City Medicals", 235.20m, new DateTime(2026, 5, 17));
        return dt;
    }

    [Fact]
    public void W12_searchDataTable_finds_the_rows_of_a_value()
    {
        // Every row whose column equals the value is returned, in table order.
        DataTable found = WebCommon.searchDataTable(Bills(), "customer", "City Medicals");
        Assert.Equal(new[] { "502", "503" }, found.Rows.Cast<DataRow>().Select(r => (string)r["billno"]));
    }

    [Fact]
    public void searchDataTable_reads_dates_as_day_month_year_and_ignores_empty_or_unselected_searches()
    {
        InCulture("en-GB", () =>
        {
            DataTable bills = Bills();
            // Under en-GB the text reads day-first, so it matches bill 501's date and not bill
            // 502's.
            Assert.Equal("501", ((DataRow)Assert.Single(WebCommon.searchDataTable(bills, "billdate", "05/03/2026").Rows))["billno"]);
            DataTable none = WebCommon.searchDataTable(bills, "customer", "Hill View Chemists");
            Assert.Empty(none.Rows);
            // A miss gives an empty table that keeps all four columns, not null.
            Assert.Equal(4, none.Columns.Count);
            // An empty value or the placeholder column returns the same table instance, not a
            // copy.
            Assert.Same(bills, WebCommon.searchDataTable(bills, "amount", ""));
            Assert.Same(bills, WebCommon.searchDataTable(bills, "Please select...", "City Medicals"));
            return 0;
        });
    }

    [Fact]
    public void W13_DateStringToDate_reads_each_format()
    {
        DateTime day = new DateTime(2026, 3, 5);
        InCulture("en-GB", () =>
        {
            Assert.Equal(day, WebCommon.DateStringToDate("05/03/2026", WebCommon.givenDateFormat.dmy));
            // Every format yields the same day: dmy and mdy swap the first two parts, and ydm
            // swaps ymd's last two.
            Assert.Equal(day, WebCommon.DateStringToDate("03/05/2026", WebCommon.givenDateFormat.mdy));
            Assert.Equal(day, WebCommon.DateStringToDate("03/2026/05", WebCommon.givenDateFormat.myd));
            Assert.Equal(day, WebCommon.DateStringToDate("2026-03-05", WebCommon.givenDateFormat.ymd));
            Assert.Equal(day, WebCommon.DateStringToDate("2026/05/03", WebCommon.givenDateFormat.ydm));
            return 0;
        });
    }

    [Fact]
    public void DateStringToDate_follows_the_system_date_order_and_names_the_format_of_a_bad_date()
    {
        DateTime day = new DateTime(2026, 3, 5);
        InCulture("en-US", () =>
        {
            // Under en-US a dmy string gives the same day as under en-GB.
            Assert.Equal(day, WebCommon.DateStringToDate("05/03/2026", WebCommon.givenDateFormat.dmy));
            Assert.Equal(day, WebCommon.DateStringToDate("2026-03-05", WebCommon.givenDateFormat.ymd));
            // 31 February does not exist; the message names the pattern dd/MM/yyyy.
            Exception bad = Assert.ThrowsAny<Exception>(() => WebCommon.DateStringToDate("31/02/2026", WebCommon.givenDateFormat.dmy));
            Assert.Equal("Invalid Date and Format. Input date format is dd/MM/yyyy", bad.Message);
            return 0;
        });
    }

    [Fact]
    public void W14_refreshdata_runs_a_query_with_its_arguments_on_either_connection()
    {
        // Array elements bind by position to @arg0 and @arg1; with no connection given, the site's
        // own connection is used.
        DataSet own = WebCommon.refreshdata("select cus_name from customer_master where cus_code=@arg0 and cus_companyid=@arg1", new[] { "1003", "2" });
        Assert.Equal("Lakshmi Medical Stores", own.Tables[0].Rows[0][0]);
        DataSet given = WebCommon.refreshdata("select prod_name from product_master where prod_code=@arg0", new[] { "104" },
            WebConfigINI.DatabaseConnetion(WebConfigINI.SectionName.Default));
        Assert.Equal("Vitamin C Chewable Tab", given.Tables[0].Rows[0][0]);
    }

    [Fact]
    public void W15_CompanyName_Info_shows_the_default_company_and_the_CRM_code_on_the_login_page()
    {
        // With true the name line carries the CRM code in brackets, and the fields checked below
        // must be visible.
        CompanyInfo login = WebCommon.CompanyName_Info(true);
        Assert.Equal("Sunrise Pharma Distributors", login.lblCmpyNameCenter);
        Assert.Contains("(50001)", login.lblCmpyName);
        Assert.Equal("12 Market Road", login.lblStreet);
        Assert.StartsWith("9840000001 , 044-24000001", login.labPhonenumber);
        Assert.True(login.lblCmpyName_Visible && login.lblPincode_Visible);
    }

    static DataTable Numbers(int count)
    {
        DataTable dt = new DataTable("cart");
        dt.Columns.Add("n", typeof(int));
        for (int i = 1; i <= count; i++)
            dt.Rows.Add(i);
        return dt;
    }

    static int[][] Values(List<DataTable> tables)
    {
        // Reads each batch's n column into one int array per batch.
        return tables.Select(t => t.Rows.Cast<DataRow>().Select(r => (int)r["n"]).ToArray()).ToArray();
    }

    [Fact]
    public void W16_SplitDataTableTomultiple_cuts_a_table_into_batches()
    {
        // 5 rows in batches of 2 give 1-2, 3-4, then 5 alone, named Table_1 onward.
        List<DataTable> parts = WebCommon.SplitDataTableTomultiple(Numbers(5), 2);
        Assert.Equal(new[] { new[] { 1, 2 }, new[] { 3, 4 }, new[] { 5 } }, Values(parts));
        Assert.Equal(new[] { "Table_1", "Table_2", "Table_3" }, parts.Select(p => p.TableName));
    }

    [Fact]
    public void SplitDataTableTomultiple_makes_no_empty_batch_and_keeps_a_small_table_whole()
    {
        // 4 rows in twos give exactly two batches, with no trailing empty one.
        Assert.Equal(new[] { new[] { 1, 2 }, new[] { 3, 4 } }, Values(WebCommon.SplitDataTableTomultiple(Numbers(4), 2)));
        DataTable small = Numbers(3);
        List<DataTable> whole = WebCommon.SplitDataTableTomultiple(small, 3);
        Assert.Equal(new[] { new[] { 1, 2, 3 } }, Values(whole));
        // Even a table that fits in one batch comes back as a new table, not the input.
        Assert.NotSame(small, whole[0]);
    }
}
