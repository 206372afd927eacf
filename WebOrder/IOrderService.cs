/*
 * Declares the order app's JSON web service as a WCF contract. Every operation is a POST whose
 * body is a JSON object with one member per parameter, because BodyStyle is WrappedRequest; the
 * reply is not wrapped, so it is the returned list, string or object itself. The parameter names
 * are the member names callers send, so renaming one changes the request format. Ids, dates and
 * timestamps are passed as strings, and the returned types are the DataContract classes of
 * OrderServiceContracts.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

[ServiceContract]
public interface IOrderService
{
    /// <summary>
    /// Takes no arguments and answers with a bare JSON true or false.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    bool GetSiteResponce();

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<userMaster> GetUserDetails(string UserID);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<CompanyMaster> GetCompanyDetails();

    /// <summary>
    /// LastTS, like lastts in later operations, is a string member of the request body, not a
    /// number.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<ConfigurationData> GetConfigurationData(string LastTS);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<CustomerMaster> GetCustomerDetails(string CustID, string UserID);

    /// <summary>
    /// Three string parameters, so the body carries LastTS, UserID and CustCode as three named
    /// members.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<OutstandingSummary> GetOutstandingSummary(string LastTS, string UserID, string CustCode);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<OutstandingDetail> GetOutstandingDetail(string CustCode, string CompanyID);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<ProductMaster> GetProductDetails(string ProdID);

    /// <summary>
    /// Receipts come wrapped in LReceipt's ListReceipt member; the reply is a single string.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    string PlaceReceipt(LReceipt Lrecpt);

    /// <summary>
    /// A batch of orders in one request; each PlaseOrderResponce element has members for saved,
    /// duplicate and exception order numbers and a message.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<PlaseOrderResponce> SavePlaceOrder(LOrderContract Lorder);

    /// <summary>
    /// Takes and returns the same type, which carries Version together with Error and ErrorMessage.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ServicePackApply WOServicePackApply(ServicePackApply sp);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<CustomerTransactionHistory> GetCustomerTransactionHistory(string LastTS);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<CompanyWiseTotalStock> GetCompanyWiseTotalStock(string LastTS);

    /// <summary>
    /// Four text parameters, each sent as a named string member, including the seqno.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<UserOrderSeqNumber> GetUserOrderSeqNumber(string usertype, string userid, string seqno, string lastts);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<MobileOfflineDataSyncSettings> GetMobileOfflineDataSyncSettings(string lastts);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<AreMaster> GetAreaDetails(string lastts);

    /// <summary>
    /// fromdate and todate are strings; nothing in the contract fixes their format.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<OrderList> GetOrderList(string usertype, string code, string fromdate, string todate);

    /// <summary>
    /// The three parameters are named after salesorder_header columns and are sent under those
    /// names.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<OrderItemList> GetOrderItemList(string soh_seqno, string soh_companyid, string soh_tranyear);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<BillSummaryList> GetBillSummaryList(string usertype, string code, string fromdate, string todate);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<BillList> GetBillList(string customercode, string fromdate, string todate);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<BillItemList> GetBillItemList(string companyid, string seqno, string tranyear);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<CreditDaysExceedCustomers> GetCreditDaysExceedCustomers(string repcode);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<ScrollMessage> GetScrollMessage(string lastts);

    /// <summary>
    /// Request and reply share one type, so logintype, user and password are members of the same
    /// class the answer comes back in.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ObjLoginCredentialsChecking LoginCredentialsChecking(ObjLoginCredentialsChecking olcc);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<objWeborderMobileMenuList> WeborderMobileMenuList(string usertype);

    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    string GetConfigSettingURL(string configid, string redirectpage);

    /// <summary>
    /// Takes one objUPIBarcode and returns a list of the same type.
    /// </summary>
    [OperationContract]
    [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    List<objUPIBarcode> UPIBarcode(objUPIBarcode oubc);
}
