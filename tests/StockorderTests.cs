/*
 * Drives the stock order page over HTTP as a browser would, checking the customer panel, stock
 * list, cart totals and saved orders against fixed data. Each test opens the page with a login and
 * an optional cart cookie. It changes the cart through the same service call the quantity box
 * makes, then posts the page's own buttons. Type must run before a postback for the typed line to
 * reach the server. Text reads a label's rendered text back out of the returned HTML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

// Stockorder.aspx (jobs P1-P7) in a browser's place: the login cookie, the cart cookie as the page's quantity script
// writes it, and real postbacks of the page's own form.
public class StockorderTests
{
    /// <summary>
    /// The cart is handed to Site.Login unchanged, so tests choose between null and "" on purpose.
    /// </summary>
    static BrowserPage Open(string login, string cart = null)
    {
        return new BrowserPage("Stockorder.aspx", Site.Login(login, cart));
    }

    // What the quantity box's script does: CookiesSave with the cart and the typed line, its answer into the cookie.
    static void Type(BrowserPage page, string code, int qty)
    {
        // The line is appended as raw JSON text to whatever the cookie holds; only the service's
        // answer is stored in the cookie.
        string item = "{\"C\":\"" + code + "\",\"Q\":" + qty + "}";
        // A missing cookie counts as an empty cart, so the first typed line is sent alone.
        string cart = page.Cookie(Site.Cart) ?? "";
        Site.SetCookie(page.Cookies, Site.Cart, (string)Site.Asmx("CookiesSave", new { productcode = code, qty = qty.ToString(), customername = "", cookiesvalues = cart + item })[0]);
    }

    static string Text(string html, string id)
    {
        // Captures the text between the element's opening tag and the next '<'; a missing id
        // yields "" rather than an exception.
        return Regex.Match(html, "id=\"" + id + "\"[^>]*>([^<]*)<").Groups[1].Value;
    }

    [Fact]
    public void P1_the_page_opens_with_the_customer_the_stock_and_the_cart_cookie()
    {
        // The cookie already holds 7 of product 106, so the first render must show one line and
        // quantity 7.
        BrowserPage page = Open("1001~C~True", "[{\"C\":\"106\",\"Q\":7}]");
        Assert.Equal(new[] { "Sunrise Pharma Distributors", "Ravi Kumar", "4 North Street", "9842000001" },
            new[] { "lblcompany", "lblSalesMan", "lblAddress", "lblMobile" }.Select(id => Text(page.Html, id)));
        Assert.Contains("Surgical Gloves Medium", page.Html);
        Assert.DoesNotContain("ORS Sachet Orange", page.Html);
        Assert.Equal(new[] { "1", "7", "88.20" }, new[] { "lbltotalitems", "lblquantity", "lblamount" }.Select(id => Text(page.Html, id)));
        // The save button is rendered only when ordering is allowed; the locked-customer test
        // checks its absence.
        Assert.Contains("name=\"btnsave\"", page.Html);
    }

    [Fact]
    public void P1_a_customer_past_his_credit_days_is_locked_out()
    {
        BrowserPage page = Open("1002~C~True");
        Assert.Equal("18 Lake View Road", Text(page.Html, "lblAddress"));
        Assert.Equal("You Are Not Able To Place Orders, Your Credit Days Exceeded..!", Text(page.Html, "lblCustomerInfoMessage"));
        Assert.Equal("You Are Not Able To Place Orders, Your Credit Days Exceeded..!", Text(page.Html, "lblMessage"));
        Assert.DoesNotContain("name=\"btnsave\"", page.Html);
    }

    [Fact]
    public void P1_under_maintenance_the_page_sends_users_to_the_maintenance_notice()
    {
        string ini = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "WebOrder", "WebOrder.ini");
        string settings = File.ReadAllText(ini);
        try
        {
            // The switch only takes effect if the file holds exactly "WebMaintenance=0"; the
            // finally block writes the original text back so later tests see the site running.
            File.WriteAllText(ini, settings.Replace("WebMaintenance=0", "WebMaintenance=1"));
            Assert.Contains("<h2>Scheduled maintenance</h2>", Open("1001~C~True").Html);
        }
        finally
        {
            File.WriteAllText(ini, settings);
        }
    }

    [Fact]
    public void P2_getcustdetails_loads_the_picked_customer()
    {
        BrowserPage page = Open("11~R~True");
        // The customer box's script: GetCustomerData with the page's companies, the picked code into hfcustid.
        string access = Regex.Match(page.Html, "loginuseraccesscompany: '([^']*)'").Groups[1].Value;
        // Exactly one match is required; its "code|name" text is split so hfcustid gets the code
        // and the name box the name.
        string[] found = ((string)Assert.Single(Site.Asmx("GetCustomerData", new { username = "Lakshmi", custype = "", loginid = "", loginuseraccesscompany = access }))).Split('|');
        page.Post("btngetcustdetails", changes: new Dictionary<string, string> { { "hfcustid", found[0] }, { "txtcustomername", found[1] } });
        Assert.Equal(new[] { "Sunrise Surgicals", "Suresh Babu", "7 Temple Street", "T Nagar" },
            new[] { "lblcompany", "lblSalesMan", "lblAddress", "lblArea" }.Select(id => Text(page.Html, id)));
    }

    [Fact]
    public void P3_cart_saves_the_cart_to_the_cookie()
    {
        // Random.Next(2, 100) gives 2 to 99, so a cart left by an earlier run is unlikely to
        // satisfy the asserts by chance.
        int qty = new Random().Next(2, 100);
        BrowserPage page = Open("1001~C~True", "");
        Type(page, "106", qty);
        page.Post("btncart");
        JToken line = Assert.Single(Site.CartOf(page.Cookies));
        Assert.Equal("106", (string)line["C"]);
        Assert.Equal(qty, (int)line["Q"]);
        Assert.Equal(qty.ToString(), Text(page.Html, "lblquantity"));
    }

    [Fact]
    public void P4_delete_removes_the_line_from_the_cart()
    {
        BrowserPage page = Open("1001~C~True", "[{\"C\":\"101\",\"Q\":3},{\"C\":\"106\",\"Q\":4}]");
        // Takes the event target of the first __doPostBack after the cell holding 106, whether the
        // quote is plain or HTML-encoded; Singleline lets .*? cross row breaks.
        string link = Regex.Match(page.Html, "<td>106</td>.*?__doPostBack\\((?:'|&#39;)([^'&]+)", RegexOptions.Singleline).Groups[1].Value;
        page.Post(eventTarget: link);
        Assert.Equal("101", (string)Assert.Single(Site.CartOf(page.Cookies))["C"]);
        Assert.Equal("1", Text(page.Html, "lbltotalitems"));
    }

    [Fact]
    public void P5_view_shows_the_cart()
    {
        BrowserPage page = Open("1001~C~True", "");
        Type(page, "102", 6);
        page.Post("btnview");
        string view = Regex.Match(page.Html, "<table[^>]*id=\"gvvieworderitems\".*?</table>", RegexOptions.Singleline).Value;
        // The last cell matches 6 × 42.00 = 252.00 with 12% added, 282.24.
        Assert.Equal(new[] { "1", "Amoxicillin 250mg Cap", "6", "42.00", "282.24" },
            Regex.Matches(view, "<td>(.*?)</td>").Cast<Match>().Select(m => m.Groups[1].Value));
    }

    [Theory]
    [InlineData("1001~C~True", "")]
    [InlineData("11~R~True", "1001")]
    public void P6_save_places_the_order_for_the_customer_and_shows_its_number(string login, string picked)
    {
        int qty = new Random().Next(2, 100);
        BrowserPage page = Open(login, "");
        // The rep login must pick customer 1001 by posting hfcustid first; both cases must save
        // for 1001.
        if (picked != "")
            page.Post("btngetcustdetails", changes: new Dictionary<string, string> { { "hfcustid", picked } });
        Type(page, "101", qty);
        page.Post("btnsave");
        // A different message leaves the bill number empty, and long.Parse below then throws.
        string billno = Regex.Match(Text(page.Html, "lblsaveinfomessage"), "^Order placed successfully. Your Order Number is (\\d+).$").Groups[1].Value;
        DataRow line = Assert.Single(Site.Db("select h.soh_customercode, h.soh_visittype, d.sod_prod_code, d.sod_qty from salesorder_header h join salesorder_detail d"
            + " on d.sod_seqno=h.soh_seqno and d.sod_companyid=h.soh_companyid and d.sod_tranyear=h.soh_tranyear where h.soh_companyid=1 and h.soh_billno=@p0", long.Parse(billno)).Rows.Cast<DataRow>());
        Assert.Equal(new object[] { 1001, "W", 101, (decimal)qty }, new object[] { Convert.ToInt32(line[0]), line[1], Convert.ToInt32(line[2]), line[3] });
        // A successful save leaves the cart cookie empty.
        Assert.Equal("", page.Cookie(Site.Cart));
    }

    [Fact]
    public void P6_an_order_under_the_customers_minimum_amount_shows_the_minimum()
    {
        BrowserPage page = Open("1003~C~True", "");
        Type(page, "106", 2);
        page.Post("btnsave");
        Assert.Equal("Minimum OrderValue Rs.1000 Is Required..!", Text(page.Html, "lblMessage"));
        Assert.Equal("", Text(page.Html, "lblsaveinfomessage"));
    }

    [Fact]
    public void P7_clear_empties_the_cart_cookie()
    {
        BrowserPage page = Open("1001~C~True", "[{\"C\":\"101\",\"Q\":3}]");
        // Clearing empties the cookie but still renders the stock grid.
        page.Post("btndelete");
        Assert.Equal("", page.Cookie(Site.Cart));
        Assert.Contains("id=\"gvstockorder\"", page.Html);
    }
}
