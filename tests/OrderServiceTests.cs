/*
 * Runs the mobile app's order service end to end. Each fact calls one operation through Site.Svc
 * with an anonymous object shaped like the app's request, then checks the JSON reply. Where the
 * service writes, the fact reads the rows back with Site.Db. Read-only facts rely on fixed seed
 * rows, so their figures agree across facts: bill 502 in S7 is the bill that S12's receipt refers
 * to, and S19's total is S7's bill 502 plus S20's bill 503. Facts that write use fresh keys from
 * Unique or a new GUID, so reruns against the same database do not collide. Expected dates come
 * from Day, because the seed's dates move with today.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

// OrderService.svc as the mobile app calls it (S1-S27), against db/03_seed.sql and what the tests write.
public class OrderServiceTests
{
    /// <summary>
    /// Formats today shifted by offset days with the invariant culture, so the separators in the
    /// pattern stay as written. For example, Day(-20, "dd-MM-yyyy") is the date twenty days back,
    /// written with dashes.
    /// </summary>
    static string Day(int offset, string format = "dd/MM/yyyy")
    {
        return DateTime.Today.AddDays(offset).ToString(format, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Gives a key from 100000 up to int.MaxValue - 1, since the upper bound of Next is exclusive.
    /// Seeding from a new GUID's hash means two calls made at the same instant still get different
    /// seeds.
    /// </summary>
    static int Unique()
    {
        return new Random(Guid.NewGuid().GetHashCode()).Next(100000, int.MaxValue);
    }

    /// <summary>
    /// CallerFilePath fills file with the path of this source file at compile time. Going up one
    /// folder from its directory to the sibling WebOrder folder gives the site folder, and
    /// GetFullPath removes the "..".
    /// </summary>
    static string SiteFolder([CallerFilePath] string file = "")
    {
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", "WebOrder"));
    }

    /// <summary>
    /// Single throws when no element matches or more than one does, so a missing or doubled row
    /// fails the fact here. Both sides are compared as strings, so an int such as 1001 matches the
    /// token value 1001.
    /// </summary>
    static JToken Find(JToken list, string name, object value)
    {
        return list.Single(t => t[name].ToString() == value.ToString());
    }

    // An unpaid bill of its own for a receipt, of the inactive customer 1004, so no other test's figures move.
    static int NewBill(int company, decimal amount)
    {
        // The seqno also forms the voucher number "T" + seqno, and Bill and the balance queries
        // find the row by it.
        int seqno = Unique();
        // @p3 is bound twice, so the bill starts fully unpaid with its balance equal to its
        // amount. For example, NewBill(2, 300m) inserts a bill of 300 with a balance of 300.
        Site.Db("insert into outstanding_detail (osd_companycode, osd_tranyear, osd_seqno, osd_vouchertype, osd_transtype, osd_voucherno, osd_voucherdate, osd_cus_code, osd_billamount, osd_balance)"
            + " values (@p0, '2026-2027', @p1, 'SB', 'Sales Invoice', @p2, current_timestamp, 1004, @p3, @p3)", company, seqno, "T" + seqno, amount);
        return seqno;
    }

    /// <summary>
    /// Builds one billInfo entry from six "~"-separated fields: voucher number, amount, amount
    /// received, company, seqno and the SB type. For example, Bill(2, 123456, 300m, 120m) gives
    /// "T123456~300~120~2~123456~SB". Entries are joined with commas when several bills are paid in
    /// one call. The receipt queries match map_refno with "T" + seqno + "~%", so they depend on
    /// this layout.
    /// </summary>
    static string Bill(int company, int seqno, decimal amount, decimal received)
    {
        return "T" + seqno + "~" + amount + "~" + received + "~" + company + "~" + seqno + "~SB";
    }

    static string Receipt(string billInfo, int type = 0, string chqno = "", string chqdt = "", string bank = "")
    {
        // Posts a single receipt line for customer 1004 from user 11. Type 0 is the default and
        // leaves the cheque fields empty. The reply is a plain status string listing the saved and
        // failed voucher numbers and the error.
        return (string)Site.Svc("PlaceReceipt", new { Lrecpt = new { ListReceipt = new[] { new { billInfo, MRCustCode = 1004, UserId = 11, MRType = type, MRChqno = chqno, MRChqDt = chqdt, MRBankName = bank, MRRNo = 7 } } } });
    }

    static object Line(string orderNo, int product, int qty, double rate, string date = null, int company = 2)
    {
        // Without a date the line is stamped now as yyyy-MM-dd HH:mm:ss. The MRP is sent as 1.4
        // times the rate, for example 133 for a rate of 95. Lines that share UniqueOrderNo form
        // one order for customer 1003. The product company defaults to 2.
        return new { OrderDate = date ?? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), OrderRemark = "app order", ProductMRP = rate * 1.4, ProductSaleRate = rate, BillNo = 1L, CustomerCode = 1003,
            OrderCount = qty, OrderNo = 0, UniqueOrderNo = orderNo, ProductCode = product, SyncStatus = 0, UserId = 12, Visittype = "VD", prodcompanyid = company, Custcompanyid = 2,
            GeneratedBy = "R", longitude = "80.2341", latitude = "13.0418", longitude_latitude_Address = "T Nagar, Chennai" };
    }

    static JToken Order(params object[] lines)
    {
        // All lines go in one call, and only the first element of the reply array is checked; it
        // carries the saved, duplicate and failed order numbers.
        return Site.Svc("SavePlaceOrder", new { Lorder = new { ListOrderContract = lines } })[0];
    }

    static DataTable Header(string orderNo)
    {
        // Returns rows instead of a single row, so facts can check that an order was written once
        // or not at all.
        return Site.Db("select * from salesorder_header where soh_weborderno=@p0", orderNo);
    }

    static JObject Login(string type, string user, string password)
    {
        return (JObject)Site.Svc("LoginCredentialsChecking", new { olcc = new { logintype = type, user, password } });
    }

    [Fact]
    public void S1_GetSiteResponce_answers_true()
    {
        Assert.True((bool)Site.Svc("GetSiteResponce", new { }));
    }

    [Fact]
    public void S2_GetUserDetails_gives_the_rep_login()
    {
        JToken rep = Site.Svc("GetUserDetails", new { UserID = "suresh" }).Single();
        // Rep "suresh" must come back with user id 12, the rep used by Line and by the mapped-rep
        // facts.
        Assert.Equal(12, (int)rep["Uid"]);
        // The password must not be part of the reply.
        Assert.Null(rep["Password"]);
        Assert.Equal("Suresh Babu", (string)rep["RepName"]);
        Assert.Equal("02/09/1990", (string)rep["birthday"]);
        Assert.Equal("1,2", (string)rep["rep_accesscompany"]);
        Assert.True((bool)rep["rep_mapcustonly"]);
    }

    [Fact]
    public void S3_GetCompanyDetails_lists_companies_with_default_and_crm_id()
    {
        JToken list = Site.Svc("GetCompanyDetails", new { });
        // Sorting first makes the check independent of the order in which the service lists
        // companies.
        Assert.Equal(new[] { 1, 2 }, list.Select(c => (int)c["Compid"]).OrderBy(c => c));
        JToken spd = Find(list, "Compid", 1);
        Assert.Equal("Sunrise Pharma Distributors", (string)spd["CompName"]);
        Assert.Equal("SPD", (string)spd["CompShortName"]);
        Assert.Equal(1, (int)spd["CompDefault"]);
        Assert.Equal(0, (int)Find(list, "Compid", 2)["CompDefault"]);
        Assert.Equal(50001L, (long)spd["CRMID"]);
    }

    [Fact]
    public void S4_GetConfigurationData_gives_settings_with_captions()
    {
        // LastTS "0" asks for every setting, and Find picks the one row for the key.
        JToken conf = Find(Site.Svc("GetConfigurationData", new { LastTS = "0" }), "Config_Key", "WOCompanyid");
        Assert.Equal("1,2", (string)conf["Config_Value"]);
        Assert.Equal("Companies taking web orders", (string)conf["Config_Caption"]);
    }

    [Fact]
    public void S5_GetCustomerDetails_gives_a_mapped_rep_only_his_customers()
    {
        JToken list = Site.Svc("GetCustomerDetails", new { CustID = "0", UserID = "12" });
        // Rep 12 is mapped to customers 1002 and 1003 only. S17 relies on the same mapping when it
        // expects no order of customer 1001.
        Assert.Equal(new[] { 1002, 1003 }, list.Select(c => (int)c["Cus_Code"]).OrderBy(c => c));
        JToken lakshmi = Find(list, "Cus_Code", 1003);
        Assert.Equal("Lakshmi Medical Stores", (string)lakshmi["Cus_Name"]);
        Assert.Equal(2, (int)lakshmi["Custcompanyid"]);
        Assert.Equal(1000.0, (double)lakshmi["cus_minorderamount"]);
        Assert.False((bool)lakshmi["cus_webshowoffer"]);
        JToken green = Find(list, "Cus_Code", 1002);
        // Customer 1002 carries the outstanding amount and credit-days warning that S6, S22 and
        // the greencross login also expect.
        Assert.Equal(858.90, (double)green["Outstanding"]);
        Assert.StartsWith("Credit days exceeded", (string)green["crdayswarningmessage"]);
        Assert.Contains(Site.Svc("GetCustomerDetails", new { CustID = "0", UserID = "11" }), c => (int)c["Cus_Code"] == 1002);   // rep 11 sees all
    }

    [Fact]
    public void S6_GetOutstandingSummary_gives_a_mapped_rep_his_customers_balances()
    {
        JToken list = Site.Svc("GetOutstandingSummary", new { LastTS = "0", UserID = "12", CustCode = "0" });
        Assert.Equal(new[] { 1002, 1003 }, list.Select(o => (int)o["Os_Code"]).OrderBy(c => c));
        Assert.Equal(858.90, (double)Find(list, "Os_Code", 1002)["Outstanding"]);
        Assert.Equal(2, (int)Find(list, "Os_Code", 1003)["Os_CompanyCode"]);
        // The summary gives each customer's company as well, so customer 1003's balance belongs to
        // company 2.
        Assert.Equal(1316.0, (double)Find(list, "Os_Code", 1003)["Outstanding"]);
    }

    [Fact]
    public void S7_GetOutstandingDetail_lists_unpaid_bills_oldest_first()
    {
        JToken list = Site.Svc("GetOutstandingDetail", new { CustCode = "1001", CompanyID = "1,2" });
        // Oldest first puts bills 502 and 503 ahead of the return voucher SR1. SR1's balance is
        // negative, so it lowers the total.
        Assert.Equal(new[] { "502", "503", "SR1" }, list.Select(b => (string)b["VoucherNo"]));
        Assert.Equal(786.25, (double)list[0]["BalanceAmount"]);
        Assert.Equal(1286.25, (double)list[0]["BillAmount"]);
        // An age of 20 matches the bill date twenty days back. The due date ten days ahead puts
        // the due day thirty days after the bill.
        Assert.Equal(20, (int)list[0]["Age"]);
        Assert.Equal(Day(-20, "dd-MM-yyyy"), (string)list[0]["BillDate"]);
        Assert.Equal(Day(10, "dd-MM-yyyy"), (string)list[0]["DueDate"]);
        Assert.Equal(2L, (long)list[0]["sequenceno"]);
        Assert.Equal("SPD", (string)list[0]["compuanyshortname"]);
        Assert.Equal("SR", (string)list[2]["VoucherTypeShort"]);
        Assert.Equal(-97.13, (double)list[2]["BalanceAmount"]);
    }

    [Fact]
    public void S8_GetProductDetails_gives_all_products_with_stock_and_offer()
    {
        JToken list = Site.Svc("GetProductDetails", new { ProdID = "0" });
        JToken pcm = Find(list, "Prod_Code", 101);
        Assert.Equal("Paracetamol 500mg Tab", (string)pcm["Prod_Name"]);
        // The search name is the product name in capitals with spaces and other characters that
        // are not letters or digits removed.
        Assert.Equal("PARACETAMOL500MGTAB", (string)pcm["Prod_NameAZ09"]);
        Assert.Equal(18.5, (double)pcm["Prod_Recent_SalRate"]);
        Assert.Equal(25.0, (double)pcm["Prod_Recent_MRP"]);
        Assert.Equal(500.0, (double)pcm["stock"]);
        Assert.Equal("10+1", (string)pcm["Offer"]);
        Assert.Equal(1, (int)pcm["prodcompanyid"]);
        // PStatus 0 marks product 108 as inactive.
        Assert.Equal(0, (int)Find(list, "Prod_Code", 108)["PStatus"]);   // inactive products are synced too
        // totalrecord is the size of the whole result, so it must equal the number of rows
        // returned.
        Assert.Equal(list.Count(), (int)(long)pcm["totalrecord"]);
        // ProdID works as a last-seen timestamp here. Asking from the highest Prodtimestamp
        // already received must return no products.
        Assert.Empty(Site.Svc("GetProductDetails", new { ProdID = list.Max(p => (long)p["Prodtimestamp"]).ToString() }));
    }

    [Fact]
    public void S9_PlaceReceipt_records_receipt_per_company_and_lowers_bills()
    {
        // Each bill is new and unpaid: 100 in company 1 and 300 in company 2.
        int bill1 = NewBill(1, 100m), bill2 = NewBill(2, 300m);
        // One call pays both bills, and the reply lists the saved vouchers in the order they were
        // posted.
        string answer = Receipt(Bill(2, bill2, 300m, 120m) + "," + Bill(1, bill1, 100m, 40m));
        Assert.Equal("Saved: T" + bill2 + ",T" + bill1 + "; Failed: ; Error: ", answer);
        DataTable r = Site.Db("select * from mob_appreceipt where map_refno like @p0", "T" + bill2 + "~%");
        Assert.Equal(1, r.Rows.Count);
        Assert.Equal(2, Convert.ToInt32(r.Rows[0]["map_companyid"]));
        Assert.Equal(1004, Convert.ToInt32(r.Rows[0]["map_cus_code"]));
        Assert.Equal(120m, Convert.ToDecimal(r.Rows[0]["map_amount"]));
        Assert.Equal("MB", r.Rows[0]["map_source"].ToString());
        Assert.Equal(40m, Convert.ToDecimal(Site.Db("select map_amount from mob_appreceipt where map_refno like @p0 and map_companyid=1", "T" + bill1 + "~%").Rows[0][0]));
        // Each bill is lowered in its own company only. 100 - 40 = 60 and 300 - 120 = 180.
        Assert.Equal(60m, Convert.ToDecimal(Site.Db("select osd_balance from outstanding_detail where osd_companycode=1 and osd_seqno=@p0", bill1).Rows[0][0]));
        Assert.Equal(180m, Convert.ToDecimal(Site.Db("select osd_balance from outstanding_detail where osd_companycode=2 and osd_seqno=@p0", bill2).Rows[0][0]));
    }

    [Fact]
    public void S9_PlaceReceipt_refuses_bills_already_received_or_not_outstanding()
    {
        int bill = NewBill(2, 200m), unknown = Unique();
        string info = Bill(2, bill, 200m, 50m);
        Assert.StartsWith("Saved: T" + bill + ";", Receipt(info));
        // Posting the same billInfo again is refused, so the balance is lowered once: 200 - 50 =
        // 150.
        Assert.StartsWith("Saved: ; Failed: T" + bill + "; Error: Already received for the details", Receipt(info));
        Assert.Equal(150m, Convert.ToDecimal(Site.Db("select osd_balance from outstanding_detail where osd_companycode=2 and osd_seqno=@p0", bill).Rows[0][0]));
        // The unknown seqno was never inserted, so the service refuses it and writes no receipt
        // row for it.
        Assert.Equal("Saved: ; Failed: T" + unknown + "; Error: Bill SB " + unknown + " of company 2 is not outstanding.", Receipt(Bill(2, unknown, 10m, 10m)));
        Assert.Equal(0, Site.Db("select map_id from mob_appreceipt where map_refno like @p0", "T" + unknown + "~%").Rows.Count);
        // An empty billInfo gets an error but no saved or failed vouchers.
        Assert.Equal("Saved: ; Failed: ; Error: Request Bill Info is empty", Receipt(""));
    }

    [Fact]
    public void S9_PlaceReceipt_cheque_and_card_keep_their_details()
    {
        int bill = NewBill(2, 200m);
        // Both receipts pay the same bill. Their different received amounts, 10 and 20, make the
        // map_refno patterns below pick out each receipt row.
        Receipt(Bill(2, bill, 200m, 10m), 1, "CHQ77", "05.12.26", "State Bank");
        Receipt(Bill(2, bill, 200m, 20m), 2, "4321", "", "Card Bank");
        DataRow cheque = Site.Db("select * from mob_appreceipt where map_refno like @p0", "T" + bill + "~200~10~%").Rows[0];
        Assert.Equal(1, Convert.ToInt32(cheque["map_paytype"]));
        Assert.Equal("CHQ77", cheque["map_chequeno"].ToString());
        // The cheque date is sent as dd.MM.yy and must be stored as a date.
        Assert.Equal(new DateTime(2026, 12, 5), Convert.ToDateTime(cheque["map_chequedate"]));
        Assert.Equal("State Bank", cheque["map_bankname"].ToString());
        DataRow card = Site.Db("select * from mob_appreceipt where map_refno like @p0", "T" + bill + "~200~20~%").Rows[0];
        Assert.Equal(1, Convert.ToInt32(card["map_paytype"]));
        Assert.Equal(1, Convert.ToInt32(card["map_importno"]));
        Assert.Equal("4321", card["map_chequeno"].ToString());
        // Both receipts lower the same bill: 200 - 10 - 20 = 170.
        Assert.Equal(170m, Convert.ToDecimal(Site.Db("select osd_balance from outstanding_detail where osd_companycode=2 and osd_seqno=@p0", bill).Rows[0][0]));
    }

    [Fact]
    public void S10_SavePlaceOrder_writes_order_with_bill_number()
    {
        // "12-" plus 12 hex characters from a new GUID gives each run its own web order number.
        string no = "12-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        JToken answer = Order(Line(no, 105, 2, 95.00), Line(no, 106, 5, 12.00));
        Assert.Equal(no, (string)answer["Saved_OrderNumber"]);
        Assert.Equal("", (string)answer["Exception_Message"]);
        DataRow h = Header(no).Rows.Cast<DataRow>().Single();
        long billno = Convert.ToInt64(h["soh_billno"]);
        // Line always sends BillNo 1, so a number above 1 shows that the service gave the order
        // its own bill number.
        Assert.True(billno > 1);
        // That bill number must belong to exactly one order in company 2 and the year.
        Assert.Equal(1, Site.Db("select soh_seqno from salesorder_header where soh_companyid=2 and soh_tranyear='2026-2027' and soh_billno=@p0", billno).Rows.Count);
        Assert.Equal(0, Convert.ToInt32(h["soh_billmode"]));
        Assert.Equal(2, Convert.ToInt32(h["soh_companyid"]));
        Assert.Equal("2026-2027", h["soh_tranyear"].ToString());
        Assert.Equal(1003, Convert.ToInt32(h["soh_customercode"]));
        Assert.Equal("R", h["soh_generatedby"].ToString());
        Assert.Equal(12, Convert.ToInt32(h["soh_userid"]));
        Assert.Equal(275.80m, Convert.ToDecimal(h["soh_amount"]));   // 2 x 95 + 12% and 5 x 12 + 5%
        DataTable d = Site.Db("select * from salesorder_detail where sod_companyid=2 and sod_tranyear='2026-2027' and sod_seqno=@p0 order by sod_sno", h["soh_seqno"]);
        Assert.Equal(new[] { 105, 106 }, d.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["sod_prod_code"])));
        // The first line is 2 x 95 = 190, plus 12% (22.80), which gives 212.80.
        Assert.Equal(212.80m, Convert.ToDecimal(d.Rows[0]["sod_amount"]));
        Assert.Equal(12m, Convert.ToDecimal(d.Rows[0]["sod_taxpercent"]));
        Assert.Equal(5m, Convert.ToDecimal(d.Rows[1]["sod_qty"]));
        // The second line is 5 x 12 = 60, plus 5% (3.00), which gives 63.00. The two lines add up
        // to the header amount of 275.80.
        Assert.Equal(63.00m, Convert.ToDecimal(d.Rows[1]["sod_amount"]));
    }

    [Fact]
    public void S10_SavePlaceOrder_second_post_reports_duplicate_and_saves_only_the_new_order()
    {
        // the new order's product is of all companies (0): it goes to the customer's company
        string first = "12-" + Guid.NewGuid().ToString("N").Substring(0, 12), second = "12-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        Assert.Equal(first, (string)Order(Line(first, 105, 1, 95.00))["Saved_OrderNumber"]);
        // The first order is sent again alongside the second one. It must come back as a duplicate
        // while the second one is saved.
        JToken answer = Order(Line(first, 105, 1, 95.00), Line(second, 108, 3, 16.00, company: 0));
        Assert.Equal(first, (string)answer["Duplicate_OrderNumber"]);
        Assert.Equal(second, (string)answer["Saved_OrderNumber"]);
        // The resent order still has a single header, so the duplicate was not written twice.
        Assert.Equal(1, Header(first).Rows.Count);
        Assert.Equal(2, Convert.ToInt32(Header(second).Rows.Cast<DataRow>().Single()["soh_companyid"]));
    }

    [Fact]
    public void S10_SavePlaceOrder_failed_order_is_reported_and_removed()
    {
        string no = "12-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        // the first line is saved before the second line's date fails
        JToken answer = Order(Line(no, 105, 1, 95.00), Line(no, 106, 1, 12.00, "not a date"));
        Assert.Equal("", (string)answer["Saved_OrderNumber"]);
        Assert.Equal(no, (string)answer["Exception_OrderNumber"]);
        Assert.NotEqual("", (string)answer["Exception_Message"]);
        // No header is left for the order, so the line that had already been saved was removed.
        Assert.Equal(0, Header(no).Rows.Count);
    }

    [Fact]
    public void S11_WOServicePackApply_downloads_and_runs_the_service_pack()
    {
        // The fact counts lines in WOServicePack.ran in the site folder, before and after the
        // call. A successful apply must add exactly one line.
        string ran = Path.Combine(SiteFolder(), "WOServicePack.ran");
        int before = File.Exists(ran) ? File.ReadAllLines(ran).Length : 0;
        JToken answer = Site.Svc("WOServicePackApply", new { sp = new { Version = "2.1" } });
        // The second argument puts the service's error message into the failure output.
        Assert.False((bool)answer["Error"], (string)answer["ErrorMessage"]);
        Assert.Equal("2.1", (string)answer["Version"]);
        Assert.Equal(before + 1, File.ReadAllLines(ran).Length);
    }

    [Fact]
    public void S11_WOServicePackApply_refuses_empty_invalid_and_unknown_versions()
    {
        string ran = Path.Combine(SiteFolder(), "WOServicePack.ran");
        int before = File.Exists(ran) ? File.ReadAllLines(ran).Length : 0;
        Func<string, JToken> apply = v => Site.Svc("WOServicePackApply", new { sp = new { Version = v } });
        Assert.Equal("Download version is empty.", (string)apply("")["ErrorMessage"]);
        // Versions that contain path parts such as ".." or "/" are refused before anything is
        // fetched.
        Assert.Equal("Download version is invalid.", (string)apply("..")["ErrorMessage"]);
        Assert.Equal("Download version is invalid.", (string)apply("2.1/x")["ErrorMessage"]);
        Assert.True((bool)apply("9.9")["Error"]);   // not served: nothing is run
        // None of the refused versions, including the unknown 9.9, may add a line to the run log.
        Assert.Equal(before, File.Exists(ran) ? File.ReadAllLines(ran).Length : 0);
    }

    [Fact]
    public void S12_GetCustomerTransactionHistory_gives_transactions_with_dates()
    {
        JToken receipt = Site.Svc("GetCustomerTransactionHistory", new { LastTS = "0" }).Single(t => (string)t["ctth_trantype"] == "Receipt");
        Assert.Equal(1001L, (long)receipt["ctth_customercode"]);
        Assert.Equal("1", (string)receipt["ctth_trannumber"]);
        Assert.Equal(500.0, (double)receipt["ctth_tranamount"]);
        // This is the receipt taken twelve days back against bill 502, which is dated twenty days
        // back, as in S7.
        Assert.Equal(Day(-12), (string)receipt["ctth_trandate"]);
        Assert.Equal(Day(-20), (string)receipt["ctth_refdate"]);
        Assert.Equal("502", (string)receipt["ctth_refnumber"]);
        Assert.Equal("Cash collected by Ravi Kumar", (string)receipt["ctth_remarks"]);
    }

    [Fact]
    public void S13_GetCompanyWiseTotalStock_gives_stock_per_company()
    {
        // Find takes a JToken, so the rows of product 108 are wrapped in a JArray before each
        // company's row is looked up.
        JToken ors = new JArray(Site.Svc("GetCompanyWiseTotalStock", new { LastTS = "0" }).Where(s => (long)s["cwts_product_code"] == 108));
        Assert.Equal(120.0, (double)Find(ors, "cwts_company_code", 1)["cwts_total_stock"]);
        Assert.Equal(180.0, (double)Find(ors, "cwts_company_code", 2)["cwts_total_stock"]);
    }

    [Fact]
    public void S14_GetUserOrderSeqNumber_saves_and_keeps_the_highest_number()
    {
        // A random user id starts with no stored sequence number, so the first call sets it.
        int user = Unique();
        Func<string, JToken> call = seq => Site.Svc("GetUserOrderSeqNumber", new { usertype = "R", userid = user.ToString(), seqno = seq, lastts = "0" })
            .Single(u => (long)u["uosm_user_id"] == user);
        Assert.Equal(7L, (long)call("7")["uosm_seqno"]);
        // A lower number than the stored 7 must not replace it. The service keeps the highest
        // number it has received.
        JToken row = call("3");
        Assert.Equal(7L, (long)row["uosm_seqno"]);
        Assert.Equal("R", (string)row["uosm_user_type"]);
    }

    [Fact]
    public void S15_GetMobileOfflineDataSyncSettings_gives_the_sync_list()
    {
        JToken list = Site.Svc("GetMobileOfflineDataSyncSettings", new { lastts = "0" });
        JToken os = Find(list, "mdsas_id", 5);
        Assert.Equal("GetOutstandingSummary", (string)os["mdsas_api_url_name"]);
        Assert.Equal(5, (int)os["mdsas_order"]);
        Assert.True((bool)os["mdsas_ismandatory"]);
        Assert.False((bool)os["mdsas_login_sync_ismandatory"]);
        Assert.Equal(3, (int)os["mdsas_opp_mdsas_id"]);
        Assert.True((bool)os["mdsas_sync_active"]);
        // Eleven matches the number of sync entries in the seed.
        Assert.Equal(11, list.Count());
    }

    [Fact]
    public void S16_GetAreaDetails_gives_the_areas()
    {
        JToken list = Site.Svc("GetAreaDetails", new { lastts = "0" });
        JToken area = Find(list, "area_code", 3);
        Assert.Equal("T Nagar", (string)area["area_name"]);
        Assert.Equal("600017", (string)area["area_pincode"]);
        Assert.Equal(2, (int)area["area_companyid"]);
        // Three matches the number of seeded areas.
        Assert.Equal(3, list.Count());
    }

    [Fact]
    public void S17_GetOrderList_gives_a_reps_orders_with_status()
    {
        // The window runs from seven days back up to today. It takes in company 2's order 1, dated
        // yesterday.
        JToken list = Site.Svc("GetOrderList", new { usertype = "R", code = "12", fromdate = Day(-7), todate = Day(0) });
        JToken order = list.Single(o => (int)o["soh_companyid"] == 2 && (long)o["soh_seqno"] == 1);
        Assert.Equal("Lakshmi Medical Stores", (string)order["cus_name"]);
        Assert.Equal("Suresh Babu", (string)order["generatedByName"]);
        Assert.Equal(179.20, (double)order["soh_amount"]);
        Assert.Equal("Pending", (string)order["orderstatus"]);
        Assert.Equal(Day(-1), (string)order["soh_billdate"]);
        // Rep 12 is not mapped to customer 1001, so that customer's orders must not be listed.
        Assert.DoesNotContain(list, o => (int)o["soh_customercode"] == 1001);
    }

    [Fact]
    public void S18_GetOrderItemList_gives_the_order_lines()
    {
        JToken list = Site.Svc("GetOrderItemList", new { soh_seqno = "1", soh_companyid = "1", soh_tranyear = "2026-2027" });
        Assert.Equal(new long[] { 101, 104 }, list.Select(i => (long)i["Product_Code"]));
        Assert.Equal("Paracetamol 500mg Tab", (string)list[0]["Product_Name"]);
        Assert.Equal(50.0, (double)list[0]["Quantity"]);
        Assert.Equal(50.0, (double)list[0]["billed_qty"]);
        Assert.Equal(18.5, (double)list[0]["Price"]);
        // 50 x 18.5 = 925, and 925 plus 5% is 971.25. The same line amount comes back from S21's
        // bill items.
        Assert.Equal(971.25, (double)list[0]["total"]);
        Assert.Equal("10+1", (string)list[0]["Offer"]);
        Assert.Equal(2, (int)list[1]["Row_Number"]);
    }

    [Fact]
    public void S19_GetBillSummaryList_sums_a_reps_bills_per_customer()
    {
        // Rep 11's bills in the last sixty days all belong to customer 1001, so there is a single
        // summary row.
        JToken row = Site.Svc("GetBillSummaryList", new { usertype = "R", code = "11", fromdate = Day(-60), todate = Day(0) }).Single();
        Assert.Equal(1001L, (long)row["sid_cust_code"]);
        Assert.Equal(2, (int)row["billcount"]);
        // The bill value is the sum of bill 502 (1286.25) and bill 503 (235.20): 1521.45.
        Assert.Equal(1521.45, (double)row["billvalue"]);
        Assert.Equal("City Medicals", (string)row["cus_name"]);
    }

    [Fact]
    public void S20_GetBillList_gives_a_customers_bills_between_dates()
    {
        // A fifteen-day window takes in bill 503, fourteen days old, and leaves out bill 502,
        // twenty days old.
        JToken bill = Site.Svc("GetBillList", new { customercode = "1001", fromdate = Day(-15), todate = Day(0) }).Single();
        Assert.Equal("503", (string)bill["sid_billno"]);
        Assert.Equal(235.20, (double)bill["sid_billamount"]);
        Assert.Equal(Day(-14), (string)bill["sid_billdate"]);
        Assert.Equal(3L, (long)bill["sid_seqno"]);
        Assert.Equal("Sunrise Pharma Distributors", (string)bill["cmp_name"]);
        Assert.Equal(11L, (long)bill["cus_repcode"]);
    }

    [Fact]
    public void S21_GetBillItemList_gives_the_bill_lines_as_json()
    {
        JToken bill = Site.Svc("GetBillItemList", new { companyid = "1", seqno = "2", tranyear = "2026-2027" }).Single();
        // The bill lines arrive as a JSON string inside the reply and have to be parsed a second
        // time.
        JArray lines = JArray.Parse((string)bill["BillItemListData"]);
        Assert.Equal(new[] { "101", "104" }, lines.Select(l => (string)l["prod_code"]));
        Assert.Equal("Vitamin C Chewable Tab", (string)lines[1]["prod_name"]);
        Assert.Equal("VC0112", (string)lines[1]["batchno"]);
        Assert.Equal(Day(21, "MM-yyyy"), (string)lines[1]["expiry"]);
        // The amount is text, and parsing it with the invariant culture keeps the "." read as the
        // decimal point.
        Assert.Equal(971.25m, decimal.Parse((string)lines[0]["amount"], CultureInfo.InvariantCulture));
    }

    [Fact]
    public void S22_GetCreditDaysExceedCustomers_gives_customers_past_credit_days()
    {
        // Rep code "0" asks for every rep's customers.
        JToken list = Site.Svc("GetCreditDaysExceedCustomers", new { repcode = "0" });
        JToken green = Find(list, "cus_code", 1002);
        Assert.Equal(15, (int)green["Cus_CrDays"]);
        // Customer 1002 has 56 days counted against a credit period of 15.
        Assert.Equal(56, (int)green["mincrdayscount"]);
        Assert.Equal(858.90, (double)green["Cus_outstand_amount"]);
        // Customer 1001 is still within its credit days, so it must not be listed.
        Assert.DoesNotContain(list, c => (long)c["cus_code"] == 1001);
    }

    [Fact]
    public void S23_GetScrollMessage_gives_messages_with_dates()
    {
        JToken list = Site.Svc("GetScrollMessage", new { lastts = "0" });
        JToken welcome = Find(list, "wss_id", 1);
        Assert.Equal("Welcome", (string)welcome["wss_title"]);
        Assert.True((bool)welcome["wss_active"]);
        Assert.Equal(Day(-30, "yyyy-MM-dd"), (string)welcome["wss_from_date"]);
        Assert.Equal(Day(365, "yyyy-MM-dd"), (string)welcome["wss_to_date"]);
        Assert.False((bool)Find(list, "wss_id", 3)["wss_active"]);
    }

    [Fact]
    public void S24_LoginCredentialsChecking_signs_in_a_customer_with_his_menu()
    {
        JObject login = Login("C", "citymed", "city123");
        // An empty message means success. The second argument puts any message into the failure
        // output.
        Assert.True(string.IsNullOrEmpty((string)login["message"]), (string)login["message"]);
        Assert.Equal("C", (string)login["usertype"]);
        Assert.Equal(1001L, (long)login["code"]);
        Assert.Equal("City Medicals", (string)login["name"]);
        Assert.Equal("1", (string)login["accesscompanyids"]);
        Assert.True(string.IsNullOrEmpty((string)login["accessdeniedmessage"]));
        // A successful login also returns the customer's menu, the same list S25 fetches directly.
        Assert.Contains(login["MenuList"], m => (string)m["wuc_caption"] == "Place Order");
    }

    [Fact]
    public void S24_LoginCredentialsChecking_refuses_unknown_inactive_user_and_wrong_password()
    {
        int code = Unique();
        // A new rep with a unique code and user name is inserted inactive, so the fact does not
        // depend on seed reps.
        Site.Db("insert into rep_master (rep_code, rep_name, rep_accesscompany, rep_web_username, rep_web_password, rep_web_active) values (@p0, 'Left Rep', '1', @p1, 'pw', false)",
            code, "left" + code);
        Assert.Equal("User deactivated.", (string)Login("R", "left" + code, "pw")["message"]);
        JObject wrong = Login("C", "citymed", "city12");
        Assert.Equal("Invalid password.", (string)wrong["message"]);
        // A refused login returns code 0 and no user type or name.
        Assert.Equal(new object[] { 0L, null, null }, new object[] { (long)wrong["code"], (string)wrong["usertype"], (string)wrong["name"] });
        Assert.Empty(wrong["MenuList"]);
        JObject unknown = Login("C", "nobody", "x");
        Assert.Equal("Invalid user.", (string)unknown["message"]);
        Assert.Empty(unknown["MenuList"]);
        // "ravi" is a rep login. Asked for as a customer login, it counts as unknown.
        Assert.Equal("Invalid user.", (string)Login("C", "ravi", "ravi123")["message"]);   // a rep is no customer login
    }

    [Fact]
    public void S24_LoginCredentialsChecking_flags_a_customer_past_credit_days()
    {
        JObject login = Login("C", "greencross", "green123");
        Assert.True(string.IsNullOrEmpty((string)login["message"]));
        // The customer is signed in without an error message. The credit-days warning comes only
        // in accessdeniedmessage, and accessdenied stays false.
        Assert.Equal("Credit Days Exceeded.", (string)login["accessdeniedmessage"]);
        Assert.False((bool)login["accessdenied"]);
    }

    [Fact]
    public void S25_WeborderMobileMenuList_gives_the_menu_of_a_user_type()
    {
        JToken list = Site.Svc("WeborderMobileMenuList", new { usertype = "C" });
        // The captions must arrive in this menu order.
        Assert.Equal(new[] { "Place Order", "Order Status", "Outstanding", "Bills", "Stock" }, list.Select(m => (string)m["wuc_caption"]));
        Assert.Equal("PlaceOrder", (string)list[0]["wuc_mobile_url"]);
        Assert.True((bool)list[0]["wuc_mobile_home_screen"]);
        Assert.True((bool)list[4]["wuc_mobile_screen_landscape"]);
        Assert.Equal(8.0, (double)list[4]["wuc_mobile_position"]);
    }

    [Fact]
    public void S26_GetConfigSettingURL_gives_the_configured_url_and_redirects_to_it()
    {
        // With redirectpage "0", the service returns the URL stored for config 50 as the reply
        // value.
        Assert.Equal("http://127.0.0.1:8080/Stockorder.aspx", (string)Site.Svc("GetConfigSettingURL", new { configid = "50", redirectpage = "0" }));
        // Automatic redirects are turned off so the fact sees the redirect response itself rather
        // than the page it points to.
        using (HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
        {
            HttpResponseMessage answer = client.PostAsync(Site.Url + "OrderService.svc/GetConfigSettingURL",
                new StringContent("{\"configid\":\"50\",\"redirectpage\":\"1\"}", Encoding.UTF8, "application/json")).Result;
            // With redirectpage "1", the service answers with an HTTP redirect (302) whose
            // Location header is the same configured URL.
            Assert.Equal(HttpStatusCode.Redirect, answer.StatusCode);
            Assert.Equal("http://127.0.0.1:8080/Stockorder.aspx", answer.Headers.Location.ToString());
        }
    }

    [Fact]
    public void S27_UPIBarcode_gives_a_qr_code_per_company_with_upi_id()
    {
        // Customer 1001 belongs to company 1 only, so exactly one QR code entry comes back.
        JToken code = Site.Svc("UPIBarcode", new { oubc = new { CustomerCode = 1001L, RepCode = 11L, ReceiptAmount = 250.5 } }).Single();
        Assert.Equal("Sunrise Pharma Distributors", (string)code["Company"]);
        Assert.Equal("", (string)code["ErrorMessage"]);
        Assert.Equal(1001L, (long)code["CustomerCode"]);
        Assert.Equal(250.5, (double)code["ReceiptAmount"]);
        byte[] png = Convert.FromBase64String((string)code["Base64Value"]);
        // The decoded image must start with the PNG signature bytes.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
    }
}
