/*
 * Places web sales orders from a cart DataTable and keeps the cart and the order outcome in
 * cookies and a database table. Save validates the cart, groups its rows by company, checks that
 * each ordered company's financial year matches the latest configured one, and saves one
 * sales-order transaction per company. It then tags the saved headers with a shared group key, and
 * its finally block either writes the status cookie or deletes the failing company's partial
 * order. OrderSplitSave cuts a large cart into chunks and calls Save for each one, passing the
 * same pageCommonVariable state through every call so that a failed attempt can be retried with
 * its sequence number. CookiesSave writes the cart as JSON with columns C and Q, and
 * getProductListFromCookies reads that JSON, or the stored database copy, back into full product
 * rows in the SetInitialRow schema.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

/// <summary>
/// Holds the results of one Save call in public fields that the calling page reads after Save
/// returns, along with the status cookie that SavePleaceOrderStatusCookies builds.
/// </summary>
public class WebPlaceOrder
{
	/// <summary>
	/// Set for validation failures whose message is meant for the user; a failure recorded here,
	/// rather than in orderProcessException, leads to no rollback in Save's finally block.
	/// </summary>
	public Exception GeneralException;
	/// <summary>
	/// True when Save chose the login page; the finally block then leaves ResponseRedirectPage as
	/// it is.
	/// </summary>
	public bool ResponseRedirectEndResponce;
	/// <summary>
	/// Copy of the cart rows that shrinks as each company is saved, so after a partial failure it
	/// holds what is still unsaved.
	/// </summary>
	public DataTable SessionDatatable;
	/// <summary>
	/// Set by Save's catch for any failure not already flagged in GeneralException, such as a
	/// transaction that did not save; it drives the rollback and the failed status cookie.
	/// </summary>
	public Exception orderProcessException;
	/// <summary>
	/// Created on first use by SavePleaceOrderStatusCookies and reused by later calls on the same
	/// instance.
	/// </summary>
	public System.Web.HttpCookie placeOrderStatusCookie;

	/// <summary>
	/// Page chosen by Save: login.aspx when session data is missing, otherwise the order page set
	/// in the finally block.
	/// </summary>
	public string ResponseRedirectPage = string.Empty;

    /// <summary>
    /// Validates the session and cart, then saves one sales order per company found in
    /// objdtCurrentTable. The ref pageCommonVariable_* arguments carry the last attempt's status,
    /// sequence number, order number and company between calls. On entry, a failed status for the
    /// same company makes that company reuse the old sequence number, and on exit the finally block
    /// rewrites them. Apart from the minimum-value check, failures are caught and left in
    /// GeneralException or orderProcessException instead of being thrown.
    /// </summary>
    public void Save(
        object Session_uType,
        object Sessiion_UserID,
        string CustomerCode,
        string CustomerName,
        ref object objdtCurrentTable,
        string sqlconnection,
        ref WebCommon.orderStatusLevel pageCommonVariable_orderStatus,
        ref long pageCommonVariable_orderSeqNo,
        ref long pageCommonVariable_OrderNo,
        ref int pageCommonVariable_companyid,
        ref System.Web.HttpCookie myCookie,
        string OrderRemark,
        string visittype
    )
    {
        DataTable mdTranYearTable = null;
        GarreDor.Common.TransactionHeaderData headerdata = null;
        bool WOCustomerwiseOrderLimitStatus = false;
        GeneralException = null;
        orderProcessException = null;
        // The customer-wise limit wins when it is set; otherwise the general limit applies.
        // Example: customer-wise 0 and general 500 gives 500.
        decimal WOOrderLimitValue = WebCommon.WOCustomerwiseOrderLimitValue > 0 ? WebCommon.WOCustomerwiseOrderLimitValue : WebCommon.WOCOrderLimitValue;

        // A customer-wise limit applies to every user type.
        if (WebCommon.WOCustomerwiseOrderLimitValue > 0)
        {
            WOCustomerwiseOrderLimitStatus = true;
        }

        // The general limit applies only to customer users, matched case-insensitively, and only
        // when no customer-wise limit is set. Example: general 500 with user type "R" means no
        // minimum check.
        if (WebCommon.WOCOrderLimitValue > 0 && WebCommon.WOCustomerwiseOrderLimitValue == 0 && Convert.ToString(Session_uType).ToLower() == "c")
        {
            WOCustomerwiseOrderLimitStatus = true;
        }

        if (WOCustomerwiseOrderLimitStatus)
        {
            // Sums the Total column of every row. This throw happens before the try block below,
            // so unlike the other checks its exception leaves Save. Example: limit 500 and rows
            // totalling 450 throw "Minimum OrderValue Rs.500 Is Required..!".
            DataTable dt_orderItems = (DataTable)objdtCurrentTable;

            decimal TotalAmount = dt_orderItems.AsEnumerable().Select(s => s.Field<decimal>("Total")).Sum();
            if (TotalAmount < WOOrderLimitValue)
            {
                GeneralException = new Exception("Minimum OrderValue Rs." + WOOrderLimitValue.ToString("#.#") + " Is Required..!");
                throw GeneralException;
            }
        }

        // Null session values become empty strings so the emptiness checks below can run.
        string uType = Session_uType == null ? "" : Session_uType.ToString();
        string Session_UserID = Sessiion_UserID == null ? "" : Sessiion_UserID.ToString();
        sqlconnection = sqlconnection == null ? "" : sqlconnection;
        DataTable tbl_OrderItems;
        string generatedBy;
        int userId;
        List<OrderContract> orders;
        DataRow[] sortedRows;
        int customerCodeValue;
        int expiryAge;
        dbDataContext db;
        IQueryable<Product_Master> productMasterIquerable;
        string mdTranCompanies;
        List<List<OrderContract>> OrderdataList;
        GarreDor.Common.SaveData cs = null;
        object mdTranYear;
        DataRow[] companyRows;
        object value;
        bool saveStatus;
        int serialNo;
        string currentseqno;
        System.Collections.ObjectModel.ObservableCollection<GarreDor.Common.TransactionData> itemdata;
        long pSeqNo;
        string loggeditem, logheader;
        DataRow[] mrow;
        string mdTranCompanyCondition;
        DataRow[] orderdatas;
        string newmdTranCompanyCondition;
        GarreDor.Common.TransactionData itemdatarow;
        string fieldsandvalue;
        string fieldsandvalue_header;
        DataRow[] remainingItems;
        string sqlstate;
        List<string> SQLConfig;
        try
        {
            // A missing connection, user type or user id sends the user to login;
            // ResponseRedirectEndResponce keeps the finally block from replacing that page.
            if (sqlconnection.Trim().Length.Equals(0))
            {
                ResponseRedirectPage = "login.aspx";
                ResponseRedirectEndResponce = true;
                GeneralException = new Exception("Sqlconnection string is null/empty");
                throw GeneralException;
            }

            if (uType.Trim().Length.Equals(0))
            {
                ResponseRedirectPage = "login.aspx";
                ResponseRedirectEndResponce = true;
                GeneralException = new Exception("uType Sessioin is null/empty");
                throw GeneralException;
            }

            if (Session_UserID.Trim().Length.Equals(0))
            {
                ResponseRedirectPage = "login.aspx";
                ResponseRedirectEndResponce = true;
                GeneralException = new Exception("Userid Session is null/empty");
                throw GeneralException;
            }

            if (CustomerCode.Trim().Length == 0)
            {
                GeneralException = new Exception("Please select the customer.");
                throw GeneralException;
            }

            // A non-numeric code parses to 0 and is rejected.
            customerCodeValue = 0;
            int.TryParse(CustomerCode, out customerCodeValue);
            if (customerCodeValue.Equals(0))
            {
                // Customer users, matched exactly as "C", are sent to login; other users are asked
                // to pick a customer.
                if (Session_uType.ToString().Equals("C"))
                {
                    ResponseRedirectPage = "login.aspx";
                    ResponseRedirectEndResponce = true;
                    GeneralException = new Exception("Customer Code is zero");
                    throw GeneralException;
                }
                else
                {
                    GeneralException = new Exception("Customer Code is zero. Please select the customer");
                    throw GeneralException;
                }
            }

            if (objdtCurrentTable == null)
            {
                GeneralException = new Exception("Order data [table] is null.");
                throw GeneralException;
            }

            tbl_OrderItems = (DataTable)objdtCurrentTable;
            // Starts as all the order rows. After each company is saved, its rows are taken out.
            SessionDatatable = tbl_OrderItems.Copy();

            orders = new List<OrderContract>();

            // "C" is kept as it is; every other user type is recorded as "R".
            generatedBy = uType;
            if (generatedBy != "C") { generatedBy = "R"; }
            userId = Convert.ToInt32(Session_UserID);

            // Rows are sorted by company id so each company's items sit together in orders.
            sortedRows = tbl_OrderItems.Select("", "companyid");
            foreach (DataRow dr in sortedRows)
            {
                // When both settings are on, any row whose expiry age is at or under the allowance
                // stops the whole order before anything is saved. A blank or non-numeric age
                // parses to 0 and is rejected. Example: with an allowance of 30, age 25 is
                // rejected and age 31 is accepted.
                if (WebCommon.AllowExpiryDaysSA > 0 && WebCommon.WODontAllowdExpiryItem.Equals(1))
                {
                    expiryAge = 0;
                    int.TryParse(dr["prod_expiry_age"].ToString(), out expiryAge);
                    if (expiryAge <= WebCommon.AllowExpiryDaysSA)
                    {
                        GeneralException = new Exception("Expiry product not allowed. Please delete and try again.");
                        throw GeneralException;
                    }
                }

                OrderContract order = new OrderContract();
                order.BillNo = 0;
                order.Custcompanyid = 0;
                order.CustomerCode = customerCodeValue;
                order.OrderDate = DateTime.Now.ToString();
                // Convert.ToInt32 rounds a decimal quantity to the nearest integer, with ties
                // going to the even number.
                order.OrderCount = Convert.ToInt32(dr["Quantity"]);
                // The row's Free value travels in OrderNo and is written to itemdatarow.Free
                // later; a blank Free becomes 0.
                order.OrderNo = string.IsNullOrEmpty(dr["Free"].ToString()) ? 0 : Convert.ToInt32(dr["Free"]);
                order.OrderRemark = OrderRemark;
                order.ProductCode = Convert.ToInt32(dr["Product_Code"]);
                order.ProductMRP = Convert.ToDouble(dr["MRP"]);
                order.ProductSaleRate = Convert.ToDouble(dr["Price"]);
                order.prodcompanyid = Convert.ToInt32(dr["CompanyID"]);
                order.UserId = userId;
                order.Visittype = visittype;
                order.GeneratedBy = generatedBy;

                orders.Add(order);
            }

            db = new dbDataContext();
            productMasterIquerable = db.Product_Masters;

            // group by company id
            OrderdataList = orders.GroupBy(u => u.prodcompanyid).Select(grp => grp.ToList()).ToList();

            // The configured WOCompanyid value is placed as-is inside the IN list below, so it is
            // expected to be a comma-separated list of company ids.
            mdTranCompanies = db.configurations.Where(a => a.Conf_name == "WOCompanyid").Select(a => a.conf_value).FirstOrDefault();

            // Returns one row per configured company that has a default, unsubmitted financial
            // year. Each row carries the latest year and end date plus three working columns:
            // Saved (0), and soh_group_seqno and soh_group_seqno_condition (both empty).
            mdTranYearTable = QueryExecuteObject.dataTable(
                "select fyd_companyid, cmp_name, cmp_shortname, max(fyd_tranyear) as fyd_tranyear, " +
                "max(fyd_enddate) as fyd_enddate,  0 as Saved, '' as soh_group_seqno, '' as soh_group_seqno_condition " +
                "from company_master as cmp inner join financialyear_details as fyd with(nolock)  " +
                "on fyd.fyd_issubmitted=0 and fyd.fyd_isdefault=1 and fyd.fyd_companyid=cmp.cmp_id " +
                "where cmp.cmp_id in(" + mdTranCompanies + ") " +
                "group by fyd_companyid, cmp_name, cmp_shortname"
            );

            // The working columns are made writable and nullable, and the text ones get room for
            // 250 characters, because the save loop writes into them.
            mdTranYearTable.Columns["Saved"].ReadOnly = false;
            mdTranYearTable.Columns["Saved"].AllowDBNull = true;

            mdTranYearTable.Columns["soh_group_seqno"].ReadOnly = false;
            mdTranYearTable.Columns["soh_group_seqno"].AllowDBNull = true;
            mdTranYearTable.Columns["soh_group_seqno"].MaxLength = 250;

            mdTranYearTable.Columns["soh_group_seqno_condition"].ReadOnly = false;
            mdTranYearTable.Columns["soh_group_seqno_condition"].AllowDBNull = true;
            mdTranYearTable.Columns["soh_group_seqno_condition"].MaxLength = 250;
            // No rows are added to this table, so the default value serves only as storage. It
            // holds the start of a SQL condition that matches a header by
            // "seqno~companyid~tranyear~customercode", and the loop appends the quoted key and a
            // closing parenthesis.
            mdTranYearTable.Columns["soh_group_seqno_condition"].DefaultValue = "((cast(soh_seqno as varchar)+'~'+cast(soh_companyid as varchar)+'~'+soh_tranyear+'~'+cast(soh_customercode as varchar))=";

            // Every ordered company's transaction year must equal this largest value over all
            // configured companies.
            mdTranYear = mdTranYearTable.Compute("max(fyd_tranyear)", string.Empty);

            // check financial year for all company code which is entered order
            foreach (List<OrderContract> rec in OrderdataList)
            {
                try
                {

                    companyRows = mdTranYearTable.Select("fyd_companyid=" + rec[0].prodcompanyid);
                    if (companyRows.Length.Equals(0))
                    {
                        throw new Exception("Transaction year not found for the company of " + rec[0].prodcompanyid);
                    }

                    value = companyRows[0]["fyd_tranyear"].ToString();
                    if (value.ToString().Trim().Length.Equals(0))
                    {
                        throw new Exception("Getting transaction year is empty for the company of " + rec[0].prodcompanyid);
                    }

                    // Example: two configured companies have years Y1 and Y2, with Y2 the larger;
                    // an order holding items of the Y1 company fails here.
                    if (!mdTranYear.ToString().Equals(value.ToString()))
                    {
                        throw new Exception(
                            "Multiple financial year not allowed for sales order. Current financial year is " +
                            mdTranYear.ToString() + ". Compare with company id " + rec[0].prodcompanyid + " financial year is " +
                            value.ToString() + " not matched."
                        );
                    }
                }
                catch (Exception ex)
                {
                    // Recording it in GeneralException makes the outer catch treat it as a
                    // validation failure, so no rollback or status cookie follows.
                    GeneralException = ex;
                    throw ex;
                }
            }

            saveStatus = true;
            currentseqno = "";
            foreach (List<OrderContract> rec in OrderdataList)
            {
                int CompanyID = rec[0].prodcompanyid;
                serialNo = 0;
                headerdata = new GarreDor.Common.TransactionHeaderData();
                itemdata = new System.Collections.ObjectModel.ObservableCollection<GarreDor.Common.TransactionData>();
                cs = null;
                pSeqNo = 0;

                // Retry path: when the last attempt failed for this same company and left a
                // sequence number, that number is reused and SaveData recalls the old transaction
                // for edit. Every other company gets a fresh save.
                if (
                    pageCommonVariable_orderStatus == WebCommon.orderStatusLevel.failed &&
                    pageCommonVariable_orderSeqNo > 0 &&
                    pageCommonVariable_companyid.Equals(CompanyID)
                )
                {
                    pSeqNo = pageCommonVariable_orderSeqNo;
                    cs = new GarreDor.Common.SaveData(
                        GarreDor.Common.SaveData.formRefreshType.recallOldTransactionForEdit
                    );
                }
                else
                {
                    cs = new GarreDor.Common.SaveData(
                        GarreDor.Common.SaveData.formRefreshType.forceFreshSaving
                    );
                }

                headerdata.ClearData();
                loggeditem = "";
                logheader = "";
                // In a .NET format string "/" is the culture's date separator, so a culture using
                // "-" would give dd-MM-yyyy; the Replace forces slashes.
                headerdata.BillDate = DateTime.Now.ToString("dd/MM/yyyy").Replace("-", "/");
                // Zero for a fresh save.
                headerdata.Seqno = pSeqNo;
                foreach (OrderContract order in rec)
                {
                    serialNo++;
                    itemdatarow = new GarreDor.Common.TransactionData();
                    // Sets a shared static company code before each row is saved; every item in
                    // rec has the same company.
                    GarreDor.Common.GlobalVariables.companyCode = order.prodcompanyid;
                    // TranYear is reset first, so a company with no year row would leave it empty;
                    // the earlier check has already ruled that out.
                    headerdata.TranYear = "";
                    mrow = mdTranYearTable.Select("fyd_companyid=" + order.prodcompanyid);
                    foreach (DataRow dr in mrow)
                    {
                        headerdata.TranYear = dr["fyd_tranyear"].ToString();
                    }

                    // Header fields are rewritten from every item, but all items in one group
                    // share the same customer, remark, visit type, company, user and generator.
                    headerdata.Code = order.CustomerCode;
                    headerdata.Remarks = order.OrderRemark;
                    headerdata.DrName = order.Visittype;
                    headerdata.Name = "";
                    headerdata.CompanyCode = order.prodcompanyid;
                    headerdata.UserCode = order.UserId;
                    headerdata.GeneratedBy = order.GeneratedBy;
                    itemdatarow.ProductCode = order.ProductCode;
                    itemdatarow.Qty = order.OrderCount.ToString();
                    itemdatarow.Free = order.OrderNo.ToString();
                    itemdatarow.PRate = 0;
                    // Rates arrive as double and are turned into decimal through their string
                    // form.
                    itemdatarow.Rate = decimal.Parse(order.ProductSaleRate.ToString());
                    itemdatarow.SRate = decimal.Parse(order.ProductSaleRate.ToString());
                    itemdatarow.MRPRate = decimal.Parse(order.ProductMRP.ToString());
                    // Two database lookups per item; a product code absent from Product_Master
                    // yields the default value of the column type.
                    itemdatarow.BaseUnit = productMasterIquerable.Where(a => a.Prod_Code == order.ProductCode).Select(a => a.Prod_BaseUnit).FirstOrDefault();
                    itemdatarow.TaxCode = productMasterIquerable.Where(a => a.Prod_Code == order.ProductCode).Select(a => a.Prod_Recent_SalTax).FirstOrDefault();
                    // Sno and RowSerial both count from 1 within each company.
                    itemdatarow.Sno = serialNo;
                    itemdatarow.RowSerial = serialNo;
                    itemdata.Add(itemdatarow);
                    // Each row is handed to SaveData as soon as it is built; totals and the
                    // transaction save follow once per company.
                    cs.SaveCurrentRow(GarreDor.Common.helpFormCollection.PageCommonObjFormCol.SalesOrder, headerdata, itemdatarow, true, true);
                    // Logging is on when the WebOrderConfig setting WriteLogDataCollection is "1";
                    // every public property is written as "Name = value,".
                    if (WebConfigINI.value(WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.WriteLogDataCollection).Equals("1"))
                    {
                        fieldsandvalue = "";
                        foreach (System.Reflection.PropertyInfo prop in itemdatarow.GetType().GetProperties())
                        {
                            fieldsandvalue = fieldsandvalue + prop.Name + " = " + prop.GetValue(itemdatarow, null) + ",";
                        }

                        loggeditem = loggeditem + fieldsandvalue + Environment.NewLine;
                    }
                }

                // The header is logged, totals are computed, and then the whole company is saved
                // in one SaveTransaction call.
                if (itemdata.Count > 0)  // save
                {
                    if (WebConfigINI.value(WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.WriteLogDataCollection).Equals("1"))
                    {
                        fieldsandvalue_header = "";
                        foreach (System.Reflection.PropertyInfo prop in headerdata.GetType().GetProperties())
                        {
                            fieldsandvalue_header = fieldsandvalue_header + prop.Name + " = " + prop.GetValue(headerdata, null) + ",";
                        }

                        logheader = logheader + fieldsandvalue_header;
                    }

                    cs.CalculateTotal(GarreDor.Common.helpFormCollection.PageCommonObjFormCol.SalesOrder, headerdata, itemdata, true, true, false);
                    saveStatus = cs.SaveTransaction(GarreDor.Common.helpFormCollection.PageCommonObjFormCol.SalesOrder, headerdata, itemdata, true);
                    // A false result is thrown without setting GeneralException, so it becomes
                    // orderProcessException and the finally block deletes this company's partial
                    // header and detail rows.
                    if (!saveStatus)
                    {
                        throw new Exception("Sales order not saved for the company of " + headerdata.CompanyCode);
                    }
                    // Every company saved in this call shares the first saved company's key
                    // "Seqno~CompanyCode~TranYear" as its group sequence, while each row's
                    // condition ends with its own key. Example: sequence 15, company 3 and year Y
                    // give "15~3~Y" to all of them, and the condition for customer 420 ends with
                    // '15~3~Y~420').
                    orderdatas = mdTranYearTable.Select("fyd_companyid=" + headerdata.CompanyCode);
                    foreach (DataRow dr in orderdatas)
                    {
                        if (saveStatus)
                        {
                            if (currentseqno.Trim().Length.Equals(0))
                            {
                                currentseqno = headerdata.Seqno + "~" + headerdata.CompanyCode + "~" + headerdata.TranYear;
                            }
                            dr["Saved"] = 1;
                            dr["soh_group_seqno"] = currentseqno;
                            newmdTranCompanyCondition = mdTranYearTable.Columns["soh_group_seqno_condition"].DefaultValue.ToString();
                            newmdTranCompanyCondition = newmdTranCompanyCondition + "'" + headerdata.Seqno + "~" + headerdata.CompanyCode + "~" + headerdata.TranYear + "~" + headerdata.Code + "')";
                            dr["soh_group_seqno_condition"] = newmdTranCompanyCondition;
                        }
                    }

                    mdTranYearTable.AcceptChanges();

                    // The rows of the companies not saved yet; empty once every company is saved.
                    remainingItems = SessionDatatable.Select("CompanyID<>" + headerdata.CompanyCode);
                    if (remainingItems.Length > 0)
                    {
                        // CopyToDataTable throws on an empty sequence, so when nothing is left the
                        // schema is cloned with no rows instead.
                        SessionDatatable = remainingItems.CopyToDataTable();
                    }
                    else
                    {
                        SessionDatatable = SessionDatatable.Clone();
                    }

                    if (WebConfigINI.value(WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.WriteLogDataCollection).Equals("1"))
                    {
                        try
                        {
                            // A failed log write is ignored so that it cannot turn a saved company
                            // into a failure.
                            Log.writeInformation(
                                Environment.NewLine + "Sales Order Header" + Environment.NewLine +
                                logheader + Environment.NewLine +
                                "Sales Order Detail" + Environment.NewLine +
                                loggeditem
                            );
                        }
                        catch { }
                    }
                }
            }

            // After all companies are processed, the saved rows' conditions are joined with " or
            // ". Every matched header gets the shared group sequence and soh_data_uploaded_in_crm
            // 0, and then the CRM summary is requested. Example: two saved companies give "cond1
            // or cond2". Any failure in this block is ignored.
            try
            {
                sqlstate = "";
                mdTranCompanies = "";
                mdTranCompanyCondition = "";
                orderdatas = mdTranYearTable.Select("Saved=1");
                foreach (DataRow dr in orderdatas)
                {
                    mdTranCompanyCondition = mdTranCompanyCondition + (mdTranCompanyCondition.Trim().Length > 0 ? " or " : "") + dr["soh_group_seqno_condition"].ToString();
                    // Only the first saved row's group sequence is kept; all saved rows carry the
                    // same one.
                    mdTranCompanies = mdTranCompanies.Trim().Length.Equals(0) ? dr["soh_group_seqno"].ToString() : mdTranCompanies;
                }

                sqlstate = "update salesorder_header set soh_data_uploaded_in_crm=0, soh_group_seqno='" + mdTranCompanies + "' where " + mdTranCompanyCondition;

                QueryExecuteObject.ExecuteQuery(sqlstate);
                WebCommon.RequestWebOrderSummaryToCRM(mdTranCompanies);
            }
            catch
            { }

            try
            {
                // Clears this user's stored cart for the WO screen, using the same procedure
                // CookiesSave uses to store it; failures are ignored.
                QueryExecuteObject.ExecuteQuery("exec usp_save_cookies_data " + userId + ",'','','WO'");
            }
            catch
            { }

            try
            {
                // Hands the caller a new, empty cart cookie in place of the old one.
                myCookie = new System.Web.HttpCookie(cookiesNameSetting.cookieName);
                myCookie.Value = "";
            }
            catch
            { }

        }
        catch (Exception ex)
        {
            // Validation failures set GeneralException before throwing, so here it is replaced by
            // the caught exception, which carries the validation message. Anything else is treated
            // as an unexpected failure for the finally block to roll back.
            if (GeneralException == null)
            {
                orderProcessException = ex;
            }
            else
            {
                GeneralException = ex;
            }
        }
        finally
        {
            // headerdata is non-null once the per-company loop has started, and then it holds the
            // last company handled.
            if (headerdata != null)
            {

                // Success needs a sequence number and bill number left in headerdata by the save,
                // and no process failure; the status cookie then records them with an empty
                // message.
                if (headerdata.Seqno > 0 && headerdata.Billno > 0 && orderProcessException == null)
                {
                    pageCommonVariable_orderStatus = WebCommon.orderStatusLevel.success;
                    pageCommonVariable_orderSeqNo = headerdata.Seqno;
                    pageCommonVariable_OrderNo = headerdata.Billno;
                    pageCommonVariable_companyid = headerdata.CompanyCode;
                    SavePleaceOrderStatusCookies(ref pageCommonVariable_orderStatus, ref pageCommonVariable_orderSeqNo, ref pageCommonVariable_OrderNo, ref pageCommonVariable_companyid, "");
                }
                else if (orderProcessException != null)
                {
                    // Lists the short names of companies already saved (Saved=1) so the user can
                    // see which part of the order went through.
                    string placeOrderMessage = "";
                    if (mdTranYearTable != null)
                    {
                        placeOrderMessage = string.Join(",", mdTranYearTable.Select("Saved=1").Select(x => x.Field<string>("cmp_shortname").ToString()).ToArray());
                        if (placeOrderMessage.Trim().Length > 0)
                        {
                            placeOrderMessage = " Company name " + placeOrderMessage + " saved successfuly. Remaining item not saved try again place order.";
                        }
                    }

                    placeOrderMessage = "Customer code " + headerdata.Code + placeOrderMessage + " *** Error message is " + orderProcessException.Message;

                    SQLConfig = new List<string>();
                    // Deletes only the bill-mode-1 header and the detail rows of the company being
                    // saved when the failure happened, in one BeginCommit call; companies saved
                    // earlier are kept.
                    SQLConfig.Add("delete from SalesOrder_detail where sod_seqno in " +
                        "(select soh_seqno from SalesOrder_header where soh_billmode=1 and soh_seqno=" + headerdata.Seqno + " and soh_tranyear='" + headerdata.TranYear + "' and soh_companyid=" + headerdata.CompanyCode + ") " +
                        "and sod_tranyear='" + headerdata.TranYear + "' and sod_companyid=" + headerdata.CompanyCode
                    );
                    SQLConfig.Add("delete from SalesOrder_header where soh_billmode=1 and soh_seqno=" + headerdata.Seqno + " and soh_tranyear='" + headerdata.TranYear + "' and soh_companyid=" + headerdata.CompanyCode);
                    QueryExecuteObject.BeginCommit(SQLConfig);
                    // The failed status with this sequence number lets the next Save call for the
                    // same company take the retry path.
                    pageCommonVariable_orderStatus = WebCommon.orderStatusLevel.failed;
                    pageCommonVariable_orderSeqNo = headerdata.Seqno;
                    pageCommonVariable_OrderNo = headerdata.Billno;
                    pageCommonVariable_companyid = headerdata.CompanyCode;
                    SavePleaceOrderStatusCookies(ref pageCommonVariable_orderStatus, ref pageCommonVariable_orderSeqNo, ref pageCommonVariable_OrderNo, ref pageCommonVariable_companyid, placeOrderMessage);
                    Log.writeLog(orderProcessException);
                }
            }
            else
            {
                // With no headerdata, the failure came before any company was saved, so the state
                // is reset to zeros and only the message goes into the cookie. A failure kept only
                // in GeneralException writes nothing here.
                if (orderProcessException != null)
                {
                    pageCommonVariable_orderStatus = WebCommon.orderStatusLevel.failed;
                    pageCommonVariable_orderSeqNo = 0;
                    pageCommonVariable_OrderNo = 0;
                    pageCommonVariable_companyid = 0;
                    SavePleaceOrderStatusCookies(ref pageCommonVariable_orderStatus, ref pageCommonVariable_orderSeqNo, ref pageCommonVariable_OrderNo, ref pageCommonVariable_companyid, orderProcessException.Message);
                    Log.writeLog(orderProcessException);
                }
            }

            // The login checks above keep their login page.
            if (!ResponseRedirectEndResponce)
            {
                if (!Session_uType.Equals("C"))
                {
                    ResponseRedirectPage = "OrderPage.aspx?CustomerName=" + System.Web.HttpUtility.UrlEncode(CustomerName) + "&CustomerCode=" + CustomerCode;
                    ResponseRedirectEndResponce = false;
                }
                else
                {
                    ResponseRedirectPage = "OrderPage.aspx";
                    ResponseRedirectEndResponce = false;
                }
            }
        }
    }

    /// <summary>
    /// Writes the last order outcome to placeOrderStatusCookie as
    /// "seqno~orderno~status~message~companyid", where status is "success", "failed" or "none".
    /// Example: sequence 15, order 102, success, company 3 and no message give "15~102~success~~3".
    /// The cookie lasts 20 days, and any failure is logged and not rethrown.
    /// </summary>
    public void SavePleaceOrderStatusCookies(
        ref WebCommon.orderStatusLevel pageCommonVariable_orderStatus,
        ref long pageCommonVariable_orderSeqNo,
        ref long pageCommonVariable_OrderNo,
        ref int pageCommonVariable_companyid,
        string exceptionMessage
    )
    {
        try
        {
            if (placeOrderStatusCookie == null)
            {
                placeOrderStatusCookie = new System.Web.HttpCookie(cookiesNameSetting.placedOrderStatusCookieName);
            }

            string orderStatus = "none";
            if (pageCommonVariable_orderStatus == WebCommon.orderStatusLevel.success)
            {
                orderStatus = "success";
            }
            else if (pageCommonVariable_orderStatus == WebCommon.orderStatusLevel.failed)
            {
                orderStatus = "failed";
            }

            placeOrderStatusCookie.Value =
                pageCommonVariable_orderSeqNo + "~" +
                pageCommonVariable_OrderNo + "~" +
                orderStatus + "~" +
                exceptionMessage + "~" +
                pageCommonVariable_companyid;

            placeOrderStatusCookie.Expires = DateTime.Now.AddDays(20);
        }
        catch(Exception ex)
        {
            Log.writeLog(ex);
        }
    }

    public DataTable getProductListFromCookies(
        object Session_uType,
        object Session_UserID,
        object Session_CustomerCompanyid,
        ref System.Web.HttpCookie myCookie,
        ref System.Web.HttpCookie custInfoCookie
    )
    {
        // Null session values become empty strings.
        Session_uType = Session_uType == null ? "" : Session_uType;
        Session_UserID = Session_UserID == null ? "" : Session_UserID;
        Session_CustomerCompanyid = Session_CustomerCompanyid == null ? "" : Session_CustomerCompanyid;

        string jsonPhase = "";
        // A cookie holding an empty string or the text "null" counts as no cart.
        if (myCookie != null && myCookie.Value != "" && !string.IsNullOrEmpty(myCookie.Value) && myCookie.Value != "null")
        {
            jsonPhase = myCookie.Value;
        }

        // if string empty then get data from database
        if (jsonPhase.Equals("") && Session_UserID != null)
        {
            // With no cart cookie, the copy stored by CookiesSave is read from cookies_data for
            // this login and the WO screen; a non-numeric user id gives login 0. When several rows
            // match, the last one wins, and for non-customer users the customer-info cookie is
            // rebuilt from its header value.
            DataTable cookiesValuedatable;
            try
            {
                long loginId = 0;
                long.TryParse(Session_UserID.ToString(), out loginId);
                cookiesValuedatable = QueryExecuteObject.dataTable(
                    "select * from cookies_data where cd_screen_tag='WO' and cd_loginid=" + loginId
                );

                foreach (DataRow dr in cookiesValuedatable.Rows)
                {
                    jsonPhase = dr["cd_detail_value"].ToString();
                    custInfoCookie = new System.Web.HttpCookie(cookiesNameSetting.custoInfoCookieName);
                    custInfoCookie.Value = "";
                    Session_uType = Session_uType == null ? "" : Session_uType;
                    if (Session_uType.ToString() != "C")
                    {
                        custInfoCookie.Value = dr["cd_header_value"].ToString();
                    }

                    custInfoCookie.Expires = DateTime.Now.AddDays(20);
                }
            }
            catch(Exception ex)
            {
                Log.writeLog(ex);
            }
        }

        int quantity, companyId, Prod_expiry_age;
        long productCode;
        string prod_name, Offer;
        string cmp_shortname, Prod_min_expiry, prod_alternatecode, boxPk, Prod_minbillqty;
        string Prod_maxbillqty, config_qty, MFR;
        decimal price, mrp, tax, stock;
        DataRow drnew;
        // Stays an empty table with no columns when there is no cart JSON.
        DataTable productTable = new DataTable();
        {
            try
            {
                if (jsonPhase.Trim().Length > 0)
                {
                    productTable = SetInitialRow();
                    // The JSON holds rows with product code C and quantity Q, as written by
                    // CookiesSave.
                    DataTable cartTable = WebCommon.jsonToDataTable(jsonPhase);

                    List<string> items = cartTable.AsEnumerable().Select(r => r.Field<string>("C")).ToList();
                    string itemscode = string.Join(",", items);
                    if (itemscode.Length > 0)
                    {
                        // The cart's codes are passed as one comma-separated list, with single
                        // quotes doubled, to usp_web_product_list, which returns current product
                        // details.
                        string sSql = "usp_web_product_list " + WebCommon.WOCProductLOVShowStockItemOnly_14 + ",0,'', 0, 0,'" + itemscode.Replace("'", "''") + "',1,-1";
                        DataTable productListTable = QueryExecuteObject.dataTable(sSql);
                        int i = 0;
                        foreach (DataRow dr in productListTable.Rows)
                        {
                            i++;
                            companyId = Convert.ToInt32(dr["prod_companyid"].ToString());
                            productCode = Convert.ToInt64(dr["prod_code"].ToString());
                            prod_name = dr["prod_name"].ToString();
                            Offer = dr["Offer"].ToString();
                            price = Convert.ToDecimal(dr["prod_recent_salrate"].ToString());
                            mrp = Convert.ToDecimal(dr["prod_recent_mrp"].ToString());
                            tax = Convert.ToDecimal(dr["tax"].ToString());
                            stock = Convert.ToDecimal(dr["qty"].ToString());
                            Prod_expiry_age = Convert.ToInt32(dr["prod_expiry_age"].ToString());
                            cmp_shortname = dr["cmp_shortname"].ToString();
                            Prod_min_expiry = Convert.ToDateTime(dr["prod_min_expiry"]).ToString("MM/yy");
                            prod_alternatecode = dr["prod_alternatecode"].ToString();
                            boxPk = dr["prod_Pack"].ToString();
                            Prod_minbillqty = dr["Prod_minbillqty"].ToString();
                            Prod_maxbillqty = dr["Prod_maxbillqty"].ToString();
                            config_qty = dr["config_qty"].ToString();
                            MFR = dr["prod_mfrshortname"].ToString();
                            quantity = 0;
                            // Each returned product is matched back to its cart row for the
                            // quantity. An unmatched product, or a quantity that does not parse as
                            // an integer, gets quantity 0 and total 0.
                            DataRow[] cartRows = cartTable.Select("C='" + productCode + "'");
                            decimal total = 0;

                            if (cartRows.Length > 0)
                            {
                                int.TryParse(cartRows[0]["Q"].ToString(), out quantity);
                                total = TaxCalculation(quantity, price, tax);
                            }

                            drnew = productTable.NewRow();
                            // Row_Number counts the returned products from 1.
                            drnew["Row_Number"] = i;
                            drnew["Product_Code"] = productCode;
                            drnew["Product_Name"] = prod_name;
                            drnew["Quantity"] = quantity;
                            drnew["Free"] = 0;
                            drnew["Offer"] = Offer;
                            drnew["Price"] = price;
                            drnew["MRP"] = mrp;
                            drnew["Total"] = total;
                            drnew["Tax"] = tax;
                            drnew["CompanyID"] = companyId;
                            drnew["Stock"] = stock;
                            drnew["prod_expiry_age"] = Prod_expiry_age;
                            drnew["cmp_shortname"] = cmp_shortname;
                            drnew["prod_min_expiry"] = Prod_min_expiry;
                            drnew["prod_alternatecode"] = prod_alternatecode;
                            drnew["Boxpk"] = boxPk;
                            drnew["Prod_minbillqty"] = Prod_minbillqty;
                            drnew["Prod_maxbillqty"] = Prod_maxbillqty;
                            drnew["ConfigQty"] = config_qty;
                            drnew["MFR"] = MFR;

                            productTable.Rows.Add(drnew);
                            productTable.AcceptChanges();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, and the rows added so far are returned.
                Log.writeLog(ex);
            }
        }

        return productTable;
    }

    /// <summary>
    /// Returns qty × price plus the tax percentage, rounded to 2 decimals using Math.Round's
    /// default round-half-to-even rule. Example: 3 × 10.50 = 31.50, and 12% tax adds 3.78, giving
    /// 35.28.
    /// </summary>
    public decimal TaxCalculation(int qty, decimal price, decimal tax)
    {
        decimal taxamount = 0;
        decimal subtotal = qty * price;
        taxamount = Math.Round(subtotal + ((subtotal * tax) / 100), 2);
        return taxamount;
    }

    /// <summary>
    /// Defines the cart table used by all the methods here. Save sums Total as decimal and reads
    /// Quantity, Free, Price, MRP, Product_Code and CompanyID, while CookiesSave keeps only
    /// Product_Code and Quantity. CompanyID is text, so OrderSplitSave sorts it as text.
    /// </summary>
    public DataTable SetInitialRow()
    {
        return new DataTable(){
            Columns =
                {
                new DataColumn("Row_Number", typeof(Int32)),
                new DataColumn("Product_Code", typeof(string)),
                new DataColumn("Product_Name", typeof(string)),
                new DataColumn("Quantity", typeof(decimal)),
                new DataColumn("Free", typeof(string)),
                new DataColumn("Offer", typeof(string)),
                new DataColumn("Price", typeof(decimal)),
                new DataColumn("MRP", typeof(decimal)),
                new DataColumn("Total", typeof(decimal)),
                new DataColumn("Tax", typeof(string)),
                new DataColumn("CompanyID", typeof(string)),
                new DataColumn("Stock", typeof(decimal)),
                new DataColumn("prod_expiry_age", typeof(string)),
                new DataColumn("cmp_shortname", typeof(string)),
                new DataColumn("prod_min_expiry", typeof(string)),
                new DataColumn("prod_alternatecode", typeof(string)),
                new DataColumn("Boxpk", typeof(string)),
                new DataColumn("Prod_minbillqty", typeof(string)),
                new DataColumn("Prod_maxbillqty", typeof(string)),
                new DataColumn("ConfigQty", typeof(string)),
                new DataColumn("MFR", typeof(string)),
                }
        };
    }

    /// <summary>
    /// Saves the cart's product codes and quantities as JSON in JsonDataCookie (60 days) and the
    /// chosen customer in CustInfoCookie (20 days). When addcart is set, the same data is also
    /// stored in the database for this user and screen tag.
    /// </summary>
    public void CookiesSave(
        ref object objdtCurrentTable,
        ref System.Web.HttpCookie JsonDataCookie,
        ref System.Web.HttpCookie CustInfoCookie,
        ref object UserId,
        ref object uType,
        string CustomerCode,
        string CustomerName,
        bool addcart,
        string screentag
    )
    {
        try
        {
            // Cleared first, so if building the JSON fails the cookie is left empty.
            JsonDataCookie.Value = "";
            string json;
            string cookiesuserid = "";
            string cookvalue = "";
            string sqlstat = "";
            DataTable tbl = (DataTable)objdtCurrentTable;
            DataView view = new DataView(tbl);
            // Keeps only Product_Code and Quantity and renames them C and Q, the names
            // getProductListFromCookies reads.
            DataTable sele = view.ToTable("Selected", false, "Product_Code", "Quantity");
            sele.Columns["Product_Code"].ColumnName = "C";
            sele.Columns["Quantity"].ColumnName = "Q";
            json = Newtonsoft.Json.JsonConvert.SerializeObject(sele);
            try
            {
                if (addcart)
                {
                    cookiesuserid = UserId.ToString();
                    cookvalue = "";
                    // The stored header is "code~name" for non-customer users and "userid~name"
                    // for customer users.
                    if (uType.ToString() != "C")
                    {
                        cookvalue = CustomerCode + "~" + CustomerName;
                    }
                    else
                    {
                        cookvalue = cookiesuserid + "~" + CustomerName;
                    }

                    long loginId = 0;
                    long.TryParse(cookiesuserid, out loginId);
                    // Quotes in every text argument are doubled, and a non-numeric user id is
                    // stored under login 0.
                    sqlstat = "exec usp_save_cookies_data " + loginId + ",'" + cookvalue.Replace("'", "''") + "','" + json.Replace("'", "''") + "','" + (screentag ?? "").Replace("'", "''") + "'";
                    QueryExecuteObject.ExecuteQuery(sqlstat);
                }
            }
            catch (Exception ex)
            {
                // A database failure is logged together with the statement, and the cookies are
                // still written.
                Log.writeLog(ex, sqlstat);
            }

            JsonDataCookie.Value = json;
            JsonDataCookie.Expires = DateTime.Now.AddDays(60);
            CustInfoCookie = new System.Web.HttpCookie(cookiesNameSetting.custoInfoCookieName);
            CustInfoCookie.Value = "";
            // Customer users get an empty customer-info cookie.
            if (uType.ToString() != "C")
            {
                CustInfoCookie.Value = CustomerCode + "~" + CustomerName;
            }

            CustInfoCookie.Expires = DateTime.Now.AddDays(20);
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
    }

    /// <summary>
    /// Saves the cart in chunks of at most the configured item count. Chunks are ordered by
    /// CompanyID as text, so "10" sorts before "9". From the first exception that escapes Save,
    /// that chunk and the remaining ones are merged into errordatatable instead of being saved.
    /// </summary>
    public void OrderSplitSave(
        object Sessiondatatable,
        string customercode,
        string customername,
        string uType,
        string UserID,
        string sqlconnection,
        ref System.Web.HttpCookie myCookie,
        ref DataTable errordatatable
    )
    {
        bool ExitLoop = false;
        // Cleared on each call; each successful chunk appends its order number and a comma, for
        // example "102,103,".
        pageCommonVariable.splitorderno = "";
        // An empty cart saves nothing.
        if (((DataTable)Sessiondatatable).Rows.Count == 0) { return; }
        DataTable sortedOrderTable = ((DataTable)Sessiondatatable).AsEnumerable().OrderBy(s => s.Field<string>("CompanyID")).CopyToDataTable();
        // The chunk size comes from the WOOrderSplitForMaximumNoOfItems_48 setting and must parse
        // as an integer.
        List<DataTable> orderChunks = WebCommon.SplitDataTableTomultiple(sortedOrderTable, int.Parse(WebCommon.WOOrderSplitForMaximumNoOfItems_48));
        if (orderChunks.Count > 1)
        {
            foreach (DataTable dt in orderChunks)
            {
                object objdtCurrentTable = dt;
                int i = 0;
                // After the first failure, ExitLoop sends every later chunk straight to
                // errordatatable.
                if (!ExitLoop)
                {
                    // Renumbers Row_Number from 1 within each chunk.
                    foreach (DataRow dr in dt.Rows)
                    {
                        dr["Row_Number"] = i + 1;
                        i++;
                        dr.AcceptChanges();
                    }

                    if (dt.Rows.Count > 0)
                    {
                        try
                        {
                            // Every chunk shares pageCommonVariable's status, sequence number and
                            // company. So a chunk whose save failed inside Save leaves a failed
                            // state, and the next chunk for the same company uses it to reuse that
                            // sequence number.
                            Save(
                                uType,
                                UserID,
                                customercode,
                                customername,
                                ref objdtCurrentTable,
                                sqlconnection,
                                ref pageCommonVariable.orderStatus,
                                ref pageCommonVariable.orderSeqNo,
                                ref pageCommonVariable.OrderNo,
                                ref pageCommonVariable.companyid,
                                ref myCookie,
                                "",
                                "W" // visit type
                            );
                            // Appended after any Save that returns, including one that recorded
                            // its failure internally, so the number added is whatever OrderNo
                            // holds at that point.
                            pageCommonVariable.splitorderno = pageCommonVariable.splitorderno + pageCommonVariable.OrderNo + ",";
                        }
                        catch (Exception ex)
                        {
                            // The minimum-order-value check throws before Save's own try block, so
                            // its exception arrives here; most other failures are caught inside
                            // Save.
                            Log.writeLog(ex);
                            ExitLoop = true;
                            errordatatable.Merge(dt);
                        }
                    }
                }
                else
                {
                    errordatatable.Merge(dt);
                }
            }
        }
        else
        {
            // A cart that fits in one chunk is saved in a single call, and exceptions from Save
            // reach the caller.
            object objdtCurrentTable = sortedOrderTable;
            Save(
                uType,
                UserID,
                customercode,
                customername,
                ref objdtCurrentTable,
                sqlconnection,
                ref pageCommonVariable.orderStatus,
                ref pageCommonVariable.orderSeqNo,
                ref pageCommonVariable.OrderNo,
                ref pageCommonVariable.companyid,
                ref myCookie,
                "",
                "W"	// visit type
            );
            pageCommonVariable.splitorderno = pageCommonVariable.splitorderno + pageCommonVariable.OrderNo + ",";
        }
    }
}
