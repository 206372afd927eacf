/*
 * Keeps web order settings in static fields, calls the CRM service, reads uploaded CSV and Excel
 * files, and provides date and table helpers. setConfigVariable loads the shared settings from
 * three configuration tables, and setuserconfigsettings then overwrites the per-user fields. Every
 * field is static, so all requests in the process read whatever was written last. Each CRM call
 * serialises a CRMDataContract object, takes the base URL from WebConfigINI, appends a service
 * path, and POSTs JSON with WebClient. Database work goes through QueryExecuteObject with SQL
 * built by concatenation, and single quotes in embedded text values are doubled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;

/// <summary>
/// Static holder for settings and helpers. It has no instance state, so callers must run
/// setConfigVariable before reading the settings fields.
/// </summary>
public static class WebCommon
{
    /// <summary>
    /// Loaded by setConfigVariable from the conf_name WOmaxorderline. It stays 0 until that runs,
    /// or when the stored value does not parse.
    /// </summary>
    public static int maxItemAllowed = 0;
    public static int AllowExpiryDaysSA = 0;
    public static int WODontAllowdExpiryItem = 0;
    /// <summary>
    /// Raw conf_value of WOCompanyid, kept exactly as stored. setConfigVariable replaces an empty
    /// value with "1".
    /// </summary>
    public static string companyids = "";
    /// <summary>
    /// Starts at 1. setConfigVariable also forces it back to 1 whenever the configured value is 0
    /// or unparsable.
    /// </summary>
    public static int IntDefaultCompany = 1;
    public static int WODontShowSaleRate = 0;
    public static int WOShowalertMsg = 0;
    /// <summary>
    /// Per-user field. setuserconfigsettings resets it to 0 and then fills it from
    /// wo_user_configuration_detail row 1.
    /// </summary>
    public static int WOCProductEntryDescending_1 = 0;
    /// <summary>
    /// Fields with a numeric suffix are filled by setConfigVariable from the wo_user_configuration
    /// row whose wuc_id equals that suffix.
    /// </summary>
    public static int WOCProductLOVShowStockItemOnly_14 = 0;
    public static int WOCDisplayFormatOfQtyColumnInLOV_16 = 0;
    public static int WOCShowAvailableStockColumnInOrderPage_17 =0;
    public static int WOCLovSearchAlternateCodeProductName_18 = 0;
    public static int WOIsPrintedExcelDownload_19 = 0;
    public static int WOShowDrugNameInLov_31 = 0;
    public static string WOShowNegativeBalance_33 = "";
    public static int WODonotAllowZeroStock = 0;
    public static int WODonotAllowOrderQtyGreaterThanTotalStock = 0;
    /// <summary>
    /// Set from web_lov_framework_detail row 4, and the next field from row 13. Both keep their
    /// default of true when that query returns no rows.
    /// </summary>
    public static bool WOLOVPriceStatus = true;
    public static bool WOLOVBoxpackStatus = true;
    /// <summary>
    /// Per-user field, filled by setuserconfigsettings from detail row 42 after being reset to 0.
    /// </summary>
    public static int WOCDirectSaveCart_42 = 0;
    public static string WODisplayOrderValue = string.Empty;
    /// <summary>
    /// Filled from wuc_id 46. An empty stored value becomes 0.
    /// </summary>
    public static decimal WOCOrderLimitValue = 0;
    public static decimal WOCustomerwiseOrderLimitValue = 0;
    public static string WOCreditDaysExceedLock_47 = string.Empty;
    public static string WOOrderSplitForMaximumNoOfItems_48 = string.Empty;

    /// <summary>
    /// Returns true only when the login stamp falls on today's calendar date and is at most five
    /// minutes old. A null stamp gives false, and a value that cannot convert to a date throws from
    /// Convert.ToDateTime.
    /// </summary>
    public static bool validateSessionLoginDateTime(object loginDateTime)
    {
        if (loginDateTime == null)
            return false;

        DateTime oldDate = Convert.ToDateTime(loginDateTime);

        //Today's Date is not equal to LoginDate == Different Day
        if (!oldDate.ToString("yyyy-MM-dd").Equals(DateTime.Now.ToString("yyyy-MM-dd")))
            return false;

        //Expired Session 
        double diffInMinut = (DateTime.Now - oldDate).TotalMinutes;
        // Example: login at 10:00 checked at 10:04 gives 4 minutes and returns true. The same
        // login checked at 10:06 gives 6 minutes and returns false.
        if (diffInMinut > 5)
            return false;

        return true;
    }

    #region Common Functions
    /// <summary>
    /// Loads the global settings from the usp_web_configuration_setting rows, the active
    /// wo_user_configuration rows and two web_lov_framework_detail flags, in that order. Each pass
    /// writes straight into the static fields, and rows with a null value leave their field as it
    /// was.
    /// </summary>
    public static void setConfigVariable()
    {
        string sQLString = "usp_web_configuration_setting";
        // The stored procedure must return conf_name and conf_value columns. A conf_name that
        // matches none of the checks below is ignored.
        DataTable orderMasterTable = QueryExecuteObject.dataTable(sQLString);
        foreach (DataRow orderMasterRow in orderMasterTable.Rows)
        {
            #region Integer Value
            if (orderMasterRow["conf_value"] != System.DBNull.Value)
            {
                // int.TryParse writes 0 into the out field when parsing fails. An unparsable value
                // therefore resets the setting to 0 instead of keeping the earlier value.
                if (orderMasterRow["conf_name"].ToString().Equals("WOdntShowRate"))
                    int.TryParse(orderMasterRow["conf_value"].ToString(), out WODontShowSaleRate);

                if (orderMasterRow["conf_name"].ToString().Equals("WOmaxorderline"))
                    int.TryParse(orderMasterRow["conf_value"].ToString(), out maxItemAllowed);

                if (orderMasterRow["conf_name"].ToString().Equals("AllowExpiryDaysSA"))
                    int.TryParse(orderMasterRow["conf_value"].ToString(), out AllowExpiryDaysSA);

                if (orderMasterRow["conf_name"].ToString().Equals("WODontAllowdExpiryItem"))
                    int.TryParse(orderMasterRow["conf_value"].ToString(), out WODontAllowdExpiryItem);

                if (orderMasterRow["conf_name"].ToString().Equals("WOdefaultCompany"))
                {
                    int.TryParse(orderMasterRow["conf_value"].ToString(), out IntDefaultCompany);
                    // Covers both an explicit 0 and a failed parse, so the default company is
                    // never 0.
                    if (IntDefaultCompany == 0) IntDefaultCompany = 1;
                }

                if (orderMasterRow["conf_name"].ToString().Equals("WOCompanyid"))
                    companyids = orderMasterRow["conf_value"].ToString();

                if (orderMasterRow["conf_name"].ToString().Equals("WOShowalertMsg"))
                    int.TryParse(orderMasterRow["conf_value"].ToString(), out WOShowalertMsg);

                if (orderMasterRow["conf_name"].ToString().Equals("WODonotAllowZeroStock"))
                    int.TryParse(orderMasterRow["conf_value"].ToString(), out WODonotAllowZeroStock);

                if (orderMasterRow["conf_name"].ToString().Equals("WODonotAllowOrderQtyGreaterThanTotalStock"))
                    int.TryParse(orderMasterRow["conf_value"].ToString(), out WODonotAllowOrderQtyGreaterThanTotalStock);
            }
            #endregion
        }

        // Without WOCompanyid (or with an empty value) the company list falls back to "1".
        if (companyids.Equals(""))
            companyids = "1";

        // Reads only active rows of type 'C' whose wuc_affect_detail_table flag is 0. Each wuc_id
        // picks which static field the row fills.
        DataTable dt2 = QueryExecuteObject.dataTable("select wuc_id, wuc_value from wo_user_configuration with(nolock) where wuc_type='C' and wuc_affect_detail_table=0 and wuc_active=1");
        int wuc_id = 0;
        string wucvalue = "";
        foreach (DataRow dr in dt2.Rows)
        {
            if (dr["wuc_value"] != System.DBNull.Value)
            {
                wuc_id = 0;
                // wuc_id is reset to 0 before each parse, so an unparsable id matches no branch
                // and the row is skipped.
                int.TryParse(dr["wuc_id"].ToString(), out wuc_id);

                if (wuc_id.Equals(14))
                    int.TryParse(dr["wuc_value"].ToString(), out WOCProductLOVShowStockItemOnly_14);
                else if (wuc_id.Equals(16))
                    int.TryParse(dr["wuc_value"].ToString(), out WOCDisplayFormatOfQtyColumnInLOV_16);
                else if (wuc_id.Equals(17))
                    int.TryParse(dr["wuc_value"].ToString(), out WOCShowAvailableStockColumnInOrderPage_17);
                else if (wuc_id.Equals(18))
                    int.TryParse(dr["wuc_value"].ToString(), out WOCLovSearchAlternateCodeProductName_18);
                else if (wuc_id.Equals(19))
                    int.TryParse(dr["wuc_value"].ToString(), out WOIsPrintedExcelDownload_19);
                else if (wuc_id.Equals(31))
                    int.TryParse(dr["wuc_value"].ToString(), out WOShowDrugNameInLov_31);
                else if (wuc_id.Equals(33))
                    WOShowNegativeBalance_33 = dr["wuc_value"].ToString();
                else if (wuc_id.Equals(43))
                    WODisplayOrderValue = dr["wuc_value"].ToString();
                else if (wuc_id.Equals(46))
                {
                    wucvalue = dr["wuc_value"].ToString();
                    // decimal.Parse throws on a non-numeric value. That exception leaves
                    // setConfigVariable and stops the rows after it, and the LOV flags below, from
                    // being read.
                    WOCOrderLimitValue = decimal.Parse(wucvalue == "" ? "0" : wucvalue);
                }
                else if (wuc_id.Equals(47))
                {
                    // Stored as raw text, with no parsing or checking of its contents here.
                    WOCreditDaysExceedLock_47 = dr["wuc_value"].ToString();
                }
                else if (wuc_id.Equals(48))
                {
                    WOOrderSplitForMaximumNoOfItems_48 = dr["wuc_value"].ToString();
                }
            }
        }

        // The extra braces below only scope detailTable. The query must return both ids 4 and 13.
        string vSQL = @"select wlfd_active,wlfd_Id from web_lov_framework_detail where wlfd_id in(4,13)";
        { 
            DataTable detailTable=QueryExecuteObject.dataTable(vSQL);
            // With no rows the two LOV flags keep their current values.
            if(detailTable.Rows.Count>0)
            {
               // Field<int> and Field<bool> require the wlfd_id and wlfd_active columns to be int
               // and bit. First throws InvalidOperationException when id 4 (or 13 on the next
               // line) is absent even though other rows exist.
               WOLOVPriceStatus = bool.Parse(detailTable.AsEnumerable().Where(s=>s.Field<int>("wlfd_id").Equals(4)).Select(k=>k.Field<bool>("wlfd_active")).First().ToString());
               WOLOVBoxpackStatus = bool.Parse(detailTable.AsEnumerable().Where(s=>s.Field<int>("wlfd_id").Equals(13)).Select(k=>k.Field<bool>("wlfd_active")).First().ToString());
            }
        }
    }

    /// <summary>
    /// Loads the per-user settings for userid. Because the fields are static, later readers see the
    /// values from the most recent call, whichever user it was for.
    /// </summary>
    public static void setuserconfigsettings(int userid)
    {
        // Resetting first means a user with no detail rows gets 0 rather than the previous user's
        // values.
        WOCProductEntryDescending_1 = 0;
        WOCDirectSaveCart_42 = 0;
        // userid is an int, so only a number is ever concatenated into the filter.
        DataTable dt2 = QueryExecuteObject.dataTable("select wucd_wuc_id, wucd_value from wo_user_configuration_detail with(nolock) where wucd_user_id=" + userid);
        int id = 0;
        foreach (DataRow dr in dt2.Rows)
        {
            if (dr["wucd_value"] != System.DBNull.Value)
            {
                id = 0;
                int.TryParse(dr["wucd_wuc_id"].ToString(), out id);

                // The two ids are tested independently. A row matching neither is ignored, and an
                // unparsable value writes 0 into the field.
                if (id.Equals(1))
                    int.TryParse(dr["wucd_value"].ToString(), out WOCProductEntryDescending_1);

                if (id.Equals(42))
                    int.TryParse(dr["wucd_value"].ToString(), out WOCDirectSaveCart_42);
            }
        }
    }

    /// <summary>
    /// Reads the scheduling rows 37, 38 and 39 by caption. When scheduling is enabled, it sets
    /// msgcontent to the schedule content and status to whether now is past the scheduled time.
    /// When there are no rows or scheduling is off, both ref arguments keep the values the caller
    /// passed in.
    /// </summary>
    public static void ScheduleChecking(ref string msgcontent,ref bool status)
    {
        try{   
            
            DateTime datetimeNow = DateTime.Now;            
            string query = "select wuc_caption,wuc_value from  wo_user_configuration where wuc_type='C' and wuc_active=1 and wuc_id in(37,38,39)";
            // Field<string> below requires wuc_caption and wuc_value to be string columns.
            DataTable scheduleconfigdt = QueryExecuteObject.dataTable(query);
            if (scheduleconfigdt.Rows.Count > 0)
            {
                // First throws when a caption is missing. Any such exception, or an unparsable
                // time, is caught and logged below, and the ref arguments stay unchanged.
                string enable = scheduleconfigdt.AsEnumerable().Where(s => s.Field<string>("wuc_caption").Equals("Enable WebOrder Scheduling")).Select(k => k.Field<string>("wuc_value")).First();
                if (enable.Equals("1"))
                {
                    string time = scheduleconfigdt.AsEnumerable().Where(s => s.Field<string>("wuc_caption").Equals("Schedule Time")).Select(k => k.Field<string>("wuc_value")).First();
                    string msgcon = scheduleconfigdt.AsEnumerable().Where(s => s.Field<string>("wuc_caption").Equals("Schedule Content")).Select(k => k.Field<string>("wuc_value")).First(); 
                    // A value holding only a time of day parses as that time on the current date.
                    // Example: "18:30" checked at 19:00 gives status true, and checked at 18:00
                    // gives false.
                    DateTime expirytimestamp = Convert.ToDateTime(time.ToString());
                    int result = DateTime.Compare(datetimeNow, expirytimestamp);
                    msgcontent = msgcon.ToString();
                    // DateTime.Compare returns a positive value only when now is strictly later
                    // than the schedule time, so an exact match gives false.
                    status = result > 0;
                }
            }          

        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
    }
    
    //New function is added to Send Webordersummary CRM using crm library.
    public static void RequestWebOrderSummaryToCRM(string soh_group_seqno)
    {
        // Runs only when the session's WOSkewCode equals the literal shown. A missing session
        // value throws NullReferenceException from ToString.
        if (!HttpContext.Current.Session["WOSkewCode"].ToString().Equals("WBOEO"))
            return;

        CRMDataContract.objWebOrderSummary objordersum = new CRMDataContract.objWebOrderSummary();
        // The group sequence number is embedded with single quotes doubled, and null becomes an
        // empty string.
        DataTable dt = QueryExecuteObject.dataTable("usp_order_summary_with_json_data '" + (soh_group_seqno ?? "").Replace("'", "''") + "'");
        // Only the first returned row is sent, because of the break at the end of the loop. With
        // no rows nothing is posted and the upload flag is not set.
        foreach (DataRow r in dt.Rows)
        {
            // Each Convert call throws if the procedure returns an empty or non-numeric value in
            // that column. That exception ends the method before anything is posted.
            objordersum.cwos_crm_cust_code = Convert.ToInt64(r["cwos_crm_cust_code"].ToString());
            objordersum.cwos_order_data = r["cwos_order_data"].ToString();
            objordersum.cwos_soh_amount = Convert.ToDouble(r["cwos_soh_amount"].ToString());
            objordersum.cwos_soh_billdate = Convert.ToDateTime(r["cwos_soh_billdate"].ToString());
            objordersum.cwos_soh_customercode = Convert.ToInt64(r["cwos_soh_customercode"].ToString());
            objordersum.cwos_soh_customer_information = r["cwos_soh_customer_information"].ToString();
            objordersum.cwos_soh_group_seqno = r["cwos_soh_group_seqno"].ToString();
            objordersum.cwos_soh_timestamp_value = Convert.ToInt64(r["cwos_soh_timestamp_value"].ToString());
            objordersum.cwos_soh_tranyear = r["cwos_soh_tranyear"].ToString();
            objordersum.cwos_soh_billno_collection = r["cwos_soh_billno_collection"].ToString();

            string sData = CRMDataContract.objWebOrderSummary_To_JSON(objordersum);

            WebClient wc = new WebClient();
            wc.Headers[HttpRequestHeader.ContentType] = "application/json";
            wc.Encoding = Encoding.UTF8;
            string crmUrl = WebConfigINI.value(WebConfigINI.SectionName.GeneralConfig, WebConfigINI.SettingName.CrmUrl);
            // For a fixed set of CRM hosts, "/license" is inserted before the service path. This
            // list is longer than the one used by the other CRM calls.
            if (crmUrl.ToLower().Trim().Equals("https://www.garredor.in") ||
                crmUrl.ToLower().Trim().Equals("https://garredor.in") ||
                crmUrl.ToLower().Trim().Equals("http://garredor.in") ||
                crmUrl.ToLower().Trim().Equals("http://www.garredor.in") ||
                crmUrl.ToLower().Trim().Equals("https://www.crmlicense.garredor.in") ||
                crmUrl.ToLower().Trim().Equals("https://crmlicense.garredor.in") ||
                crmUrl.ToLower().Trim().Equals("http://crmlicense.garredor.in") ||
                crmUrl.ToLower().Trim().Equals("http://www.crmlicense.garredor.in")
                )
                crmUrl += "/license";

            crmUrl += "/crmservice.svc";
            crmUrl += "/SaveWebOrderSummary";

            // UploadString throws WebException on a failed request. In that case the header update
            // below does not run, and soh_data_uploaded_in_crm keeps its old value.
            wc.UploadString(crmUrl, "POST", sData);
            wc.Dispose();
            // Marks every sales order header in the group as uploaded, only after the POST has
            // returned.
            QueryExecuteObject.ExecuteQuery("update salesorder_header set soh_data_uploaded_in_crm=1 where soh_group_seqno='" + (soh_group_seqno ?? "").Replace("'", "''") + "'");
            break;
        }
    }
    #region QR Bar-Code Service
    /// <summary>
    /// Asks the barcode service for a QR image of barcodevalue and returns the reply as a one-row
    /// DataTable. The request is written with single quotes, which are swapped for double quotes
    /// just before sending.
    /// </summary>
    public static DataTable RequestQRBarcodeGenerate(string barcodevalue)
    {
        StringBuilder sbObject = new StringBuilder();
        sbObject.AppendLine("{");
        sbObject.AppendLine("'pdbs_qr_size':'21x21',");
        sbObject.AppendLine("'pdbs_xdimension':20.0,");
        sbObject.AppendLine("'pdbs_barcodevalue':" + JsonConvert.ToString(barcodevalue, '"', StringEscapeHandling.EscapeHtml) + ",");
        sbObject.AppendLine("'pdbs_type':'QR',");
        sbObject.AppendLine("'pdbs_barheight':750");
        sbObject.AppendLine("}");
        
        WebClient wc = new WebClient();
        wc.Headers[HttpRequestHeader.ContentType] = "application/json";
        wc.Encoding = Encoding.UTF8;

        string urlQR = WebConfigINI.value(WebConfigINI.SectionName.GeneralConfig, WebConfigINI.SettingName.BarcodeUrl);
        urlQR = urlQR == null ? string.Empty : urlQR;
        // A missing or empty BarcodeUrl setting is replaced by a built-in service URL. That URL is
        // written back to the configuration so later calls read it directly.
        if (urlQR.Equals(string.Empty))
        {
           urlQR = "http://crmlicense.garredor.in/qrbarcode/QRBarcodeService.svc/QRBarcode";
           WebConfigINI.write(WebConfigINI.SectionName.GeneralConfig, WebConfigINI.SettingName.BarcodeUrl, urlQR);
        }
             
        string sData = sbObject.ToString().Replace("'","\"");
        string retJson = wc.UploadString(urlQR, "POST", sData);
        wc.Dispose();

        // The service returns a single object, so it is wrapped in brackets because
        // jsonToDataTable needs a JSON array.
        DataTable dt = jsonToDataTable("[" + retJson + "]");
        return dt;
    }

    
    #endregion
    /// <summary>
    /// Registers this web server with the CRM: it posts the site URL and database connection
    /// details, then merges the CRM's reply into the local crm_customer_webserver_setting_detail
    /// table. It stops early when the connection settings report an exception, and it only contacts
    /// the CRM when a customer id greater than 0 is stored.
    /// </summary>
    public static void RegisterWebServerSetting()
    {
        DataTable dtRetModel = null;
        WebConfigINI.SQLConnectionMember db = WebConfigINI.getDatabaseConnetionMember(WebConfigINI.SectionName.WebOrderConnection);
        if (db.IsException)
            return;

        // Uri.Port returns the default port for http and https, so the port is always appended,
        // for example ":80".
        string url = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Host + (HttpContext.Current.Request.Url.Port > 0 ? ":" + HttpContext.Current.Request.Url.Port : "");

        object oCRMID = QueryExecuteObject.ExecuteScalar("select rm_customerid from registration_master with(nolock)");
        long _customerId = 0;
        long.TryParse(oCRMID.ToString(), out _customerId);

        // Prefixes company 1 to the configured default company, so the IN list below covers both
        // companies.
        object oCompanyID = QueryExecuteObject.ExecuteScalar("select '1,' + conf_value from configuration with(nolock) where conf_name='WOdefaultCompany'");
        DataTable dtCompany = QueryExecuteObject.dataTable("select cmp_name, cmp_street, cmp_place, cmp_city, cmp_pincode, cmp_mobileno, cmp_OfficePhone1 from company_master with(nolock) where cmp_id in(" + oCompanyID + ")");

        string display_company_name = string.Empty;
        string display_street = string.Empty;
        string display_place = string.Empty;
        string display_city = string.Empty;
        string display_pincode = string.Empty;
        string display_mobile = string.Empty;
        string display_phone = string.Empty;

        // When two companies come back, each row overwrites the previous one, so the values of the
        // last row returned are kept. These values later fill blank display fields.
        foreach (DataRow drCmp in dtCompany.Rows)
        {
            display_company_name = drCmp["cmp_name"].ToString();
            display_street = drCmp["cmp_street"].ToString();
            display_place = drCmp["cmp_place"].ToString();
            display_city = drCmp["cmp_city"].ToString();
            display_pincode = drCmp["cmp_pincode"].ToString();
            display_mobile = drCmp["cmp_mobileno"].ToString();
            display_phone = drCmp["cmp_OfficePhone1"].ToString(); 
        }

        if (_customerId > 0)
        {
            #region  Save Web Server Details
            // Local snapshot of the settings detail rows. It is used to match rows by ccwsd_crm_id
            // and to diff them against the CRM reply.
            DataTable dtDetailsForUpdation = QueryExecuteObject.dataTable("select ccwsd_ccwsh_id,ccwsd_crm_cust_code,ccwsd_crm_id, ccwsd_display_company_name, ccwsd_display_street, ccwsd_display_place, ccwsd_display_city, ccwsd_display_pincode, ccwsd_display_mobile, ccwsd_display_phone, ccwsd_display_only_in_login from crm_customer_webserver_setting_detail with(nolock)");
            CRMDataContract.objWebServerSettingDetail objwebsevrsetting = new CRMDataContract.objWebServerSettingDetail()
            {
                ccwsd_active = true,
                ccwsd_ccwsh_id = 1,
                ccwsd_crm_cust_code = _customerId,
                ccwsd_crm_id = 0,
                ccwsd_database_name = db.Database,
                ccwsd_local_server = false,
                ccwsd_main_url = url,
                ccwsd_service_url = url + "/orderservice.svc",
                ccwsd_sql_instance = db.Instance,
                ccwsd_sql_password = db.EncryptPassword,
                ccwsd_sql_port = db.Port,
                ccwsd_sql_server = HttpContext.Current.Request.Url.Host,
                ccwsd_sql_user = db.EncryptUserId,
                ccwsh_name = "Weborder",
                DontReplaceCompanyDetail=true//If It == true => Dont replace existing Company Details-> ccwsd_display_company_name, ccwsd_display_street, ccwsd_display_place, ccwsd_display_city, ccwsd_display_pincode, ccwsd_display_mobile, ccwsd_display_phone
            };

            string sData = CRMDataContract.objWebServerSettingDetail_To_JSON(objwebsevrsetting);

            WebClient wc = new WebClient();
            wc.Headers[HttpRequestHeader.ContentType] = "application/json";
            wc.Encoding = Encoding.UTF8;
            string crmUrl = WebConfigINI.value(WebConfigINI.SectionName.GeneralConfig, WebConfigINI.SettingName.CrmUrl);

            // Same host check as the other CRM calls: "/license" is added only for the four listed
            // base URLs.
            if (crmUrl.ToLower().Trim().Equals("https://www.garredor.in") ||
                crmUrl.ToLower().Trim().Equals("https://garredor.in") ||
                crmUrl.ToLower().Trim().Equals("http://garredor.in") ||
                crmUrl.ToLower().Trim().Equals("http://www.garredor.in"))
                crmUrl += "/license";

            crmUrl += "/crmservice.svc";
            crmUrl += "/SaveWebServerSettingDetail";

            string retJson = wc.UploadString(crmUrl, "POST", sData);
            wc.Dispose();

            // Wrapped in brackets so a single returned object deserialises as a one-row table.
            retJson = "[" + retJson + "]";
           
            dtRetModel = jsonToDataTable(retJson);

            #region Sync Local
            foreach (DataRow retRow in dtRetModel.Rows)
            {
                // Every column read from retRow must exist in the reply, or the indexer throws
                // ArgumentException.
                int ccwsh_id = Convert.ToInt32(retRow["ccwsd_ccwsh_id"].ToString());
                long crmcustcode = Convert.ToInt64(retRow["ccwsd_crm_cust_code"].ToString());
                long crmid = Convert.ToInt64(retRow["ccwsd_crm_id"].ToString());
                bool local_server = Convert.ToBoolean(retRow["ccwsd_local_server"].ToString());

                string display_company_name_1 = retRow["ccwsd_display_company_name"].ToString();
                // Blank display fields from the CRM fall back to the local company_master values
                // gathered above.
                display_company_name_1 = display_company_name_1.Trim().Equals("") ? display_company_name : display_company_name_1;

                string display_street_1 = retRow["ccwsd_display_street"].ToString();
                display_street_1 = display_street_1.Trim().Equals("") ? display_street : display_street_1;

                string display_place_1 = retRow["ccwsd_display_place"].ToString();
                display_place_1 = display_place_1.Trim().Equals("") ? display_place : display_place_1;

                string display_city_1 = retRow["ccwsd_display_city"].ToString();
                display_city_1 = display_city_1.Trim().Equals("") ? display_city : display_city_1;

                string display_pincode_1 = retRow["ccwsd_display_pincode"].ToString();
                display_pincode_1 = display_pincode_1.Trim().Equals("") ? display_pincode : display_pincode_1;

                string display_mobile_1 = retRow["ccwsd_display_mobile"].ToString();
                display_mobile_1 = display_mobile_1.Trim().Equals("") ? display_mobile : display_mobile_1;

                string display_phone_1 = retRow["ccwsd_display_phone"].ToString();
                display_phone_1 = display_phone_1.Trim().Equals("") ? display_phone : display_phone_1;

                bool ccwsd_display_only_in_login = Convert.ToBoolean(retRow["ccwsd_display_only_in_login"].ToString());
                bool ccwsd_active = Convert.ToBoolean(retRow["ccwsd_active"].ToString());

                // Reply rows without a positive CRM id are skipped entirely.
                if (crmid > 0)
                {
                    // crmid is a long, so the Select filter compares numbers and needs no quoting.
                    DataRow[] existingRows = dtDetailsForUpdation.Select("ccwsd_crm_id=" + crmid);
                    long crmid_1 = 0;
                    if (existingRows.Length > 0)
                    {
                        crmid_1 = Convert.ToInt64(existingRows[0]["ccwsd_crm_id"].ToString());
                        
                        //UPDATE EXISTING RECORD
                        string Name = existingRows[0]["ccwsd_display_company_name"].ToString();
                        Name = Name.Trim().Equals("") ? display_company_name : Name;
                        // Blank local display fields are filled in memory only. The filled values
                        // then take part in the column diff below, but are saved only if they
                        // differ from the reply.
                        existingRows[0]["ccwsd_display_company_name"] = Name;

                        string Street = existingRows[0]["ccwsd_display_street"].ToString();
                        Street = Street.Trim().Equals("") ? display_street : Street;
                        existingRows[0]["ccwsd_display_street"] = Street;

                        string Place = existingRows[0]["ccwsd_display_place"].ToString();
                        Place = Place.Trim().Equals("") ? display_place : Place;
                        existingRows[0]["ccwsd_display_place"] = Place;

                        string City = existingRows[0]["ccwsd_display_city"].ToString();
                        City = City.Trim().Equals("") ? display_city : City;
                        existingRows[0]["ccwsd_display_city"] = City;

                        string Pincode = existingRows[0]["ccwsd_display_pincode"].ToString();
                        Pincode = Pincode.Trim().Equals("") ? display_pincode : Pincode;
                        existingRows[0]["ccwsd_display_pincode"] = Pincode;

                        string Mobile = existingRows[0]["ccwsd_display_mobile"].ToString();
                        Mobile = Mobile.Trim().Equals("") ? display_mobile : Mobile;
                        existingRows[0]["ccwsd_display_mobile"] = Mobile;
                        
                        string Phone = existingRows[0]["ccwsd_display_phone"].ToString();
                        Phone = Phone.Trim().Equals("") ? display_phone : Phone;
                        existingRows[0]["ccwsd_display_phone"] = Phone;

                        bool ccwsd_display_only_in_login_x = Convert.ToBoolean(existingRows[0]["ccwsd_display_only_in_login"].ToString());

                        //UPDATE IF ANY MODIFICATION
                        if (crmid_1 > 0)
                        {
                            string ssqlquery = string.Empty;
                            foreach(DataColumn dc in dtDetailsForUpdation.Columns)
                            {
                                // This is a substring test on a lowercased column name, so the
                                // three key columns are never compared or updated.
                                if(!"ccwsd_ccwsh_id,ccwsd_crm_cust_code,ccwsd_crm_id".Contains(dc.ColumnName.ToLower()))
                                {
                                    // Values are compared as strings. When they differ, the reply
                                    // value is written unless it is blank, in which case the local
                                    // value is kept. Example: a local city of "" is filled in
                                    // memory to the company city "C", and the reply city is "" as
                                    // well. The values differ, the reply is blank, so "C" is
                                    // written.
                                    if (!retRow[dc.ColumnName].ToString().Equals(existingRows[0][dc.ColumnName].ToString()))
                                    {
                                        ssqlquery += (ssqlquery.Trim().Length > 0 ? "," : "") + dc.ColumnName + "='" +
                                            (retRow[dc.ColumnName].ToString().Trim().Equals("") ? existingRows[0][dc.ColumnName].ToString() : retRow[dc.ColumnName].ToString()).Replace("'", "''") + "'";
                                    }
                                }
                            }
                            if (ssqlquery.Trim().Length > 0)
                            {
                                // One UPDATE sets only the changed columns, and none is issued
                                // when nothing differs.
                                QueryExecuteObject.ExecuteQuery("update crm_customer_webserver_setting_detail set " + ssqlquery + " where ccwsd_crm_id=" + crmid_1);
                            }

                        } // crmid_1>0
                    }

                    // CRM ID is not exists in local database => let us insert
                    if (crmid_1.Equals(0))
                    {
                        string sSQL = "insert into crm_customer_webserver_setting_detail(" +
                            "ccwsd_ccwsh_id, ccwsd_crm_id, ccwsd_crm_cust_code, ccwsd_local_server, ccwsd_database_name, ccwsd_sql_server, ccwsd_sql_instance, ccwsd_sql_port, ccwsd_sql_user, ccwsd_sql_password, ccwsd_main_url, ccwsd_service_url, ccwsd_active, ccwsd_display_company_name, ccwsd_display_street, ccwsd_display_place, ccwsd_display_city, ccwsd_display_pincode, ccwsd_display_mobile, ccwsd_display_phone, ccwsd_display_only_in_login) " +
                            "values(" +
                            "" + ccwsh_id + "," + crmid + "," + crmcustcode + "," + (local_server ? 1 : 0) + ",'','','','','','','',''," + (ccwsd_active ? 1 : 0) + ",'" + display_company_name_1.Replace("'", "''") + "'," +
                            "'" + display_street_1.Replace("'", "''") + "','" + display_place_1.Replace("'", "''") + "','" + display_city_1.Replace("'", "''") + "','" + display_pincode_1.Replace("'", "''") + "','" + display_mobile_1.Replace("'", "''") + "','" + display_phone_1.Replace("'", "''") + "'," + (ccwsd_display_only_in_login ? 1 : 0) + ")";
                       QueryExecuteObject.ExecuteQuery(sSQL);
                    }
                } // crmid>0
            }
            #endregion
            #endregion
        } // customer code > 0
    }

    /// <summary>
    /// Refreshes the encrypted licence data in registration_master from the CRM. Unless ForceSync
    /// is true, it runs only when the stored row was last refreshed more than 15 minutes ago.
    /// </summary>
    public static void UpdateRMDataFromCRM(bool ForceSync)
    {
        WebConfigINI.SQLConnectionMember db = WebConfigINI.getDatabaseConnetionMember(WebConfigINI.SectionName.WebOrderConnection);
        if (db.IsException)
            return;


        // Without ForceSync the datediff filter returns no row inside the 15-minute window. The
        // scalar is then null, becomes 0 below, and the method does nothing.
        object oCRMID = QueryExecuteObject.ExecuteScalar("select rm_customerid from registration_master " + (ForceSync ? "" : " where datediff( minute, rm_created_date ,getdate())>15"));
        oCRMID = oCRMID == null ? 0 : oCRMID;

        long _customerId = 0;
        long.TryParse(oCRMID.ToString(), out _customerId);
        
        // Example: data refreshed at 10:00 is skipped by a non-forced call at 10:10 and refreshed
        // by one at 10:16.
        if (_customerId > 0)
        {
            #region License info
            CRMDataContract.objActivationResponce objLice = new CRMDataContract.objActivationResponce() { CustomerId = _customerId, OTPTagID = 2 };
            string sData = CRMDataContract.objActivationResponce_To_JSON(objLice);

            WebClient wc = new WebClient();
            wc.Headers[HttpRequestHeader.ContentType] = "application/json";
            wc.Encoding = Encoding.UTF8;

            string crmUrl = WebConfigINI.value(WebConfigINI.SectionName.GeneralConfig, WebConfigINI.SettingName.CrmUrl);

            if (crmUrl.ToLower().Trim().Equals("https://www.garredor.in") ||
                crmUrl.ToLower().Trim().Equals("https://garredor.in") ||
                crmUrl.ToLower().Trim().Equals("http://garredor.in") ||
                crmUrl.ToLower().Trim().Equals("http://www.garredor.in"))
                crmUrl += "/license";

            crmUrl += "/crmservice.svc";
            crmUrl += "/crmLicenseInfo";

            URLChecking urlchk = new URLChecking(crmUrl);

            // A failed request throws WebException here, and registration_master is left
            // unchanged.
            string retJson = wc.UploadString(crmUrl, "POST", sData);
            wc.Dispose();
            string cmpdata;
            if (!retJson.Equals(""))//SUCCESS
            {
                   
                    // The reply is deserialised and serialised again, so only the contract's
                    // fields are encrypted and stored.
                    objLice = CRMDataContract.json_To_objActivationResponce(retJson);
                    retJson = CRMDataContract.objActivationResponce_To_JSON(objLice);
                    cmpdata = CryptoEngineForLicense.Encrypt(retJson);
                    // Resetting rm_created_date restarts the 15-minute window used by the
                    // non-forced path.
                    QueryExecuteObject.ExecuteQuery("update registration_master set rm_data='" + cmpdata + "', rm_created_date=getdate() where rm_customerid=" + _customerId);

            } // eof SUCCESS

            #endregion license info
        } // customer code > 0
    }

    #region CRMLogin from LoginCrm.aspx.cs

    /// <summary>
    /// Posts the login request to GetCRMLogin and replaces ocl with the deserialised reply. The
    /// same object is also returned.
    /// </summary>
    public static CRMDataContract.objCRMLogin crmLogin(ref CRMDataContract.objCRMLogin ocl)
    {
        string sData = CRMDataContract.objCRMLogin_To_JSON(ocl);
        try
        {
            WebClient wc = new WebClient();
            wc.Headers[HttpRequestHeader.ContentType] = "application/json";
            wc.Encoding = Encoding.UTF8;
            string crmUrl = WebConfigINI.value(WebConfigINI.SectionName.GeneralConfig, WebConfigINI.SettingName.CrmUrl);

            if (crmUrl.ToLower().Trim().Equals("https://www.garredor.in") ||
                crmUrl.ToLower().Trim().Equals("https://garredor.in") ||
                crmUrl.ToLower().Trim().Equals("http://garredor.in") ||
                crmUrl.ToLower().Trim().Equals("http://www.garredor.in"))
                crmUrl += "/license";

            crmUrl += "/crmservice.svc";
            crmUrl += "/GetCRMLogin";

            string retJson = wc.UploadString(crmUrl, "POST", sData);
            wc.Dispose();

            ocl = CRMDataContract.json_To_objCRMLogin(retJson);
        }
        catch (WebException xc)
        {
            // Only WebException is caught. It is recorded on the caller's object through Error and
            // Message, while any other exception propagates.
            ocl.Error = true;
            ocl.Message = xc.Message;
        }
        return ocl;
    }

    #endregion

    /// <summary>
    /// Json.NET needs a JSON array of objects here. Column types are inferred from the first
    /// object's values.
    /// </summary>
    public static DataTable jsonToDataTable(string jsonString)
    {
        return JsonConvert.DeserializeObject<DataTable>(jsonString);
    }

    /// <summary>
    /// Maps a file extension, given without the dot and in any case, to a content type. Unknown
    /// extensions return an empty string, and a null argument throws on ToLower.
    /// </summary>
    public static string getContentType(string FileExtension)
    {
        string contentType = "";
        switch (FileExtension.ToLower())
        {
            case "doc":
                contentType = "application/vnd.ms-word";
                break;
            case "docx":
                contentType = "application/vnd.ms-word";
                break;
            case "xls":
                contentType = "application/vnd.ms-excel";
                break;
            case "xlsx":
                contentType = "application/vnd.ms-excel";
                break;
            case "jpg":
                contentType = "image/jpg";
                break;
            case "png":
                contentType = "image/png";
                break;
            case "gif":
                contentType = "image/gif";
                break;
            case "pdf":
                contentType = "application/pdf";
                break;
            case "csv":
                contentType = "application/csv";
                break;
        }
        return contentType;
    }

    /// <summary>
    /// Reads a CSV file directly, or any other file through SQL Server OPENROWSET, into a
    /// DataTable. A missing file returns an empty table with no columns.
    /// </summary>
    public static DataTable getExcelData(string ExcelCSVFiles)
    {
        string strConnEXCEL = "";

        DataTable dt = new DataTable();
        FileInfo fileinf = new FileInfo(ExcelCSVFiles);

        if (fileinf.Exists)
        {
            // The extension test is case-sensitive, so a ".CSV" file takes the Excel path.
            if (fileinf.Extension.Equals(".csv"))
            {
                StreamReader sr = new StreamReader(ExcelCSVFiles);

                // The header line is split on every comma, with no quote handling. An empty file
                // returns null from ReadLine and throws here.
                string[] headers = sr.ReadLine().Split(',');
                foreach (string header in headers)
                    dt.Columns.Add(header);

                while (!sr.EndOfStream)
                {
                    // Splits only on commas followed by an even number of double quotes, so quoted
                    // commas are kept. The quotes stay in the value: a,"b,c",d gives a, "b,c" and
                    // d.
                    string[] rows = Regex.Split(sr.ReadLine(), ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                    DataRow dr = dt.NewRow();
                    // Fields beyond the header count are dropped, and missing trailing fields stay
                    // DBNull.
                    for (int i = 0; i < headers.Length && i < rows.Length; i++)
                    {
                        dr[i] = rows[i];
                    }
                    dt.Rows.Add(dr);
                }
                sr.Close();
            }
            else
            {
                #region Enable ActiveX for Excel and Excel Macro
                // OPENROWSET runs on the database server, so the path must be readable from that
                // machine and the sheet must be named Sheet1.
                string err = "";

                List<string> lstEnable = new List<string>();
                lstEnable.Add(
                        "sp_configure 'Show Advanced Options', 1;" + Environment.NewLine +
                        "RECONFIGURE;"
                    );
                lstEnable.Add(
                        "sp_configure 'Ad Hoc Distributed Queries', 1;" + Environment.NewLine +
                        "RECONFIGURE;"
                    );

                List<string> lstDisable = new List<string>();
                lstDisable.Add(
                        "sp_configure 'Show Advanced Options', 0;" + Environment.NewLine +
                        "RECONFIGURE;"
                    );
                lstDisable.Add(
                        "sp_configure 'Ad Hoc Distributed Queries', 0;" + Environment.NewLine +
                        "RECONFIGURE;"
                    );

                string safeFilePath = ExcelCSVFiles.Replace("'", "''");
                strConnEXCEL = "SELECT * FROM OPENROWSET('Microsoft.Jet.OLEDB.4.0','Excel 8.0;IMEX=1;Database=" + safeFilePath + "', [Sheet1$]) ";
                try
                {
                    // Enables advanced options and ad hoc distributed queries first, because
                    // OPENROWSET cannot run without them.
                    foreach (string sqProc in lstEnable)
                    {
                        QueryExecuteObject.ExecuteQuery(sqProc);
                    }
                    dt = QueryExecuteObject.dataTable(strConnEXCEL);
                }
                catch (Exception ex1)
                {
                    dt = null;
                    err = "Exception is " + ex1.Message + Environment.NewLine + "For " + strConnEXCEL;
                }
                // The Jet attempt failed, so the ACE provider is tried. Its in-process and
                // dynamic-parameter properties are added to both the enable and disable lists.
                if (dt == null) //Alternative Connection without version is supported for excel 2003 = backup
                {
                    lstEnable.Add("dbo.sp_MSset_oledb_prop N'Microsoft.ACE.OLEDB.12.0', N'AllowInProcess', 1");
                    lstEnable.Add("dbo.sp_MSset_oledb_prop N'Microsoft.ACE.OLEDB.12.0', N'DynamicParameters', 1");
                    lstDisable.Add("dbo.sp_MSset_oledb_prop N'Microsoft.ACE.OLEDB.12.0', N'AllowInProcess', 0");
                    lstDisable.Add("dbo.sp_MSset_oledb_prop N'Microsoft.ACE.OLEDB.12.0', N'DynamicParameters', 0");

                    strConnEXCEL = "SELECT * FROM OPENROWSET('Microsoft.ACE.OLEDB.12.0','EXCEL 12.0;DataBase=" + safeFilePath + ";Extended Properties=EXCEL 12.0 Xml;HDR=YES',[Sheet1$])";
                    try
                    {
                        foreach (string sqProc in lstEnable)
                        {
                            QueryExecuteObject.ExecuteQuery(sqProc);
                        }
                        dt = QueryExecuteObject.dataTable(strConnEXCEL);
                        // Clears the Jet error so a successful ACE read does not throw below.
                        err = "";
                    }
                    catch (Exception ex2)
                    {
                        err += (err.Trim().Length > 0 ? Environment.NewLine : "") + "Exception is " + ex2.Message + Environment.NewLine + "For " + strConnEXCEL;
                    }
                }
                #region Disable Back
                // The disable statements are always attempted, and their failures are ignored so
                // they cannot hide the read result.
                try
                {
                    foreach (string sqProc in lstDisable)
                    {
                        QueryExecuteObject.ExecuteQuery(sqProc);
                    }
                }
                catch { }
                #endregion
                if (err.Trim().Length > 0)
                {
                    // Thrown only when both providers failed, and the message carries both errors
                    // and queries.
                    throw new Exception(err);
                }
                #endregion
            }
        }
        return dt;
    }

    /// <summary>
    /// Filters SearchDataTable to the rows whose column equals SearchString, and returns either a
    /// new table or the same table reference. The input is returned unchanged when: the column is
    /// empty or "Please select...", the table is null or has no rows, a blank search targets a
    /// numeric or date column, or a date column gets an unparsable search value.
    /// </summary>
    public static DataTable searchDataTable(DataTable SearchDataTable, string columnName, string SearchString)
    {
        DataTable dtReturn = SearchDataTable;
        string searchstrg = SearchString == string.Empty ? "" : SearchString;
        string colName = columnName;
        colName = colName.Replace("Please select...", "");
        if (colName.Length > 0 && SearchDataTable != null)
        {
            bool IsContinue = true;
            DateTime sDate = DateTime.Now;
            if (SearchDataTable.Rows.Count.Equals(0))
                IsContinue = false;
            else
            {
                if (searchstrg.Trim().Equals("")) //Search String != Date value
                {
                    // A blank search on a text column continues, and Select("") then returns every
                    // row as a copied table.
                    if (SearchDataTable.Columns[colName].DataType.Equals(typeof(decimal))
                        || SearchDataTable.Columns[colName].DataType.Equals(typeof(int))
                        || SearchDataTable.Columns[colName].DataType.Equals(typeof(long))
                        || SearchDataTable.Columns[colName].DataType.Equals(typeof(double))
                        || SearchDataTable.Columns[colName].DataType.Equals(typeof(DateTime)))
                        IsContinue = false;
                }
                else if (SearchDataTable.Columns[colName].DataType.Equals(typeof(DateTime))) // Search String == Date Value
                    IsContinue = DateTime.TryParse(searchstrg, out sDate);
            }

            if (IsContinue)
            {
                #region Search
                try
                {
                    // Every search value is tried as a d/m/y date and, if it converts, rewritten
                    // as dd/MM/yyyy. Example: "5-3-2024" becomes "05/03/2024" on a system using
                    // dmy order. Text that is not a date throws inside and is left as entered.
                    DateTime invdate = DateStringToDate(searchstrg, givenDateFormat.dmy);
                    bool conv2 = DateTime.TryParse(invdate.ToString(), out sDate);
                    if (conv2)
                    {
                        searchstrg = invdate.ToString("dd/MM/yyyy");
                    }
                }
                catch { }
                // The column name is placed unbracketed in the filter, so it must be a plain
                // column identifier. Single quotes in the value are doubled.
                DataRow[] dr = SearchDataTable.Select(searchstrg.Trim().Length.Equals(0) ? "" : colName + "= '" + searchstrg.Replace("'", "''") + "'");
                if (dr.Length > 0)
                {
                    dtReturn = dr.CopyToDataTable();
                }
                else
                    dtReturn = SearchDataTable.Clone();
                #endregion
            }
        }//eof colName.Length
        return dtReturn;
    }

    /// <summary>
    /// Derives the system date order from the culture's short date pattern. The first character
    /// that is not d, m or y is taken as the separator, and the first letter of each part gives the
    /// order. Example: "dd/MM/yyyy" gives "/" and "dmy", and "M/d/yyyy" gives "mdy". A pattern
    /// without a separator throws from Convert.ToChar, and an unrecognised order falls back to dmy.
    /// </summary>
    private static givenDateFormat getCurrentCulture()
    {
        string currentFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        string separator = "";
        for (int i = 0; i < currentFormat.Length; i++)
        {
            string cs = currentFormat.Substring(i, 1);
            if (!("mdy".Contains(cs.ToLower())))
            {
                separator = cs;
                break;
            }
        }
        string cf = "";
        string[] sf = currentFormat.Split(Convert.ToChar(separator));
        for (int i = 0; i < sf.Length; i++)
        {
            cf += sf[i].Substring(0, 1).ToLower();
        }

        givenDateFormat gdformat = givenDateFormat.dmy;

        if (cf.Equals("dmy"))
            gdformat = givenDateFormat.dmy;
        else if (cf.Equals("mdy"))
            gdformat = givenDateFormat.mdy;
        else if (cf.Equals("myd"))
            gdformat = givenDateFormat.myd;
        else if (cf.Equals("ymd"))
            gdformat = givenDateFormat.ymd;
        else if (cf.Equals("ydm"))
            gdformat = givenDateFormat.ydm;

        return gdformat;
    }

    /// <summary>
    /// Converts date, written in the order gdf, to a DateTime under the system order from
    /// getCurrentCulture. Its separator is the first non-digit character. When both orders match, a
    /// plain parse is tried first. Otherwise the three parts are rearranged into the system order
    /// and parsed.
    /// </summary>
    public static DateTime DateStringToDate(string date, givenDateFormat gdf)
    {
        //Working Fine if all date are same format
        try
        {
            DateTime chkdate;
            string sD = date;
            string sdfs = "";
            givenDateFormat cSys = getCurrentCulture();

            for (int i = 0; i < sD.Length; i++)
            {
                string cs = sD.Substring(i, 1);
                int ix = 0;
                if (!int.TryParse(cs, out ix))
                {
                    sdfs = cs;
                    break;
                }
            }
            // When the orders match but the plain parse fails, no branch below builds a string.
            // Convert.ToDateTime("") then throws, which ends in the format exception.
            if (cSys == gdf)
            {
                if (DateTime.TryParse(sD, out chkdate))
                    return chkdate;
            }
            string result = "";
            // Input with no non-digit character leaves the separator empty, so Convert.ToChar
            // throws and the catch block reports the expected format.
            string[] sd = sD.Split(Convert.ToChar(sdfs));

            if (cSys == givenDateFormat.dmy)
            {
                if (gdf == givenDateFormat.mdy)
                    result = sd[1] + sdfs + sd[0] + sdfs + sd[2];
                else if (gdf == givenDateFormat.myd)
                    result = sd[2] + sdfs + sd[0] + sdfs + sd[1];
                else if (gdf == givenDateFormat.ymd)
                    result = sd[2] + sdfs + sd[1] + sdfs + sd[0];
                else if (gdf == givenDateFormat.ydm)
                    result = sd[1] + sdfs + sd[2] + sdfs + sd[0];

            }
            else if (cSys == givenDateFormat.mdy)
            {
                if (gdf == givenDateFormat.dmy)
                    result = sd[1] + sdfs + sd[0] + sdfs + sd[2];
                else if (gdf == givenDateFormat.myd)
                    result = sd[0] + sdfs + sd[2] + sdfs + sd[1];
                else if (gdf == givenDateFormat.ymd)
                    result = sd[1] + sdfs + sd[2] + sdfs + sd[0];
                else if (gdf == givenDateFormat.ydm)
                    result = sd[2] + sdfs + sd[1] + sdfs + sd[0];

            }
            else if (cSys == givenDateFormat.myd)
            {
                if (gdf == givenDateFormat.dmy)
                    result = sd[1] + sdfs + sd[2] + sdfs + sd[0];
                else if (gdf == givenDateFormat.mdy)
                    result = sd[0] + sdfs + sd[2] + sdfs + sd[1];
                else if (gdf == givenDateFormat.ymd)
                    result = sd[1] + sdfs + sd[0] + sdfs + sd[2];
                else if (gdf == givenDateFormat.ydm)
                    result = sd[2] + sdfs + sd[0] + sdfs + sd[1];

            }
            else if (cSys == givenDateFormat.ydm)
            {
                if (gdf == givenDateFormat.dmy)
                    result = sd[2] + sdfs + sd[0] + sdfs + sd[1];
                else if (gdf == givenDateFormat.mdy)
                    result = sd[2] + sdfs + sd[1] + sdfs + sd[0];
                else if (gdf == givenDateFormat.myd)
                    result = sd[1] + sdfs + sd[2] + sdfs + sd[0];
                else if (gdf == givenDateFormat.ymd)
                    result = sd[0] + sdfs + sd[2] + sdfs + sd[1];

            }
            else if (cSys == givenDateFormat.ymd)
            {
                if (gdf == givenDateFormat.dmy)
                    result = sd[2] + sdfs + sd[1] + sdfs + sd[0];
                else if (gdf == givenDateFormat.mdy)
                    result = sd[2] + sdfs + sd[0] + sdfs + sd[1];
                else if (gdf == givenDateFormat.myd)
                    result = sd[1] + sdfs + sd[0] + sdfs + sd[2];
                else if (gdf == givenDateFormat.ydm)
                    result = sd[0] + sdfs + sd[2] + sdfs + sd[1];
            }
            DateTime conv = Convert.ToDateTime(result);

            return conv;
        }
        catch (Exception)
        {
            // Every failure, including a bad separator or fewer than three parts, is replaced by
            // one exception that names the layout expected for gdf.
            string chkdtfor = "";
            if (gdf == givenDateFormat.dmy)
                chkdtfor = "dd/MM/yyyy";
            else if (gdf == givenDateFormat.mdy)
                chkdtfor = "MM/dd/yyyy";
            else if (gdf == givenDateFormat.myd)
                chkdtfor = "MM/yyyy/dd";
            else if (gdf == givenDateFormat.ydm)
                chkdtfor = "yyyy/dd/MM";
            else if (gdf == givenDateFormat.ymd)
                chkdtfor = "yyyy/MM/dd";

            throw new Exception("Invalid Date and Format." + (!chkdtfor.Equals("") ? " Input date format is " + chkdtfor : ""));
        }
    }

    /// <summary>
    /// Order of the date parts. The catch block above maps each value to a layout, for example dmy
    /// to dd/MM/yyyy.
    /// </summary>
    public enum givenDateFormat
    {
        dmy,
        mdy,
        myd,
        ydm,
        ymd
    }

    /// <summary>
    /// Fills a DataSet from Query on the given connection string. The connection is closed in the
    /// finally block even when Fill throws.
    /// </summary>
    public static DataSet refreshdata(string Query, string[] argument, string sqlConnectionString)
    {
        DataSet ds = new DataSet();
        try
        {
            string sessionQuery = Query;

            if (argument != null)
            {
                for (int i = 0; i < argument.Length; i++)
                {
                    // Placeholders @arg0, @arg1 and so on are replaced in index order by plain
                    // text substitution, with no quoting. With eleven or more arguments, the
                    // replacement for @arg1 also rewrites the start of @arg10.
                    sessionQuery = sessionQuery.Replace("@arg" + i, argument[i].ToString());
                }
            }

            SqlConnection con = SQLConnection.open(sqlConnectionString);
            SqlDataAdapter ad = new SqlDataAdapter(sessionQuery, con);
            try { ad.Fill(ds); }
            finally { SQLConnection.close(con); }

            return ds;
        }
        catch (Exception e)
        {
            throw e;
        }
    }

    public enum orderStatusLevel
    {
        none,
        success,
        failed
    }

    /// <summary>
    /// Same substitution and fill as the overload above, but always on the WebOrderConnection
    /// database.
    /// </summary>
    public static DataSet refreshdata(string Query, string[] argument)
    {
        DataSet ds = new DataSet();
        try
        {
            string sessionQuery = Query;

            if (argument != null)
            {
                for (int i = 0; i < argument.Length; i++)
                {
                    sessionQuery = sessionQuery.Replace("@arg" + i, argument[i].ToString());
                }
            }
            SqlConnection con = SQLConnection.open(WebConfigINI.DatabaseConnetion(WebConfigINI.SectionName.WebOrderConnection));
            SqlDataAdapter ad = new SqlDataAdapter(sessionQuery, con);
            try { ad.Fill(ds); }
            finally { SQLConnection.close(con); }
           
            return ds;
        }
        catch (Exception e)
        {
            throw e;
        }
    }

    /// <summary>
    /// Builds the header labels from the first crm_customer_webserver_setting_detail row. In that
    /// row "." marks a field to hide. When there is no row, or the row is limited to the login page
    /// and this is not it, it falls back to the default company in company_master.
    /// </summary>
    public static CompanyInfo CompanyName_Info(bool isLoginPage)
    {
        CompanyInfo companyInfo = new CompanyInfo();
        string sql = "select ccwsd_display_only_in_login,ccwsd_display_company_name,ccwsd_display_place,ccwsd_display_street,ccwsd_display_city,ccwsd_display_pincode,ccwsd_display_mobile,ccwsd_display_phone,ccwsd_crm_cust_code from crm_customer_webserver_setting_detail with(nolock)";
        DataTable dtC = QueryExecuteObject.dataTable(sql);
        bool ccwsd_display_only_in_login = false;

        if (dtC.Rows.Count > 0)
        {
            ccwsd_display_only_in_login = bool.Parse(dtC.Rows[0]["ccwsd_display_only_in_login"].ToString());
            string CompanyName = dtC.Rows[0]["ccwsd_display_company_name"].ToString();
            string Street = dtC.Rows[0]["ccwsd_display_street"].ToString();
            string Pincode = dtC.Rows[0]["ccwsd_display_pincode"].ToString();
            string City = dtC.Rows[0]["ccwsd_display_city"].ToString();
            string contactNo = dtC.Rows[0]["ccwsd_display_phone"].ToString();
            string phoneNo = dtC.Rows[0]["ccwsd_display_mobile"].ToString();
            string Placeslval = dtC.Rows[0]["ccwsd_display_place"].ToString();
            string crmcustcode = dtC.Rows[0]["ccwsd_crm_cust_code"].ToString();

            companyInfo.lblCmpyNameCenter = CompanyName.Trim();
            // Only on the login page is the CRM customer code appended, as bold yellow HTML.
            companyInfo.lblCmpyName = CompanyName.Equals("") ? CompanyName : CompanyName.Trim() + (isLoginPage ? " <b><font color='yellow'>(" + crmcustcode + ")</font></b>" : "");
            companyInfo.lblStreet = Street;
            companyInfo.labPhonenumber = phoneNo.Trim().Equals(".") ? "" : phoneNo;
            companyInfo.labPhonenumber += (companyInfo.labPhonenumber.Trim().Length > 0 ? " , " : "") + (contactNo.Trim().Equals(".") ? "" : contactNo);
            companyInfo.lblPincode = (City.Trim().Equals(".") ? "" : City.Trim());
            // Parts equal to "." are dropped and commas go only between the kept parts. Example:
            // city ".", place "P" and pincode "123" give "P,123".
            companyInfo.lblPincode += (Placeslval.Trim().Equals(".") ? "" : (companyInfo.lblPincode.Trim().Length > 0 ? "," : "") + Placeslval.Trim());
            companyInfo.lblPincode += (Pincode.Trim().Equals(".") ? "" : (companyInfo.lblPincode.Trim().Length > 0 ? "," : "") + Pincode.Trim());

            companyInfo.lblCmpyName_Visible = !CompanyName.Trim().Equals(".");
            companyInfo.lblStreet_Visible = !Street.Trim().Equals(".");

            companyInfo.labPhonenumber_Visible = !(contactNo.Trim().Equals(".") && phoneNo.Trim().Equals(".")); 
            // The address label is hidden only when city, place and pincode are all ".".
            companyInfo.lblPincode_Visible = !(City.Trim().Equals(".") && Placeslval.Trim().Equals(".") && Pincode.Trim().Equals("."));
        }

        // The fallback replaces every label set above and always appends the CRM code, whatever
        // isLoginPage is.
        if (dtC.Rows.Count.Equals(0) || (ccwsd_display_only_in_login && !isLoginPage))
        {
            dbDataContext db = new dbDataContext();
            string defaultCompany = db.configurations.Where(a => a.Conf_name.Equals("WOdefaultCompany")).Select(a => a.conf_value).FirstOrDefault();
            int cmpid = 0;
            int.TryParse(defaultCompany, out cmpid);
            // A missing or zero WOdefaultCompany setting selects company 1. If that company does
            // not exist, cmpmaster is null and the next uses throw.
            cmpid = cmpid.Equals(0) ? 1 : cmpid;
            company_master cmpmaster = db.company_masters.Where(a => a.cmp_id == cmpid).FirstOrDefault();

            OrderService _myService = new OrderService();
            long crmcustcode=_myService.GetCompanyDetails().Select(s=>s.CRMID).FirstOrDefault();

            companyInfo.lblCmpyName = cmpmaster.cmp_name;
            companyInfo.lblCmpyNameCenter = cmpmaster.cmp_name;
            companyInfo.lblCmpyName = companyInfo.lblCmpyName.Equals("") ? companyInfo.lblCmpyName : companyInfo.lblCmpyName + " <b><font color='yellow'>(" + crmcustcode + ")</font></b>";
            companyInfo.lblStreet = cmpmaster.cmp_street;
            companyInfo.labPhonenumber = cmpmaster.cmp_mobileno.Trim().Equals(".") ? "" : cmpmaster.cmp_mobileno;
            companyInfo.labPhonenumber += (companyInfo.labPhonenumber.Trim().Length > 0 ? " , " : "") + cmpmaster.cmp_OfficePhone1.Trim();
            companyInfo.lblPincode = cmpmaster.cmp_place;
            companyInfo.lblPincode += (companyInfo.lblPincode.Trim().Length > 0 ? ", " : "") + cmpmaster.cmp_city;
            companyInfo.lblPincode += (companyInfo.lblPincode.Trim().Length > 0 ? ", " : "") + cmpmaster.cmp_pincode;

            companyInfo.lblCmpyName_Visible = true;
            companyInfo.lblStreet_Visible = true;
            companyInfo.labPhonenumber_Visible = true;
            companyInfo.lblPincode_Visible = true;
        }
        return companyInfo;
    }

    

    /// <summary>
    /// Splits originalTable into copies of at most batchSize rows, named Table_1, Table_2 and so
    /// on. Example: 5 rows with batchSize 2 give tables of 2, 2 and 1 rows.
    /// </summary>
    public static List<DataTable> SplitDataTableTomultiple(DataTable originalTable, int batchSize)
    {
        List<DataTable> tables = new List<DataTable>();
        DataTable newtable = originalTable.Clone();
        int counter = 0;
        int tablecounter = 1;

        // A table that fits in one batch, including an empty one, comes back as a single copy
        // named Table_1.
        if (originalTable.Rows.Count <= batchSize)
        {
            newtable = originalTable.Copy();
            newtable.TableName = "Table_" + tablecounter; // Having unique name of table
            tables.Add(newtable.Copy());
        }
        else
        {
            for (int i = 0; i < originalTable.Rows.Count; i++)
            {
                newtable.ImportRow(originalTable.Rows[i]);

                // The last row always closes the current table, so a partial final batch is kept.
                // With batchSize 0, counter never matches, and all rows end up in one table at
                // that point.
                if (i + 1 == originalTable.Rows.Count)
                {
                    newtable.TableName = "Table_" + tablecounter; // Having unique name of table
                    tables.Add(newtable.Copy());
                    newtable.Rows.Clear();
                    tablecounter++;
                }
                else if (++counter == batchSize)
                {
                    newtable.TableName = "Table_" + tablecounter; // Having unique name of table
                    // A copy is stored before Rows.Clear, so clearing the working table does not
                    // empty tables already added.
                    tables.Add(newtable.Copy());
                    newtable.Rows.Clear();
                    tablecounter++;
                    counter = 0;
                }
            }
        }
        return tables;
    }

    #endregion


    
}
