/*
 * Lets a signed-in user build a stock order from a product grid, keep the chosen items in a
 * cookie-based cart and place the order through WebPlaceOrder. Page_Load first rebuilds the
 * session from a login cookie and redirects for maintenance or a missing login. On the first
 * request it fills the customer panel, the product grid, the stock column's visibility and any
 * message left by an earlier order. Cart rows are read with getProductListFromCookies and written
 * back with CookiesSave, and a delete goes through Session[sessiontable] first. Saving passes the
 * cookie cart to WebPlaceOrder.Save, stores the outcome in the shared stockorderpageCommonVariable
 * fields and a status cookie, then reloads the page so the next first load can report it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Drawing;

public partial class Stockorder : System.Web.UI.Page
{
    /// <summary>
    /// Session key for the cart table after a row is deleted; Cookiessave reads the same key, so
    /// btndelete_click must store the table here before calling it.
    /// </summary>
    string sessiontable = "CurrentStockOrderTable";
    /// <summary>
    /// LINQ data context, used only for the configuration lookup in CustomerDetailsLoad.
    /// </summary>
    dbDataContext db = new dbDataContext();

    /// <summary>
    /// Steps run in a set order: restore the session, check maintenance, check login, load
    /// settings, then do first-load work. The login redirect must come after the restore so a valid
    /// cookie alone is enough to skip the login page.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // A lost session is rebuilt from a cookie holding three '~'-separated fields, e.g.
        // "15~C~True" gives UserID "15", uType "C" and isactive "True".
        if (Session["uType"] == null)
        {
            HttpCookie Cookie = Request.Cookies[cookiesNameSetting.SessionValue];

            // A cookie whose value is the literal text "null" counts as absent, the same as a
            // missing or empty one.
            if (Cookie != null && Cookie.Value != "" && !string.IsNullOrEmpty(Cookie.Value) && Cookie.Value != "null")
            {
                string[] CookieArray = Cookie.Value.Split('~');
                Session["UserID"] = CookieArray[0];
                Session["uType"] = CookieArray[1];
                Session["isactive"] = CookieArray[2];
            }
        }

        // The maintenance setting equal to "1" sends every request to Maintenance.aspx, whatever
        // the login state.
        if (WebConfigINI.value(WebConfigINI.SectionName.WebManual, WebConfigINI.SettingName.WebMaintenance).Equals("1"))
        {
            Response.Redirect("Maintenance.aspx");
        }
        // Response.Redirect with one argument ends the request, so no code below runs without a
        // uType.
        if (Session["uType"] == null)
        {
            Response.Redirect("login.aspx");
        }

        // myCookie is created fresh on every request under the cart cookie name with no value;
        // clear_click and Cookiessave depend on it being set here. setConfigVariable must run
        // before any WebCommon setting is read, here and in the loaders.
        myCookie = new HttpCookie(cookiesNameSetting.cookieName);
        WebCommon.setConfigVariable();
        hfshowdrugname.Value = WebCommon.WOShowDrugNameInLov_31.ToString();
        // CustomerDetailsLoad runs before StockLoad because it can set hfcustid from cus_code, and
        // StockLoad passes that id to the product procedure.
        if (!IsPostBack)
        {
            CustomerDetailsLoad();
            StockLoad();
            DefaultCheckForStock();
            checkOrderStatusInCookies();
            // isactive must parse as a boolean; a false value leaves the page viewable but hides
            // the save button.
            if (!bool.Parse(Session["isactive"].ToString()))
            {
                ShowMessage("Access Denied,Please Contact Adminstrator..!");
                btnsave.Visible = false;
            }
        }
        // Any user type other than "C" has to choose a customer, so the cursor starts in the
        // customer name box.
        if (!Session["uType"].ToString().Equals("C"))
        {
            txtcustomername.Focus();
        }
        // Applied on every request so the grid header renders as a header section even on
        // postbacks that do not rebind the grid.
        FreezeGrid(gvstockorder);
    }

    /// <summary>
    /// Gets the product list for the current customer, renames its columns to the names the rest of
    /// the page uses, adds Quantity and Total columns, copies quantities in from the cookie cart,
    /// moves products already in the cart to the top and binds the grid. Any exception is logged
    /// and the grid keeps whatever it had.
    /// </summary>
    private void StockLoad()
    {
        try
        {
            // The stock-only setting is passed as the first procedure argument. When hfcustid is
            // empty or not numeric, TryParse leaves customerid at 0.
            string stockitems = WebCommon.WOCProductLOVShowStockItemOnly_14.ToString();
            int customerid = 0;
            int.TryParse(hfcustid.Value, out customerid);
            string sptexp = "exec usp_web_product_list " + stockitems + "," + customerid + ",'','0',0,'',1,-1";
            DataTable dt = QueryExecuteObject.dataTable(sptexp);
            // Columns from the procedure may come back read-only, so they are made writable before
            // the expiry rewrite and the cart overlay assign to them.
            foreach (DataColumn dtcols in dt.Columns)
            {
                dtcols.ReadOnly = false;
            }
            // These names have to match the Product_code, Quantity and Total names used by the
            // filters below and by the cookie cart table.
            dt.Columns["prod_code"].ColumnName = "Product_Code";
            dt.Columns["prod_companyid"].ColumnName = "CompanyID";
            dt.Columns["prod_name"].ColumnName = "Product_Name";
            dt.Columns["qty"].ColumnName = "Stock";
            dt.Columns["prod_recent_mrp"].ColumnName = "MRP";
            dt.Columns["Prod_Recent_SalRate"].ColumnName = "Price";
            
            //custom column to hold quantity
            DataColumn qty = new DataColumn();
            // Quantity is a string that defaults to "", so the later "Quantity<>''" and
            // "Quantity=''" filters separate products that are in the cart from those that are
            // not.
            qty.ColumnName = "Quantity";
            qty.DataType = System.Type.GetType("System.String");
            qty.DefaultValue = "";
            qty.AllowDBNull = true;
            dt.Columns.Add(qty);
            // custom column to hold total
            DataColumn total = new DataColumn();
            // Total defaults to 0 for products that are not in the cart.
            total.ColumnName = "Total";
            total.DataType = System.Type.GetType("System.Decimal");
            total.DefaultValue = 0;
            total.AllowDBNull = true;
            dt.Columns.Add(total);
            // Every prod_min_expiry other than "0" is rewritten as a two-digit month and two-digit
            // year. ToList is needed because the assignment sits inside a lazy Select and only
            // runs when the query is enumerated.
            dt.AsEnumerable().Where(row => row.Field<string>("prod_min_expiry") != "0").Select(b => b["prod_min_expiry"] = Convert.ToDateTime(b["prod_min_expiry"]).ToString("MM/yy")).ToList();
            // Makes the reformatted values the unchanged baseline before the cart values are
            // applied.
            dt.AcceptChanges();

            //to load values from cookies if there are any products in it.
            DataTable newtable = CookiesLoad();
            // For each cart row, the product with the same code gets the cart's Quantity and
            // Total. A cart product missing from the list is skipped, although it still counts in
            // the totals shown by CalculateOrderTotal.
            if (newtable.Rows.Count > 0)
            {
                foreach (DataRow checkrow in newtable.Rows)
                {
                    // The product code goes into the filter without quotes. Column lookup ignores
                    // case when there is no exact match, so "Product_code" finds the renamed
                    // "Product_Code".
                    DataRow[] row1 = dt.Select("Product_code=" + checkrow["Product_code"]);
                    if (row1.Length > 0)
                    {
                        row1[0]["Total"] = checkrow["Total"].ToString();
                        row1[0]["Quantity"] = checkrow["Quantity"].ToString();
                    }
                    dt.AcceptChanges();
                }
                CalculateOrderTotal(newtable);
                // Calls the page's client function buttonvisible with '100' after a 100 ms delay,
                // so the cart buttons appear only when the cart holds items.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "ButtonVisibleScript", "setTimeout(function(){buttonvisible('100');}, 100);", true);
            }
            //to move the selected items to top of the grid
            DataRow[] itemsquery = dt.Select("Quantity<>''");
            DataTable itemsdt = itemsquery.Length > 0 ? itemsquery.CopyToDataTable() : dt.Clone();
            itemsquery = dt.Select("Quantity=''");
            DataTable nonitemsdt = itemsquery.Length > 0 ? itemsquery.CopyToDataTable() : dt.Clone();
            itemsdt.Merge(nonitemsdt);
                       
            gvstockorder.DataSource = itemsdt;
            gvstockorder.DataBind();

            //To show Alternatename in the Lov header
            string alternateName = WebCommon.WOCLovSearchAlternateCodeProductName_18.ToString();
            // Only the setting value "1" changes column 5, setting its header and item CssClass to
            // "display:block".
            if (alternateName.Equals("1"))
            {
                gvstockorder.Columns[5].HeaderStyle.CssClass = "display:block";
                gvstockorder.Columns[5].ItemStyle.CssClass = "display:block";
            }

            FreezeGrid(gvstockorder);
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
    }
    /// <summary>
    /// Moves the header row into a table header section. It is skipped when the grid has no rows,
    /// so HeaderRow is not touched for an empty grid.
    /// </summary>
    private void FreezeGrid(GridView gv)
    {
        if (gv.Rows.Count > 0)
        {
            gv.UseAccessibleHeader = true;
            gv.HeaderRow.TableSection = TableRowSection.TableHeader;
        }
    }
    /// <summary>
    /// A customer-type user ("c", any case) is loaded by their own UserId; other users are loaded
    /// by hfcustid. The procedure's first row fills the labels, sets the order limit and hfcustid,
    /// then applies the credit-days rule. With no rows, nothing changes. Any exception is logged
    /// and leaves the labels part-filled.
    /// </summary>
    private void CustomerDetailsLoad()
    {
        try
        {
            var conf_value = (from a in db.configurations where a.Conf_name == "WOCompanyid" select a.conf_value).FirstOrDefault();
            string UserCode = Session["uType"].ToString();
            string CustCode = UserCode.ToLower().Equals("c") ? Session["UserId"].ToString() : hfcustid.Value;
            long custCodeValue = 0;
            // A code that is not numeric becomes 0 and is still sent to the procedure.
            long.TryParse(CustCode, out custCodeValue);
            string strSql = "exec usp_customer_detail " + custCodeValue;
            DataTable dtCustDetail = QueryExecuteObject.dataTable(strSql);

            if (dtCustDetail.Rows.Count > 0)
            {
                lblAddress.Text = dtCustDetail.Rows[0]["Cus_Street"].ToString();
                lblCompanyID.Text = dtCustDetail.Rows[0]["Cus_CompanyID"].ToString();
                lblcompany.Text = dtCustDetail.Rows[0]["cmp_name"].ToString();
                lblArea.Text = dtCustDetail.Rows[0]["Cus_Address"].ToString();
                lblMobile.Text = dtCustDetail.Rows[0]["Cus_Mobile"].ToString();
                // Outstanding amount is shown with two decimals, e.g. 1234.5 becomes "1234.50".
                lblOSAmt.Text = Convert.ToDouble(dtCustDetail.Rows[0]["Cus_outstand_amount"].ToString()).ToString("#0.00");
                lblbillcount.Text = dtCustDetail.Rows[0]["Cus_outstand_bill_count"].ToString();
                lblSalesMan.Text = dtCustDetail.Rows[0]["rep_name"].ToString();
                lblTotalQty.Text = "N/A";
                lblPlace.Text = dtCustDetail.Rows[0]["Cus_Place"].ToString();
                lblPincode.Text = dtCustDetail.Rows[0]["Cus_Pin"].ToString();
                // WOCustomerwiseOrderLimitValue is set through the type name, so it is one value
                // shared by every request; the customer loaded most recently decides it.
                WebCommon.WOCustomerwiseOrderLimitValue = new decimal(0);
                WebCommon.WOCustomerwiseOrderLimitValue = decimal.Parse(dtCustDetail.Rows[0]["cus_minorderamount"].ToString());
                // Takes the customer id from the first registration_master row into
                // hfcustomercode.
                DataTable dtRegMas = QueryExecuteObject.dataTable("select rm_customerid from registration_master");
                hfcustomercode.Value = dtRegMas.Rows[0]["rm_customerid"].ToString(); 
                // hfcustid is replaced with the procedure's cus_code, which StockLoad, Save and
                // Cookiessave use later.
                hfcustid.Value = dtCustDetail.Rows[0]["cus_code"].ToString();

                int MinCrdaysdiff = 0;
                int Cus_Crdays = 0;
                Cus_Crdays = int.Parse(dtCustDetail.Rows[0]["Cus_CrDays"].ToString());
                // Credit days minus mincrdayscount: 30 and 45 give -15, which counts as exceeded
                // below. A customer with 0 credit days never counts as exceeded.
                MinCrdaysdiff = Convert.ToInt32(dtCustDetail.Rows[0]["Cus_CrDays"].ToString()) - Convert.ToInt32(dtCustDetail.Rows[0]["mincrdayscount"].ToString());
                // With lock mode "H" and the alert flag 0, it returns before any warning, but only
                // after the labels and hfcustid have been filled.
                if (WebCommon.WOCreditDaysExceedLock_47.Equals("H") && WebCommon.WOShowalertMsg.Equals(0))
                    return;

                // The procedure's own warning text is shown even when credit days are not
                // exceeded; an exceeded state replaces it.
                string CreditWarningMessage = string.Empty;
                string warningMessage = dtCustDetail.Rows[0]["crdayswarningmessage"].ToString();
                if (warningMessage != "")
                {
                    CreditWarningMessage = warningMessage;
                }
                // Lock modes: "C" blocks only customer users, "B" blocks everyone and "E" blocks
                // only non-customer users. A block hides save and disables the grid. Every other
                // case only warns "Credit Days Exceeded".
                if (MinCrdaysdiff < 0 && Cus_Crdays > 0)
                {
                    if (WebCommon.WOCreditDaysExceedLock_47.Equals("C") && Session["uType"].ToString() == "C")
                    {
                        CreditWarningMessage = "You Are Not Able To Place Orders, Your Credit Days Exceeded..!";
                        btnsave.Visible = false;
                        gvstockorder.Enabled = false;
                    }
                    else if (WebCommon.WOCreditDaysExceedLock_47.Equals("B"))
                    {
                        CreditWarningMessage = "You Are Not Able To Place Orders, Your Credit Days Exceeded..!";
                        btnsave.Visible = false;
                        gvstockorder.Enabled = false;
                   }
                    else if (WebCommon.WOCreditDaysExceedLock_47.Equals("E") && Session["uType"].ToString() != "C")
                    {
                        CreditWarningMessage = "You Are Not Able To Place Orders, Your Credit Days Exceeded..!";
                        btnsave.Visible = false;
                        gvstockorder.Enabled = false;
                    }
                    else
                    {
                        CreditWarningMessage = "Credit Days Exceeded";
                    }
                }
                if (CreditWarningMessage != "")
                {
                    lblCustomerInfoMessage.Text = CreditWarningMessage;
                    lblCustomerInfoMessage.Visible = true;
                    ShowMessage(CreditWarningMessage);
                }
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
    }

    /// <summary>
    /// Acts only when the row's quantity box holds a positive whole number. It removes that product
    /// from the cookie cart, stores the table in the session, clears the row's boxes, rewrites the
    /// cookie and refreshes the totals. When the cart ends up empty, CalculateOrderTotal leaves the
    /// old totals showing.
    /// </summary>
    public void btndelete_click(object sender, EventArgs e)
    {
        try
        {
            LinkButton lnkdelete = sender as LinkButton;
            GridViewRow grow = (GridViewRow)lnkdelete.NamingContainer;
            TextBox qty = (TextBox)grow.FindControl("txtqty");
            Label total = (Label)grow.FindControl("txttotal");
            int tqty = 0;
            int.TryParse(qty.Text, out tqty);
            if (tqty > 0)
            {

                string id = lnkdelete.CommandArgument;
                DataTable dt = CookiesLoad();
                // CommandArgument holds the product code and goes into the filter without quotes,
                // matching how StockLoad looks products up.
                DataRow[] row = dt.Select("Product_Code=" + id);
                if (row.Length > 0)
                {
                    dt.Rows.Remove(row[0]);
                    dt.AcceptChanges();
                }
                // Must be set before Cookiessave, which reads the cart from this session key.
                Session[sessiontable] = dt;
                qty.Text = "";
                total.Text = "0.0";
                Cookiessave(false);
                CalculateOrderTotal(dt);
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
    }
    /// <summary>
    /// Places the order from the cookie cart. A save refused by the stock check only refocuses the
    /// page. On success it writes the cart and status cookies and reloads the page; on failure it
    /// shows the error and leaves the cart as it is.
    /// </summary>
    protected void btnsave_click(object sender, EventArgs e)
    {
        try
        {
            string saveCheck = hfsavecheck.Value;
            // When the stock limit is on, a positive count in hfsavecheck stops the save; an empty
            // value counts as 0. A value that is not numeric throws and ends in the catch block
            // message.
            if (hfWODonotAllowOrderQtyGreaterThanTotalStock.Value.Equals("1"))
            {
                string intValue = (saveCheck == "" ? "0" : saveCheck);
                if (int.Parse(intValue) > 0)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "close", "focus();", false);
                    return;
                }
            }
            // Disabled while the order is placed and enabled again on every path that reaches the
            // end.
            btnsave.Enabled = false;

            // The shared connection settings are set, with the do-not-reset flag, before
            // WebPlaceOrder is created and used.
            GarreDor.Common.GlobalVariables.SQLConnectionStringDonotReset = true;
            GarreDor.Common.GlobalVariables.SqlConnectionString = WebConfigINI.DatabaseConnetion(WebConfigINI.SectionName.Default);


            WebPlaceOrder PlaceOrder = new WebPlaceOrder();
            HttpCookie custoInfoCookie = new HttpCookie(cookiesNameSetting.custoInfoCookieName);
            HttpCookie presCookie = Request.Cookies[cookiesNameSetting.cookieName];
            //to save the cart items using xml element's
            DataTable productDT = new WebPlaceOrder().getProductListFromCookies(Session["uType"], Session["UserID"], Session["customercompanyid"], ref presCookie, ref custoInfoCookie);
            Response.Cookies.Add(custoInfoCookie);
            object dt = productDT;
            // The customer id follows the same rule as CustomerDetailsLoad. The ref arguments
            // receive the order status, sequence number, order number, company id and cart cookie
            // produced by Save.
            PlaceOrder.Save(Session["uType"], Session["UserID"], Session["uType"].ToString().ToLower().Equals("c") ? Session["UserId"].ToString() : hfcustid.Value, txtcustomername.Text, ref dt, GarreDor.Common.GlobalVariables.SqlConnectionString,
                                            ref stockorderpageCommonVariable.orderStatus,
                                            ref stockorderpageCommonVariable.orderSeqNo,
                                            ref stockorderpageCommonVariable.OrderNo,
                                            ref stockorderpageCommonVariable.companyid,
                                            ref myCookie, "", "W");
            // A null GeneralException counts as success. Any orderProcessException message is
            // still stored in the status cookie.
            if (PlaceOrder.GeneralException == null)
            {
                Response.Cookies.Add(myCookie);
                PlaceOrder.SavePleaceOrderStatusCookies(ref stockorderpageCommonVariable.orderStatus,
                                                        ref stockorderpageCommonVariable.orderSeqNo,
                                                        ref stockorderpageCommonVariable.OrderNo,
                                                        ref stockorderpageCommonVariable.companyid,
                                                        PlaceOrder.orderProcessException == null ? "" : PlaceOrder.orderProcessException.Message);
                _placeOrderStatusCookie = PlaceOrder.placeOrderStatusCookie;
                Response.Cookies.Add(_placeOrderStatusCookie);
                
                string msg = "Order placed successfully. Your Order Number is " + stockorderpageCommonVariable.OrderNo;
                SaveMessageInfo(msg, true);
                // Passing false does not end the request, so the line after it runs. The reloaded
                // page shows the order status through checkOrderStatusInCookies.
                Response.Redirect("Stockorder.aspx", false);
            }
            else
            {
                ShowMessage(PlaceOrder.GeneralException.Message);
            }
            btnsave.Enabled = true;
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message);
            btnsave.Enabled = true;
            Log.writeLog(ex);
        }
    }
    /// <summary>
    /// Empties the cart cookie's value using the myCookie created in Page_Load, then reloads the
    /// page without ending the current request.
    /// </summary>
    public void clear_click(object sender, EventArgs e)
    {
        myCookie.Value = "";
        Response.Cookies.Add(myCookie);
        Response.Redirect("stockorder.aspx", false);
    }
    private HttpCookie _placeOrderStatusCookie;
    private HttpCookie myCookie;
    /// <summary>
    /// Reads the status cookie as five '~'-separated fields: [0] temporary sequence number, [1]
    /// order number, [2] status, [3] message. Every branch rewrites the cookie through
    /// SavePleaceOrderStatusCookies, so each message appears only once.
    /// </summary>
    private void checkOrderStatusInCookies()
    {
        string[] placedOrderStatusDetails = null;
        _placeOrderStatusCookie = Request.Cookies[cookiesNameSetting.placedOrderStatusCookieName];

        if (_placeOrderStatusCookie != null && _placeOrderStatusCookie.Value != "" && !string.IsNullOrEmpty(_placeOrderStatusCookie.Value) && _placeOrderStatusCookie.Value != "null")
        {
            placedOrderStatusDetails = _placeOrderStatusCookie.Value.Split('~');
        }

        WebPlaceOrder PlaceOrder = new WebPlaceOrder();
        string saveMessage = string.Empty;
        bool isSuccess = false;

        if (placedOrderStatusDetails != null)
        {
            if (placedOrderStatusDetails.Length.Equals(5))
            {
                // Success shows the order number and resets all four shared order values.
                if (placedOrderStatusDetails[2].ToLower().Equals("success"))
                {
                    saveMessage = "Order placed successfully. Your Order Number is " + placedOrderStatusDetails[1] + ".";
                    isSuccess = true;
                    //Clear the cookie value after showing the status to the user so that it will not prompt for the same message
                    stockorderpageCommonVariable.orderStatus = WebCommon.orderStatusLevel.none;
                    stockorderpageCommonVariable.orderSeqNo = 0;
                    stockorderpageCommonVariable.OrderNo = 0;
                    stockorderpageCommonVariable.companyid = 0;
                    PlaceOrder.SavePleaceOrderStatusCookies(ref stockorderpageCommonVariable.orderStatus,
                                           ref stockorderpageCommonVariable.orderSeqNo,
                                           ref stockorderpageCommonVariable.OrderNo,
                                           ref stockorderpageCommonVariable.companyid, "");
                    _placeOrderStatusCookie = PlaceOrder.placeOrderStatusCookie;
                    Response.Cookies.Add(_placeOrderStatusCookie);
                }
                else if (placedOrderStatusDetails[2].ToLower().Equals("failed"))
                {
                    stockorderpageCommonVariable.orderSeqNo = 0;
                    long.TryParse(placedOrderStatusDetails[0], out stockorderpageCommonVariable.orderSeqNo);
                    if (placedOrderStatusDetails[3].Trim().Equals("") && stockorderpageCommonVariable.orderSeqNo > 0)
                    {
                        saveMessage = "Unsaved order items loaded. Temp Order Number is " + stockorderpageCommonVariable.orderSeqNo;
                        isSuccess = false;
                    }
                    else
                    {
                        saveMessage = placedOrderStatusDetails[3];
                        isSuccess = false;
                    }
                    stockorderpageCommonVariable.orderStatus = WebCommon.orderStatusLevel.failed;
                    stockorderpageCommonVariable.OrderNo = 0;
                    PlaceOrder.SavePleaceOrderStatusCookies(ref stockorderpageCommonVariable.orderStatus,
                                           ref stockorderpageCommonVariable.orderSeqNo,
                                           ref stockorderpageCommonVariable.OrderNo,
                                           ref stockorderpageCommonVariable.companyid, "");
                    _placeOrderStatusCookie = PlaceOrder.placeOrderStatusCookie;
                    Response.Cookies.Add(_placeOrderStatusCookie);
                }
                else
                {
                    stockorderpageCommonVariable.orderStatus = WebCommon.orderStatusLevel.none;
                    stockorderpageCommonVariable.orderSeqNo = 0;
                    stockorderpageCommonVariable.OrderNo = 0;
                    stockorderpageCommonVariable.companyid = 0;
                    PlaceOrder.SavePleaceOrderStatusCookies(ref stockorderpageCommonVariable.orderStatus,
                                            ref stockorderpageCommonVariable.orderSeqNo,
                                            ref stockorderpageCommonVariable.OrderNo,
                                            ref stockorderpageCommonVariable.companyid, "");
                    _placeOrderStatusCookie = PlaceOrder.placeOrderStatusCookie;
                    Response.Cookies.Add(_placeOrderStatusCookie);
                }
            }
            else
            {
                stockorderpageCommonVariable.orderStatus = WebCommon.orderStatusLevel.none;
                stockorderpageCommonVariable.orderSeqNo = 0;
                stockorderpageCommonVariable.OrderNo = 0;
                stockorderpageCommonVariable.companyid = 0;
                PlaceOrder.SavePleaceOrderStatusCookies(ref stockorderpageCommonVariable.orderStatus,
                                        ref stockorderpageCommonVariable.orderSeqNo,
                                        ref stockorderpageCommonVariable.OrderNo,
                                        ref stockorderpageCommonVariable.companyid, "");
                _placeOrderStatusCookie = PlaceOrder.placeOrderStatusCookie;
                Response.Cookies.Add(_placeOrderStatusCookie);
            }
        }
        else
        {
            stockorderpageCommonVariable.orderStatus = WebCommon.orderStatusLevel.none;
            stockorderpageCommonVariable.orderSeqNo = 0;
            stockorderpageCommonVariable.OrderNo = 0;
            stockorderpageCommonVariable.companyid = 0;
            PlaceOrder.SavePleaceOrderStatusCookies(ref stockorderpageCommonVariable.orderStatus,
                                    ref stockorderpageCommonVariable.orderSeqNo,
                                    ref stockorderpageCommonVariable.OrderNo,
                                    ref stockorderpageCommonVariable.companyid, "");
            _placeOrderStatusCookie = PlaceOrder.placeOrderStatusCookie;
            Response.Cookies.Add(_placeOrderStatusCookie);
        }
        if (saveMessage.Length > 0)
        {
            SaveMessageInfo(saveMessage, isSuccess);
        }
    }
    /// <summary>
    /// Shows the message in the save popup, green for success and red otherwise, then focuses its
    /// close button after 100 ms. ShowMessage and view_click register their focus scripts under the
    /// same "FocusScript" key, and only the first registration per request is used.
    /// </summary>
    public void SaveMessageInfo(string msg, bool status)
    {
            lblsaveinfomessage.Text = msg.ToString();
            if (status)
            {
                lblsaveinfomessage.ForeColor = System.Drawing.Color.Green;
            }
            else
            {
                lblsaveinfomessage.ForeColor = System.Drawing.Color.Red;
            }
            mpsaveimageinfo.Show();
            ScriptManager.RegisterStartupScript(this, this.GetType(), "FocusScript", "setTimeout(function(){$get('" + btnsavemessageclose.ClientID + "').focus();}, 100);", true);
    }
    /// <summary>
    /// Clears both error labels and puts the message in lblPassErr when failed is true, or in
    /// lblError otherwise; ShowPopup is registered to run on load.
    /// </summary>
    public void DisplayError(string sMsg, bool failed)
    {
        ClientScript.RegisterStartupScript(this.GetType(), "alert", "ShowPopup();", true);
        lblError.Text = "";
        lblPassErr.Text = "";

        if (failed == true)
            lblPassErr.Text = sMsg;
        else

            lblError.Text = sMsg;
    }

    /// <summary>
    /// Reloads customer details only when hfcustid holds a positive whole number.
    /// </summary>
    public void getcustdetails_click(object sender, EventArgs e)
    {
        int cust = 0;
        int.TryParse(hfcustid.Value, out cust);
        if (cust > 0)
            CustomerDetailsLoad();
    }
    /// <summary>
    /// Puts the text in the error popup and focuses its No button after 100 ms.
    /// </summary>
    private void ShowMessage(string msg)
    {
        lblMessage.Text = msg;
        mperrorpopup.Show();
        ScriptManager.RegisterStartupScript(this, this.GetType(), "FocusScript", "setTimeout(function(){$get('" + btnNo.ClientID + "').focus();}, 100);", true);
    }
    /// <summary>
    /// Passes the session cart table and myCookie to CookiesSave, which fills both cookies by
    /// reference; both are then added to the response. Any exception is logged.
    /// </summary>
    private void Cookiessave(bool addcart)
    {
        try
        {
            HttpCookie CustomerPresCookie = null;
            object dt = Session[sessiontable];
            object typ = Session["uType"];
            object userid = Session["UserID"];
		new WebPlaceOrder().CookiesSave(ref dt, ref myCookie, ref CustomerPresCookie, ref userid, ref typ, Session["uType"].ToString().ToLower().Equals("c") ? Session["UserId"].ToString() : hfcustid.Value, txtcustomername.Text, addcart, "WO");
            Response.Cookies.Add(myCookie);
            Response.Cookies.Add(CustomerPresCookie);
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
    }
    /// <summary>
    /// Returns the cookie cart and adds the refreshed customer-info cookie to the response. On an
    /// exception it returns an empty table, so callers can still check Rows.Count.
    /// </summary>
    public DataTable CookiesLoad()
    {
        DataTable orderitems = new DataTable();
        try
        {
            HttpCookie custoInfoCookie = new HttpCookie(cookiesNameSetting.custoInfoCookieName);
            HttpCookie presCookie = Request.Cookies[cookiesNameSetting.cookieName];
            orderitems = new WebPlaceOrder().getProductListFromCookies(Session["uType"], Session["UserID"], Session["customercompanyid"], ref presCookie, ref custoInfoCookie);
            Response.Cookies.Add(custoInfoCookie);
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
        return orderitems;
    }

    /// <summary>
    /// Shows the item count and the sums of Quantity and Total; an empty table leaves the labels
    /// unchanged.
    /// </summary>
    private void CalculateOrderTotal(DataTable dt)
    {
        try
        {
            if (dt.Rows.Count > 0)
            {
                lbltotalitems.Text = dt.Rows.Count.ToString();
                lblquantity.Text = dt.Compute("Sum(Quantity)", "").ToString();
                lblamount.Text = dt.Compute("Sum(Total)", "").ToString();
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
    }
    /// <summary>
    /// Shows the cart in a popup grid with totals and focuses its close button; an empty cart
    /// reloads the product grid instead.
    /// </summary>
    public void view_click(object sender, EventArgs e)
    {
        try
        {
            HttpCookie custoinfocookie = new HttpCookie(cookiesNameSetting.custoInfoCookieName);
            HttpCookie presCookie = Request.Cookies[cookiesNameSetting.cookieName];
            DataTable dt = new WebPlaceOrder().getProductListFromCookies(Session["uType"], Session["UserID"], Session["customercompanyid"], ref presCookie, ref custoinfocookie);
            Response.Cookies.Add(custoinfocookie);
            if (dt.Rows.Count > 0)
            {
                DataView dv = new DataView(dt);
                // Keeps every row (distinct is false) but only these five columns; a missing
                // column throws into the catch block.
                DataTable tablec = dv.ToTable("Selected", false, new string[] { "Row_Number", "Product_Name", "Quantity", "Price", "Total" });
                gvvieworderitems.DataSource = tablec;
                gvvieworderitems.DataBind();
                mporderdisplay.Show();
                CalculateOrderTotal(dt);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "FocusScript", "setTimeout(function(){$get('" + btnmpclose.ClientID + "').focus();}, 100);", true);

                if (gvvieworderitems.Rows.Count > 0)
                {
                    FreezeGrid(gvvieworderitems);
                }
            }
            else
            {
                StockLoad();
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
    }
    public void cart_click(object sender, EventArgs e)
    {
        try
        {
            CartSave();
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
    }
    /// <summary>
    /// Reads the cookie cart and writes it straight back through CookiesSave with addcart false,
    /// then shows the cart buttons and totals. With an empty cart, Sum(Total) gives DBNull,
    /// Convert.ToDecimal throws and the exception is logged, leaving the amount label as it was.
    /// </summary>
    private void CartSave()
    {
        try
        {
            HttpCookie custoInfoCookie = new HttpCookie(cookiesNameSetting.custoInfoCookieName);
            HttpCookie presCookie = Request.Cookies[cookiesNameSetting.cookieName];
            DataTable orderitems = new WebPlaceOrder().getProductListFromCookies(Session["uType"], Session["UserID"], Session["customercompanyid"], ref presCookie, ref custoInfoCookie);
            object dt = orderitems;
            object utype = Session["uType"];
            object userid = Session["UserID"];
            new WebPlaceOrder().CookiesSave(ref dt, ref presCookie, ref custoInfoCookie, ref userid, ref utype, Session["uType"].ToString().ToLower().Equals("c") ? Session["UserId"].ToString() : hfcustid.Value, txtcustomername.Text, false, "WO");
            Response.Cookies.Add(presCookie);
            Response.Cookies.Add(custoInfoCookie);
            btncart.Style.Add("display", "inline-block");
            btnsave.Style.Add("display", "inline-block");
            btndelete.Style.Add("display", "inline-block");
            btnview.Style.Add("display", "inline-block");
            lbltotalitems.Text = orderitems.Rows.Count.ToString();
            lblquantity.Text = orderitems.Compute("sum(Quantity)", "").ToString();
            lblamount.Text = Convert.ToDecimal(orderitems.Compute("Sum(Total)", "")).ToString();
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
    }
    /// <summary>
    /// Stores the stock-limit setting in hfWODonotAllowOrderQtyGreaterThanTotalStock and sets
    /// column 7's visibility. A setting of "0", or no setting row, hides the column. Then user
    /// setting 17 equal to "1", or "0" with the limit on, shows it. The second call overwrites the
    /// first, so order matters: a setting of "0" with user setting "1" ends up shown.
    /// </summary>
    private void DefaultCheckForStock()
    {
        string query = "select conf_value from configuration where conf_name in ('WODonotAllowOrderQtyGreaterThanTotalStock')";
        DataTable dt = QueryExecuteObject.dataTable(query);

        // dt > 0 then object values are stored in Variable hfWODonotAllowOrderQtyGreaterThanTotalStock 
        if (dt.Rows.Count > 0)
        {
            hfWODonotAllowOrderQtyGreaterThanTotalStock.Value = dt.Rows[0][0].ToString();

            if (dt.Rows[0][0].ToString().Equals("0"))
            {
                Visiblestyle("colhidden");
            }
        }
        else
        {
            //db query not return any row 
            Visiblestyle("colhidden");
        }

        string stockColumnQuery = "Select wuc_value from Wo_user_Configuration where Wuc_id in(17)";
        DataTable stockColumnTable = QueryExecuteObject.dataTable(stockColumnQuery);

        if (stockColumnTable.Rows.Count > 0)
        {
            if (stockColumnTable.Rows[0][0].ToString().Equals("1"))
            {
                Visiblestyle("display:block;");
            }
            else if (stockColumnTable.Rows[0][0].ToString().Equals("0") && hfWODonotAllowOrderQtyGreaterThanTotalStock.Value.Equals("1"))
            {
                Visiblestyle("display:block;");
            }
        }
    }
    /// <summary>
    /// Sets column 7's header and item CssClass to the given value; the last call wins.
    /// </summary>
    private void Visiblestyle(string style)
    {
        gvstockorder.Columns[7].HeaderStyle.CssClass = style;
        gvstockorder.Columns[7].ItemStyle.CssClass = style;
    }
}
