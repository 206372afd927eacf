/*
 * Drives the order web service end to end over HTTP. Each test passes anonymous-object arguments
 * through Site.Asmx, often with a cookie container from Site.Login that carries the login value
 * and a JSON cart of {C: code, Q: quantity} lines. It then checks the returned strings, the cart
 * cookie left behind, or the sales order rows written. Tests that change configuration rows read
 * the old value first and restore it in finally, so other tests keep seeing seed values. Delimited
 * results are split on the service's separator and compared by position.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// AutoCompleteService.asmx (jobs A1-A18) over HTTP as the page scripts call it, with the login and cart cookies;
// results checked against db/03_seed.sql or against what the call wrote.
public class AutoCompleteServiceTests
{
    static string[] Call(string method, object args, CookieContainer cookies = null)
    {
        // Turns the service result into a string array. Most methods return the markup or data
        // first and counts or totals after it. With null cookies the call carries no login or
        // cart.
        return Site.Asmx(method, args, cookies).ToObject<string[]>();
    }

    static decimal? Qty(JArray cart, string code)
    {
        // Finds the quantity of one code in a parsed cart. SingleOrDefault gives null when the
        // code is absent, which is how a dropped line is detected. It throws if the code appears
        // twice, so a duplicated cart line fails the test.
        return cart.Where(l => (string)l["C"] == code).Select(l => (decimal?)l["Q"]).SingleOrDefault();
    }

    // The site reads its settings (WebCommon's statics) when a page or MobileOrderProductSearch runs.
    static void SetSetting(string sql, params object[] values)
    {
        // The row is changed first; then a logged-in search forces the site to reload its cached
        // settings. The search text matches nothing, so the call only serves as that trigger.
        Site.Db(sql, values);
        // SetSetting is needed whenever a setting must take effect; a bare Site.Db update would
        // leave the site using the old cached value.
        Call("MobileOrderProductSearch", new { searchtext = "no such product" }, Site.Login("1001~C~True"));
    }

    [Fact]
    public void A1_GetAutoCompleteData_lists_matching_products_with_rate_stock_and_offer()
    {
        // Assert.Single requires exactly one matching product; its fields are split on 'φ'.
        string[] f = Assert.Single(Call("GetAutoCompleteData", new { username = "Paracetamol", userType = "C", customerCode = "1001", companyid = "1", mfrcode = "", showstockonly = "0" })).Split('φ');
        Assert.Equal(new[] { "101", "PCM500", "Paracetamol 500mg Tab", "10X10", "18.50", "25.00", "500.00", "MED..", "10+1", "5.00", "1" }, f.Take(11));
        // Field 11 is skipped; only fields 0 to 10 and 12 to 14 are compared.
        Assert.Equal(new[] { "SPD", "500", "Paracetamol" }, f.Skip(12).Take(3));
    }

    [Fact]
    public void A2_GetCustomerData_finds_customers_by_name_within_the_rep()
    {
        string[] f = Assert.Single(Call("GetCustomerData", new { username = "Green", custype = "", loginid = "", loginuseraccesscompany = "1,2" })).Split('|');
        Assert.Equal(new[] { "1002", "Green Cross Pharmacy", "9842000002", "Suresh Babu", "Anna Nagar-Chennai" }, f.Take(5));
        Assert.Equal("GC02", f[6]);
        // The same name search, now with a custype and loginid filter, returns nothing, so the
        // customer lies outside that filter.
        Assert.Empty(Call("GetCustomerData", new { username = "Green", custype = "RC", loginid = "11", loginuseraccesscompany = "1,2" }));
    }

    [Fact]
    public void A2_A5_searches_match_names_without_regard_to_case()
    {
        // Whole result arrays are compared, so case must change neither which rows come back nor
        // their order.
        Assert.Equal(Call("GetCustomerData", new { username = "Green", custype = "", loginid = "", loginuseraccesscompany = "1,2" }),
            Call("GetCustomerData", new { username = "green", custype = "", loginid = "", loginuseraccesscompany = "1,2" }));
        Assert.Equal(Call("GetProducts", new { keyword = "Syrup" }), Call("GetProducts", new { keyword = "syrup" }));
    }

    [Fact]
    public void A3_GetCustData_finds_the_customer_by_code()
    {
        Assert.StartsWith("1003|Lakshmi Medical Stores|", Assert.Single(Call("GetCustData", new { username = "1003" })));
    }

    [Fact]
    public void A4_GetCustomerInfo_gives_address_credit_and_rep()
    {
        string[] f = Assert.Single(Call("GetCustomerInfo", new { CusID = "1002", RepCode = "" })).Split('|');
        // Field 3 is not checked, and Skip(4) requires exactly two fields after it.
        Assert.Equal(new[] { "Anna Nagar</br>Chennai</br>9842000002</br>", "9842000002", "20000.00 / 15" }, f.Take(3));
        Assert.Equal(new[] { "Suresh Babu", "N/A" }, f.Skip(4));
        // A RepCode filter that excludes the customer yields an empty array rather than an error.
        Assert.Empty(Call("GetCustomerInfo", new { CusID = "1002", RepCode = "11" }));
    }

    [Fact]
    public void A5_GetProducts_gives_the_codes_of_matching_names()
    {
        Assert.Equal(new[] { "103" }, Call("GetProducts", new { keyword = "Syrup" }));
    }

    [Fact]
    public void A6_DynamicScrollingText_gives_the_current_active_messages()
    {
        // Each count picks one active message. Their order is not assumed, so the two titles are
        // sorted before comparing.
        string[] first = Call("DynamicScrollingText", new { count = 0 }), second = Call("DynamicScrollingText", new { count = 1 });
        Assert.Equal(new[] { "Paracetamol offer", "Welcome" }, new[] { first[0], second[0] }.OrderBy(t => t));
        // first[2] is checked against the number of active messages.
        Assert.Equal("2", first[2]);
        // The body is read from whichever call returned the "Welcome" title.
        Assert.Equal("Welcome to Sunrise web ordering. Orders placed before 6 PM are dispatched the same day.", first[0] == "Welcome" ? first[1] : second[1]);
    }

    [Fact]
    public void A7_StockListProduct_renders_the_stock_rows_and_their_status()
    {
        // active[1] is the row count. The regex pulls each td's trimmed inner text in column
        // order.
        string[] active = Call("StockListProduct", new { recordcount = 10, filterstring = "Cotton", stocktype = "0", status = "1" });
        Assert.Equal("1", active[1]);
        Assert.Equal(new[] { "1", "106", "Cotton Bandage 10cm", "SURGI", "18.00", "12.00", "SSG", "350.00", "Active" },
            Regex.Matches(active[0], "<td[^>]*>\\s*(.*?)\\s*</td>", RegexOptions.Singleline).Cast<Match>().Select(m => m.Groups[1].Value));
        // An inactive product is absent under status 1 and listed as "In Active" under status 0.
        Assert.Equal("0", Call("StockListProduct", new { recordcount = 10, filterstring = "ORS Sachet", stocktype = "0", status = "1" })[1]);
        Assert.Contains("In Active", Call("StockListProduct", new { recordcount = 10, filterstring = "ORS Sachet", stocktype = "0", status = "0" })[0]);
    }

    [Fact]
    public void A8_CookiesSave_merges_the_line_into_the_cart()
    {
        // cookiesvalues is the current cart array with the new line object appended directly after
        // it. Code 101 already holds Q 2, and the new line replaces it with 5 instead of adding to
        // 7, so the cart keeps two lines.
        string[] r = Call("CookiesSave", new { productcode = "101", qty = "5", customername = "", cookiesvalues = "[{\"C\":\"101\",\"Q\":2},{\"C\":\"106\",\"Q\":3}]{\"C\":\"101\",\"Q\":5}" });
        JArray cart = JArray.Parse(r[0]);
        Assert.Equal(2, cart.Count);
        Assert.Equal(5m, Qty(cart, "101"));
        Assert.Equal(3m, Qty(cart, "106"));
        // r[1] is the line count (2) and r[2] the total quantity: 5 + 3 = 8.
        Assert.Equal(new[] { "2", "8" }, r.Skip(1));
    }

    [Fact]
    public void CookiesSave_adds_a_new_code_drops_a_zero_quantity_and_ignores_an_empty_code()
    {
        string[] added = Call("CookiesSave", new { productcode = "102", qty = "4", customername = "", cookiesvalues = "[{\"C\":\"106\",\"Q\":3}]{\"C\":\"102\",\"Q\":4}" });
        Assert.Equal(4m, Qty(JArray.Parse(added[0]), "102"));
        // A new code is appended: two lines, and 3 + 4 = 7 in total.
        Assert.Equal(new[] { "2", "7" }, added.Skip(1));
        string[] dropped = Call("CookiesSave", new { productcode = "106", qty = "0", customername = "", cookiesvalues = "[{\"C\":\"106\",\"Q\":3},{\"C\":\"102\",\"Q\":4}]{\"C\":\"106\",\"Q\":0}" });
        Assert.Null(Qty(JArray.Parse(dropped[0]), "106"));
        // A zero quantity removes 106, leaving one line with a total of 4.
        Assert.Equal(new[] { "1", "4" }, dropped.Skip(1));
        // An empty product code leaves all three result slots null.
        Assert.Equal(new string[] { null, null, null }, Call("CookiesSave", new { productcode = "", qty = "1", customername = "", cookiesvalues = "[]" }));
    }

    [Fact]
    public void A9_MobileOrderProductSearch_renders_products_with_the_cart_quantity()
    {
        // The cart cookie holds Q 4 for code 101, which must show in the row's quantity span.
        string[] r = Call("MobileOrderProductSearch", new { searchtext = "Paracetamol" }, Site.Login("1001~C~True", "[{\"C\":\"101\",\"Q\":4}]"));
        Assert.Contains("Paracetamol 500mg Tab", r[0]);
        Assert.Contains("RATE : &#8377;&nbsp;18.50", r[0]);
        Assert.Contains("id=rowid0>4</span>", r[0]);
        // The mpshow click handler marks a row that can be ordered; the blocked rows in the next
        // test must lack it.
        Assert.Contains("onclick='mpshow(", r[0]);
        Assert.Equal("1", r[1]);
    }

    [Fact]
    public void MobileOrderProductSearch_blocks_items_expiring_within_the_allowed_days_and_without_stock()
    {
        string[] expiring = Call("MobileOrderProductSearch", new { searchtext = "Vitamin C" }, Site.Login("1001~C~True"));
        // A product expiring too soon gets an Expiryalert call in place of the order handler.
        Assert.Contains("Expiryalert(\"Vitamin C Chewable Tab expiry with in 21 days. Item allow only more than 30 days.\")", expiring[0]);
        Assert.DoesNotContain("mpshow(", expiring[0]);
        string[] nostock = Call("MobileOrderProductSearch", new { searchtext = "Cough Syrup" }, Site.Login("1001~C~True"));
        // A product without stock gets the zero-stock notice and no order handler.
        Assert.Contains("Zero Stock Access Denied Ordering.", nostock[0]);
        Assert.DoesNotContain("mpshow(", nostock[0]);
    }

    [Fact]
    public void A10_MobileOrderCookiesSave_adds_the_product_to_the_cart_cookie()
    {
        CookieContainer cookies = Site.Login("1001~C~True", "[{\"C\":\"101\",\"Q\":2}]");
        string products = JsonConvert.SerializeObject(new[] { new { Product_Code = "106", Product_Name = "Cotton Bandage 10cm", Quantity = 0m, Free = "", Offer = "",
            Price = 12.00m, MRP = 18.00m, Total = 0m, Tax = "5.00", CompanyID = "2", Stock = 350m, Prod_Expiry_Age = "1500", Cmp_Shortname = "SSG",
            Prod_Alternatecode = "BND10", Prod_Minbillqty = "1", Prod_Maxbillqty = "200", Boxpack = "1 ROLL", ConfigQty = "350.00", MFR = "SURGI" } });
        Site.Asmx("MobileOrderCookiesSave", new { products, Quantity = 3 }, cookies);
        JArray cart = Site.CartOf(cookies);
        Assert.Equal(2, cart.Count);
        Assert.Equal(2m, Qty(cart, "101"));
        Assert.Equal(3m, Qty(cart, "106"));
    }

    [Fact]
    public void A11_SaveOrderDetails_renders_the_cart_with_its_total()
    {
        string[] r = Call("SaveOrderDetails", null, Site.Login("1001~C~True", "[{\"C\":\"106\",\"Q\":3}]"));
        Assert.Contains("Cotton Bandage 10cm", r[0]);
        Assert.Contains("Orderdelete(106)", r[0]);
        // The total for 3 units of 106 at 12.00 with Tax 5.00 is 36.00 × 1.05 = 37.80. The second
        // value is the line count.
        Assert.Equal(new[] { "37.80", "1" }, r.Skip(1));
    }

    [Fact]
    public void A12_Orderdelete_removes_the_line_from_the_cart_cookie()
    {
        CookieContainer cookies = Site.Login("1001~C~True", "[{\"C\":\"101\",\"Q\":2},{\"C\":\"106\",\"Q\":3}]");
        Site.Asmx("Orderdelete", new { productcode = "101" }, cookies);
        // Assert.Single proves only the other line survives the delete.
        Assert.Equal("106", (string)Assert.Single(Site.CartOf(cookies))["C"]);
    }

    [Fact]
    public void A13_AlertMessageInformation_asks_to_complete_an_open_order()
    {
        // A non-empty cart at login produces the prompt to finish the order.
        Assert.Equal("Please Complete Your Order.", (string)Site.Asmx("AlertMessageInformation", new { alerttype = "loginalert", productcode = "" }, Site.Login("1001~C~True", "[{\"C\":\"106\",\"Q\":1}]")));
    }

    [Fact]
    public void AlertMessageInformation_limits_the_items_of_an_order()
    {
        string old = Site.Db("select conf_value from configuration where conf_name='WOmaxorderline'").Rows[0][0].ToString();
        Func<string, string, string, string> alert = (type, code, cart) =>
            (string)Site.Asmx("AlertMessageInformation", new { alerttype = type, productcode = code }, Site.Login("1001~C~True", cart));
        string two = "[{\"C\":\"101\",\"Q\":1},{\"C\":\"106\",\"Q\":1}]";
        try
        {
            SetSetting("update configuration set conf_value='2' where conf_name='WOmaxorderline'");
            // With the limit set to 2 and two lines already in the cart, a third distinct code
            // triggers the warning.
            Assert.Equal("Please Save. Maximum 2 items allowed for each order.", alert("maxitem", "102", two));
            // A code already in the cart adds no line, so no warning follows.
            Assert.Equal("", alert("maxitem", "101", two));
            // One line plus one new code stays within the limit of 2.
            Assert.Equal("", alert("maxitem", "102", "[{\"C\":\"101\",\"Q\":1}]"));
            // An empty cart gives no login alert.
            Assert.Equal("", alert("loginalert", "", "[]"));
        }
        finally
        {
            // The old value is restored through SetSetting so the site's cache also returns to it.
            SetSetting("update configuration set conf_value=@p0 where conf_name='WOmaxorderline'", old);
        }
    }

    // Order totals stay above 1000: the site keeps the customer-wise minimum (customer 1003's is 1000) of the last
    // Stockorder page it opened in a static.
    static DataTable Order(int company, string billno)
    {
        // Header and detail are joined on sequence number, company and transaction year, then
        // ordered by sod_sno so lines come back in entry order. The bill number is parsed as long,
        // so a response that is not numeric fails here with a FormatException.
        return Site.Db("select h.soh_customercode, h.soh_remarks, d.sod_prod_code, d.sod_qty from salesorder_header h join salesorder_detail d on d.sod_seqno=h.soh_seqno"
            + " and d.sod_companyid=h.soh_companyid and d.sod_tranyear=h.soh_tranyear where h.soh_companyid=@p0 and h.soh_billno=@p1 order by d.sod_sno", company, long.Parse(billno));
    }

    [Fact]
    public void A14_MobileOrderSave_places_the_cart_as_an_order()
    {
        // A random suffix makes the remark unique, so the saved row can be told apart from earlier
        // runs.
        string remark = "A14 " + Guid.NewGuid().ToString("N").Substring(0, 10);
        CookieContainer cookies = Site.Login("1001~C~True", "[{\"C\":\"105\",\"Q\":11}]");
        string[] r = Call("MobileOrderSave", new { remarks = remark }, cookies);
        Assert.Equal("success", r[1]);
        // The bill number follows the "Your Order Number is " prefix; the order is looked up under
        // company 2.
        DataRow line = Assert.Single(Order(2, r[0].Replace("Your Order Number is ", "")).Rows.Cast<DataRow>());
        // Columns are converted before comparing so the check does not depend on the database's
        // integer types.
        Assert.Equal(new object[] { 1001, remark, 105, 11m }, new object[] { Convert.ToInt32(line[0]), line[1], Convert.ToInt32(line[2]), line[3] });
        // A successful save empties the cart cookie.
        Assert.Equal("", Site.Cookie(cookies, Site.Cart));
    }

    [Fact]
    public void MobileOrderSave_splits_the_cart_by_the_item_count_setting()
    {
        string old = Site.Db("select wuc_value from wo_user_configuration where wuc_id=48").Rows[0][0].ToString();
        try
        {
            // Setting 48 caps the number of items per order at 2, so the three-line cart must
            // become two orders.
            SetSetting("update wo_user_configuration set wuc_value='2' where wuc_id=48");
            string[] r = Call("MobileOrderSave", new { remarks = "" }, Site.Login("1001~C~True", "[{\"C\":\"105\",\"Q\":11},{\"C\":\"106\",\"Q\":2},{\"C\":\"107\",\"Q\":120}]"));
            Assert.Equal("success", r[1]);
            // Several bill numbers come back comma-separated.
            string[] billnos = r[0].Replace("Your Order Number is ", "").Split(',');
            Assert.Equal(2, billnos.Length);
            // The cart comes in product-name order (106, 107, 105): the first two make the first order.
            Assert.Equal(new[] { 106, 107 }, Order(2, billnos[0]).Rows.Cast<DataRow>().Select(d => Convert.ToInt32(d["sod_prod_code"])).OrderBy(c => c));
            // The remaining product, 105, forms the second order on its own.
            Assert.Equal(105, Convert.ToInt32(Assert.Single(Order(2, billnos[1]).Rows.Cast<DataRow>())["sod_prod_code"]));
        }
        finally
        {
            SetSetting("update wo_user_configuration set wuc_value=@p0 where wuc_id=48", old);
        }
    }

    [Fact]
    public void A15_CookiesClear_empties_the_cart_cookie()
    {
        CookieContainer cookies = Site.Login("1001~C~True", "[{\"C\":\"106\",\"Q\":3}]");
        // The cart cookie must be empty after the clear returns "success".
        Assert.Equal("success", (string)Site.Asmx("CookiesClear", null, cookies));
        Assert.Equal("", Site.Cookie(cookies, Site.Cart));
    }

    [Fact]
    public void A16_GetCustomerInformation_describes_the_picked_customer()
    {
        CookieContainer cookies = Site.Login("12~R~True");
        // The picked-customer cookie holds the customer code and name joined by '~'.
        Site.SetCookie(cookies, "WOweborderCustomerInfo", "1003~Lakshmi Medical Stores");
        // The result is a JSON array that must hold exactly one object.
        JObject info = (JObject)Assert.Single(JArray.Parse((string)Site.Asmx("GetCustomerInformation", null, cookies)));
        Assert.Equal(new[] { "7 Temple Street", "Sunrise Surgicals", "T Nagar", "9842000003", "Suresh Babu", "Chennai", "600017" },
            new[] { "Address", "Company", "Area", "Mobile", "Executive", "Place", "Pincode" }.Select(k => (string)info[k]));
        Assert.True((bool)info["visible"]);
    }

    [Fact]
    public void A17_ScheduleForSave_warns_after_the_schedule_time()
    {
        string old = Site.Db("select wuc_value from wo_user_configuration where wuc_id=38").Rows[0][0].ToString();
        try
        {
            // This update goes through QueryExecuteObject with no SetSetting reload, and the call
            // below is anonymous. A schedule time of 00:00 means every call comes after it.
            QueryExecuteObject.ExecuteQuery("update wo_user_configuration set wuc_value='00:00' where wuc_id=38");
            Assert.Equal("Orders placed after 6 PM are processed on the next working day.", (string)Site.Asmx("ScheduleForSave", null));
            // 23:59:59 means the call comes before the schedule time, unless the test runs in that
            // last second.
            QueryExecuteObject.ExecuteQuery("update wo_user_configuration set wuc_value='23:59:59' where wuc_id=38");
            Assert.Equal("", (string)Site.Asmx("ScheduleForSave", null));
        }
        finally
        {
            // The original schedule time is restored even when an assertion fails.
            Site.Db("update wo_user_configuration set wuc_value=@p0 where wuc_id=38", old);
        }
    }

    [Fact]
    public void A18_MaintenanceService_gives_the_notice_only_in_maintenance()
    {
        // Over HTTP the site's own INI has maintenance off, so the notice is empty.
        Assert.Equal("", (string)Site.Asmx("MaintenanceService", null));
        // The site's INI has maintenance off; the tests' own copy of it is switched on for an in-process call.
        try
        {
            WebConfigINI.write(WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.Maintenance, "1");
            // This call is made in-process, so it reads the tests' INI, which was just switched
            // on.
            Assert.Equal("Scheduled maintenance~WebOrder is being updated. Please try again in a few minutes.", new AutoCompleteService().MaintenanceService());
        }
        finally
        {
            // Maintenance is reset to 0 so later in-process calls are unaffected.
            WebConfigINI.write(WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.Maintenance, "0");
        }
    }
}
