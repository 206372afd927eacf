using System.Runtime.Serialization;

/// <summary>
/// One ordered item: a line of the app's SavePlaceOrder request (OrderService) and of a web order
/// (WebPlaceOrder). OrderNo carries the free quantity in a web order; BillNo the app's order
/// sequence number.
/// </summary>
[DataContract]
public class OrderContract
{
    [DataMember] public string OrderDate { get; set; }
    [DataMember] public string OrderRemark { get; set; }
    [DataMember] public double ProductMRP { get; set; }
    [DataMember] public double ProductSaleRate { get; set; }
    [DataMember] public long BillNo { get; set; }
    [DataMember] public int CustomerCode { get; set; }
    [DataMember] public int OrderCount { get; set; }
    [DataMember] public int OrderNo { get; set; }
    [DataMember] public string UniqueOrderNo { get; set; }
    [DataMember] public int ProductCode { get; set; }
    [DataMember] public int SyncStatus { get; set; }
    [DataMember] public int UserId { get; set; }
    [DataMember] public string Visittype { get; set; }
    [DataMember] public int prodcompanyid { get; set; }
    [DataMember] public int Custcompanyid { get; set; }
    [DataMember] public string GeneratedBy { get; set; }
    [DataMember] public string longitude { get; set; }
    [DataMember] public string latitude { get; set; }
    [DataMember] public string longitude_latitude_Address { get; set; }
}
