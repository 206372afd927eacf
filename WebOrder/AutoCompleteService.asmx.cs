/*
 * Serves script-callable web methods for the order pages: product and customer lookups that return
 * delimited strings or ready-made HTML table rows, and a shopping cart kept in a browser cookie.
 * Lookups build SQL text, run it through QueryExecuteObject.dataTable or a SqlCommand, and flatten
 * each row into a string. Cart methods first call SessionValueSetting.SetSessionValue and make
 * sure cookiesNameSetting has a cookie name, then read the cart cookie into a DataTable with
 * WebPlaceOrder.getProductListFromCookies. They change that table and write it back with
 * WebPlaceOrder.CookiesSave onto the response cookies. MobileOrderSave turns the same cart into
 * saved orders, either whole or split.
 */
using System.Web.Script.Serialization;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.Script.Services;
using System.Data.SqlClient;
using System.Data;
using System.Text;
using System;
using GarreDor.Common;
using Newtonsoft.Json;
using WM = System.Web.UI.WebControls;

/// <summary>
/// Summary description for AutoCompleteService
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class AutoCompleteService : System.Web.Services.WebService
{
    /// <summary>
    /// LINQ to SQL context created per service instance; GetCustomerInfo and GetCustomerInformation
    /// use it only to read single values from the configurations table by Conf_name.
    /// </summary>
    private dbDataContext db = new dbDataContext();

    public AutoCompleteService ()
    {
    }

    /// <summary>
    /// Doubles every single quote so the text can be placed between quotes in SQL built by string
    /// concatenation, for example O'Neil becomes O''Neil. A null value is returned as null.
    /// </summary>
    private static string SqlText (string value)
    {
        return value == null ? value : value.Replace ("'", "''");
    }

    /// <summary>
    /// Returns the text of a parsed long, or "0" when parsing fails, so only digits reach the SQL
    /// string. For example "42" gives "42", "12abc" gives "0", and null gives "0"; long.TryParse
    /// also accepts surrounding spaces, so " 7 " gives "7".
    /// </summary>
    private static string SqlNumber (string value)
    {
        long number;
        return long.TryParse (value, out number) ? number.ToString () : "0";
    }

    /// <summary>
    /// Runs usp_web_product_list for the customer and search text (capped at 200 rows) and returns
    /// one string per product with 17 fields joined by the φ character. Callers split on φ, so the
    /// field order in the format string below is the contract. A customerCode that does not parse
    /// leaves custcode at 0.
    /// </summary>
    [WebMethod]
    public string[] GetAutoCompleteData (string username, string userType, string customerCode, string companyid, string mfrcode, string showstockonly)
    {
        List<string> products = new List<string> ();

        long custcode = 0;
        long.TryParse (customerCode, out custcode);

        string fetchdataexecstring = "usp_web_product_list " + SqlNumber (showstockonly) + "," + custcode + ",'" + SqlText (username) + "', 0,200,'',1,-1";

        DataTable dtprdt = QueryExecuteObject.dataTable (fetchdataexecstring);
        foreach (DataRow dr in dtprdt.Rows) {
            // Shortens four-decimal quantities for display, so "12.0000" becomes "12.00"; text
            // values are left as they are.
            string stockAvailable = dr ["config_qty"].ToString ().Replace (".0000", ".00");
            string prodshortname = dr ["prod_mfrshortname"].ToString ();
            // An empty alternate code is shown as "-" so the delimited field is never blank.
            string altcode = dr ["prod_alternatecode"].ToString ().Length == 0 ? "-" : dr ["prod_alternatecode"].ToString ();
            // Names longer than four characters keep three characters plus "..", so "ABCDE"
            // becomes "ABC.." while a four-character name stays whole.
            string mfrname = prodshortname.Length > 4 ? prodshortname.Substring (0, 3) + ".." : prodshortname;
            // Codes longer than eight characters keep six plus "..", so "ABCDEFGHI" becomes
            // "ABCDEF..".
            string alcode = altcode.Length > 8 ? altcode.Substring (0, 6) + ".." : altcode;
            string pack = dr ["prod_boxpack"].ToString ().Length == 0 ? "-" : dr ["prod_boxpack"].ToString ();

            // Rates, MRP and tax are rounded to two places with Math.Round on decimal, which
            // rounds halves to even, so 2.345 becomes 2.34. Qty is converted to an int, so a
            // non-integral value stored as text would throw.
            products.Add (String.Format ("{0}φ{1}φ{2}φ{3}φ{4}φ{5}φ{6}φ{7}φ{8}φ{9}φ{10}φ{11}φ{12}φ{13}φ{14}φ{15}φ{16}", dr ["Prod_Code"].ToString (), alcode, dr ["Prod_Name"].ToString (), pack, Math.Round (Convert.ToDecimal (dr ["Prod_Recent_SalRate"].ToString ()), 2).ToString (), Math.Round (Convert.ToDecimal (dr ["Prod_Recent_MRP"]), 2).ToString (), stockAvailable, mfrname, dr ["Offer"].ToString (), Math.Round (Convert.ToDecimal (dr ["tax"].ToString ()), 2), dr ["prod_companyid"].ToString (), dr ["prod_expiry_age"].ToString (), dr ["cmp_shortname"].ToString (), Convert.ToInt32 (dr ["Qty"]).ToString (), dr ["Prod_drugname"].ToString (), dr ["prod_minbillqty"].ToString (), dr ["prod_maxbillqty"].ToString ()));
        }

        return products.ToArray ();
    }

    /// <summary>
    /// Searches active customers by prefix on customer code, rep name, customer name or alternate
    /// code and returns one pipe-separated string per match. The company filter always includes
    /// company 0. When custype is "RC", results are limited to customers whose rep code equals
    /// loginid.
    /// </summary>
    [WebMethod]
    public string[] GetCustomerData (string username, string custype = "", string loginid = "", string loginuseraccesscompany = "")
    {
        List<string> customers = new List<string> ();
        string qryfilter = "";
        // Only the exact value "RC" narrows the search; any other custype, including the default
        // empty string, returns customers of every rep.
        if (custype == "RC") {
            qryfilter = " and Cus_RepCode='" + SqlText (loginid) + "'";
        }

        // A blank mobile number comes back as 'O'. Address and place are trimmed and joined with a
        // hyphen into one column.
        string strqry = "Select Cus_Code, Cus_Name,Cus_Alternatecode, case when ltrim(rtrim(Cus_Mobile))='' then 'O' else cus_mobile end as cus_mobile,"
                          + " Cus_outstand_amount, Cus_RepCode, Rep_name, (ltrim(rtrim(Cus_Address)) + '-' + ltrim(rtrim(Cus_Place))) as Cus_Address,"
                          + " cus_mfrcode, r.rep_accesscompany, r.rep_code from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode where cus_activemode = 1"
                          + " and cus_companyid in (select data from dbo.ufn_string_split('0" + (loginuseraccesscompany.Trim ().Length > 0 ? "," + SqlText (loginuseraccesscompany) : "") + "',','))"
                          + " and (cus_code like ('" + SqlText (username) + "%') or rep_name like ('" + SqlText (username) + "%')"
                          + " or cus_name like('" + SqlText (username) + "%') or Cus_Alternatecode like ('" + SqlText (username) + "%'))" + qryfilter;

        DataTable dt = QueryExecuteObject.dataTable (strqry);
        foreach (DataRow dr in dt.Rows) {
            // The outstanding amount is formatted with "00.00", which pads to two integer digits:
            // 5.5 becomes "05.50".
            customers.Add (string.Format ("{0}|{1}|{2}|{3}|{4}|{5}|{6}", dr ["Cus_Code"], dr ["Cus_Name"], dr ["Cus_Mobile"], dr ["Rep_name"], dr ["Cus_Address"], Convert.ToDecimal (dr ["Cus_outstand_amount"]).ToString ("00.00"), dr ["Cus_Alternatecode"].ToString ()));
        }

        return customers.ToArray ();
    }

    /// <summary>
    /// Looks up customers whose code equals username, passed as a SQL parameter, and returns code,
    /// name and outstanding amount joined by pipes. The inner join means a customer without a
    /// matching rep row is not returned.
    /// </summary>
    [WebMethod]
    public string[] GetCustData (string username)
    {
        List<string> customers = new List<string> ();

        // Both the connection and the command are disposed by the using blocks, including when the
        // return inside them is reached.
        using (var conn = new System.Data.SqlClient.SqlConnection (WebConfigINI.DatabaseConnetion (WebConfigINI.SectionName.WebOrderConnection))) {
            using (var cmd = new SqlCommand ("Select Cus_Code, Cus_Name, Cus_Mobile,Cus_outstand_amount,Cus_RepCode from Customer_Master inner join rep_master R on R.rep_code=Cus_repcode  where Cus_Code = ''+@SearchText+''", conn)) {
                conn.Open ();
                cmd.Parameters.AddWithValue ("@SearchText", username);
                using (var reader = cmd.ExecuteReader ()) {
                    while (reader.Read ()) {
                        customers.Add (string.Format ("{0}|{1}|{2}", reader ["Cus_Code"], reader ["Cus_Name"], reader ["Cus_outstand_amount"]));
                    }
                }

                return customers.ToArray ();
            }
        }
    }

    /// <summary>
    /// Calls getCustomerMasterData_WO for one customer and returns, per result row, address HTML,
    /// mobile, credit limit/days, outstanding amount/bill count, rep name and a fixed "N/A", joined
    /// by pipes. CusID must be an integer string or Convert.ToInt32 throws.
    /// </summary>
    [WebMethod]
    public string[] GetCustomerInfo (string CusID, string RepCode)
    {
        // A null or blank rep code is treated as 0 before it is converted to an int parameter; any
        // other non-numeric value throws.
        if (RepCode == null)
            RepCode = "0";
        if (RepCode.Trim ().Equals (""))
            RepCode = "0";

        List<string> customers = new List<string> ();

        // The company id comes from the configurations row named WOCompanyid; if that row is
        // missing, the parameter value is null.
        string companyid = db.configurations.Where (a => a.Conf_name == "WOCompanyid").Select (a => a.conf_value).FirstOrDefault ();
        using (var con = new SqlConnection (WebConfigINI.DatabaseConnetion (WebConfigINI.SectionName.WebOrderConnection))) {
            string Cus_outstand_amount = "";
            string Cus_outstand_bill_count = "";

            SqlCommand cmd = new SqlCommand ("getCustomerMasterData_WO", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add (new SqlParameter ("@CustId", Convert.ToInt32 (CusID)));
            cmd.Parameters.Add (new SqlParameter ("@Companyid", companyid));
            cmd.Parameters.Add (new SqlParameter ("@RepCode", Convert.ToInt32 (RepCode)));
            // Timestamp and record-count parameters are both passed as zero.
            cmd.Parameters.Add (new SqlParameter ("@custtimestamp", Convert.ToInt64 ("0")));
            cmd.Parameters.Add (new SqlParameter ("@getmaxtoprecordcount", Convert.ToInt64 ("0")));
            if (con.State != ConnectionState.Open)
                con.Open ();
            using (SqlDataReader reader = cmd.ExecuteReader ()) {
                while (reader.Read ()) {
                    // Each non-empty part of address, place and mobile is followed by a line-break
                    // tag, so the first field is HTML that the page renders directly.
                    string address = "";

                    if (reader ["cus_address"].ToString () != "") {
                        address = address + reader ["cus_address"].ToString () + "</br>";
                    }
                    if (reader ["cus_place"].ToString () != "") {
                        address = address + reader ["cus_place"].ToString () + "</br>";
                    }
                    if (reader ["cus_mobile"].ToString () != "") {
                        address = address + reader ["cus_mobile"].ToString () + "</br>";
                    }
                    Cus_outstand_amount = reader ["Cus_outstand_amount"].ToString ();
                    Cus_outstand_bill_count = reader ["Cus_outstand_bill_count"].ToString ();
                    // Credit limit and days are rounded to two places and shown as "limit / days";
                    // outstanding amount is rounded and paired with the bill count as "amount /
                    // count".
                    customers.Add (string.Format ("{0}|{1}|{2}|{3}|{4}|{5}",
                    address, reader ["cus_mobile"].ToString (),
                    Math.Round (Convert.ToDecimal (reader ["Cus_CrLimit"]), 2).ToString () + " / " + Math.Round (Convert.ToDecimal (reader ["Cus_CrDays"]), 2).ToString (),
                    Math.Round (Convert.ToDecimal (Cus_outstand_amount), 2).ToString () + " / " + Cus_outstand_bill_count, reader ["rep_name"].ToString (),
                    "N/A"
                    ));
                }

                if (con.State != ConnectionState.Closed)
                    con.Close ();
                return customers.ToArray ();
            }
        }
    }

    /// <summary>
    /// Returns the codes (first column only) of products whose name contains the keyword anywhere.
    /// A null keyword becomes an empty string, which turns the pattern into '%%' and matches every
    /// product.
    /// </summary>
    [WebMethod]
    public string[] GetProducts (string keyword)
    {
        List<string> products = new List<string> ();
        string selectStatement = "select Prod_Code, Prod_Name from Product_Master where Prod_Name LIKE '%' + @keyword + '%'";

        using (var conn = new SqlConnection (WebConfigINI.DatabaseConnetion (WebConfigINI.SectionName.WebOrderConnection))) {
            using (var cmd = new SqlCommand (selectStatement, conn)) {
                cmd.Parameters.AddWithValue ("@keyword", keyword ?? string.Empty);

                conn.Open ();
                // The reader is not in a using block; it is released when the connection is
                // disposed at the end of the outer using.
                var reader = cmd.ExecuteReader ();
                while (reader.Read ()) {
                    products.Add (reader.GetValue (0).ToString ());
                }
            }
        }

        return products.ToArray ();
    }

    /// <summary>
    /// Returns title, message and total count of active scroll messages whose end date is today or
    /// later. The caller's counter picks the row by modulo, so increasing counts cycle through the
    /// messages: with 3 rows, count 7 selects row 1.
    /// </summary>
    [WebMethod]
    public string[] DynamicScrollingText (int count)
    {
        // When no message qualifies, all three slots stay null.
        string[] strDynamicCrawl = new string [3];
        string query = @"Select wss_title,wss_message from web_scroll_setting where wss_to_Date>='" + DateTime.Now.ToString ("yyyy/MM/dd") + "' and wss_active=1";
        DataTable dt = QueryExecuteObject.dataTable (query);

        if (dt.Rows.Count > 0) {
            strDynamicCrawl [0] = dt.Rows [count % dt.Rows.Count] ["wss_title"].ToString ();
            strDynamicCrawl [1] = dt.Rows [count % dt.Rows.Count] ["wss_message"].ToString ();
            strDynamicCrawl [2] = dt.Rows.Count.ToString ();
        }
        return strDynamicCrawl;
    }

    /// <summary>
    /// Renders a stock list as HTML table rows and returns the rows in slot 0 and the row count in
    /// slot 1. Each row begins with a serial-number cell, then one cell per entry of colvaluearry.
    /// The style, class and format arrays are parallel to colvaluearry by index, so a column added
    /// to one array must be added at the same position in all four.
    /// </summary>
    [WebMethod]
    public string[] StockListProduct (int recordcount, string filterstring, string stocktype, string status)
    {
        string[] StockList = new string[2];
        string[] colvaluearry = { "prod_code", "prod_name", "prod_mfrshortname", "prod_recent_mrp", "Prod_Recent_SalRate", "cmp_shortname", "qty", "PStatus" };
        string[] colstylearry = { "style='width:8%'", "style='width:39%'", "style='width:8%'", "style='width:8%'", "style='width:8%'", "style='width:8%'", "style='width:8%'", "style='width:8%'" };
        string[] colcssarry = { "class='center bluecolor'", "", "class='center'", "class='right blackcolor'", "class='right blackcolor'", "class='center'", "class='right bluecolor'", "" };
        // Format codes: "D" parses the value as a decimal and rounds to two places, "S" maps the
        // status to Active/In Active, and an empty code prints the value as is.
        string[] formatarry = { "", "", "", "D", "D", "", "D", "S" };

        StringBuilder sb = new StringBuilder();
        // stocktype and status go through SqlNumber, so non-numeric input becomes 0, and the
        // filter text has its quotes doubled. recordcount is the row cap given to the procedure.
        var execquery = "exec usp_web_product_list " + SqlNumber(stocktype) + ",0,'" + SqlText(filterstring) + "','1'," + recordcount + ",'',"+ SqlNumber(status)+",-1";
        DataTable dtresult = QueryExecuteObject.dataTable(execquery);
        DataView dv = new DataView(dtresult);
        // Keeps only the listed columns, in that order. A name missing from the procedure result
        // makes ToTable throw.
        DataTable dtselected = dv.ToTable("Selected", false, colvaluearry);
        int i = 0;
        foreach (DataRow dr in dtselected.Rows)
        {
            i++;
            sb.AppendLine("<tr>");
            sb.AppendLine("<td class='center' style='width:5%'>" + i + "</td>");
            int counter = 0;
            foreach (string column in colvaluearry)
            {
                string format = formatarry[counter];
                string columnvalue = string.Empty;
                if (format.Equals("D"))
                {
                    // decimal.Parse throws on an empty or non-numeric value, which fails the whole
                    // call. Values such as 12.3456 are shown as 12.35.
                    decimal amount = Math.Round(decimal.Parse(dr[column].ToString()), 2);
                    columnvalue = amount.ToString();
                }
                else if (format.Equals("S"))
                {
                    // A status of exactly "0" is shown in red as In Active; every other value,
                    // including an empty one, is shown in green as Active. The class slot is
                    // overwritten on every row, so the last assignment is what gets written.
                    if (dr[column].ToString().Equals("0"))
                    {
                        colcssarry[counter] = "class='center redcolor'";
                        columnvalue = "In Active";
                    }
                    else
                    {
                        colcssarry[counter] = "class='center greencolor'";
                        columnvalue = "Active";
                    }
                }
                else
                {
                    columnvalue = dr[column].ToString();
                }
                sb.AppendLine("<td " + colcssarry[counter] + " " + colstylearry[counter] + ">");

                sb.AppendLine(columnvalue);

                sb.AppendLine("</td>");
                counter++;
            }
            sb.AppendLine("</tr>");
        }
        StockList[0] = sb.ToString();
        StockList[1]= i.ToString();
        return StockList;
    }

    /// <summary>
    /// Takes the cart as loose JSON text, makes it into one JSON array, and when the product code
    /// appears more than once collapses those entries into a single entry with the new quantity.
    /// Returns the cart JSON, the number of entries, and the summed quantity. An empty product code
    /// returns an array of three nulls.
    /// </summary>
    [WebMethod]
    public string[] CookiesSave (string productcode, string qty, string customername, string cookiesvalues)
    {
        string[] returntag = new string[3];
        if (productcode.Length > 0)
        {
            try
            {
                // Removes all square brackets and puts commas between back-to-back objects, so
                // "[{..}][{..}]" and "{..}{..}" both become "{..},{..}".
                cookiesvalues = cookiesvalues.Replace("[", "").Replace("]", "");
                cookiesvalues = cookiesvalues.Replace("}{", "},{");
                // Brackets were removed above, so this condition always holds and the text is
                // always wrapped as a single array.
                if (!cookiesvalues.Contains("["))
                {
                    cookiesvalues = "[" + cookiesvalues + "]";
                }
                DataTable dtjsondata = WebCommon.jsonToDataTable(cookiesvalues);
                DataRow[] foundRows;
                foundRows = dtjsondata.Select("C='" + productcode + "'");
                // Only duplicated codes are rewritten; with zero or one match the table passes
                // through unchanged.
                if (foundRows.Length > 1)
                {
                    foreach (DataRow dr in foundRows)
                    {
                        dtjsondata.Rows.Remove(dr);
                        dtjsondata.AcceptChanges();
                    }

                    decimal quantity = 0;
                    decimal.TryParse(qty, out quantity);
                    // A quantity that does not parse, or is zero or less, leaves the product
                    // removed instead of re-adding it. The stored Q is the original qty text, not
                    // the parsed number.
                    if (quantity > 0)
                    {
                        DataRow dr = dtjsondata.NewRow();
                        dr["C"] = productcode;
                        dr["Q"] = qty;
                        dtjsondata.Rows.Add(dr);
                        dtjsondata.AcceptChanges();
                    }
                }
                dtjsondata.AcceptChanges();
                returntag[0] = JsonConvert.SerializeObject(dtjsondata);
                returntag[1] = dtjsondata.Rows.Count.ToString();
                // Every Q must convert to a whole int; a value like "2.5" throws, is logged, and
                // is rethrown to the caller.
                int totqty = dtjsondata.AsEnumerable().Sum(x => Convert.ToInt32(x["Q"]));
                returntag[2] = totqty.ToString();
            }
            catch (Exception ex)
            {
                Log.writeLog(ex);
                throw;
            }
        }
        return returntag;
    }

    /// <summary>
    /// Builds a warning text when expiry blocking is on, meaning AllowExpiryDaysSA is above zero
    /// and WODontAllowdExpiryItem is 1, and the product expires within that many days. With a limit
    /// of 90, an item with 60 days gets a message and one with 120 days gets an empty string.
    /// Errors are logged and yield an empty string.
    /// </summary>
    public string ExpiryAlert(int expdays, string productname)
    {
        string alertstring = string.Empty;
        try
        {
            if (WebCommon.AllowExpiryDaysSA > 0 && WebCommon.WODontAllowdExpiryItem.Equals(1))
            {
                if (expdays <= WebCommon.AllowExpiryDaysSA)
                {
                    alertstring = productname + " expiry with in " + expdays + " days. Item allow only more than " + WebCommon.AllowExpiryDaysSA + " days.";
                }
            }
        }
        catch (Exception tm)
        {
            Log.writeLog(tm);
        }
        return alertstring;
    }

    /// <summary>
    /// Searches up to 50 products for the session user and renders each as a clickable HTML card of
    /// table rows for the mobile order page. Slot 0 holds the HTML, slot 1 the totalrecord value,
    /// and slot 2 the incrementalcount value, both taken from the last row and defaulting to "0".
    /// Quantities already in the cart cookie are shown on the matching cards.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string[] MobileOrderProductSearch (string searchtext)
    {
        string[] productsearch = new string[3];
        string recordcount = String.Empty;
        try {
            // Session values and configuration flags must be loaded before they are read below,
            // because the query and the zero-stock, price and expiry rules all depend on them.
            SessionValueSetting.SetSessionValue ();
            StringBuilder sb = new StringBuilder ();
            WebCommon.setConfigVariable ();
            var execquery = "usp_web_product_list " + WebCommon.WOCProductLOVShowStockItemOnly_14 + "," + SessionValueSetting.objuserid + ",'" + SqlText (searchtext.Trim ()) + "', 0,50,'',1,-1";
            DataTable dt = QueryExecuteObject.dataTable (execquery);
            string increment = string.Empty;
            DataTable dtdtl = new DataTable();
            HttpCookie aCookie = null;
            if (cookiesNameSetting.cookieName == "")
            {
                cookiesNameSetting.setCookieTag();
            }
            aCookie = HttpContext.Current.Request.Cookies[cookiesNameSetting.cookieName];
            HttpCookie custCookie = null;
            // Treats a missing cookie, an empty value, "[]" or the literal "null" as an empty
            // cart.
            if (aCookie != null && aCookie.Value != "[]" && aCookie.Value != "" && !String.IsNullOrEmpty(aCookie.Value) && aCookie.Value != "null")
            {
                DataTable dtcookieitems = WebCommon.jsonToDataTable(aCookie.Value);
                List<string> prodcode = dtcookieitems.AsEnumerable()
                                  .Select(r => r.Field<string>("C"))
                                  .ToList();

                string delimitedString = string.Join(",", prodcode);
                DataRow[] foundRows;
                // Product codes are joined with commas and no quotes, so this IN filter matches
                // only when the codes are numeric.
                foundRows = dt.Select("prod_code in(" + delimitedString + ")");
                if (foundRows.Length > 0)
                {
                    // The full cart table is loaded only when at least one search result is
                    // already in the cart; otherwise dtdtl stays empty and every card shows
                    // quantity 0.
                    dtdtl = new WebPlaceOrder().getProductListFromCookies(SessionValueSetting.objutype, SessionValueSetting.objuserid, SessionValueSetting.accesscompanyid, ref aCookie, ref custCookie);
                }
            }
            if (dt.Rows.Count > 0)
            {
                string bgcolor = "border-style:hidden !important;";
                string colorborder = "border-style:1px solid !important;border-color:#0d6efd;";
                string padding = "padding:2px !important;";
                int rowand = 0;
                foreach (DataRow dr in dt.Rows)
                {

                    // A one-element list is serialized so the click handler always receives an
                    // array holding this product's details.
                    List<MobileProductDetails> productdetails = new List<MobileProductDetails>();

                    MobileProductDetails mp = new MobileProductDetails();
                    mp.Product_Code = dr["prod_code"].ToString();
                    // Single quotes in text fields become backticks because the JSON is placed
                    // inside a single-quoted onclick attribute.
                    mp.Product_Name = dr["prod_name"].ToString().Replace("'", "`");
                    mp.Quantity = 0;
                    mp.Free = "";
                    mp.Offer = dr["offer"].ToString();
                    mp.Price = Math.Round(Convert.ToDecimal(dr["Prod_Recent_SalRate"]), 2);
                    mp.MRP = Math.Round(Convert.ToDecimal(dr["Prod_Recent_MRP"]), 2);
                    mp.Total = 0;
                    mp.Tax = dr["tax"].ToString();
                    mp.CompanyID = dr["prod_companyid"].ToString();
                    mp.Stock = Math.Round(Convert.ToDecimal(dr["qty"].ToString()), 2);
                    mp.Prod_Expiry_Age = dr["prod_expiry_age"].ToString();
                    mp.Cmp_Shortname = dr["cmp_shortname"].ToString();
                    mp.Prod_Alternatecode = dr["prod_alternatecode"].ToString();
                    mp.Prod_Minbillqty = dr["prod_minbillqty"].ToString();
                    mp.Prod_Maxbillqty = dr["prod_maxbillqty"].ToString();
                    mp.Boxpack = dr["prod_pack"].ToString().Replace("'", "`");
                    mp.MFR = dr["prod_mfrshortname"].ToString();

                    productdetails.Add(mp);
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    var jsonOutput = js.Serialize(productdetails);

                    string pageaction = "PE";

                    string incrementcount = "0";
                    if (dtdtl.Rows.Count > 0)
                    {
                        DataRow[] foundRows;
                        foundRows = dtdtl.Select("Product_Code='" + mp.Product_Code + "'");
                        incrementcount = (foundRows.Length > 0) ? foundRows[0]["Quantity"].ToString() : "0";
                    }

                    // When price display is turned off, the rate is shown as 0.00.
                    string prices = (!WebCommon.WOLOVPriceStatus) ? "0.00" : mp.Price.ToString("#0.00");
                    string confqty = (dr["config_qty"].ToString().Replace(".0000", ".00"));
                    if (confqty.Equals("In Stock"))
                    {
                        confqty = "<span style='color:green !important;'>" + confqty + "</span>";
                    }
                    else if (confqty.Equals("No Stock"))
                    {
                        confqty = "<span style='color:red !important;'>" + confqty + "</span>";
                    }
                    // Click rule: with WODonotAllowZeroStock "1", only products with stock above
                    // zero open the quantity dialog and the rest trigger the zero-stock alert.
                    // With "0", every product opens the dialog. Any other value always gives the
                    // alert.
                    string onclickrow = ((WebCommon.WODonotAllowZeroStock.ToString() == "1" && mp.Stock > 0 )? " onclick='mpshow(" + jsonOutput + "," + incrementcount + ",\"" + pageaction + "\"," + rowand + ");'" : (WebCommon.WODonotAllowZeroStock.ToString() == "0" ? " onclick='mpshow(" + jsonOutput + "," + incrementcount + ",\"" + pageaction + "\"," + rowand + ");'" : ("onclick=alertmsg('zerostock');")));
                    string expiry = ExpiryAlert(int.Parse(mp.Prod_Expiry_Age), mp.Product_Name);
                    // An expiry warning takes the place of either click action, so a product near
                    // expiry cannot be opened even when it is in stock.
                    onclickrow = (expiry.Length > 0) ? " onclick='Expiryalert(\""+expiry+"\");'" : onclickrow;
                    // The first card has hidden borders and later cards get a blue border. The row
                    // id is the card's position, which the client passes back through mpshow.
                    sb.AppendLine("<tr id="+rowand+" style='" + ((rowand == 0) ? bgcolor : colorborder) + "' " + onclickrow+">");
                    sb.AppendLine("<td style='" + padding + " color:#0d6efd !important;font-size:11pt !important;' colspan='3'>" + dr["prod_name"].ToString() + "</td>");
                    sb.AppendLine("</tr>");
                    sb.AppendLine("<tr style='"+bgcolor+"' "+onclickrow+">");
                    sb.AppendLine("<td style='" + padding + "'>MFR : " + dr["prod_mfrshortname"].ToString() + "</td>");
                    sb.AppendLine("<td style='" + padding + "'>RATE : &#8377;&nbsp;" + prices + "</td>");
                    sb.AppendLine("<td style='" + padding + ";text-align:center;color:blue;'>MRP : &#8377;&nbsp;" + Convert.ToDecimal(dr["Prod_Recent_MRP"]).ToString("#0.00") + "</td>");
                    sb.AppendLine("</tr>");
                    // The quantity badge is hidden when the product is not in the cart and shown
                    // in green otherwise.
                    string displaystyle = (int.Parse(incrementcount) == 0) ? "display:none;" : "display:block;background-color:green;color:white;font-weight:bold;text-align:center;";
                    sb.AppendLine("<tr style='"+ (onclickrow.Contains("zerostock")?bgcolor:colorborder) +"' "+onclickrow+">");
                    sb.AppendLine("<td style='" + padding + "color:green;'>STOCK : "+confqty+"</td>");
                    sb.AppendLine("<td style='" + padding + "color:green;'>OFFER : "+ dr["Offer"].ToString() + "</td>");
                    string rowid = "rowid" + rowand;
                    sb.AppendLine("<td style='" + padding + "'><span style='" + displaystyle + "' id="+rowid+">"+incrementcount+ "</span></td>");
                    sb.AppendLine("</tr>");

                    // Zero-stock blocked products get an extra red notice row under the card.
                    if (onclickrow.Contains("zerostock"))
                    {
                        sb.AppendLine("<tr style='" + colorborder + "'>");
                        sb.AppendLine("<td style='" + padding + ";color:red;font-weight:bold;' colspan='3'>Zero Stock Access Denied Ordering.</td>");
                        sb.AppendLine("</tr>");
                    }
                    rowand = rowand + 1;

                    recordcount = dr["totalrecord"].ToString();
                    increment = dr["incrementalcount"].ToString();
                }
            }
            else
            {
                sb.AppendLine("<tr >");
                sb.AppendLine("<td colspan='3' style='font-weight:bold;color:#0d6efd;font-size:14pt;text-align:Center;'>NO RECORD FOUND</td>");
                sb.AppendLine("</tr>");
            }

            productsearch[0] = sb.ToString();
            productsearch[1] = (recordcount == "") ? "0" : recordcount;
            productsearch[2] = (increment == "") ? "0" : increment;
        }
        catch (Exception tm)
        {
            Log.writeLog(tm);
        }
        return productsearch;
    }

    /// <summary>
    /// Sets the quantity of one product in the cart cookie, adding the product when it is not
    /// already there. products is JSON for a list of MobileProductDetails, and only its first
    /// element is used. Quantity replaces the existing value; it is not added to it.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public void MobileOrderCookiesSave (object products, int Quantity)
    {
        try {
            HttpCookie cookie = null;
            SessionValueSetting.SetSessionValue ();
            if (cookiesNameSetting.cookieName == "") {
                cookiesNameSetting.setCookieTag ();
            }
            HttpCookie custCookie = null;
            JavaScriptSerializer js = new JavaScriptSerializer ();
            IList<MobileProductDetails> productDetails = js.Deserialize<IList<MobileProductDetails>> (products.ToString ());
            DataTable dt = new DataTable ();

            cookie = HttpContext.Current.Request.Cookies [cookiesNameSetting.cookieName];

            // An existing cookie is read into a table. An empty cart gets the initial row layout
            // from SetInitialRow and a fresh cookie object to write into.
            if (cookie != null && cookie.Value != "" && !String.IsNullOrEmpty (cookie.Value) && cookie.Value != "null") {
                dt = new WebPlaceOrder ().getProductListFromCookies (SessionValueSetting.objutype, SessionValueSetting.objuserid, SessionValueSetting.accesscompanyid, ref cookie, ref custCookie);
            }

            if (dt.Rows.Count == 0) {
                dt = new WebPlaceOrder ().SetInitialRow ();
                // The table goes through Session["CurrentTable"] and is read back just below, so
                // the session must be enabled, which this method's attribute does.
                Session ["CurrentTable"] = dt;
                cookie = new HttpCookie (cookiesNameSetting.cookieName);
            } else {
                Session ["CurrentTable"] = dt;
            }

            if (HttpContext.Current.Session ["CurrentTable"] != null) {
                dt = (DataTable)HttpContext.Current.Session ["CurrentTable"];

                DataRow[] dr = dt.Select ("Product_Code='" + productDetails [0].Product_Code + "'");

                DataRow dr1 = null;
                if (dr.Length.Equals (0)) {
                    dr1 = dt.NewRow ();
                    // Row_Number continues from the current count, so with two rows the new row
                    // gets "3".
                    dr1 ["Row_Number"] = (dt.Rows.Count + 1).ToString ();
                    dr1 ["Product_Code"] = productDetails [0].Product_Code;
                    dr1 ["Product_Name"] = productDetails [0].Product_Name.Replace ("'", "`");
                    dr1 ["Quantity"] = Quantity.ToString ();
                    dr1 ["Free"] = 0;
                    dr1 ["Offer"] = productDetails [0].Offer;
                    dr1 ["Price"] = productDetails [0].Price;
                    dr1 ["MRP"] = productDetails [0].MRP;
                    // The line total comes from WebPlaceOrder.TaxCalculation with the quantity,
                    // price and tax, both for new rows and for updated ones.
                    var total = new WebPlaceOrder ().TaxCalculation (Quantity, productDetails [0].Price, Convert.ToDecimal (productDetails [0].Tax));
                    dr1 ["Total"] = total.ToString ();
                    dr1 ["Tax"] = productDetails [0].Tax;
                    dr1 ["CompanyID"] = productDetails [0].CompanyID;
                    dr1 ["Stock"] = productDetails [0].Stock;
                    dr1 ["prod_expiry_age"] = productDetails [0].Prod_Expiry_Age;
                    dr1 ["cmp_shortname"] = productDetails [0].Cmp_Shortname;
                    dr1 ["prod_min_expiry"] = "";
                    dr1 ["prod_alternatecode"] = productDetails [0].Prod_Alternatecode;
                    dr1 ["Boxpk"] = productDetails [0].Boxpack.Replace ("'", "`");
                    dr1 ["Prod_minbillqty"] = productDetails [0].Prod_Minbillqty;
                    dr1 ["Prod_maxbillqty"] = productDetails [0].Prod_Maxbillqty;
                    dr1 ["MFR"] = productDetails [0].MFR;
                    dt.Rows.Add (dr1);
                } else if (dr.Length > 0) {
                    dr [0] ["Quantity"] = Quantity.ToString ();
                    var total = new WebPlaceOrder ().TaxCalculation (Quantity, productDetails [0].Price, Convert.ToDecimal (productDetails [0].Tax));
                    dr [0] ["Total"] = total.ToString ();
                }

                dt.AcceptChanges ();
                HttpContext.Current.Session ["CurrentTable"] = dt;
                Object dtobject = dt;

                // CookiesSave fills both cookie objects from the table, and both are then added to
                // the response. The persist flag is false here.
                new WebPlaceOrder ().CookiesSave (ref dtobject, ref cookie, ref custCookie, ref SessionValueSetting.objuserid, ref SessionValueSetting.objutype, SessionValueSetting.cuscode, SessionValueSetting.cusname, false, "WO");
                HttpContext.Current.Response.Cookies.Add (cookie);
                HttpContext.Current.Response.Cookies.Add (custCookie);
            }
        } catch (Exception tm) {
            Log.writeLog (tm);
            // The exception is logged and then rethrown, so the caller sees the failure.
            throw;
        }
    }

    /// <summary>
    /// Renders the cart cookie as HTML rows for the order summary. Slot 0 holds the rows, slot 1
    /// the sum of Total, and slot 2 the item count. An empty cart gives "0.00" in slot 1 and leaves
    /// slots 0 and 2 null.
    /// </summary>
    [WebMethod]
    public string[] SaveOrderDetails ()
    {
        string[] orderdetails = new string[3];
        try {
            SessionValueSetting.SetSessionValue ();
            HttpCookie cookie = null;
            if (cookiesNameSetting.cookieName == "") {
                cookiesNameSetting.setCookieTag ();
            }
            cookie = HttpContext.Current.Request.Cookies [cookiesNameSetting.cookieName];
            HttpCookie custCookie = null;
            DataTable dt = new DataTable ();
            if (cookie != null && cookie.Value != "" && !String.IsNullOrEmpty (cookie.Value) && cookie.Value != "null") {
                dt = new WebPlaceOrder ().getProductListFromCookies (SessionValueSetting.objutype, SessionValueSetting.objuserid, SessionValueSetting.accesscompanyid, ref cookie, ref custCookie);
            }
            StringBuilder sb = new StringBuilder ();
            if (dt.Rows.Count > 0) {
                string padding = "padding:2px !important;";
                foreach (DataRow dr in dt.Rows) {
                    List<MobileProductDetails> productdetails = new List<MobileProductDetails> ();

                    MobileProductDetails mp = new MobileProductDetails ();
                    mp.Product_Code = dr ["Product_Code"].ToString ();
                    mp.Product_Name = dr ["Product_Name"].ToString ().Replace ("'", "`");
                    // Quantity and Total must parse as decimals; a bad value throws and the catch
                    // returns whatever was filled so far.
                    mp.Quantity = decimal.Parse (dr ["Quantity"].ToString ());
                    mp.Free = "";
                    mp.Offer = dr ["offer"].ToString ();
                    mp.Price = Math.Round (Convert.ToDecimal (dr ["Price"]), 2);
                    mp.MRP = Math.Round (Convert.ToDecimal (dr ["MRP"]), 2);
                    mp.Total = decimal.Parse (dr ["Total"].ToString ());
                    mp.Tax = dr ["tax"].ToString ();
                    mp.CompanyID = dr ["Companyid"].ToString ();
                    mp.Stock = Math.Round (Convert.ToDecimal (dr ["Stock"].ToString ()), 2);
                    mp.Prod_Expiry_Age = dr ["prod_expiry_age"].ToString ();
                    mp.Cmp_Shortname = dr ["cmp_shortname"].ToString ();
                    mp.Prod_Alternatecode = dr ["prod_alternatecode"].ToString ();
                    mp.Prod_Minbillqty = dr ["prod_minbillqty"].ToString ();
                    mp.Prod_Maxbillqty = dr ["prod_maxbillqty"].ToString ();
                    mp.Boxpack = dr ["Boxpk"].ToString ().Replace ("'", "`");
                    mp.ConfigQty = dr ["ConfigQty"].ToString ();
                    mp.MFR = dr ["MFR"].ToString ();
                    productdetails.Add (mp);
                    JavaScriptSerializer js = new JavaScriptSerializer ();
                    var jsonOutput = js.Serialize (productdetails);
                    string stockconfig = dr ["ConfigQty"].ToString ().Replace (".0000", ".00");
                    if (stockconfig.Equals ("In Stock")) {
                        stockconfig = "<span style='color:green !important;'>" + stockconfig + "</span>";
                    } else if (stockconfig.Equals ("No Stock")) {
                        stockconfig = "<span style='color:red !important;'>" + stockconfig + "</span>";
                    }
                    string pageactionvar = "SE";
                    // Clicking the quantity cell reopens the quantity dialog with the current
                    // quantity so the user can change it.
                    string rowclick = " onclick='mpshow(" + jsonOutput + "," + mp.Quantity + ",\"" + pageactionvar + "\");'";
                    sb.AppendLine("<tr>");
                    sb.AppendLine("<td style='" + padding + " color:#0d6efd !important;font-size:11pt !important;' colspan='5'>" + mp.Product_Name + "</td>");
                    sb.AppendLine("</tr>");
                    string prices = (!WebCommon.WOLOVPriceStatus) ? "0.00" : mp.Price.ToString("#0.00");
                    sb.AppendLine("<tr class='separated'>");
                    sb.AppendLine("<td style='"+padding+";width:25%;'>MFR : "+mp.MFR+"</td>");
                    sb.AppendLine("<td style='" + padding + ";width:20%;'>&#8377;&nbsp;" + prices + "</td>");
                    sb.AppendLine("<td style='" + padding + ";width:30%;color:green;'>STOCK : "+ stockconfig + "</td>");
                    sb.AppendLine("<td style='" + padding + "width:15%;text-align:center;color:white;font-weight:bold;font-size:12pt;background-color:#0d6efd;' "+rowclick+">" + mp.Quantity + "</td>");
                    // The trash icon passes the product code unquoted into Orderdelete on the
                    // client.
                    sb.AppendLine("<td style='" + padding + "width:10%;text-align:center;'><span class='fa fa-trash' style='color:red;font-weight:bold;font-size:15pt;' onclick='Orderdelete("+mp.Product_Code+")'></span></td>");
                    sb.AppendLine("</tr>");
                    // sb grows on every pass, so after the loop slot 0 holds the rows for all
                    // items.
                    orderdetails[0] = sb.ToString();
                }
                orderdetails[1] = dt.AsEnumerable().Sum(x => x.Field<decimal>("Total")).ToString();
                orderdetails[2] = dt.Rows.Count.ToString();
            }
            else
            {
                orderdetails[1] = "0.00";
            }
        }
        catch (Exception tm)
        {
            Log.writeLog(tm);
        }
        return orderdetails;
    }

    /// <summary>
    /// Removes one product from the cart cookie and writes both cookies back. When the code is not
    /// in the cart, indexing the empty match array throws, the catch logs it, and no cookie is
    /// written.
    /// </summary>
    [WebMethod]
    public void Orderdelete(string productcode)
    {
        try
        {
            SessionValueSetting.SetSessionValue();
            HttpCookie cookie = null;
            if (cookiesNameSetting.cookieName == "")
            {
                cookiesNameSetting.setCookieTag();
            }
            HttpCookie custCookie = null;
            cookie = HttpContext.Current.Request.Cookies[cookiesNameSetting.cookieName];
            DataTable dt = new WebPlaceOrder().getProductListFromCookies(SessionValueSetting.objutype, SessionValueSetting.objuserid, SessionValueSetting.accesscompanyid, ref cookie, ref custCookie);
            if (dt.Rows.Count > 0)
            {
                DataRow[] foundRows;
                foundRows = dt.Select("Product_Code='" + productcode + "'");
                dt.Rows.Remove(foundRows[0]);
                dt.AcceptChanges();
                Object dtobject = dt;
                new WebPlaceOrder().CookiesSave(ref dtobject, ref cookie, ref custCookie, ref SessionValueSetting.objuserid, ref SessionValueSetting.objutype, SessionValueSetting.cuscode, SessionValueSetting.cusname, false, "WO");
                HttpContext.Current.Response.Cookies.Add(cookie);
                HttpContext.Current.Response.Cookies.Add(custCookie);
            }
        }
        catch (Exception tm)
        {
            Log.writeLog(tm);
        }
    }

    /// <summary>
    /// Returns a warning text for the cart, or an empty string. "maxitem" warns when adding a new
    /// product would exceed maxItemAllowed; a product already in the cart never triggers it.
    /// "loginalert" asks the user to finish a cart that still has items.
    /// </summary>
    [WebMethod]
    public string AlertMessageInformation (string alerttype, string productcode)
    {
        string successmessage = string.Empty;
        try {
            SessionValueSetting.SetSessionValue ();
            DataTable dtdtl = new DataTable ();
            HttpCookie aCookie = null;
            if (cookiesNameSetting.cookieName == "") {
                cookiesNameSetting.setCookieTag ();
            }
            aCookie = HttpContext.Current.Request.Cookies [cookiesNameSetting.cookieName];
            HttpCookie custCookie = null;
            if (aCookie != null && aCookie.Value != "" && !String.IsNullOrEmpty (aCookie.Value) && aCookie.Value != "null") {
                dtdtl = new WebPlaceOrder ().getProductListFromCookies (SessionValueSetting.objutype, SessionValueSetting.objuserid, SessionValueSetting.accesscompanyid, ref aCookie, ref custCookie);
            }

            if (dtdtl.Rows.Count > 0) {
                int ordercount = dtdtl.Rows.Count;
                if (alerttype.ToLower () == "maxitem") {
                    // A limit of 0 turns the item-count check off.
                    if (WebCommon.maxItemAllowed != 0) {
                        if (dtdtl.Rows.Count >= ordercount) {
                            DataRow[] foundRows;
                            foundRows = dtdtl.Select ("Product_Code='" + productcode + "'");
                            if (foundRows.Length > 0) {
                                return "";
                            }
                        }
                        // With a limit of 10 and 10 items in the cart, a new product gives 11 and
                        // triggers the message; with 9 items it is allowed.
                        if (ordercount + 1 > WebCommon.maxItemAllowed) {
                            successmessage = "Please Save. Maximum " + WebCommon.maxItemAllowed + " items allowed for each order.";
                        } else {
                            return "";
                        }
                    }
                } else if (alerttype.ToLower () == "loginalert") {
                    if (ordercount > 0) {
                        successmessage = "Please Complete Your Order.";
                    }
                }
            }
        } catch (Exception tm) {
            Log.writeLog (tm);
        }
        return successmessage;
    }
    /// <summary>
    /// Saves the cart as an order and returns the message in slot 0 and the status ("success",
    /// "failed" or "none") in slot 1. On success slot 0 has the order number; otherwise it has the
    /// order-processing error text. Exceptions set slot 0 to their message and slot 1 to "failed".
    /// </summary>
    [WebMethod]
    public string[] MobileOrderSave (string remarks)
    {
        string[] orderresult = new string[3];
        string orderstatus = "none";
        try {
            HttpCookie cookie = null;
            SessionValueSetting.SetSessionValue ();
            if (cookiesNameSetting.cookieName == "") {
                cookiesNameSetting.setCookieTag ();
            }
            cookie = HttpContext.Current.Request.Cookies [cookiesNameSetting.cookieName];
            // The shared connection string is fixed to the web-order connection before
            // WebPlaceOrder runs, and the flag marks it as not to be reset.
            GlobalVariables.SQLConnectionStringDonotReset = true;
            GlobalVariables.SqlConnectionString = WebConfigINI.DatabaseConnetion (WebConfigINI.SectionName.WebOrderConnection);
            WebPlaceOrder plc = new WebPlaceOrder ();
            DataTable dt = new DataTable ();
            HttpCookie custCookie = null;
            dt = new WebPlaceOrder ().getProductListFromCookies (SessionValueSetting.objutype, SessionValueSetting.objuserid, SessionValueSetting.accesscompanyid, ref cookie, ref custCookie);
            Object dtobject = dt;

            // A blank split setting is treated as 0, and a non-numeric one makes int.Parse throw
            // into the catch. Any value above 0 sends the cart through the split save instead of a
            // single save.
            string maxtoporderallowed = WebCommon.WOOrderSplitForMaximumNoOfItems_48 == "" ? "0" : WebCommon.WOOrderSplitForMaximumNoOfItems_48;
            if (int.Parse (maxtoporderallowed) > 0) {
                DataTable dtpendingproduct = new DataTable ();
                pageCommonVariable.splitorderno = "";
                plc.OrderSplitSave (dtobject, SessionValueSetting.cuscode, SessionValueSetting.cusname, SessionValueSetting.objutype.ToString (), SessionValueSetting.objuserid.ToString (), GlobalVariables.SqlConnectionString, ref cookie, ref dtpendingproduct);
                // Products the split save did not place are written back to the cart cookie so the
                // user can submit them again. Persistence depends on WOCDirectSaveCart_42 not
                // being 0.
                if (dtpendingproduct.Rows.Count > 0) {
                    bool persist = !WebCommon.WOCDirectSaveCart_42.Equals (0);
                    object dtpendingproductobject = dtpendingproduct;
                    plc.CookiesSave (ref dtpendingproductobject, ref cookie, ref custCookie, ref SessionValueSetting.objuserid, ref SessionValueSetting.objutype, SessionValueSetting.cuscode, SessionValueSetting.cusname, persist, "WMV");
                    pageCommonVariable.splitorderno = pageCommonVariable.splitorderno + "<br/><span style='color:red;'>During Network Issues Orders Are Partially Billed,Remaining Products Are Loaded...!</span>";
                }
            } else {
                plc.Save (SessionValueSetting.objutype, SessionValueSetting.objuserid, SessionValueSetting.cuscode, SessionValueSetting.cusname, ref dtobject, GlobalVariables.SqlConnectionString, ref pageCommonVariable.orderStatus, ref pageCommonVariable.orderSeqNo, ref pageCommonVariable.OrderNo, ref pageCommonVariable.companyid, ref cookie, remarks, "WMV");
            }

            // The updated cart cookie is sent back only when order processing raised no exception,
            // so a failed save leaves the client's cart as it was.
            if (plc.orderProcessException == null) {
                HttpContext.Current.Response.Cookies.Add (cookie);
            }

            // Records the status, sequence, order number, company and error text in the status
            // cookie for later pages.
            plc.SavePleaceOrderStatusCookies (ref pageCommonVariable.orderStatus, ref pageCommonVariable.orderSeqNo, ref pageCommonVariable.OrderNo, ref pageCommonVariable.companyid, plc.orderProcessException == null ? "" : plc.orderProcessException.Message);
            if (plc.GeneralException == null) {
                HttpContext.Current.Response.Cookies.Add (cookie);
            }

            if (pageCommonVariable.orderStatus == WebCommon.orderStatusLevel.success) {
                orderstatus = "success";
            } else if (pageCommonVariable.orderStatus == WebCommon.orderStatusLevel.failed) {
                orderstatus = "failed";
            }
            // In split mode the message lists the split order numbers with trailing commas
            // removed; otherwise it shows the single order number.
            string ordern = int.Parse (maxtoporderallowed) > 0 ? pageCommonVariable.splitorderno.TrimEnd (',') : pageCommonVariable.OrderNo.ToString ();
            string orderinfo = "Your Order Number is " + ordern;
            string mainerrormessage = plc.orderProcessException == null ? "" : plc.orderProcessException.Message;
            orderresult [0] = (orderstatus.ToLower ().Equals ("success")) ? orderinfo : mainerrormessage;
            orderresult [1] = orderstatus;
        } catch (Exception tm) {
            orderresult [0] = tm.Message;
            orderresult [1] = "failed";
            Log.writeLog (tm);
        }
        return orderresult;
    }

    /// <summary>
    /// Empties the cart by sending a cookie with the cart name and an empty value. Returns
    /// "success", or an empty string if an error was logged.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string CookiesClear ()
    {
        string returnstring = string.Empty;
        try {
            SessionValueSetting.SetSessionValue ();
            HttpCookie cookie = null;
            if (cookiesNameSetting.cookieName == "") {
                cookiesNameSetting.setCookieTag ();
            }
            cookie = new HttpCookie (cookiesNameSetting.cookieName);
            cookie.Value = "";

            HttpContext.Current.Response.Cookies.Add (cookie);
            returnstring = "success";
        } catch (Exception tm) {
            Log.writeLog (tm);
        }
        return returnstring;
    }
    /// <summary>
    /// Loads details of the session's customer with usp_customer_detail and returns them as a JSON
    /// array with one object. Returns an empty string when there is no row or on error.
    /// </summary>
    [WebMethod]
    public string GetCustomerInformation ()
    {
        string json = string.Empty;
        try {

            SessionValueSetting.SetSessionValue ();
            DataTable dt = QueryExecuteObject.dataTable ("exec usp_customer_detail " + SessionValueSetting.cuscode);
            if (dt.Rows.Count > 0) {
                MobileCustomerInformation mb = new MobileCustomerInformation ();

                mb.Address = dt.Rows [0] ["Cus_Street"].ToString ();
                mb.Company = dt.Rows [0] ["cmp_name"].ToString ();
                mb.Area = dt.Rows [0] ["Cus_Address"].ToString ();
                mb.Mobile = dt.Rows [0] ["Cus_Mobile"].ToString ();
                // The outstanding amount including sales returns is formatted with two decimals,
                // so 1234.5 becomes "1234.50".
                mb.Outstandingamount = (Convert.ToDouble (dt.Rows [0] ["totaloutstandingwithsalereturn"].ToString ())).ToString ("#0.00");
                mb.Noofbills = dt.Rows [0] ["Cus_outstand_bill_count"].ToString ();
                mb.Executive = dt.Rows [0] ["rep_name"].ToString ();
                mb.Place = dt.Rows [0] ["Cus_Place"].ToString ();
                mb.Pincode = dt.Rows [0] ["Cus_Pin"].ToString ();
                mb.Onaccount = dt.Rows [0] ["onaccountamount"].ToString ();
                string cusOsamt = db.configurations.Where (a => a.Conf_name == "WOShowOSAmountInOrderPage").Select (a => a.conf_value).FirstOrDefault ();
                // A missing or blank WOShowOSAmountInOrderPage setting counts as "1", so the
                // amount is shown by default. A non-numeric value parses to 0 and hides it.
                cusOsamt = (cusOsamt == null) ? "1" : (cusOsamt.Trim ().Equals ("")) ? "1" : cusOsamt.Trim ();
                int wOShowOSAmountInOrderPage = 0;
                int.TryParse (cusOsamt, out wOShowOSAmountInOrderPage);
                mb.visible = wOShowOSAmountInOrderPage == 1;
                List<MobileCustomerInformation> customerinformation = new List<MobileCustomerInformation> ();
                customerinformation.Add (mb);
                JavaScriptSerializer jss = new JavaScriptSerializer ();
                json = jss.Serialize (customerinformation);
            }
        } catch (Exception tm) {
            Log.writeLog (tm);
        }
        return json;
    }

    /// <summary>
    /// Returns the message from WebCommon.ScheduleChecking only when that check sets its flag;
    /// otherwise, or on error, returns an empty string.
    /// </summary>
    [WebMethod]
    public string ScheduleForSave ()
    {
        string returnResult = string.Empty;
        try {
            string message = string.Empty;
            bool checkstatus = false;
            WebCommon.ScheduleChecking (ref message, ref checkstatus);
            if (checkstatus) {
                returnResult = message;
            }
        } catch (Exception tm) {
            Log.writeLog (tm);
        }
        return returnResult;
    }

    /// <summary>
    /// When the Maintenance setting is "1", returns the maintenance title and content joined by
    /// "~", which the client splits. Any other value, or an error, returns an empty string.
    /// </summary>
    [WebMethod]
    public string MaintenanceService ()
    {
        string returnResult = string.Empty;
        try {

            if (WebConfigINI.value (WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.Maintenance).Equals ("1")) {
                string mtitle = string.Empty;
                string mcontent = string.Empty;
                // Both strings were just set empty, so the configured title and content are always
                // read here.
                if (mtitle.Trim ().Equals ("") && mcontent.Trim ().Equals ("")) {
                    mtitle = WebConfigINI.value (WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.MaintenanceTitle);
                    mcontent = WebConfigINI.value (WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.MaintenanceContent);
                    returnResult = mtitle + "~" + mcontent;
                }
            }

        } catch (Exception tm) {
            Log.writeLog (tm);
        }

        return returnResult;
    }
}
