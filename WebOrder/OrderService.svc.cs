/*
 * Serves a WCF ordering client. Read operations load users, companies, configuration, customers,
 * balances, products, stock, areas, menus, orders and bills from the database and map each DataRow
 * to a contract object, while PlaceReceipt and SavePlaceOrder write receipts and sales orders
 * through SaveData. Nearly every operation first calls GlobalSetting, which fills shared
 * GlobalVariables and this instance's MultiCompany before any query runs. Sync reads take a last
 * timestamp and return newer rows, capped by the DataSyncMaxRows setting or 2000. Read failures
 * are logged and rethrown as FaultException<string>; the save operations return text summaries
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using GarreDor.Common;
using System.Data;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.ServiceModel;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using System.Reflection;
public class OrderService : IOrderService
{
    string MultiCompany = "1";
    /// <summary>
    /// Prepares a value for a single-quoted SQL literal by doubling every single quote, so O'Neil
    /// becomes O''Neil. It is also used inside DataTable.Select filters, whose string literals use
    /// the same doubling. Null is returned unchanged, and string concatenation then treats it as
    /// empty text.
    /// </summary>
    private static string SqlText(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }
    /// <summary>
    /// Turns client text into a number that can be concatenated into SQL as digits only. Null,
    /// empty, non-numeric and out-of-range input all give 0, so "123" yields 123 and "12a" yields
    /// 0.
    /// </summary>
    private static long SqlNumber(string value)
    {
        long number = 0;
        long.TryParse(value, out number);
        return number;
    }
    /// <summary>
    /// Prepares the shared settings that later queries read. The order matters: the config
    /// variables are loaded first, then the connection string, then the company code and the
    /// transaction year, and the year query runs on the connection set just before it. The company
    /// code is the first entry of WebCommon.companyids, so "3,5" gives 3. An empty or non-numeric
    /// first entry makes Convert.ToInt32 throw, and callers turn that into a fault.
    /// </summary>
    public void GlobalSetting()
    {
        WebCommon.setConfigVariable();
        GlobalVariables.SQLConnectionStringDonotReset = true;
        GlobalVariables.SqlConnectionString = WebConfigINI.DatabaseConnetion(WebConfigINI.SectionName.WebOrderConnection);
        GlobalVariables.companyCode = Convert.ToInt32(WebCommon.companyids.Split(',')[0]);
        // Picks the default financial year that is not submitted, taking the one with the latest
        // start date when several match. SavePlaceOrder copies this value into each order header.
        GlobalVariables.TranYear = new DatabaseUtil().GetValue("Select top 1 fyd_tranyear from FinancialYear_details with(nolock) where fyd_IsSubmitted=0 and fyd_isdefault=1 Order by fyd_startdate desc", "").ToString();
        MultiCompany = WebCommon.companyids;
    }
    /// <summary>
    /// Returns true without touching configuration or the database, so a successful call only shows
    /// that the service answered.
    /// </summary>
    public bool GetSiteResponce()
    {
        return true;
    }
    /// <summary>
    /// Runs the GetUserDetails procedure for the user id and company list and converts each row.
    /// Any parse failure, such as a non-numeric Uid, discards the whole list and reaches the client
    /// as a fault.
    /// </summary>
    public List<userMaster> GetUserDetails(string UserID)
    {
        DataTable dt = new DataTable();
        List<userMaster> lstUserDetails = new List<userMaster>();
        try
        {
            GlobalSetting();
            List<KeyValuePair> pair = new List<KeyValuePair>();
            pair.Add(new KeyValuePair("@userid", UserID));
            pair.Add(new KeyValuePair("@Companyid", MultiCompany));
            dt = new DatabaseUtil().ExecuteDataSetProcedure("GetUserDetails", pair).Tables[0];

            foreach (DataRow dr in dt.Rows)
            {
                userMaster UserDetail = new userMaster();
                UserDetail.Uid = int.Parse(dr["Uid"].ToString());
                UserDetail.Name = dr["Name"].ToString();
                UserDetail.Password = dr["Password"].ToString();
                UserDetail.birthday = dr["birthday"].ToString();
                // The MaxAllowRatePre column feeds the AllowRatelessPre property; the two names
                // differ.
                UserDetail.AllowRatelessPre = CommonUtil.ConvertTodouble(dr["MaxAllowRatePre"].ToString());
                UserDetail.RepName = dr["RepName"].ToString();
                UserDetail.rep_accesscompany = dr["rep_accesscompany"].ToString();
                // Convert.ToBoolean on text accepts only "True" or "False" in any case. A DBNull
                // gives "", which throws.
                UserDetail.rep_mapcustonly = Convert.ToBoolean(dr["rep_mapcustonly"].ToString());
                lstUserDetails.Add(UserDetail);
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstUserDetails;
    }
    /// <summary>
    /// Returns one CompanyMaster for each company id in MultiCompany. Each entry carries the same
    /// CRMID, read once from registration_master, and CompDefault is 1 only for the company equal
    /// to WebCommon.IntDefaultCompany.
    /// </summary>
    public List<CompanyMaster> GetCompanyDetails()
    {
        DataTable dt = new DataTable();
        List<CompanyMaster> lstCompanyDetails = new List<CompanyMaster>();
        try
        {
            GlobalSetting();
            // The scalar is read once before the loop and reused for every company row.
            object clientId = QueryExecuteObject.ExecuteScalar("select rm_customerid from registration_master with(nolock)");
            dt = new DatabaseUtil().ExecuteQuery("Select Cmp_id, Cmp_Name, cmp_address, cmp_mobileno, cmp_email, cmp_shortname from Company_master where Cmp_id in (" + MultiCompany + ")   ", true);
            foreach (DataRow dr in dt.Rows)
            {
                CompanyMaster CompanyDetails = new CompanyMaster();
                // A null scalar becomes "0". A DBNull converts to "", which TryParse rejects.
                // Non-numeric text is rejected the same way, so CRMID is 0 in all three cases.
                clientId = clientId == null ? "0" : clientId;
                long clientno = 0;
                long.TryParse(clientId.ToString(), out clientno);
                CompanyDetails.CRMID = clientno;
                CompanyDetails.Compid = int.Parse(dr["Cmp_id"].ToString());
                CompanyDetails.CompName = dr["Cmp_Name"].ToString();
                CompanyDetails.CompShortName = dr["cmp_shortname"].ToString();
                CompanyDetails.CompAddress = dr["cmp_address"].ToString();
                CompanyDetails.CompMobile = dr["cmp_mobileno"].ToString();
                CompanyDetails.CompMail = dr["cmp_email"].ToString();
                if (CompanyDetails.Compid == WebCommon.IntDefaultCompany)
                {
                    CompanyDetails.CompDefault = 1;
                }
                else
                {
                    CompanyDetails.CompDefault = 0;
                }
                lstCompanyDetails.Add(CompanyDetails);
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstCompanyDetails;
    }
    /// <summary>
    /// Runs usp_configration_list with LastTS as a number; non-numeric or empty LastTS is sent as
    /// 0. Each row becomes a name, value and caption triple.
    /// </summary>
    public List<ConfigurationData> GetConfigurationData(string LastTS)
    {
        DataTable dt = new DataTable();
        List<ConfigurationData> lstConfigurationData = new List<ConfigurationData>();
        try
        {
            GlobalSetting();
            dt = new DatabaseUtil().ExecuteQuery("exec usp_configration_list " + SqlNumber(LastTS), true);
            foreach (DataRow dr in dt.Rows)
            {
                ConfigurationData ConfigData = new ConfigurationData();
                ConfigData.Config_Key = dr["conf_name"].ToString();
                ConfigData.Config_Value = dr["conf_value"].ToString();
                ConfigData.Config_Caption = dr["cm_config_caption"].ToString();
                lstConfigurationData.Add(ConfigData);
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstConfigurationData;
    }
    public List<CustomerMaster> GetCustomerDetails(string CustID, string UserID)
    {
        DataTable dt = new DataTable();
        List<CustomerMaster> lstCustomerDetail = new List<CustomerMaster>();
        try
        {
            GlobalSetting();
            // The row cap comes from the DataSyncMaxRows setting. Empty or non-numeric text makes
            // Convert.ToInt32 throw; only a numeric value of zero or less falls back to 2000. The
            // same pattern repeats in the sync methods below.
            int getmaxtoprecordcount = Convert.ToInt32(WebConfigINI.value(WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.DataSyncMaxRows).ToString());
            getmaxtoprecordcount = getmaxtoprecordcount <= 0 ? 2000 : getmaxtoprecordcount;
            long reprecordvalue = 0;
            UserID = UserID == null ? "0" : UserID;
            long.TryParse(UserID, out reprecordvalue);
            if (reprecordvalue > 0)
            {
                string repcustomeraccess = new DatabaseUtil().GetValue("Select rep_mapcustonly from rep_master  where rep_code='" + UserID + "'", "0").ToString();
                // Only text equal to "true" in any case keeps the rep filter; every other result,
                // including the "0" default passed to GetValue, resets it to 0.
                if (!repcustomeraccess.ToLower().Equals("true"))
                {
                    reprecordvalue = 0;
                }
            }
            List<KeyValuePair> pair = new List<KeyValuePair>();
            pair.Add(new KeyValuePair("@CustId", 0));
            pair.Add(new KeyValuePair("@custtimestamp", CustID));
            pair.Add(new KeyValuePair("@Companyid", MultiCompany));
            pair.Add(new KeyValuePair("@RepCode", reprecordvalue.ToString()));
            pair.Add(new KeyValuePair("@getmaxtoprecordcount", getmaxtoprecordcount));
            dt = new DatabaseUtil().ExecuteDataSetProcedure("getCustomerMasterData_WO", pair).Tables[0];
            foreach (DataRow dr in dt.Rows)
            {

                // Every column is parsed strictly. A DBNull or malformed value in any numeric or
                // boolean column throws and turns the whole response into a fault, so the
                // procedure must return complete rows.
                CustomerMaster CustDetails = new CustomerMaster();
                CustDetails.Cus_Address = dr["Cus_Address"].ToString();
                CustDetails.Cus_Code = int.Parse(dr["Cus_Code"].ToString());
                CustDetails.Cus_CrLimit = double.Parse(dr["Cus_CrLimit"].ToString());
                CustDetails.Cus_CrDays = int.Parse(dr["Cus_CrDays"].ToString());
                CustDetails.cus_fifo_tran_crdays_count = int.Parse(dr["cus_fifo_tran_crdays_count"].ToString());
                CustDetails.Cus_Mobile = dr["Cus_Mobile"].ToString();
                CustDetails.Cus_Name = dr["Cus_Name"].ToString();
                CustDetails.Cus_OfficePhone1 = dr["Cus_OfficePhone1"].ToString();
                CustDetails.Cus_Place = dr["Cus_Place"].ToString();
                CustDetails.Cus_Street = dr["Cus_Street"].ToString();
                CustDetails.Custimestamp = int.Parse(dr["Custimestamp"].ToString());
                CustDetails.Custcompanyid = int.Parse(dr["Cus_CompanyID"].ToString());
                CustDetails.Outstanding = double.Parse(dr["Cus_outstand_amount"].ToString());
                CustDetails.CStatus = int.Parse(dr["CStatus"].ToString());
                CustDetails.cus_mfrcode = int.Parse(dr["cus_mfrcode"].ToString());
                CustDetails.cus_repcode = int.Parse(dr["cus_repcode"].ToString());
                CustDetails.cus_webshowoffer = bool.Parse(dr["cus_webshowoffer"].ToString());
                CustDetails.Cus_Alternatecode = dr["cus_alternatecode"].ToString();
                CustDetails.cus_minorderamount = double.Parse(dr["cus_minorderamount"].ToString());
                CustDetails.crdayswarningmessage = dr["crdayswarningmessage"].ToString();
                lstCustomerDetail.Add(CustDetails);
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstCustomerDetail;
    }
    public List<OutstandingSummary> GetOutstandingSummary(string LastTS, string UserID, string CustCode)
    {
        DataTable dt = new DataTable();
        List<OutstandingSummary> lstOutstandingSum = new List<OutstandingSummary>();
   
        try
        {
            GlobalSetting();
            int getmaxtoprecordcount = Convert.ToInt32(WebConfigINI.value(WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.DataSyncMaxRows).ToString());
            getmaxtoprecordcount = getmaxtoprecordcount <= 0 ? 2000 : getmaxtoprecordcount;
            string repcustomeraccess =new DatabaseUtil().GetValue("Select rep_mapcustonly from rep_master  where rep_code='" + SqlText(UserID) + "'", "0").ToString();
            // Maps boolean text to "1" or "0". Other results pass unchanged, so a stored value of
            // "1" also enables the rep filter below.
            if (repcustomeraccess.ToLower().Equals("true")) { repcustomeraccess = "1"; } if (repcustomeraccess.ToLower().Equals("false")) { repcustomeraccess = "0"; }
            List<KeyValuePair> pair = new List<KeyValuePair>();
            pair.Add(new KeyValuePair("@CustId", CustCode));
            pair.Add(new KeyValuePair("@custtimestamp", LastTS));
            pair.Add(new KeyValuePair("@Companyid", MultiCompany));
            if (CommonUtil.ConvertToInt(CustCode) == 0)
            {
                if (repcustomeraccess == "1")
                {
                    pair.Add(new KeyValuePair("@RepCode", UserID));
                }
                else
                {
                    pair.Add(new KeyValuePair("@RepCode", "0"));
                }
            }
            else { pair.Add(new KeyValuePair("@RepCode", "0")); }
            pair.Add(new KeyValuePair("@getmaxtoprecordcount", getmaxtoprecordcount));
            dt = new DatabaseUtil().ExecuteDataSetProcedure("getOutstandingSummary", pair).Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                OutstandingSummary osSummary = new OutstandingSummary();
                osSummary.Os_Code = int.Parse(dr["osd_Cus_code"].ToString());
                osSummary.Os_CompanyCode = int.Parse(dr["osd_companycode"].ToString());
                osSummary.Outstanding = double.Parse(dr["Balance"].ToString());
                osSummary.osdTS = int.Parse(dr["osdmaxtimestamp"].ToString());
                lstOutstandingSum.Add(osSummary);
            }

        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstOutstandingSum;
    }

    /// <summary>
    /// Returns bill-level outstanding rows for one customer and company, as given by the arguments.
    /// In each date column every '/' is replaced by '-', so a value formatted dd/MM/yyyy comes back
    /// as dd-MM-yyyy.
    /// </summary>
    public List<OutstandingDetail> GetOutstandingDetail(string CustCode, string CompanyID)
    {
        DataTable dt = new DataTable();
        List<OutstandingDetail> lstOutstandingDetail = new List<OutstandingDetail>();
        try
        {
            GlobalSetting();
            int getmaxtoprecordcount = Convert.ToInt32(WebConfigINI.value(WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.DataSyncMaxRows).ToString());
            getmaxtoprecordcount = getmaxtoprecordcount <= 0 ? 2000 : getmaxtoprecordcount;
            List<KeyValuePair> pair = new List<KeyValuePair>();
            pair.Add(new KeyValuePair("@CustId", CustCode));
            pair.Add(new KeyValuePair("@Companyid", CompanyID));
            // The procedure receives the literal "0" for its row-count parameter.
            pair.Add(new KeyValuePair("@getmaxtoprecordcount", "0"));
            dt = new DatabaseUtil().ExecuteDataSetProcedure("getOutstandingDetail", pair).Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                OutstandingDetail ostandingDetails = new OutstandingDetail();
                ostandingDetails.VoucherNo = dr["osd_voucherno"].ToString();
                ostandingDetails.Age = int.Parse(dr["Days"].ToString());
                ostandingDetails.BillAmount = double.Parse(dr["osd_billamount"].ToString());
                ostandingDetails.BalanceAmount = double.Parse(dr["osd_balance"].ToString());
                ostandingDetails.Vouchertype = dr["osd_TransType"].ToString();
                ostandingDetails.VoucherTypeShort = dr["osd_vouchertype"].ToString();
                ostandingDetails.BillDate = dr["osd_voucherdate"].ToString().Replace('/', '-');
                ostandingDetails.minbilldate  = dr["osd_minvoucherdate"].ToString().Replace('/', '-');
                ostandingDetails.maxbilldate = dr["osd_maxvoucherdate"].ToString().Replace('/', '-');
                ostandingDetails.DueDate = dr["osd_duedate"].ToString().Replace('/', '-');
                ostandingDetails.tranyear = dr["osd_tranyear"].ToString();
                ostandingDetails.customercode =  Convert.ToInt64(dr["osd_cus_code"].ToString());
                ostandingDetails.companycode =Convert.ToInt32(dr["osd_companycode"].ToString());
                ostandingDetails.compuanyname= dr["cmp_name"].ToString();
                ostandingDetails.compuanyshortname = dr["cmp_shortname"].ToString();
                ostandingDetails.sequenceno = Convert.ToInt64(dr["osd_seqno"].ToString());
                lstOutstandingDetail.Add(ostandingDetails);
            }

        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstOutstandingDetail;
    }
    /// <summary>
    /// Loads products through usp_web_product_list with fixed positional arguments. The row cap is
    /// the fifth argument and ProdID, as a number, is the last. Rows are cut to the cap again on
    /// this side. Every product also carries the cap as incrementalcount, plus the totalrecord and
    /// pagecount values of its own row, for the client's paging.
    /// </summary>
    public List<ProductMaster> GetProductDetails(string ProdID)
    {
        DataTable dt = new DataTable();
        List<ProductMaster> lstProductMaster = new List<ProductMaster>();
        try
        {
            GlobalSetting();
            int getmaxtoprecordcount = Convert.ToInt32(WebConfigINI.value(WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.DataSyncMaxRows).ToString());
            getmaxtoprecordcount = getmaxtoprecordcount <= 0 ? 2000 : getmaxtoprecordcount;
            dt = new DatabaseUtil().ExecuteQuery( "usp_web_product_list 0,0,'', 0, " + getmaxtoprecordcount + ",'',0," + SqlNumber(ProdID), true);
            // The guard is needed because CopyToDataTable throws when the sequence has no rows; an
            // empty result therefore returns an empty list.
            if (dt.Rows.Count > 0)
            {
                // Take keeps at most the cap even if the procedure returns more rows, so with a
                // cap of 2000 and 2500 rows only the first 2000 are mapped.
                DataTable dt1 = dt.AsEnumerable().Take(getmaxtoprecordcount).CopyToDataTable();
                foreach (DataRow dr in dt1.Rows)
                {
                    ProductMaster ProdMas = new ProductMaster();
                    ProdMas.incrementalcount = getmaxtoprecordcount;
                    ProdMas.totalrecord =Convert.ToInt64( dr["totalrecord"].ToString());
                    ProdMas.pagecount = Convert.ToInt32(dr["pagecount"].ToString());

                    ProdMas.Prod_Code = int.Parse(dr["Prod_Code"].ToString());
                    ProdMas.Prod_MfrShortName = dr["Prod_MfrShortName"].ToString();
                    ProdMas.Prod_Name = dr["Prod_Name"].ToString();
                    ProdMas.Prod_Recent_MRP = double.Parse(dr["Prod_Recent_MRP"].ToString());
                    ProdMas.Prod_Recent_SalRate = double.Parse(dr["Prod_Recent_SalRate"].ToString());
                    ProdMas.stock = double.Parse(dr["Qty"].ToString());
                    ProdMas.Prodtimestamp = int.Parse(dr["Prodtimestamp"].ToString());
                    ProdMas.PStatus = int.Parse(dr["PStatus"].ToString());
                    ProdMas.prodcompanyid = int.Parse(dr["Prod_companyid"].ToString());
                    ProdMas.Offer = dr["Offer"].ToString();
                    ProdMas.prod_mfrcode = Convert.ToInt32( dr["prod_mfrcode"].ToString());
                    ProdMas.prod_recent_expiry = dr["prod_recent_expiry"].ToString();
                    ProdMas.Prod_NameAZ09 = dr["Prod_NameAZ09"].ToString();
                    ProdMas.Prod_Alternatecode = dr["Prod_Alternatecode"].ToString();
                    ProdMas.Prod_boxpack = dr["Prod_boxpack"].ToString();
                    ProdMas.prod_minbillqty = double.Parse(dr["prod_minbillqty"].ToString());
                    ProdMas.prod_maxbillqty = double.Parse(dr["prod_maxbillqty"].ToString());
                   
                    lstProductMaster.Add(ProdMas);
                }
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstProductMaster;
    }
    /// <summary>
    /// Records mobile receipts against bills. Every receipt's billInfo is parsed into one tracking
    /// row per bill. Bills are then grouped by company, each bill is checked against earlier app
    /// receipts, an adjusted-bill table and a header are built, and SaveData.SaveTransaction runs
    /// once per company. Errors never reach the client as faults: they are logged and reported in
    /// the returned "Saved: ...; Failed: ...; Error: ..." text.
    /// </summary>
    public string PlaceReceipt(LReceipt Lrecpt)
    {
        # region
        bool s_po;
        string returnmessage = string.Empty;
        string savedbillinfo = string.Empty;
        string errorbillinfo = string.Empty;
        // Tracks every bill token of the request across all receipts. Saved starts false and is
        // set per company after its save. The finally block reports every row still false as
        // failed, including bills of companies never reached.
        DataTable dtreceiptblockedbilldetails = new DataTable();
        dtreceiptblockedbilldetails.Columns.Add("BillNo", typeof(string));
        dtreceiptblockedbilldetails.Columns.Add("BillAmount", typeof(double));
        dtreceiptblockedbilldetails.Columns.Add("ReciptAmount", typeof(double));
        dtreceiptblockedbilldetails.Columns.Add("CompanyID", typeof(int));
        dtreceiptblockedbilldetails.Columns.Add("SeqNo", typeof(int));
        dtreceiptblockedbilldetails.Columns.Add("billtype", typeof(string));
        dtreceiptblockedbilldetails.Columns.Add("Saved", typeof(bool));
        try
        {
            // Returning here still runs the finally block. It finds no tracked bills, so the
            // client receives just this message.
            if (Lrecpt == null)
            {
                return "Request data is null";
            }
            GlobalSetting();
            // The column order is fixed because Rows.Add further down fills the 17 columns by
            // position; reordering or inserting a column shifts every value.
            DataTable dtreceiptdetails = new DataTable();
            dtreceiptdetails.Columns.Add("CompanyCode", typeof(int));
            dtreceiptdetails.Columns.Add("DivisionCode", typeof(int));
            dtreceiptdetails.Columns.Add("TranYear", typeof(string));
            dtreceiptdetails.Columns.Add("AcType", typeof(int));
            dtreceiptdetails.Columns.Add("BillSeqno", typeof(long));
            dtreceiptdetails.Columns.Add("BillType", typeof(string));
            dtreceiptdetails.Columns.Add("VoucherSeqno", typeof(long));
            dtreceiptdetails.Columns.Add("Sno", typeof(int));
            dtreceiptdetails.Columns.Add("LedgerCode", typeof(long));
            dtreceiptdetails.Columns.Add("BillAmount", typeof(decimal));
            dtreceiptdetails.Columns.Add("AdjustAmount", typeof(decimal));
            dtreceiptdetails.Columns.Add("Shortage", typeof(decimal));
            dtreceiptdetails.Columns.Add("Excess", typeof(decimal));
            dtreceiptdetails.Columns.Add("DiscountPercent", typeof(decimal));
            dtreceiptdetails.Columns.Add("DiscountAmt", typeof(decimal));
            dtreceiptdetails.Columns.Add("unclearAmt", typeof(decimal));
            dtreceiptdetails.Columns.Add("BalanceAmt", typeof(decimal));
            // These header values are overwritten by each receipt in turn, so the header for every
            // company uses the customer, user, payment type, cheque fields and row number of the
            // last receipt in the list.
            int intrcode = 0;
            int intusrid = 0;
            int intrtype = 0;
            string strchno = string.Empty;
            string strchdt = string.Empty;
            string strbank = string.Empty;
            int introwno = 0;
            try
            {
                string billno = string.Empty;
                double billamount = 0;
                double receiptamount = 0;
                string rec_seqnodetails = string.Empty;
                string rec_seqnodetailsorder = string.Empty;
                string rec_seqnodetailsorderref = string.Empty;
                int rec_companyid = 0;
                long rec_sequncenumber = 0;
                string rec_billtype = string.Empty;
                // A null ListReceipt throws here; the inner catch turns that into the Error part
                // of the response.
                foreach (Receipt obj in Lrecpt.ListReceipt)
                {
                    obj.billInfo = obj.billInfo == null ? string.Empty : obj.billInfo;
                    // One empty billInfo aborts the whole request before any save. Bills already
                    // parsed from earlier receipts stay unsaved and appear in the Failed list.
                    if (obj.billInfo.Trim().Length.Equals(0)) { throw new Exception("Request Bill Info is empty"); }
                    intrcode = obj.MRCustCode;
                    intusrid = obj.UserId;
                    intrtype = obj.MRType;
                    strchno = obj.MRChqno;
                    strchdt = obj.MRChqDt;
                    strbank = obj.MRBankName;
                    introwno = obj.MRRNo;
                    // billInfo holds comma-separated tokens, each of the form
                    // billno~billamount~receiptamount~companyid~seqno~billtype. For example,
                    // "A1~500~200~3~101~X" gives bill A1 with amount 500, receipt 200, company 3,
                    // sequence 101 and type X. A token with fewer than six parts, or with
                    // non-numeric amounts, throws and aborts the request.
                    List<string> billinfos = obj.billInfo.Split(',').ToList();
                    foreach (string strrow in billinfos)
                    {
                        List<string> billdetail = strrow.Split('~').ToList();
                        billno = billdetail[0];
                        billamount = Convert.ToDouble(billdetail[1]);
                        receiptamount = Convert.ToDouble(billdetail[2]);
                        rec_companyid = Convert.ToInt32(billdetail[3]);
                        rec_sequncenumber = Convert.ToInt64(billdetail[4]);
                        rec_billtype = billdetail[5];
                        dtreceiptblockedbilldetails.Rows.Add(billno,billamount, receiptamount ,rec_companyid,rec_sequncenumber, rec_billtype, false);
                    }
                    

                }
                // Keeps the first row of each CompanyID to drive one save per company. If no bills
                // were parsed, CopyToDataTable throws, and the exception message is returned as
                // the error.
                DataTable dtbillCompanyIDs = dtreceiptblockedbilldetails.AsEnumerable().GroupBy(r => r.Field<int>("CompanyID")).Select(g => g.First()).CopyToDataTable();
                foreach (DataRow dtrcompanids in dtbillCompanyIDs.Rows)
                {
                    rec_companyid = Convert.ToInt32(dtrcompanids["CompanyID"].ToString());
                    double totaladjustamt = 0;
                    // The detail table and strings are reset for each company, so one company's
                    // bills never leak into the next save.
                    dtreceiptdetails.Clear();
                    rec_seqnodetails = string.Empty;
                    rec_seqnodetailsorder =string.Empty;
                    rec_seqnodetailsorderref = string.Empty;
                    // Selects this company's bills in ascending sequence order, which fixes the
                    // order of rows in the detail table and in the remark strings.
                    foreach (DataRow dtrbills in dtreceiptblockedbilldetails.Select("CompanyID=" + rec_companyid, "seqno asc"))
                    {
                        billno = dtrbills["BillNo"].ToString();
                        billamount = Convert.ToDouble(dtrbills["BillAmount"].ToString());
                        receiptamount = Convert.ToDouble(dtrbills["ReciptAmount"].ToString());
                        rec_sequncenumber = Convert.ToInt64(dtrbills["SeqNo"].ToString());
                        rec_billtype = dtrbills["billtype"].ToString();
                        totaladjustamt += receiptamount;
                        // Builds the header Remarks as billno~amount pairs joined by "~", for
                        // example "A1~500~B2~300".
                        rec_seqnodetails += (rec_seqnodetails.Trim().Length > 0 ? "~" : string.Empty) + billno.Trim() + "~" + billamount;
                        // Rebuilds the full six-part token from parsed values, so number
                        // formatting can differ from the input: a bill amount sent as "500.00"
                        // becomes "500". The lookup below searches earlier receipts' map_refno for
                        // this token with LIKE. Any positive receipt number throws, which stops
                        // this company and all later ones.
                        rec_seqnodetailsorder = billno.Trim() + "~" + billamount + "~" + receiptamount + "~" + rec_companyid + "~" + rec_sequncenumber + "~" + rec_billtype.Trim();
                        object returnvalue_recieptno = QueryExecuteObject.ExecuteScalar("select map_rno from mob_appreceipt with(nolock) where map_refno like('%"+ SqlText(rec_seqnodetailsorder) +"%')");
                        {
                            returnvalue_recieptno = returnvalue_recieptno == null ? 0 : returnvalue_recieptno;
                            if (Convert.ToInt32(returnvalue_recieptno) > 0)
                            {
                                throw new Exception("Already received for the details \"" + rec_seqnodetailsorder + "\"");
                            }
                        }
                        // All tokens of the company, joined by "~", become TranRemarks on the
                        // header.
                        rec_seqnodetailsorderref += (rec_seqnodetailsorderref.Trim().Length > 0 ? "~" : string.Empty) + rec_seqnodetailsorder;
                        // The row is filled by position. BillSeqno and VoucherSeqno both take the
                        // bill sequence, BillAmount is the bill, and AdjustAmount is the receipt.
                        // Shortage is their difference, so a 500 bill with a 200 receipt gives
                        // 300. DivisionCode, AcType, Sno, LedgerCode and the remaining amounts are
                        // 0, and TranYear is empty.
                        dtreceiptdetails.Rows.Add(rec_companyid, 0, string.Empty, 0,
                            rec_sequncenumber, rec_billtype,
                            rec_sequncenumber, 0, 0, billamount,receiptamount, billamount - receiptamount, 0, 0, 0, 0, 0);
                    }

                    TransactionHeaderData transactionHeaderData = new TransactionHeaderData();
                    SaveData _saveData = new SaveData(1);                  
                    transactionHeaderData.CompanyCode = rec_companyid;
                    // The "dd/MM/yyyy" format uses the culture's date separator for '/', so under
                    // a culture that uses '-' the output has dashes; the Replace turns them back
                    // into slashes. The same idiom recurs for every date built below.
                    transactionHeaderData.BillDate = DateTime.Now.ToString("dd/MM/yyyy").Replace("-", "/");
                    transactionHeaderData.Code = intrcode;
                    transactionHeaderData.ModifyUserid = intusrid;
                    // CashAmount is the sum of this company's receipt amounts, so receipts of 200
                    // and 150 give "350".
                    transactionHeaderData.CashAmount = totaladjustamt.ToString();
                    transactionHeaderData.PurBilltypeCode = intrtype;
                    transactionHeaderData.TranRemarks = rec_seqnodetailsorderref;
                    // For cheques the cheque date starts as today. strchdt is then split on '.'
                    // and, failing three parts, on '-'. A two-digit year gets "20" prepended, so
                    // "dd.MM.yy" becomes "dd/MM/20yy". A value using '/' or any other form keeps
                    // today's date, and a null strchdt throws.
                    if (intrtype == (int)ReceiptPaymentType.PTCheque)
                    {
                        transactionHeaderData.ChequeNo = strchno;
                        transactionHeaderData.ChequeDate = DateTime.Now.ToString("dd/MM/yyyy").Replace("-", "/");
                        string[] chequearray = strchdt.Split(new char[] { '.' });
                        if (chequearray.Length.Equals(3) == false)
                        {
                            chequearray = strchdt.Split(new char[] { '-' });
                        }
                        if ( chequearray.Length.Equals(3))
                        {
                            transactionHeaderData.ChequeDate = chequearray[0] + "/" + chequearray[1] + "/" + (chequearray[2].Length.Equals(4) ? chequearray[2] : ("20"+chequearray[2]));
                        }
                        transactionHeaderData.BankName = strbank;
                    }
                    else
                    if (intrtype == (int)ReceiptPaymentType.PTCard)
                    {
                        // Card receipts are saved as cheques: PurBilltypeCode and PurImportNo both
                        // take the cheque type value, and the card reference goes into ChequeNo
                        // with today as the cheque date.
                        transactionHeaderData.PurBilltypeCode = (int)ReceiptPaymentType.PTCheque;
                        transactionHeaderData.ChequeNo = strchno;
                        transactionHeaderData.ChequeDate = DateTime.Now.ToString("dd/MM/yyyy").Replace("-", "/");
                        transactionHeaderData.BankName = strbank;
                        transactionHeaderData.PurImportNo = (int)ReceiptPaymentType.PTCheque;
                    }
                    else
                    {
                        transactionHeaderData.ChequeNo = "";
                        transactionHeaderData.ChequeDate = DateTime.Now.ToString("dd/MM/yyyy").Replace("-", "/");
                        transactionHeaderData.BankName = "";
                    }
                    transactionHeaderData.Remarks = rec_seqnodetails;
                    transactionHeaderData.InvNo = introwno.ToString();
                    // Every receipt header gets the fixed order number "MB", and InvNo carries the
                    // last receipt's row number.
                    transactionHeaderData.OrderNo = "MB";
                    List<KeyValuePair> pair = new List<KeyValuePair>();
                    pair.Add(new KeyValuePair("adjustedbillinfo", dtreceiptdetails));
                    // Saves one receipt for this company with the adjusted bills under the
                    // "adjustedbillinfo" key. If it throws, companies saved earlier stay saved and
                    // reported, and this company and later ones are reported as failed.
                    s_po = _saveData.SaveTransaction((int)ApplicationModule.ReceiptModule, transactionHeaderData, null, pair, 1, true, true);
                    foreach (DataRow dtrbills in dtreceiptblockedbilldetails.Select("CompanyID=" + rec_companyid, "seqno asc"))
                    {
                        if (s_po)
                            savedbillinfo = savedbillinfo + (savedbillinfo.Trim().Equals(string.Empty) ? "" : ",") + dtrbills["BillNo"].ToString();
                        // The flag is written back into the tracking table so that the finally
                        // block's Saved=false query sees the result; a false result leaves the
                        // bills listed as failed.
                        dtrbills["Saved"] = s_po;
                        dtrbills.AcceptChanges();
                    }
                    transactionHeaderData.ClearData();

                }

            }
            catch (Exception ex)
            {
                returnmessage = ex.Message;
                Log.writeLog(ex);
            }
        }
        finally
        {
            // Runs after success, early return or error alike, and collects every bill number not
            // saved into a comma-separated list.
            foreach (DataRow dtrbills in dtreceiptblockedbilldetails.Select("Saved=false"))
            {
                errorbillinfo = errorbillinfo + (errorbillinfo.Trim().Equals(string.Empty) ? "" : ",") + dtrbills["BillNo"].ToString();
                dtrbills.AcceptChanges();
            }
        }
        
        // Produces text such as "Saved: A1,B2; Failed: C3; Error: Already received for the details
        // ...". Each part can be empty.
        return "Saved: " + savedbillinfo + "; Failed: " + errorbillinfo + "; Error: " + returnmessage + "";
        # endregion
    }

    /// <summary>
    /// Saves sales orders sent as flat item lines. The lines are loaded into a DataTable and
    /// collapsed to one entry per UniqueOrderNo. Each order not already present is saved line by
    /// line through SaveCurrentRow, totalled and committed with SaveTransaction. Orders that fail
    /// are queued for deletion of their header and detail rows. The single response lists saved,
    /// duplicate and failed web order numbers and the last exception message.
    /// </summary>
    public List<PlaseOrderResponce> SavePlaceOrder(LOrderContract Lorder)
    {
        PlaseOrderResponce RespOrder = new PlaseOrderResponce();
        string savedOrderNumber = "";
        string duplicateOrderNumber = "";
        string errorOrderNumber = "";
        string errorMessage = "";
        string delete_orderinfo = "";
        long intsalesorder_seqno = 0;
        string strsalesorder_uniqueno = "";
        int intsalesorder_companyid = 0;

        try
        {
            DataTable dtordercols = new DataTable();
            // Builds one column per public instance property of OrderContract, with the property's
            // type, so each dr["..."] assignment below must name an existing property.
            PropertyInfo[] properties = typeof(OrderContract).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < properties.Length; i++)
            {
                DataColumn column = new DataColumn();
                column.ColumnName = properties[i].Name;
                column.DataType = properties[i].PropertyType;
                dtordercols.Columns.Add(column);
            }
            foreach (OrderContract odr in Lorder.ListOrderContract)
            {
                DataRow dr = dtordercols.NewRow();
                dr["OrderDate"] = odr.OrderDate;
                dr["OrderRemark"] = odr.OrderRemark;
                dr["ProductMRP"] = odr.ProductMRP;
                dr["ProductSaleRate"] = odr.ProductSaleRate;
                dr["BillNo"] = odr.BillNo;
                dr["CustomerCode"] = odr.CustomerCode;
                dr["OrderCount"] = odr.OrderCount;
                dr["OrderNo"] = odr.OrderNo;
                dr["UniqueOrderNo"] = odr.UniqueOrderNo;
                dr["ProductCode"] = odr.ProductCode;
                dr["SyncStatus"] = odr.SyncStatus;
                dr["UserId"] = odr.UserId;
                dr["Visittype"] = odr.Visittype;
                dr["prodcompanyid"] = odr.prodcompanyid;
                dr["Custcompanyid"] = odr.Custcompanyid;
                dr["GeneratedBy"] = odr.GeneratedBy;
                dr["longitude"] = odr.longitude;
                dr["latitude"] = odr.latitude;
                dr["longitude_latitude_Address"] = odr.longitude_latitude_Address;
                dtordercols.Rows.Add(dr);
                dtordercols.AcceptChanges();
            }
            // Keeps one row per UniqueOrderNo; only its key is used, because each order's lines
            // are reselected by filter below. An empty ListOrderContract makes CopyToDataTable
            // throw before GlobalSetting runs, and that message is returned as the error.
            DataTable distinctorder = dtordercols.AsEnumerable().GroupBy(r => new { UniqueOrderNo = r["UniqueOrderNo"] })
                      .Select(g => g.OrderBy(r => r["UniqueOrderNo"]).First()).CopyToDataTable();
            GlobalSetting();
            foreach (DataRow dr in distinctorder.Rows)
            {
                string uniqueno = dr["UniqueOrderNo"].ToString();
                // An order counts as a duplicate only when a header with visit type 'VD' already
                // holds this web order number. Duplicates are listed in the response and nothing
                // is saved for them.
                object objsalesorderno = QueryExecuteObject.ExecuteScalar("select soh_weborderno from SalesOrder_header with(nolock) where soh_visittype='VD' and soh_weborderno='" + SqlText(uniqueno) + "'");
                objsalesorderno = objsalesorderno == null ? "" : objsalesorderno;
                if (objsalesorderno.ToString().Equals(""))
                {
                    DataRow[] dtrGroup = dtordercols.Select("UniqueOrderNo='" + SqlText(uniqueno) + "'");
                    SaveData _saveData = new SaveData(1);
                    TransactionHeaderData transactionHeaderData = new TransactionHeaderData();
                    ObservableCollection<TransactionData> TranGridCollection = new ObservableCollection<TransactionData>();
                    // Line numbers run from 1 in the order the group's rows are returned by
                    // Select.
                    int s_no = 0;
                    long UniqueOrderNo = 0;
                    foreach (DataRow dtrow in dtrGroup)
                    {
                        s_no = s_no + 1;
                        // UniqueOrderNo is parsed from the BillNo column, and the last line's
                        // value is later passed to SaveUserOrderSeqNumber. A non-numeric BillNo
                        // throws and stops all remaining orders.
                        UniqueOrderNo = Convert.ToInt64(dtrow["BillNo"].ToString());
                        int ProductCode = Convert.ToInt32(dtrow["ProductCode"].ToString());
                        int ProdCompanyid = Convert.ToInt32(dtrow["prodcompanyid"].ToString());
                        int CustCompanyid = Convert.ToInt32(dtrow["custcompanyid"].ToString());
                        // The header company is the product's company unless that is 0, when the
                        // customer's company is used. For example, prodcompanyid 0 with
                        // custcompanyid 4 gives 4, while prodcompanyid 2 gives 2. Header fields
                        // are reassigned on every line, so the last line's values are the ones
                        // committed.
                        CustCompanyid = ProdCompanyid.Equals(0) ? CustCompanyid : ProdCompanyid;
                        TransactionData tranGridData = new TransactionData();
                        transactionHeaderData.TranYear = GlobalVariables.TranYear;
                        transactionHeaderData.Code = Convert.ToInt32(dtrow["CustomerCode"].ToString());
                        transactionHeaderData.Remarks = dtrow["OrderRemark"].ToString();
                        transactionHeaderData.DrName = dtrow["Visittype"].ToString();
                        transactionHeaderData.Name = "";
                        transactionHeaderData.BillDate = DateTime.Now.ToString("dd/MM/yyyy").Replace("-", "/");
                        transactionHeaderData.CompanyCode = CustCompanyid;
                        transactionHeaderData.UserCode = Convert.ToInt32(dtrow["UserId"].ToString());
                        transactionHeaderData.GeneratedBy = "R";
                        transactionHeaderData.StrLatitude = dtrow["latitude"].ToString();
                        transactionHeaderData.StrLongitude = dtrow["longitude"].ToString();
                        transactionHeaderData.StrOrderLocation = dtrow["longitude_latitude_Address"].ToString();
                        transactionHeaderData.Weborderno = dtrow["UniqueOrderNo"].ToString();
                        // OrderDate text is parsed with the current culture.
                        transactionHeaderData.webOrderDate = Convert.ToDateTime(dtrow["OrderDate"].ToString());
                        transactionHeaderData.WeborderAPIId = 0;
                        tranGridData.ProductCode = ProductCode;
                        tranGridData.Qty = dtrow["OrderCount"].ToString();
                        tranGridData.Free = "0";
                        tranGridData.PRate = 0;
                        tranGridData.Rate = Convert.ToDecimal(dtrow["ProductSaleRate"].ToString());
                        tranGridData.SRate = Convert.ToDecimal(dtrow["ProductSaleRate"].ToString());
                        tranGridData.MRPRate = Convert.ToDecimal(dtrow["ProductMRP"].ToString());
                        try
                        {
                            // Looks up the tax code and base unit for each line. A missing product
                            // or any lookup error falls back to 1 for both, so the lookup never
                            // stops an order.
                            DataTable dt = new DatabaseUtil().ExecuteQuery("Select Prod_recent_saltax, prod_baseunit from product_master where Prod_code='" + ProductCode + "'",true);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                tranGridData.BaseUnit = int.Parse(dt.Rows[0]["prod_baseunit"].ToString());
                                tranGridData.TaxCode = int.Parse(dt.Rows[0]["Prod_recent_saltax"].ToString());
                            }
                            else
                            {
                                tranGridData.BaseUnit = 1;
                                tranGridData.TaxCode = 1;
                            }
                        }
                        catch
                        {
                            tranGridData.BaseUnit = 1;
                            tranGridData.TaxCode = 1;
                        }                      
                        tranGridData.Sno = s_no;
                        tranGridData.RowSerial = s_no;
                        TranGridCollection.Add(tranGridData);
                        // Writes the line immediately. The header's Seqno, company and web order
                        // number are captured after each line so that, if the order later fails,
                        // the rows already written can be found and deleted.
                        _saveData.SaveCurrentRow((int)ApplicationModule.OrderModule, transactionHeaderData, tranGridData, true, true);
                        intsalesorder_seqno = transactionHeaderData.Seqno;
                        intsalesorder_companyid = transactionHeaderData.CompanyCode;
                        strsalesorder_uniqueno = transactionHeaderData.Weborderno;
                    }
                    // Totals are computed over the full line collection before the header is
                    // committed.
                    _saveData.CalculateTotal((int)ApplicationModule.OrderModule, transactionHeaderData, TranGridCollection, true, true, false);
                    Boolean s_po = _saveData.SaveTransaction((int)ApplicationModule.OrderModule, transactionHeaderData, TranGridCollection, true);

                    try
                    {
                        // The user's sequence number is recorded whatever the save outcome, and
                        // any error here is ignored so it cannot change the result.
                        SaveUserOrderSeqNumber(transactionHeaderData.GeneratedBy, transactionHeaderData.UserCode, UniqueOrderNo);
                    }
                    catch { }
                    // Success needs both a true result and a positive sequence number captured
                    // from SaveCurrentRow.
                    if (s_po && intsalesorder_seqno > 0)
                    {

                        savedOrderNumber = savedOrderNumber + (savedOrderNumber.Trim().Length > 0 ? "," : "") + transactionHeaderData.Weborderno;                       
                    }
                    else
                    {
                        errorOrderNumber = errorOrderNumber + (errorOrderNumber.Trim().Length > 0 ? "," : "") + strsalesorder_uniqueno;

                        // Failed orders are queued as seqno~company pairs joined by commas, for
                        // example "120~3,121~3".
                        delete_orderinfo = delete_orderinfo + ((delete_orderinfo.Trim().Length > 0) ? "," : "") + intsalesorder_seqno + "~" + intsalesorder_companyid;

                    }
                    // Clearing these after each order means a nonzero value seen after an
                    // exception belongs to the order in progress.
                    intsalesorder_seqno = 0; intsalesorder_companyid = 0; strsalesorder_uniqueno ="";
                }
                else
                {
                    duplicateOrderNumber = duplicateOrderNumber + (duplicateOrderNumber.Trim().Length > 0 ? "," : "") + objsalesorderno.ToString();
                }
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            errorMessage = ex.Message;
        }
        RespOrder.Saved_OrderNumber = savedOrderNumber;
        RespOrder.Duplicate_OrderNumber = duplicateOrderNumber;
        // If an exception occurred and no earlier order failed, the order in progress is reported
        // as failed; this is empty when the exception came before any order started.
        if (errorMessage.Trim().Length > 0)
        {
            if (errorOrderNumber.Trim().Length == 0)
            {
                errorOrderNumber = strsalesorder_uniqueno;
            }
        }
        RespOrder.Exception_OrderNumber = errorOrderNumber;
        RespOrder.Exception_Message = errorMessage;
        // After an exception, the order in progress is queued for deletion only when nothing else
        // is queued and its sequence number is positive.
        if (errorMessage.Trim().Length > 0)
        {
            if (delete_orderinfo.Trim().Length.Equals(0))
            {
                if (intsalesorder_seqno > 0)
                {
                    delete_orderinfo = ((delete_orderinfo.Trim().Length > 0) ? "," : "") + intsalesorder_seqno + "~" + intsalesorder_companyid;
                }
            }
        }
        // For each queued pair, detail rows are deleted before the header, and all statements go
        // to BeginCommit together. A failure here is only logged and does not change the response.
        if (delete_orderinfo.Trim().Length > 0)
        {
            try
            {
                List<string> deletequerylist = new List<string>();
                string[] deleteordersqsino = delete_orderinfo.Split(',');
                for (int d = 0; d < deleteordersqsino.Length; d++)
                {
                    string[] deleteorderinfo = deleteordersqsino[d].Split('~');
                    deletequerylist.Add("delete from salesorder_detail where sod_seqno=" + deleteorderinfo[0] + " and sod_companyid=" + deleteorderinfo[1]);
                    deletequerylist.Add("delete from salesorder_header where soh_seqno=" + deleteorderinfo[0] + " and soh_companyid=" + deleteorderinfo[1]);
                }
                QueryExecuteObject.BeginCommit(deletequerylist);
            }
            catch(Exception ex)
            {
                Log.writeLog(ex);
            }
        }
        return new List<PlaseOrderResponce>() { RespOrder };
    }
    /// <summary>
    /// Downloads a service pack for the requested version and runs it. Problems are returned in
    /// Error and ErrorMessage rather than thrown; only a null sp fails earlier, at the Version
    /// read, outside the try.
    /// </summary>
    public ServicePackApply WOServicePackApply(ServicePackApply sp)
    {
        ServicePackApply OrResp = new ServicePackApply();
        OrResp.Error = false; OrResp.ErrorMessage = "";
        OrResp.Version = sp.Version;

        try
        {
            if (sp.Version.Trim().Equals(""))
            {
                throw new Exception("Download version is empty.");
            }
            // Rejecting ".", ".." and any slash or backslash keeps the version a single path
            // segment. EscapeDataString then percent-encodes other reserved characters, so a space
            // becomes %20.
            if (sp.Version.Trim().Equals(".") || sp.Version.Trim().Equals("..") || sp.Version.IndexOfAny(new char[] { '/', '\\' }) >= 0)
            {
                throw new Exception("Download version is invalid.");
            }
            string fileurl = WebConfigINI.value(WebConfigINI.SectionName.GeneralConfig, WebConfigINI.SettingName.CrmUrl);
            fileurl += "/downloads";
            fileurl += "/" + Uri.EscapeDataString(sp.Version);
            fileurl += "/WOServicePack.exe";

            string path = WebConfigINI.path + "\\WOServicePack.exe";

            // Any earlier copy is deleted first, so the existence check below can only succeed for
            // a file written by this download.
            if (File.Exists(path)) { File.Delete(path); }

            WebClient client = new WebClient();

            client.DownloadFile(fileurl, path);
            client.Dispose();
            if (File.Exists(path))
            {
                ProcessStartInfo procInfo = new ProcessStartInfo { WorkingDirectory = WebConfigINI.path, FileName = path, Arguments = "", CreateNoWindow = true };
                Process process = Process.Start(procInfo);
                // The request blocks until the pack process exits.
                process.WaitForExit();
                process.Dispose();
            }
        }
        catch (Exception ex)
        {
            OrResp.Error = true;
            OrResp.ErrorMessage = ex.Message;
            Log.writeLog(ex);
        }


        return OrResp;
    }

    /// <summary>
    /// Returns up to the row cap of history rows whose ctth_timestamp is greater than LastTS, in
    /// ascending timestamp order. A client can pass the largest timestamp it received to fetch the
    /// next batch. SQL style 103 formats the dates as dd/mm/yyyy text.
    /// </summary>
    public List<CustomerTransactionHistory> GetCustomerTransactionHistory(string LastTS)
    {
        List<CustomerTransactionHistory> lstCustomerTransactionHistory = new List<CustomerTransactionHistory>();
        try
        {
            GlobalSetting();

            int getmaxtoprecordcount = Convert.ToInt32(WebConfigINI.value(WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.DataSyncMaxRows).ToString());
            getmaxtoprecordcount = getmaxtoprecordcount <= 0 ? 2000 : getmaxtoprecordcount;
            DataTable result = QueryExecuteObject.dataTable("select top " + getmaxtoprecordcount + " ctth_pkid, ctth_customercode, ctth_customername, ctth_trantype, ctth_trannumber, convert(varchar(10), ctth_trandate,103) as ctth_trandate, ctth_tranamount, case when ctth_refdate is null then null else convert(varchar(10),ctth_refdate,103) end as ctth_refdate, ctth_refnumber, ctth_remarks, ctth_companyid, ctth_timestamp, convert(varchar(10), ctth_sync_date,103) as ctth_sync_date from customer_top_transaction_history with(nolock) where ctth_timestamp>" + SqlNumber(LastTS) + " order by ctth_timestamp");
            foreach (DataRow dr in result.Rows)
            {
                CustomerTransactionHistory CustomerTransactionHistory = new CustomerTransactionHistory();
                CustomerTransactionHistory.ctth_pkid = dr["ctth_pkid"].ToString();
                CustomerTransactionHistory.ctth_customercode = Convert.ToInt64(dr["ctth_customercode"].ToString());
                CustomerTransactionHistory.ctth_customername = dr["ctth_customername"].ToString();
                CustomerTransactionHistory.ctth_trantype = dr["ctth_trantype"].ToString();
                CustomerTransactionHistory.ctth_trannumber = dr["ctth_trannumber"].ToString();
                CustomerTransactionHistory.ctth_trandate = dr["ctth_trandate"].ToString();
                CustomerTransactionHistory.ctth_tranamount = Convert.ToDouble(dr["ctth_tranamount"].ToString());
                // A SQL NULL arrives as DBNull, not null, so this check is false and ToString
                // yields "" anyway; the result is "" in both cases.
                CustomerTransactionHistory.ctth_refdate = dr["ctth_refdate"] == null ? "" : dr["ctth_refdate"].ToString();
                CustomerTransactionHistory.ctth_refnumber = dr["ctth_refnumber"] == null ? "" : dr["ctth_refnumber"].ToString();
                CustomerTransactionHistory.ctth_remarks = dr["ctth_remarks"].ToString();
                CustomerTransactionHistory.ctth_companyid = Convert.ToInt32(dr["ctth_companyid"].ToString());
                CustomerTransactionHistory.ctth_timestamp = Convert.ToInt64(dr["ctth_timestamp"].ToString());
                CustomerTransactionHistory.ctth_sync_date = dr["ctth_sync_date"].ToString();
                lstCustomerTransactionHistory.Add(CustomerTransactionHistory);
            }

        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstCustomerTransactionHistory;
    }
    /// <summary>
    /// Returns stock rows newer than LastTS, but only when at least one product_master row has
    /// prod_companyid 0; otherwise the list is always empty.
    /// </summary>
    public List<CompanyWiseTotalStock> GetCompanyWiseTotalStock(string LastTS)
    {
        List<CompanyWiseTotalStock> lstCompanyWiseTotalStock = new List<CompanyWiseTotalStock>();
        try {
            GlobalSetting();
 
            object entcoflag = QueryExecuteObject.ExecuteScalar("select count(*) from product_master where prod_companyid=0");
            entcoflag = entcoflag == null ? 0 : entcoflag;
            if (Convert.ToInt32(entcoflag) > 0)
            {
                int getmaxtoprecordcount = Convert.ToInt32(WebConfigINI.value(WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.DataSyncMaxRows).ToString());
                getmaxtoprecordcount = getmaxtoprecordcount <= 0 ? 2000 : getmaxtoprecordcount;
                // (cwts_timestamp+0) is used in the select list, the filter and the ordering
                // alike, so the value returned to the client is the same expression it passes back
                // as LastTS.
                DataTable result = QueryExecuteObject.dataTable("select top " + getmaxtoprecordcount + " cwts_product_code, cwts_company_code, cwts_total_stock,  cwts_changed_date, (cwts_timestamp+0) as cwts_timestamp from company_wise_total_stock with(nolock) where (cwts_timestamp+0)>" + SqlNumber(LastTS) + " order by (cwts_timestamp+0)");
                foreach (DataRow dr in result.Rows)
                {
                    CompanyWiseTotalStock CompanyWiseTotalStock = new CompanyWiseTotalStock();
                    CompanyWiseTotalStock.cwts_product_code = Convert.ToInt64(dr["cwts_product_code"].ToString());
                    CompanyWiseTotalStock.cwts_company_code = Convert.ToInt32(dr["cwts_company_code"].ToString());
                    CompanyWiseTotalStock.cwts_total_stock = Convert.ToDouble(dr["cwts_total_stock"].ToString());
                    CompanyWiseTotalStock.cwts_changed_date = dr["cwts_changed_date"].ToString();
                    CompanyWiseTotalStock.cwts_timestamp = Convert.ToInt64(dr["cwts_timestamp"].ToString());
                    lstCompanyWiseTotalStock.Add(CompanyWiseTotalStock);
                }
            }

        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstCompanyWiseTotalStock;
    }
    /// <summary>
    /// Records a user's order sequence through a procedure. It does not call GlobalSetting itself,
    /// so it relies on settings prepared by its caller.
    /// </summary>
    private void SaveUserOrderSeqNumber(string usertype, long userid, long seqno)
    {
        QueryExecuteObject.ExecuteQuery("exec usp_save_user_order_sequence_master '" + SqlText(usertype) + "'," + userid + "," + seqno);
    }
    /// <summary>
    /// Records the caller's sequence number first, with non-numeric ids and numbers sent as 0, and
    /// then returns sequence rows newer than lastts up to the row cap. The write happens on every
    /// call, even when seqno is "0".
    /// </summary>
    public List<UserOrderSeqNumber> GetUserOrderSeqNumber(string usertype, string userid, string seqno, string lastts)
    {
        List<UserOrderSeqNumber> lstUserOrderSeqNumber = new List<UserOrderSeqNumber>();
        try
        {
            GlobalSetting();
            long userrecordvalue = 0; long seqnorecordvalue = 0;
            long.TryParse(userid, out userrecordvalue); long.TryParse(seqno, out seqnorecordvalue);
            SaveUserOrderSeqNumber(usertype, userrecordvalue, seqnorecordvalue);
            int getmaxtoprecordcount = Convert.ToInt32(WebConfigINI.value(WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.DataSyncMaxRows).ToString());
            getmaxtoprecordcount = getmaxtoprecordcount <= 0 ? 2000 : getmaxtoprecordcount;
            DataTable resultuo = QueryExecuteObject.dataTable("select top " + getmaxtoprecordcount + " uosm_user_type, uosm_user_id, uosm_seqno, (uosm_timestamp+0) as uosm_timestampvalue from user_order_sequence_master with(nolock) where (uosm_timestamp+0)>" + SqlNumber(lastts) + " order by (uosm_timestamp+0)");
            foreach (DataRow dr in resultuo.Rows)
            {
                UserOrderSeqNumber UserOrderSeqNumber = new UserOrderSeqNumber();
                UserOrderSeqNumber.uosm_user_type = dr["uosm_user_type"].ToString();
                UserOrderSeqNumber.uosm_user_id = Convert.ToInt64(dr["uosm_user_id"].ToString());
                UserOrderSeqNumber.uosm_seqno = Convert.ToInt64(dr["uosm_seqno"].ToString());
                UserOrderSeqNumber.uosm_timestampvalue = Convert.ToInt64(dr["uosm_timestampvalue"].ToString());
                lstUserOrderSeqNumber.Add(UserOrderSeqNumber);
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstUserOrderSeqNumber;
    }
    /// <summary>
    /// Returns sync API settings newer than lastts, ordered by timestamp and limited to the row
    /// cap. The four boolean columns must hold True or False text, or the call faults.
    /// </summary>
    public List<MobileOfflineDataSyncSettings> GetMobileOfflineDataSyncSettings(string lastts)
    {
        List<MobileOfflineDataSyncSettings> lstMobileOfflineDataSyncSettings = new List<MobileOfflineDataSyncSettings>();
        try
        {
            GlobalSetting();
            int getmaxtoprecordcount = Convert.ToInt32(WebConfigINI.value(WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.DataSyncMaxRows).ToString());
            getmaxtoprecordcount = getmaxtoprecordcount <= 0 ? 2000 : getmaxtoprecordcount;
            DataTable resultmdsas = QueryExecuteObject.dataTable("select top " + getmaxtoprecordcount + " mdsas_id, mdsas_name, mdsas_api_url_name, mdsas_order, mdsas_ismandatory, mdsas_login_sync_ismandatory, mdsas_opp_mdsas_id, mdsas_allow_user_access, mdsas_sync_active, (mdsas_timestamp+0) as mdsas_timestampvalue from mobile_data_sync_api_setting with(nolock) where (mdsas_timestamp+0)>" + SqlNumber(lastts) + " order by (mdsas_timestamp+0)");
            foreach (DataRow dr in resultmdsas.Rows)
            {
                MobileOfflineDataSyncSettings MobileOfflineDataSyncSettings = new MobileOfflineDataSyncSettings();
                MobileOfflineDataSyncSettings.mdsas_id = Convert.ToInt32(dr["mdsas_id"].ToString());
                MobileOfflineDataSyncSettings.mdsas_name = dr["mdsas_name"].ToString();
                MobileOfflineDataSyncSettings.mdsas_api_url_name = dr["mdsas_api_url_name"].ToString();
                MobileOfflineDataSyncSettings.mdsas_order = Convert.ToInt32(dr["mdsas_order"].ToString());
                MobileOfflineDataSyncSettings.mdsas_ismandatory = Convert.ToBoolean(dr["mdsas_ismandatory"].ToString());
                MobileOfflineDataSyncSettings.mdsas_login_sync_ismandatory = Convert.ToBoolean(dr["mdsas_login_sync_ismandatory"].ToString());
                MobileOfflineDataSyncSettings.mdsas_opp_mdsas_id = Convert.ToInt32(dr["mdsas_opp_mdsas_id"].ToString());
                MobileOfflineDataSyncSettings.mdsas_allow_user_access = Convert.ToBoolean(dr["mdsas_allow_user_access"].ToString());
                MobileOfflineDataSyncSettings.mdsas_sync_active = Convert.ToBoolean(dr["mdsas_sync_active"].ToString());
                MobileOfflineDataSyncSettings.mdsas_timestampvalue = Convert.ToInt64(dr["mdsas_timestampvalue"].ToString());
                lstMobileOfflineDataSyncSettings.Add(MobileOfflineDataSyncSettings);
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstMobileOfflineDataSyncSettings;
    }
    /// <summary>
    /// Returns area rows newer than lastts, ordered by timestamp and limited to the row cap. Every
    /// id column must be numeric, or the call faults.
    /// </summary>
    public List<AreMaster> GetAreaDetails(string lastts)
    {
        List<AreMaster> lstAreMaster = new List<AreMaster>();
        try
        {
            GlobalSetting();
            int getmaxtoprecordcount = Convert.ToInt32(WebConfigINI.value(WebConfigINI.SectionName.WebOrderConfig, WebConfigINI.SettingName.DataSyncMaxRows).ToString());
            getmaxtoprecordcount = getmaxtoprecordcount <= 0 ? 2000 : getmaxtoprecordcount;
            DataTable resultmdsas = QueryExecuteObject.dataTable("select top " + getmaxtoprecordcount + " area_code, area_name, area_pincode, area_companyid, area_cityid, area_districtid, area_stateid, area_countryid, area_type, (area_timestamp+0) as area_timestampvalue from area_master with(nolock) where (area_timestamp+0)>" + SqlNumber(lastts) + " order by (area_timestamp+0)");
            foreach (DataRow dr in resultmdsas.Rows)
            {
                AreMaster AreMaster = new AreMaster();
                AreMaster.area_code = Convert.ToInt32(dr["area_code"].ToString());
                AreMaster.area_name = dr["area_name"].ToString();
                AreMaster.area_pincode = dr["area_pincode"].ToString();
                AreMaster.area_companyid = Convert.ToInt32(dr["area_companyid"].ToString());
                AreMaster.area_cityid = Convert.ToInt32(dr["area_cityid"].ToString());
                AreMaster.area_districtid = Convert.ToInt32(dr["area_districtid"].ToString());
                AreMaster.area_stateid = Convert.ToInt32(dr["area_stateid"].ToString());
                AreMaster.area_countryid = Convert.ToInt32(dr["area_countryid"].ToString());
                AreMaster.area_type = Convert.ToInt32(dr["area_type"].ToString());
                AreMaster.area_timestampvalue = Convert.ToInt64(dr["area_timestampvalue"].ToString());
                lstAreMaster.Add(AreMaster);
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstAreMaster;
    }
    /// <summary>
    /// Lists orders through usp_webOrderStatus for a user type and code between two dates. A
    /// usertype of "r" becomes "RCM" when the rep's rep_mapcustonly is true, and "R" otherwise;
    /// other types pass unchanged. A null usertype or dates throw and reach the client as a fault.
    /// </summary>
    public List<OrderList> GetOrderList(string usertype, string code, string fromdate, string  todate)
    {
        List<OrderList> lstOrderList = new List<OrderList>();
        try
        {
            GlobalSetting();
            
            if (usertype.Trim().ToLower().Equals("r"))
            {
                object repmapcustonly = QueryExecuteObject.ExecuteScalar("select rep_mapcustonly from rep_master with(nolock) where rep_code=" + SqlNumber(code));
                // The (bool) cast requires a bit value; a DBNull result throws.
                usertype = repmapcustonly != null && (bool)repmapcustonly ? "RCM" : "R";
            }
            // Backslashes are stripped so JSON-escaped input such as dd\/MM\/yyyy arrives as
            // dd/MM/yyyy.
            fromdate = fromdate.Replace("\\", "");
            todate = todate.Replace("\\", "");
            DataTable result = QueryExecuteObject.dataTable("usp_webOrderStatus '0', '"+SqlText(usertype)+"','" + SqlText(code) + "','" + SqlText(fromdate) + "','" + SqlText(todate) + "'");
            foreach (DataRow dr in result.Rows)
            {
                OrderList OrderList = new OrderList();
                OrderList.cmp_name = dr["cmp_name"].ToString();
                OrderList.cus_address = dr["cus_address"].ToString();
                OrderList.cus_name = dr["cus_name"].ToString();
                OrderList.cus_repcode = Convert.ToInt32(dr["cus_repcode"].ToString());
                OrderList.generatedBy = dr["generatedBy"].ToString();
                OrderList.generatedByName = dr["generatedByName"].ToString();
                OrderList.soh_billno = Convert.ToInt64(dr["soh_billno"].ToString());
                OrderList.soh_amount = Convert.ToDouble(dr["soh_amount"].ToString());
                OrderList.soh_billdate = dr["soh_billdate"].ToString();
                OrderList.soh_companyid = Convert.ToInt32(dr["soh_companyid"].ToString());
                OrderList.soh_customercode = Convert.ToInt32(dr["soh_customercode"].ToString());
                OrderList.soh_seqno = Convert.ToInt64(dr["soh_seqno"].ToString());
                OrderList.soh_tranyear = dr["soh_tranyear"].ToString();
                OrderList.soh_visittype = dr["soh_visittype"].ToString();
                OrderList.orderstatus = dr["orderstatus"].ToString();
                lstOrderList.Add(OrderList);
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstOrderList;
    }
    public List<OrderItemList> GetOrderItemList(string soh_seqno, string soh_companyid, string soh_tranyear)
    {
        List<OrderItemList> lstOrderItemList = new List<OrderItemList>();
        try
        {
            GlobalSetting();
            OrderItem orderItems = new OrderItem();
            // The key is seqno;tranyear;companyid, an order different from the argument order, and
            // it reads from the WebOrder connection directly.
            DataSet ds = orderItems.getList(soh_seqno+";"+ soh_tranyear+";"+ soh_companyid, WebConfigINI.DatabaseConnetion(WebConfigINI.SectionName.WebOrderConnection));
            DataTable dt = ds.Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                OrderItemList OrderDet = new OrderItemList();
                OrderDet.billed_free_qty = Convert.ToDouble(dr["billed_free_qty"].ToString());
                OrderDet.billed_qty = Convert.ToDouble(dr["billed_qty"].ToString());
                OrderDet.MRP = Convert.ToDouble(dr["MRP"].ToString());
                OrderDet.Offer = dr["Offer"].ToString();
                OrderDet.Price = Convert.ToDouble(dr["Price"].ToString());
                OrderDet.Product_Code= Convert.ToInt64(dr["Product_Code"].ToString());
                OrderDet.Product_Name = dr["Product_Name"].ToString();
                OrderDet.Quantity = Convert.ToDouble(dr["Quantity"].ToString());
                OrderDet.Row_Number = Convert.ToInt32(dr["Row_Number"].ToString());
                OrderDet.Tax = Convert.ToDouble(dr["Tax"].ToString());
                OrderDet.total = Convert.ToDouble(dr["total"].ToString());
                lstOrderItemList.Add(OrderDet);
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstOrderItemList;
    }
    /// <summary>
    /// Summarises bills per customer. With usertype "r" the code is the rep id and the customer
    /// code stays 0; otherwise the code is the customer code and the rep id stays 0. Non-numeric
    /// codes become 0. The final argument is 1 here and 0 in GetBillList, each matching the columns
    /// that method maps.
    /// </summary>
    public List<BillSummaryList> GetBillSummaryList(string usertype, string code, string fromdate, string todate)
    {
        List<BillSummaryList> lstSalesInvoiceHeader = new List<BillSummaryList>();
        try
        {
            GlobalSetting();
            int userid = 0; int custcde = 0;
            if (usertype.Trim().ToLower().Equals("r")) { int.TryParse(code, out userid); } else { int.TryParse(code, out custcde); }
            fromdate = fromdate.Replace("\\", "");
            todate = todate.Replace("\\", "");
            DataTable result = QueryExecuteObject.dataTable("usp_Sales_Invoice_Detail " + userid + "," + custcde + ",'" + SqlText(fromdate) + "','" + SqlText(todate) + "',1");
            foreach (DataRow dr in result.Rows)
            {
                BillSummaryList SalesInvoiceHeader = new BillSummaryList();
                SalesInvoiceHeader.billcount = Convert.ToInt32(dr["billcount"].ToString());
                SalesInvoiceHeader.billvalue = Convert.ToDouble(dr["billvalue"].ToString());
                SalesInvoiceHeader.cus_address = dr["cus_address"].ToString();
                SalesInvoiceHeader.cus_name = dr["cus_name"].ToString();
                SalesInvoiceHeader.sid_cust_code = Convert.ToInt64(dr["sid_cust_code"].ToString());
                lstSalesInvoiceHeader.Add(SalesInvoiceHeader);
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstSalesInvoiceHeader;
    }
    /// <summary>
    /// Lists bills for one customer between two dates, with the rep argument fixed at 0.
    /// Backslashes in the dates are stripped as in GetOrderList.
    /// </summary>
    public List<BillList> GetBillList(string customercode, string fromdate, string todate)
    {
        List<BillList> lstSalesInvoiceHeader = new List<BillList>();
        try
        {
            GlobalSetting();
            fromdate = fromdate.Replace("\\", "");
            todate = todate.Replace("\\", "");
            DataTable result = QueryExecuteObject.dataTable("usp_Sales_Invoice_Detail 0," + SqlNumber(customercode) + ",'" + SqlText(fromdate) + "','" + SqlText(todate) + "',0");
            foreach (DataRow dr in result.Rows)
            {
                BillList SalesInvoiceHeader = new BillList();
                SalesInvoiceHeader.cmp_name = dr["cmp_name"].ToString();
                SalesInvoiceHeader.sid_billamount = Convert.ToDouble(dr["sid_billamount"].ToString());
                SalesInvoiceHeader.sid_billdate = dr["sid_billdate"].ToString();
                SalesInvoiceHeader.sid_billno = dr["sid_billno"].ToString();
                SalesInvoiceHeader.sid_cust_code = Convert.ToInt64(dr["sid_cust_code"].ToString());
                SalesInvoiceHeader.cus_repcode = Convert.ToInt64(dr["cus_repcode"].ToString());
                SalesInvoiceHeader.sid_companyid = Convert.ToInt32(dr["sid_companyid"].ToString());
                SalesInvoiceHeader.sid_ordertype = dr["sid_ordertype"].ToString();
                SalesInvoiceHeader.sid_seqno = Convert.ToInt64(dr["sid_seqno"].ToString());
                SalesInvoiceHeader.sid_tranyear = dr["sid_tranyear"].ToString();
                lstSalesInvoiceHeader.Add(SalesInvoiceHeader);
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstSalesInvoiceHeader;
    }
    /// <summary>
    /// Converts each row's item XML to a DataTable and then to JSON text. The text then loses every
    /// escaped backslash, every escaped quote and every '/'. For example, a value "a\"b" becomes
    /// "ab", and a date written dd/MM/yyyy becomes ddMMyyyy.
    /// </summary>
    public List<BillItemList> GetBillItemList(string companyid, string seqno, string tranyear)
    {
        List<BillItemList> lstSalesInvoiceHeaderdetailsjson = new List<BillItemList>();
        try
        {
            GlobalSetting();
            
            DataTable result = QueryExecuteObject.dataTable("select sid_xml from dbo.ufn_xml_sales_invoice_detail(" + SqlNumber(seqno) + "," + SqlNumber(companyid) + ",'" + SqlText(tranyear) + "')");
            foreach (DataRow dr in result.Rows)
            {
                DataTable dt = XMLToDatatable.XMLDataToDataTable(dr["sid_xml"].ToString());
                string jsonprocess = JsonConvert.SerializeObject(dt);
                jsonprocess = jsonprocess.Replace(@"\\", "");
                jsonprocess = jsonprocess.Replace(@"\""", "");
                jsonprocess = jsonprocess.Replace(@"/", "");
                BillItemList SalesInvoiceHeader = new BillItemList();
                SalesInvoiceHeader.BillItemListData = jsonprocess;
                lstSalesInvoiceHeaderdetailsjson.Add(SalesInvoiceHeader);
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstSalesInvoiceHeaderdetailsjson;
    }
    /// <summary>
    /// Returns customers from ufn_CreditDaysExceedCustomers for a rep, with the largest
    /// mincrdayscount first. A non-numeric repcode is sent as 0.
    /// </summary>
    public List<CreditDaysExceedCustomers> GetCreditDaysExceedCustomers(string repcode)
    {
        List<CreditDaysExceedCustomers> lstcdecustomers = new List<CreditDaysExceedCustomers>();
        try
        {
            GlobalSetting();

            DataTable result = QueryExecuteObject.dataTable("select * from dbo.ufn_CreditDaysExceedCustomers(" + SqlNumber(repcode) + ") order by mincrdayscount desc");
            foreach (DataRow dr in result.Rows)
            {
                CreditDaysExceedCustomers SalesInvoiceHeader = new CreditDaysExceedCustomers();
                SalesInvoiceHeader.cus_address = dr["cus_address"].ToString();
                SalesInvoiceHeader.cus_code = Convert.ToInt64(dr["cus_code"].ToString());
                SalesInvoiceHeader.Cus_CrDays = Convert.ToInt32(dr["Cus_CrDays"].ToString());
                SalesInvoiceHeader.Cus_Mobile = dr["Cus_Mobile"].ToString();
                SalesInvoiceHeader.cus_name = dr["cus_name"].ToString();
                SalesInvoiceHeader.Cus_outstand_amount = Convert.ToDouble(dr["Cus_outstand_amount"].ToString());
                SalesInvoiceHeader.Cus_outstand_bill_count = Convert.ToInt32(dr["Cus_outstand_bill_count"].ToString());
                SalesInvoiceHeader.mincrdayscount = Convert.ToInt32(dr["mincrdayscount"].ToString());
                lstcdecustomers.Add(SalesInvoiceHeader);
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstcdecustomers;
    }
    /// <summary>
    /// Returns scroll messages newer than lastts, with the newest first. Both dates are parsed with
    /// the current culture and returned as yyyy-MM-dd.
    /// </summary>
    public List<ScrollMessage> GetScrollMessage(string lastts)
    {
        List<ScrollMessage> lstscrollmessage = new List<ScrollMessage>();
        try
        {
            GlobalSetting();

            DataTable result = QueryExecuteObject.dataTable("select * from dbo.ufn_web_scroll_setting(" + SqlNumber(lastts) + ") order by wss_timestamp_value desc");
            foreach (DataRow dr in result.Rows)
            {
                ScrollMessage smobject = new ScrollMessage();
                smobject.wss_active = Convert.ToBoolean(dr["wss_active"].ToString());
                smobject.wss_from_date = Convert.ToDateTime(dr["wss_from_date"].ToString()).ToString("yyyy-MM-dd");
                smobject.wss_id = Convert.ToInt32(dr["wss_id"].ToString());
                smobject.wss_order = Convert.ToInt32(dr["wss_order"].ToString());
                smobject.wss_timestamp_value = Convert.ToInt64(dr["wss_timestamp_value"].ToString());
                smobject.wss_title = dr["wss_title"].ToString();
                smobject.wss_message = dr["wss_message"].ToString();
                smobject.wss_to_date = Convert.ToDateTime(dr["wss_to_date"].ToString()).ToString("yyyy-MM-dd");
                lstscrollmessage.Add(smobject);
            }
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
            throw new FaultException<string>(ex.Message);
        }
        return lstscrollmessage;
    }
    /// <summary>
    /// Checks a login against QryGetWebUser and fills olcc with the result. Only
    /// WebCommon.setConfigVariable runs here, not GlobalSetting. A logintype of "C" reads
    /// customers; anything else reads users whose Utype is not 'C'. All users of that kind are
    /// loaded and then filtered by name in memory. The menu list is attached whether or not the
    /// login succeeded.
    /// </summary>
    public ObjLoginCredentialsChecking LoginCredentialsChecking(ObjLoginCredentialsChecking olcc)
    {
        #region
        WebCommon.setConfigVariable();
        string strqry = "select qgwu.*,cus.cus_name as fullname,cus.cus_repcode as repcode from QryGetWebUser as qgwu inner join customer_master as cus with(nolock) on cus.cus_code=qgwu.code where qgwu.Utype='C'";
        if (!olcc.logintype.Equals("C"))
        {
            strqry = "select qgwu.*,rep.rep_name as fullname,rep.rep_code as repcode from QryGetWebUser as qgwu inner join rep_master as rep with(nolock) on rep.rep_code=qgwu.code where qgwu.Utype<>'C'";
        }
        DataTable qrydt = QueryExecuteObject.dataTable(strqry);
        // The name filter is a DataTable expression, and SqlText doubles quotes inside it the same
        // way.
        DataRow[] userdr = qrydt.Select("name='" + SqlText(olcc.user) + "'");
        long multirepcode; CompanyInfo CICenter;
        if (userdr.Length.Equals(0))
        {
            olcc.message = "Invalid user.";
        }
        else
        {
            // An isactive value that is not True or False text throws, and no catch exists here,
            // so the error reaches the client.
            if (Convert.ToBoolean(userdr[0]["isactive"].ToString()) == false)
            {
                olcc.message = "User deactivated.";
            }
           else if (userdr[0]["pwd"].Equals(olcc.password)==false)
            {
                olcc.message = "Invalid password.";
            }
            else
            {
                olcc.usertype = userdr[0]["Utype"].ToString();
                // code and companyid come from the matched row; a non-numeric code throws.
                olcc.accesscompanyids = userdr[0]["companyid"].ToString(); olcc.code = Convert.ToInt64(userdr[0]["code"].ToString());
                olcc.name = userdr[0]["fullname"].ToString();
                multirepcode = Convert.ToInt64(userdr[0]["repcode"].ToString());
                CICenter = WebCommon.CompanyName_Info(false);
                olcc.companyname = CICenter.lblCmpyNameCenter;
                olcc.street = CICenter.lblStreet;
                olcc.phone = CICenter.labPhonenumber;
                olcc.place = CICenter.lblPincode;
                // The credit-days alert is checked only for customer logins when
                // WebCommon.WOShowalertMsg is 1, using the customer's own rep code and filtering
                // to this customer.
                if (WebCommon.WOShowalertMsg.Equals(1) && olcc.logintype.Equals("C"))
                {
                    DataTable customercrdetails = QueryExecuteObject.dataTable("select * from dbo.ufn_CreditDaysExceedCustomers(" + multirepcode.ToString() + ") where cus_code=" + olcc.code);
                    foreach (DataRow crdaycounts in customercrdetails.Rows)
                    {
                        int crdays = Convert.ToInt32(crdaycounts["cus_crdays"].ToString());
                        int maxcrdays = Convert.ToInt32(crdaycounts["mincrdayscount"].ToString());
                        // chkresult is mincrdayscount minus cus_crdays. For example, 45 − 30 gives
                        // 15, which is above 0, so the message is set when the configuration flag
                        // below is also "1". accessdenied is always set to false here.
                        int chkresult = maxcrdays - crdays;
                        olcc.accessdenied = false;
                        // A second flag is read from configuration for company 0 and role 1. A
                        // missing row counts as "0", which gives no message.
                        object comapnywshowalertMsg = QueryExecuteObject.ExecuteScalar("select conf_value from configuration with(nolock) where conf_name = 'WOShowalertMsg' and conf_company_id=0 and conf_role_id=1");
                        comapnywshowalertMsg = comapnywshowalertMsg == null ? "0" : comapnywshowalertMsg;
                        olcc.accessdeniedmessage = comapnywshowalertMsg.ToString().Equals("1") && chkresult > 0 ? "Credit Days Exceeded." : "";
                    }
                }
            }
        }
        // After a failed login usertype still holds whatever the client sent, and the menu is
        // fetched for that value.
        List<objWeborderMobileMenuList> MenList = WeborderMobileMenuList(olcc.usertype);
        olcc.MenuList = MenList;
        return olcc;
        #endregion
    }
   /// <summary>
   /// Returns the menu entries that usp_mobile_menu_list gives for a user type. It does not call
   /// GlobalSetting, and any error propagates unchanged.
   /// </summary>
   public List<objWeborderMobileMenuList> WeborderMobileMenuList(string usertype)
    {
        List<objWeborderMobileMenuList> lstuserconfigdetails = new List<objWeborderMobileMenuList>();
        DataTable uscddt = QueryExecuteObject.dataTable("exec usp_mobile_menu_list '" + SqlText(usertype) + "'");
        foreach (DataRow ucddr in uscddt.Rows)
        {
            objWeborderMobileMenuList obucd = new objWeborderMobileMenuList();
            obucd.wuc_caption = ucddr["wuc_caption"].ToString();
            obucd.wuc_mobile_position = Convert.ToDouble(ucddr["wuc_mobile_position"].ToString());
            obucd.wuc_mobile_url = ucddr["wuc_mobile_url"].ToString();
            obucd.wuc_mobile_url_argument = ucddr["wuc_mobile_url_argument"].ToString();
            obucd.wuc_mobile_home_screen = Convert.ToBoolean(ucddr["wuc_mobile_home_screen"].ToString());
            obucd.wuc_mobile_screen_landscape = Convert.ToBoolean(ucddr["wuc_mobile_screen_landscape"].ToString());
            obucd.wuc_mobile_parent_id = Convert.ToInt32(ucddr["wuc_mobile_parent_id"].ToString());
            lstuserconfigdetails.Add(obucd);
        }
        return lstuserconfigdetails;
    }
    /// <summary>
    /// Returns the value stored for a configuration id, or "" when none exists. When redirectpage
    /// is "1" and a value exists, the response is also set to HTTP 302 with that value as Location,
    /// and the text is still returned. A null redirectpage throws.
    /// </summary>
    public string GetConfigSettingURL(string configid,string redirectpage)
    {
        object returnurl = QueryExecuteObject.ExecuteScalar("select wuc_value from wo_user_configuration where wuc_id="+ SqlNumber(configid));
        returnurl = returnurl == null ? "" : returnurl;
        returnurl = returnurl.ToString().Equals(string.Empty) ? "" : returnurl;
        if (redirectpage.Equals("1") && returnurl.ToString().Length > 0)
        {
            System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Redirect;
            System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.Location = returnurl.ToString();
        }
        return returnurl.ToString();
    }
    /// <summary>
    /// Requests UPI payment URLs for a customer, rep and amount, and returns one QR image per
    /// company that gives a non-empty URL. The procedure receives a description holding the
    /// customer and rep codes. Each URL is rendered to base64 by
    /// WebCommon.RequestQRBarcodeGenerate.
    /// </summary>
    public List<objUPIBarcode> UPIBarcode(objUPIBarcode oubc)
    {
        List<objUPIBarcode> lstupiBarcode = new List<objUPIBarcode>();
        DataTable upids = QueryExecuteObject.dataTable("exec usp_upiurl 'SOM app recipt Cus: " + SqlText(Convert.ToString(oubc.CustomerCode)) + "  and Rep: " + SqlText(Convert.ToString(oubc.RepCode)) + "'," + oubc.ReceiptAmount);
        // Rows with an empty upiurl are skipped, so a company without a URL gets no entry.
        DataRow[] upidr = upids.Select("upiurl<>''");
        foreach (DataRow dr in upidr)
        {
            string cmpname = dr["cmp_name"].ToString();
            string upiqr = dr["upiurl"].ToString();
            #region  
            DataTable upibase64info = WebCommon.RequestQRBarcodeGenerate(upiqr);
            string base64string = string.Empty;
            bool upibase64result = false;
            string upierrormessage = string.Empty;
            // If the generator returns several rows, the last row's image, flag and message win.
            foreach (DataRow dr64 in upibase64info.Rows)
            {
                base64string = dr64["Base64Value"].ToString();
                upibase64result = Convert.ToBoolean(dr64["Error"].ToString());
                upierrormessage = dr64["Message"].ToString();
            }
            #endregion
            objUPIBarcode retobj = new objUPIBarcode();
            retobj.Base64Value = base64string;
            retobj.ErrorMessage = string.Empty;
            // The message is copied only when the generator's Error flag is true; otherwise
            // ErrorMessage stays empty.
            if (upibase64result)
            {
                retobj.ErrorMessage = upierrormessage;
            }
            retobj.Company = cmpname;
            retobj.CustomerCode = oubc.CustomerCode;
            retobj.RepCode = oubc.RepCode;
            retobj.ReceiptAmount = oubc.ReceiptAmount;
            lstupiBarcode.Add(retobj);
        }
        return lstupiBarcode;
    }
}
