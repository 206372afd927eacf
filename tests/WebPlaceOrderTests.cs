/*
 * Exercises WebPlaceOrder's order placing against the live database. Carts are rebuilt from cookie
 * JSON with Cart, saved with Place, and the stored headers and details are read back by a unique
 * remark. Order holds the values Save returns by reference. Passing an earlier Order into Place
 * therefore continues from that order's sequence number, bill and company. WebCommon's settings
 * and pageCommonVariable are static and shared between tests, so each test resets what it relies
 * on and puts changed settings, limits or years back in finally.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;
using Xunit;

// WebPlaceOrder (W17) and the rules its order placing rests on, in process against the running program's database.
public class WebPlaceOrderTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so before every test the context is cleared, cookie
    /// names are set, settings are reloaded, the customer-wise limit is zeroed and the global
    /// connection points at the order database.
    /// </summary>
    public WebPlaceOrderTests()
    {
        HttpContext.Current = null;
        cookiesNameSetting.setCookieTag();
        WebCommon.setConfigVariable();
        WebCommon.WOCustomerwiseOrderLimitValue = 0;
        GarreDor.Common.GlobalVariables.SqlConnectionString = WebConfigINI.DatabaseConnetion(WebConfigINI.SectionName.WebOrderConnection);
    }

    public class Order
    {
        /// <summary>
        /// These fields receive Save's ref outputs; Cart starts as "x" so a test can see Save empty
        /// it.
        /// </summary>
        public WebPlaceOrder Plc;
        public WebCommon.orderStatusLevel Status;
        public long SeqNo, BillNo;
        public int Company;
        public HttpCookie Cart = new HttpCookie("cart", "x");
    }

    /// <summary>The cart of a cart cookie's JSON, as the order page rebuilds it.</summary>
    public static DataTable Cart(string json)
    {
        HttpCookie cookie = new HttpCookie("cart", json), info = null;
        // The rebuild runs as rep "R" with login "11"; its rows carry name, price, total with tax,
        // company and offer.
        return new WebPlaceOrder().getProductListFromCookies("R", "11", "", ref cookie, ref info);
    }

    /// <summary>Places the cart as the order page does; a given order carries the last order's state into the next.</summary>
    public static Order Place(string customer, DataTable cart, string remark, string uType = "R", string user = "11", Order order = null)
    {
        order = order ?? new Order();
        // Each call gets a new WebPlaceOrder, while a passed Order's status, sequence and bill
        // numbers flow into Save.
        order.Plc = new WebPlaceOrder();
        object items = cart;
        GarreDor.Common.GlobalVariables.SqlConnectionString = WebConfigINI.DatabaseConnetion(WebConfigINI.SectionName.WebOrderConnection);
        order.Plc.Save(uType, user, customer, "", ref items, GarreDor.Common.GlobalVariables.SqlConnectionString,
            ref order.Status, ref order.SeqNo, ref order.BillNo, ref order.Company, ref order.Cart, remark, "W");
        return order;
    }

    static DataTable Headers(string remark)
    {
        // Ordered by company, so row 0 is company 1 and the last row is the last company saved.
        return Site.Db("select soh_seqno, soh_companyid, soh_billno, soh_billmode, soh_customercode, soh_generatedby, soh_group_seqno from salesorder_header where soh_remarks=@p0 order by soh_companyid", remark);
    }

    static long UniqueLogin()
    {
        // The remainder lies in -99999998..99999998, so the login falls between 900000000 and
        // 999999998.
        return 900000000L + Math.Abs(Guid.NewGuid().GetHashCode() % 99999999);
    }

    static string Setting(int wucId, string value)
    {
        // setConfigVariable reloads so the new value takes effect at once; the old value goes back
        // to the caller for restoring.
        string old = Site.Db("select wuc_value from wo_user_configuration where wuc_id=@p0", wucId).Rows[0][0].ToString();
        Site.Db("update wo_user_configuration set wuc_value=@p0 where wuc_id=@p1", value, wucId);
        WebCommon.setConfigVariable();
        return old;
    }

    [Fact]
    public void W17_Save_places_one_order_per_company_with_its_bill_number()
    {
        string remark = "W17 " + Guid.NewGuid();
        DataTable cart = Cart("[{\"C\":\"101\",\"Q\":1.0},{\"C\":\"105\",\"Q\":2.0}]");
        // 101 and 105 belong to companies 1 and 2, so one Save writes two headers.
        Order o = Place("1001", cart, remark);
        Assert.Null(o.Plc.GeneralException);
        Assert.Null(o.Plc.orderProcessException);
        Assert.Equal(WebCommon.orderStatusLevel.success, o.Status);

        DataTable h = Headers(remark);
        Assert.Equal(new[] { 1, 2 }, h.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["soh_companyid"])));
        foreach (DataRow r in h.Rows)
        {
            Assert.True(Convert.ToInt64(r["soh_billno"]) > 0);
            Assert.Equal(0, Convert.ToInt32(r["soh_billmode"]));
            Assert.Equal(1001, Convert.ToInt32(r["soh_customercode"]));
            Assert.Equal("R", r["soh_generatedby"]);
            // Both headers share one group key: the first header's sequence number, then 1, then
            // the transaction year.
            Assert.Equal(h.Rows[0]["soh_seqno"] + "~1~2026-2027", r["soh_group_seqno"]);
        }
        // The ref outputs describe the last company saved, company 2.
        Assert.Equal(2, o.Company);
        Assert.Equal(o.SeqNo, Convert.ToInt64(h.Rows[1]["soh_seqno"]));
        Assert.Equal(o.BillNo, Convert.ToInt64(h.Rows[1]["soh_billno"]));
        // The status cookie reads seqno~billno~status~message~company, with an empty message on
        // success.
        Assert.Equal(o.SeqNo + "~" + o.BillNo + "~success~~2", o.Plc.placeOrderStatusCookie.Value);
        Assert.Empty(o.Plc.SessionDatatable.Rows);

        DataTable lines = Site.Db("select d.sod_prod_code, d.sod_qty, d.sod_amount from salesorder_detail d join salesorder_header h on h.soh_seqno=d.sod_seqno and h.soh_companyid=d.sod_companyid and h.soh_tranyear=d.sod_tranyear where h.soh_remarks=@p0 order by d.sod_companyid", remark);
        Assert.Equal(new[] { 101, 105 }, lines.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["sod_prod_code"])));
        Assert.Equal(2m, Convert.ToDecimal(lines.Rows[1]["sod_qty"]));
        foreach (DataRow r in lines.Rows)
            Assert.Equal(cart.Select("Product_Code='" + r["sod_prod_code"] + "'")[0]["Total"], Convert.ToDecimal(r["sod_amount"]));

        // Success empties both the cart cookie and login 11's saved cart.
        Assert.Equal("", o.Cart.Value);
        Assert.Equal("", Site.Db("select cd_detail_value from cookies_data where cd_screen_tag='WO' and cd_loginid=11").Rows[0][0]);
    }

    [Fact]
    public void Save_again_on_the_instance_after_a_failure_keeps_the_new_order()
    {
        string remark = "W17 " + Guid.NewGuid();
        DataTable bad = Cart("[{\"C\":\"101\",\"Q\":1.0}]");
        // A null MRP makes processing fail after validation; it is recorded in
        // orderProcessException rather than thrown.
        bad.Rows[0]["MRP"] = DBNull.Value;
        Order o = Place("1001", bad, remark);
        Assert.NotNull(o.Plc.orderProcessException);
        object items = Cart("[{\"C\":\"101\",\"Q\":1.0}]");
        o.Plc.Save("R", "11", "1001", "", ref items, GarreDor.Common.GlobalVariables.SqlConnectionString,
            ref o.Status, ref o.SeqNo, ref o.BillNo, ref o.Company, ref o.Cart, remark, "W");
        Assert.Equal(WebCommon.orderStatusLevel.success, o.Status);
        // Only one header exists under the remark, so the failed attempt stored no order.
        Assert.Single(Headers(remark).Rows);
    }

    [Fact]
    public void W17_OrderSplitSave_saves_a_cart_in_chunks_of_the_configured_size()
    {
        // Setting 48 is the chunk size; 2 splits the three-line cart into 2 + 1.
        string old = Setting(48, "2");
        try
        {
            // orderStatus is static, so it is reset first to prove this call set it.
            pageCommonVariable.orderStatus = WebCommon.orderStatusLevel.none;
            DataTable pending = new DataTable();
            HttpCookie cookie = new HttpCookie("cart", "x");
            new WebPlaceOrder().OrderSplitSave(Cart("[{\"C\":\"101\",\"Q\":1.0},{\"C\":\"102\",\"Q\":1.0},{\"C\":\"103\",\"Q\":1.0}]"),
                "1001", "City Medicals", "R", "11", WebConfigINI.DatabaseConnetion(WebConfigINI.SectionName.WebOrderConnection), ref cookie, ref pending);
            Assert.Empty(pending.Rows);
            Assert.Equal(WebCommon.orderStatusLevel.success, pageCommonVariable.orderStatus);
            // splitorderno lists bill numbers with a trailing comma, trimmed before splitting.
            string[] bills = pageCommonVariable.splitorderno.TrimEnd(',').Split(',');
            Assert.Equal(new[] { 2, 1 }, bills.Select(b => Site.Db(
                "select d.sod_sno from salesorder_detail d join salesorder_header h on h.soh_seqno=d.sod_seqno and h.soh_companyid=d.sod_companyid and h.soh_tranyear=d.sod_tranyear " +
                "where h.soh_companyid=1 and h.soh_customercode=1001 and h.soh_billno=@p0", long.Parse(b)).Rows.Count));
        }
        finally
        {
            Setting(48, old);
        }
    }

    [Fact]
    public void OrderSplitSave_orders_chunks_by_company_and_hands_back_the_chunks_after_a_refusal()
    {
        string old = Setting(48, "2");
        // A customer-wise limit of 1000 is what makes the first chunk fail.
        WebCommon.WOCustomerwiseOrderLimitValue = 1000;
        try
        {
            pageCommonVariable.orderStatus = WebCommon.orderStatusLevel.none;
            DataTable pending = new DataTable();
            HttpCookie cookie = new HttpCookie("cart", "x");
            // By name the cart is 102, 106, 101; by company the chunks are (102, 101) and (106). The first is under 1003's
            // minimum, so both chunks are handed back unsaved.
            new WebPlaceOrder().OrderSplitSave(Cart("[{\"C\":\"106\",\"Q\":5.0},{\"C\":\"101\",\"Q\":1.0},{\"C\":\"102\",\"Q\":1.0}]"),
                "1003", "Lakshmi Medical Stores", "R", "12", WebConfigINI.DatabaseConnetion(WebConfigINI.SectionName.WebOrderConnection), ref cookie, ref pending);
            Assert.Equal("", pageCommonVariable.splitorderno);
            Assert.Equal(new[] { "101", "102", "106" }, pending.Rows.Cast<DataRow>().Select(r => (string)r["Product_Code"]).OrderBy(c => c));
        }
        finally
        {
            WebCommon.WOCustomerwiseOrderLimitValue = 0;
            Setting(48, old);
        }
    }

    [Fact]
    public void W17_CookiesSave_keeps_the_cart_in_the_cookie_and_the_saved_cart()
    {
        // A fresh login keeps this test's saved-cookie row apart, and finally deletes it.
        long login = UniqueLogin();
        try
        {
            object items = Cart("[{\"C\":\"101\",\"Q\":2.0},{\"C\":\"106\",\"Q\":5.0}]"), user = login, type = "R";
            HttpCookie json = new HttpCookie("cart"), info = null;
            new WebPlaceOrder().CookiesSave(ref items, ref json, ref info, ref user, ref type, "1001", "City Medicals", true, "WO");
            // Lines are compared as sorted code:quantity pairs, so the order in the cookie does
            // not matter.
            Assert.Equal(new[] { "101:2", "106:5" }, JArray.Parse(json.Value).Select(i => (string)i["C"] + ":" + (decimal)i["Q"]).OrderBy(s => s));
            // The info cookie joins code and name with ~, and the database row holds the same text
            // as both cookies.
            Assert.Equal("1001~City Medicals", info.Value);
            DataRow saved = Site.Db("select cd_header_value, cd_detail_value from cookies_data where cd_screen_tag='WO' and cd_loginid=@p0", login).Rows[0];
            Assert.Equal("1001~City Medicals", saved["cd_header_value"]);
            Assert.Equal(json.Value, saved["cd_detail_value"]);
        }
        finally
        {
            Site.Db("delete from cookies_data where cd_loginid=@p0", login);
        }
    }

    [Fact]
    public void W17_getProductListFromCookies_rebuilds_the_cart_from_the_cookie()
    {
        DataRow r = (DataRow)Assert.Single(Cart("[{\"C\":\"105\",\"Q\":3.0}]").Rows);
        Assert.Equal("105", r["Product_Code"]);
        Assert.Equal("Surgical Gloves Medium", r["Product_Name"]);
        Assert.Equal(3m, r["Quantity"]);
        Assert.Equal(95m, r["Price"]);
        // The rebuild prices from the database: 3 × 95 = 285, plus 12% gives 319.20.
        Assert.Equal(319.20m, r["Total"]);
        Assert.Equal("2", r["CompanyID"]);
        Assert.Equal("SSG", r["cmp_shortname"]);
        Assert.Equal("10+1", r["Offer"]);
    }

    [Fact]
    public void getProductListFromCookies_falls_back_to_the_saved_cart_and_drops_unlisted_products()
    {
        long login = UniqueLogin();
        try
        {
            // The saved cart holds 106 and 108; with no cookie passed, the rebuild must read it
            // from the database.
            Site.Db("exec usp_save_cookies_data @p0,'1001~City Medicals','[{\"C\":\"106\",\"Q\":4.0},{\"C\":\"108\",\"Q\":1.0}]','WO'", login);
            HttpCookie none = null, info = null;
            DataTable rep = new WebPlaceOrder().getProductListFromCookies("R", login, "", ref none, ref info);
            // 108 is dropped, leaving only 106.
            Assert.Equal("106", ((DataRow)Assert.Single(rep.Rows))["Product_Code"]);
            Assert.Equal(4m, rep.Rows[0]["Quantity"]);
            Assert.Equal("1001~City Medicals", info.Value);

            // A cookie whose value is the text "null" falls back to the saved cart too.
            HttpCookie literalNull = new HttpCookie("cart", "null");
            info = null;
            DataTable customer = new WebPlaceOrder().getProductListFromCookies("C", login, "", ref literalNull, ref info);
            Assert.Equal("106", ((DataRow)Assert.Single(customer.Rows))["Product_Code"]);
            // For a customer login the info cookie is empty although the saved row has a header
            // value.
            Assert.Equal("", info.Value);
        }
        finally
        {
            Site.Db("delete from cookies_data where cd_loginid=@p0", login);
        }
    }

    [Fact]
    public void W17_TaxCalculation_adds_the_tax_percent_to_the_amount()
    {
        // 3 × 10.50 = 31.50, plus 12% = 35.28.
        Assert.Equal(35.28m, new WebPlaceOrder().TaxCalculation(3, 10.50m, 12m));
    }

    [Fact]
    public void W17_SavePleaceOrderStatusCookies_writes_the_last_order_status()
    {
        WebPlaceOrder plc = new WebPlaceOrder();
        WebCommon.orderStatusLevel status = WebCommon.orderStatusLevel.failed;
        long seqno = 7, billno = 9;
        int company = 2;
        plc.SavePleaceOrderStatusCookies(ref status, ref seqno, ref billno, ref company, "Network down");
        HttpCookie cookie = plc.placeOrderStatusCookie;
        Assert.Equal(cookiesNameSetting.placedOrderStatusCookieName, cookie.Name);
        Assert.Equal("7~9~failed~Network down~2", cookie.Value);
        // The cookie lasts at least 19 more days.
        Assert.True(cookie.Expires > DateTime.Now.AddDays(19));
        status = WebCommon.orderStatusLevel.none;
        plc.SavePleaceOrderStatusCookies(ref status, ref seqno, ref billno, ref company, "");
        // A second call reuses the same cookie object and only rewrites its value.
        Assert.Same(cookie, plc.placeOrderStatusCookie);
        Assert.Equal("7~9~none~~2", cookie.Value);
    }

    [Fact]
    public void Save_refuses_an_order_without_a_customer()
    {
        string remark = "NC " + Guid.NewGuid();
        DataTable cart = Cart("[{\"C\":\"101\",\"Q\":1.0}]");
        // A blank code, a zero code and a customer login's non-numeric code each fail with their
        // own message in GeneralException, not thrown.
        Assert.Equal("Please select the customer.", Place(" ", cart, remark).Plc.GeneralException.Message);
        Assert.Equal("Customer Code is zero. Please select the customer", Place("0", cart, remark).Plc.GeneralException.Message);
        Order customer = Place("x", cart, remark, "C", "1001");
        Assert.Equal("Customer Code is zero", customer.Plc.GeneralException.Message);
        // Refused before saving: the status stays none and no status cookie is written.
        Assert.Equal(WebCommon.orderStatusLevel.none, customer.Status);
        Assert.Null(customer.Plc.placeOrderStatusCookie);
        Assert.Empty(Headers(remark).Rows);
    }

    [Fact]
    public void Save_enforces_the_minimum_order_value()
    {
        string remark = "MO " + Guid.NewGuid(), old = null;
        try
        {
            // The limit comes from the customer's own minimum; under it Save throws instead of
            // recording GeneralException.
            WebCommon.WOCustomerwiseOrderLimitValue = Convert.ToDecimal(Site.Db("exec usp_customer_detail 1003").Rows[0]["cus_minorderamount"]);
            Exception under = Assert.Throws<Exception>(() => Place("1003", Cart("[{\"C\":\"105\",\"Q\":9.0}]"), remark, "R", "12"));
            Assert.Equal("Minimum OrderValue Rs.1000 Is Required..!", under.Message);

            WebCommon.WOCustomerwiseOrderLimitValue = 0;
            // Setting 46 is the general minimum, here 500, applied to a customer login.
            old = Setting(46, "500");
            DataTable small = Cart("[{\"C\":\"101\",\"Q\":1.0}]");
            Assert.Equal("Minimum OrderValue Rs.500 Is Required..!", Assert.Throws<Exception>(() => Place("1001", small, remark, "C", "1001")).Message);
            // The general limit is for customers only: a rep's order goes on to the next check.
            Assert.Equal("Please select the customer.", Place("", small, remark).Plc.GeneralException.Message);
        }
        finally
        {
            WebCommon.WOCustomerwiseOrderLimitValue = 0;
            if (old != null)
                Setting(46, old);
        }
        // None of the refused attempts stored a header.
        Assert.Empty(Headers(remark).Rows);
    }

    [Fact]
    public void Save_refuses_an_item_within_the_expiry_days()
    {
        string remark = "EX " + Guid.NewGuid();
        // 104 falls within the expiry days, so the whole cart is refused, 101 included.
        Order o = Place("1001", Cart("[{\"C\":\"101\",\"Q\":1.0},{\"C\":\"104\",\"Q\":1.0}]"), remark);
        Assert.Equal("Expiry product not allowed. Please delete and try again.", o.Plc.GeneralException.Message);
        Assert.Equal(WebCommon.orderStatusLevel.none, o.Status);
        Assert.Empty(Headers(remark).Rows);
    }

    [Fact]
    public void Save_requires_the_same_open_financial_year_for_every_company()
    {
        string remark = "FY " + Guid.NewGuid();
        DataTable cart = Cart("[{\"C\":\"101\",\"Q\":1.0},{\"C\":\"105\",\"Q\":1.0}]");
        // Company 2's year rows are saved so finally can restore them exactly.
        DataTable years = Site.Db("select fyd_tranyear, fyd_issubmitted, fyd_isdefault from financialyear_details where fyd_companyid=2");
        try
        {
            // Company 2's default year now differs from company 1's, so a cart spanning both is
            // refused.
            QueryExecuteObject.ExecuteQuery("update financialyear_details set fyd_issubmitted=0, fyd_isdefault=case when fyd_tranyear='2025-2026' then 1 else 0 end where fyd_companyid=2");
            Assert.Equal("Multiple financial year not allowed for sales order. Current financial year is 2026-2027. Compare with company id 2 financial year is 2025-2026 not matched.",
                Place("1001", cart, remark).Plc.GeneralException.Message);
        }
        finally
        {
            foreach (DataRow y in years.Rows)
                Site.Db("update financialyear_details set fyd_issubmitted=@p0, fyd_isdefault=@p1 where fyd_companyid=2 and fyd_tranyear=@p2",
                    y["fyd_issubmitted"], y["fyd_isdefault"], y["fyd_tranyear"]);
        }
        // Company 3 has no transaction year, which gives a different refusal.
        cart.Select("Product_Code='105'")[0]["CompanyID"] = "3";
        Order o = Place("1001", cart, remark);
        Assert.Equal("Transaction year not found for the company of 3", o.Plc.GeneralException.Message);
        Assert.Equal(WebCommon.orderStatusLevel.none, o.Status);
        Assert.Empty(Headers(remark).Rows);
    }

    [Fact]
    public void Save_rolls_back_a_failed_company_and_reopens_its_seqno_on_the_next_order()
    {
        string first = "RB " + Guid.NewGuid(), retry = "RB " + Guid.NewGuid();
        DataTable cart = Cart("[{\"C\":\"101\",\"Q\":1.0},{\"C\":\"105\",\"Q\":1.0}]");
        DataRow gloves = cart.Select("Product_Code='105'")[0];
        // 2,000,000,000 × 10,000,000 = 2 × 10^16, which needs 17 integer digits where
        // numeric(18,2) holds 16.
        gloves["Quantity"] = 2000000000m;
        gloves["Price"] = 10000000m; // the line amount overflows numeric(18,2): company 2's order fails as it completes
        Order o = Place("1001", cart, first);
        Assert.Null(o.Plc.GeneralException);
        Assert.NotNull(o.Plc.orderProcessException);
        Assert.Equal(WebCommon.orderStatusLevel.failed, o.Status);
        Assert.Equal(2, o.Company);
        // Company 1 saved and company 2 failed, so the cookie carries company 2's seqno with bill
        // 0 and company 1's success text.
        Assert.StartsWith(o.SeqNo + "~0~failed~Customer code 1001 Company name SPD saved successfuly.", o.Plc.placeOrderStatusCookie.Value);
        Assert.Equal("1", ((DataRow)Assert.Single(Headers(first).Rows))["soh_companyid"].ToString());
        // The rollback removed company 2's detail lines.
        Assert.Empty(Site.Db("select sod_sno from salesorder_detail where sod_companyid=2 and sod_tranyear='2026-2027' and sod_seqno=@p0", o.SeqNo).Rows);

        long failedSeqNo = o.SeqNo;
        try
        {
            // Had the rollback failed as well, the half-saved order would still be there: the next order must replace it.
            Site.Db("insert into salesorder_header (soh_seqno, soh_companyid, soh_tranyear, soh_customercode, soh_billmode) values (@p0, 2, '2026-2027', 1001, 1)", failedSeqNo);
            Site.Db("insert into salesorder_detail (sod_seqno, sod_companyid, sod_tranyear, sod_sno, sod_prod_code, sod_qty) values (@p0, 2, '2026-2027', 2, 106, 1)", failedSeqNo);
            // Passing o carries the failed seqno into the retry.
            Place("1001", Cart("[{\"C\":\"105\",\"Q\":1.0}]"), retry, order: o);
            Assert.Equal(WebCommon.orderStatusLevel.success, o.Status);
            DataRow h = (DataRow)Assert.Single(Headers(retry).Rows);
            // The retry reuses the failed seqno, and billmode 0 shows the leftover billmode 1
            // header was replaced.
            Assert.Equal(failedSeqNo, Convert.ToInt64(h["soh_seqno"]));
            Assert.Equal(o.BillNo, Convert.ToInt64(h["soh_billno"]));
            Assert.Equal(0, Convert.ToInt32(h["soh_billmode"]));
            Assert.Single(Site.Db("select sod_sno from salesorder_detail where sod_companyid=2 and sod_tranyear='2026-2027' and sod_seqno=@p0", failedSeqNo).Rows);
        }
        finally
        {
            // Removes only the rows the leftover inserts made, in case the retry did not replace
            // them.
            Site.Db("delete from salesorder_detail where sod_companyid=2 and sod_tranyear='2026-2027' and sod_seqno=@p0 and sod_prod_code=106", failedSeqNo);
            Site.Db("delete from salesorder_header where soh_companyid=2 and soh_tranyear='2026-2027' and soh_seqno=@p0 and soh_billmode=1", failedSeqNo);
        }
    }
}
