/*
 * DataContract classes that the order service reads from and writes to JSON. Only properties
 * marked DataMember travel, under exactly their property names, so renaming one changes the JSON;
 * a member missing from a request is left at its default of 0, false or null. Many names copy
 * database column names, and dates are carried as strings that nothing here parses. The classes
 * hold no logic; LReceipt and LOrderContract hold lists, letting one request carry a batch.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

/// <summary>
/// Returned in a list by GetUserDetails.
/// </summary>
[DataContract]
public class userMaster
{
    [DataMember]
    public int Uid { get; set; }
    [DataMember]
    public string Name { get; set; }
    /// <summary>
    /// Has no DataMember, so it is never written to or read from the JSON.
    /// </summary>
    public string Password { get; set; }
    [DataMember]
    public string birthday { get; set; }
    [DataMember]
    public double AllowRatelessPre { get; set; }
    [DataMember]
    public string RepName { get; set; }
    [DataMember]
    public string rep_accesscompany { get; set; }
    [DataMember]
    public bool rep_mapcustonly { get; set; }
}

/// <summary>
/// Returned by GetCompanyDetails; CompDefault is an int, not a bool, so callers read it as a
/// number.
/// </summary>
[DataContract]
public class CompanyMaster
{
    [DataMember]
    public long CRMID { get; set; }
    [DataMember]
    public int Compid { get; set; }
    [DataMember]
    public string CompName { get; set; }
    [DataMember]
    public string CompShortName { get; set; }
    [DataMember]
    public string CompAddress { get; set; }
    [DataMember]
    public string CompMobile { get; set; }
    [DataMember]
    public string CompMail { get; set; }
    [DataMember]
    public int CompDefault { get; set; }
}

/// <summary>
/// Key, value and caption are all strings, so values of any kind arrive as text.
/// </summary>
[DataContract]
public class ConfigurationData
{
    [DataMember]
    public string Config_Key { get; set; }
    [DataMember]
    public string Config_Value { get; set; }
    [DataMember]
    public string Config_Caption { get; set; }
}

/// <summary>
/// Codes are ints, credit limit, outstanding and minimum order amount are doubles, and Custimestamp
/// is an int while later contracts carry timestamps as long.
/// </summary>
[DataContract]
public class CustomerMaster
{
    [DataMember]
    public string Cus_Address { get; set; }
    [DataMember]
    public int Cus_Code { get; set; }
    [DataMember]
    public double Cus_CrLimit { get; set; }
    [DataMember]
    public int Cus_CrDays { get; set; }
    [DataMember]
    public int cus_fifo_tran_crdays_count { get; set; }
    [DataMember]
    public string Cus_Mobile { get; set; }
    [DataMember]
    public string Cus_Name { get; set; }
    [DataMember]
    public string Cus_OfficePhone1 { get; set; }
    [DataMember]
    public string Cus_Place { get; set; }
    [DataMember]
    public string Cus_Street { get; set; }
    [DataMember]
    public int Custimestamp { get; set; }
    [DataMember]
    public int Custcompanyid { get; set; }
    [DataMember]
    public double Outstanding { get; set; }
    [DataMember]
    public int CStatus { get; set; }
    [DataMember]
    public int cus_mfrcode { get; set; }
    [DataMember]
    public int cus_repcode { get; set; }
    [DataMember]
    public bool cus_webshowoffer { get; set; }
    [DataMember]
    public string Cus_Alternatecode { get; set; }
    [DataMember]
    public double cus_minorderamount { get; set; }
    [DataMember]
    public string crdayswarningmessage { get; set; }
}

/// <summary>
/// One outstanding figure per Os_Code and company; osdTS is an int.
/// </summary>
[DataContract]
public class OutstandingSummary
{
    [DataMember]
    public int Os_Code { get; set; }
    [DataMember]
    public int Os_CompanyCode { get; set; }
    [DataMember]
    public double Outstanding { get; set; }
    [DataMember]
    public int osdTS { get; set; }
}

/// <summary>
/// Amounts are doubles while BillDate, DueDate, minbilldate and maxbilldate are strings;
/// compuanyname and compuanyshortname are sent under exactly those spellings.
/// </summary>
[DataContract]
public class OutstandingDetail
{
    [DataMember]
    public string VoucherNo { get; set; }
    [DataMember]
    public int Age { get; set; }
    [DataMember]
    public double BillAmount { get; set; }
    [DataMember]
    public double BalanceAmount { get; set; }
    [DataMember]
    public string Vouchertype { get; set; }
    [DataMember]
    public string VoucherTypeShort { get; set; }
    [DataMember]
    public string BillDate { get; set; }
    [DataMember]
    public string minbilldate { get; set; }
    [DataMember]
    public string maxbilldate { get; set; }
    [DataMember]
    public string DueDate { get; set; }
    [DataMember]
    public string tranyear { get; set; }
    [DataMember]
    public long customercode { get; set; }
    [DataMember]
    public int companycode { get; set; }
    [DataMember]
    public string compuanyname { get; set; }
    [DataMember]
    public string compuanyshortname { get; set; }
    [DataMember]
    public long sequenceno { get; set; }
}

/// <summary>
/// Each product element also carries incrementalcount, totalrecord and pagecount beside the product
/// fields; prod_recent_expiry is a string.
/// </summary>
[DataContract]
public class ProductMaster
{
    [DataMember]
    public int incrementalcount { get; set; }
    [DataMember]
    public long totalrecord { get; set; }
    [DataMember]
    public int pagecount { get; set; }
    [DataMember]
    public int Prod_Code { get; set; }
    [DataMember]
    public string Prod_MfrShortName { get; set; }
    [DataMember]
    public string Prod_Name { get; set; }
    [DataMember]
    public double Prod_Recent_MRP { get; set; }
    [DataMember]
    public double Prod_Recent_SalRate { get; set; }
    [DataMember]
    public double stock { get; set; }
    [DataMember]
    public int Prodtimestamp { get; set; }
    [DataMember]
    public int PStatus { get; set; }
    [DataMember]
    public int prodcompanyid { get; set; }
    [DataMember]
    public string Offer { get; set; }
    [DataMember]
    public int prod_mfrcode { get; set; }
    [DataMember]
    public string prod_recent_expiry { get; set; }
    [DataMember]
    public string Prod_NameAZ09 { get; set; }
    [DataMember]
    public string Prod_Alternatecode { get; set; }
    [DataMember]
    public string Prod_boxpack { get; set; }
    [DataMember]
    public double prod_minbillqty { get; set; }
    [DataMember]
    public double prod_maxbillqty { get; set; }
}

/// <summary>
/// Request wrapper for PlaceReceipt; nothing here requires ListReceipt, so it can arrive null.
/// </summary>
[DataContract]
public class LReceipt
{
    [DataMember]
    public List<Receipt> ListReceipt { get; set; }
}

/// <summary>
/// MRChqDt is a string and MRRNo an int; billInfo is plain text whose layout nothing here defines.
/// </summary>
[DataContract]
public class Receipt
{
    [DataMember]
    public string billInfo { get; set; }
    [DataMember]
    public int MRCustCode { get; set; }
    [DataMember]
    public int UserId { get; set; }
    [DataMember]
    public int MRType { get; set; }
    [DataMember]
    public string MRChqno { get; set; }
    [DataMember]
    public string MRChqDt { get; set; }
    [DataMember]
    public string MRBankName { get; set; }
    [DataMember]
    public int MRRNo { get; set; }
}

/// <summary>
/// Request wrapper for SavePlaceOrder's batch.
/// </summary>
[DataContract]
public class LOrderContract
{
    [DataMember]
    public List<OrderContract> ListOrderContract { get; set; }
}

/// <summary>
/// All four members are strings, the order numbers included.
/// </summary>
[DataContract]
public class PlaseOrderResponce
{
    [DataMember]
    public string Saved_OrderNumber { get; set; }
    [DataMember]
    public string Duplicate_OrderNumber { get; set; }
    [DataMember]
    public string Exception_OrderNumber { get; set; }
    [DataMember]
    public string Exception_Message { get; set; }
}

/// <summary>
/// Both the request and the reply of WOServicePackApply.
/// </summary>
[DataContract]
public class ServicePackApply
{
    [DataMember]
    public string Version { get; set; }
    [DataMember]
    public bool Error { get; set; }
    [DataMember]
    public string ErrorMessage { get; set; }
}

/// <summary>
/// ctth_pkid is a string while the customer code and timestamp are longs; dates are strings.
/// </summary>
[DataContract]
public class CustomerTransactionHistory
{
    [DataMember]
    public string ctth_pkid { get; set; }
    [DataMember]
    public long ctth_customercode { get; set; }
    [DataMember]
    public string ctth_customername { get; set; }
    [DataMember]
    public string ctth_trantype { get; set; }
    [DataMember]
    public string ctth_trannumber { get; set; }
    [DataMember]
    public string ctth_trandate { get; set; }
    [DataMember]
    public double ctth_tranamount { get; set; }
    [DataMember]
    public string ctth_refdate { get; set; }
    [DataMember]
    public string ctth_refnumber { get; set; }
    [DataMember]
    public string ctth_remarks { get; set; }
    [DataMember]
    public int ctth_companyid { get; set; }
    [DataMember]
    public long ctth_timestamp { get; set; }
    [DataMember]
    public string ctth_sync_date { get; set; }
}

/// <summary>
/// Stock per product and company; cwts_timestamp is a long and cwts_changed_date a string.
/// </summary>
[DataContract]
public class CompanyWiseTotalStock
{
    [DataMember]
    public long cwts_product_code { get; set; }
    [DataMember]
    public int cwts_company_code { get; set; }
    [DataMember]
    public double cwts_total_stock { get; set; }
    [DataMember]
    public string cwts_changed_date { get; set; }
    [DataMember]
    public long cwts_timestamp { get; set; }
}

/// <summary>
/// Ids, seqno and timestamp are longs; only the user type is text.
/// </summary>
[DataContract]
public class UserOrderSeqNumber
{
    [DataMember]
    public string uosm_user_type { get; set; }
    [DataMember]
    public long uosm_user_id { get; set; }
    [DataMember]
    public long uosm_seqno { get; set; }
    [DataMember]
    public long uosm_timestampvalue { get; set; }
}

/// <summary>
/// One sync setting, keyed by mdsas_id, with boolean switches and an int order; mdsas_opp_mdsas_id
/// holds another int id.
/// </summary>
[DataContract]
public class MobileOfflineDataSyncSettings
{
    [DataMember]
    public int mdsas_id { get; set; }
    [DataMember]
    public string mdsas_name { get; set; }
    [DataMember]
    public string mdsas_api_url_name { get; set; }
    [DataMember]
    public int mdsas_order { get; set; }
    [DataMember]
    public bool mdsas_ismandatory { get; set; }
    [DataMember]
    public bool mdsas_login_sync_ismandatory { get; set; }
    [DataMember]
    public int mdsas_opp_mdsas_id { get; set; }
    [DataMember]
    public bool mdsas_allow_user_access { get; set; }
    [DataMember]
    public bool mdsas_sync_active { get; set; }
    [DataMember]
    public long mdsas_timestampvalue { get; set; }
}

/// <summary>
/// Codes for city, district, state and country are ints; area_pincode is text.
/// </summary>
[DataContract]
public class AreMaster
{
    [DataMember]
    public int area_code { get; set; }
    [DataMember]
    public string area_name { get; set; }
    [DataMember]
    public string area_pincode { get; set; }
    [DataMember]
    public int area_companyid { get; set; }
    [DataMember]
    public int area_cityid { get; set; }
    [DataMember]
    public int area_districtid { get; set; }
    [DataMember]
    public int area_stateid { get; set; }
    [DataMember]
    public int area_countryid { get; set; }
    [DataMember]
    public int area_type { get; set; }
    [DataMember]
    public long area_timestampvalue { get; set; }
}

/// <summary>
/// The soh_ members share their names with salesorder_header columns that SaveData writes;
/// soh_amount is a double here, while SaveData computes amounts as decimal.
/// </summary>
[DataContract]
public class OrderList
{
    [DataMember]
    public string cmp_name { get; set; }
    [DataMember]
    public string cus_address { get; set; }
    [DataMember]
    public string cus_name { get; set; }
    [DataMember]
    public int cus_repcode { get; set; }
    [DataMember]
    public string generatedBy { get; set; }
    [DataMember]
    public string generatedByName { get; set; }
    [DataMember]
    public long soh_billno { get; set; }
    [DataMember]
    public double soh_amount { get; set; }
    [DataMember]
    public string soh_billdate { get; set; }
    [DataMember]
    public int soh_companyid { get; set; }
    [DataMember]
    public int soh_customercode { get; set; }
    [DataMember]
    public long soh_seqno { get; set; }
    [DataMember]
    public string soh_tranyear { get; set; }
    [DataMember]
    public string soh_visittype { get; set; }
    [DataMember]
    public string orderstatus { get; set; }
}

/// <summary>
/// Members match the aliases of OrderItem's query, so Row_Number carries sod_sno and total carries
/// sod_amount.
/// </summary>
[DataContract]
public class OrderItemList
{
    [DataMember]
    public double billed_free_qty { get; set; }
    [DataMember]
    public double billed_qty { get; set; }
    [DataMember]
    public double MRP { get; set; }
    [DataMember]
    public string Offer { get; set; }
    [DataMember]
    public double Price { get; set; }
    [DataMember]
    public long Product_Code { get; set; }
    [DataMember]
    public string Product_Name { get; set; }
    [DataMember]
    public double Quantity { get; set; }
    [DataMember]
    public int Row_Number { get; set; }
    [DataMember]
    public double Tax { get; set; }
    [DataMember]
    public double total { get; set; }
}

/// <summary>
/// One element per customer, with bill count and bill value.
/// </summary>
[DataContract]
public class BillSummaryList
{
    [DataMember]
    public int billcount { get; set; }
    [DataMember]
    public double billvalue { get; set; }
    [DataMember]
    public string cus_address { get; set; }
    [DataMember]
    public string cus_name { get; set; }
    [DataMember]
    public long sid_cust_code { get; set; }
}

/// <summary>
/// sid_billno is a string while sid_seqno is a long.
/// </summary>
[DataContract]
public class BillList
{
    [DataMember]
    public string cmp_name { get; set; }
    [DataMember]
    public double sid_billamount { get; set; }
    [DataMember]
    public string sid_billdate { get; set; }
    [DataMember]
    public string sid_billno { get; set; }
    [DataMember]
    public long sid_cust_code { get; set; }
    [DataMember]
    public long cus_repcode { get; set; }
    [DataMember]
    public int sid_companyid { get; set; }
    [DataMember]
    public string sid_ordertype { get; set; }
    [DataMember]
    public long sid_seqno { get; set; }
    [DataMember]
    public string sid_tranyear { get; set; }
}

/// <summary>
/// Holds one string member only.
/// </summary>
[DataContract]
public class BillItemList
{
    [DataMember]
    public string BillItemListData { get; set; }
}

/// <summary>
/// Credit days and counts are ints; the outstanding amount is a double.
/// </summary>
[DataContract]
public class CreditDaysExceedCustomers
{
    [DataMember]
    public string cus_address { get; set; }
    [DataMember]
    public long cus_code { get; set; }
    [DataMember]
    public int Cus_CrDays { get; set; }
    [DataMember]
    public string Cus_Mobile { get; set; }
    [DataMember]
    public string cus_name { get; set; }
    [DataMember]
    public double Cus_outstand_amount { get; set; }
    [DataMember]
    public int Cus_outstand_bill_count { get; set; }
    [DataMember]
    public int mincrdayscount { get; set; }
}

/// <summary>
/// wss_active is a bool and wss_order an int; the from and to dates are strings.
/// </summary>
[DataContract]
public class ScrollMessage
{
    [DataMember]
    public bool wss_active { get; set; }
    [DataMember]
    public string wss_from_date { get; set; }
    [DataMember]
    public int wss_id { get; set; }
    [DataMember]
    public int wss_order { get; set; }
    [DataMember]
    public long wss_timestamp_value { get; set; }
    [DataMember]
    public string wss_title { get; set; }
    [DataMember]
    public string wss_message { get; set; }
    [DataMember]
    public string wss_to_date { get; set; }
}

/// <summary>
/// Used as both request and reply of LoginCredentialsChecking; password is a DataMember here,
/// unlike userMaster.Password, so it is read from the request and written into any reply that still
/// holds it. MenuList nests objWeborderMobileMenuList elements.
/// </summary>
[DataContract]
public class ObjLoginCredentialsChecking
{
    [DataMember]
    public string logintype { get; set; }
    [DataMember]
    public string user { get; set; }
    [DataMember]
    public string password { get; set; }
    [DataMember]
    public string message { get; set; }
    [DataMember]
    public string usertype { get; set; }
    [DataMember]
    public string accesscompanyids { get; set; }
    [DataMember]
    public long code { get; set; }
    [DataMember]
    public string name { get; set; }
    [DataMember]
    public string companyname { get; set; }
    [DataMember]
    public string street { get; set; }
    [DataMember]
    public string phone { get; set; }
    [DataMember]
    public string place { get; set; }
    [DataMember]
    public bool accessdenied { get; set; }
    [DataMember]
    public string accessdeniedmessage { get; set; }
    [DataMember]
    public List<objWeborderMobileMenuList> MenuList { get; set; }
}

/// <summary>
/// wuc_mobile_position is a double and wuc_mobile_parent_id an int.
/// </summary>
[DataContract]
public class objWeborderMobileMenuList
{
    [DataMember]
    public string wuc_caption { get; set; }
    [DataMember]
    public double wuc_mobile_position { get; set; }
    [DataMember]
    public string wuc_mobile_url { get; set; }
    [DataMember]
    public string wuc_mobile_url_argument { get; set; }
    [DataMember]
    public bool wuc_mobile_home_screen { get; set; }
    [DataMember]
    public bool wuc_mobile_screen_landscape { get; set; }
    [DataMember]
    public int wuc_mobile_parent_id { get; set; }
}

/// <summary>
/// Used both as the request and as the list elements of the reply; Base64Value is plain text in the
/// JSON and ReceiptAmount a double.
/// </summary>
[DataContract]
public class objUPIBarcode
{
    [DataMember]
    public long CustomerCode { get; set; }
    [DataMember]
    public long RepCode { get; set; }
    [DataMember]
    public double ReceiptAmount { get; set; }
    [DataMember]
    public string Company { get; set; }
    [DataMember]
    public string Base64Value { get; set; }
    [DataMember]
    public string ErrorMessage { get; set; }
}
