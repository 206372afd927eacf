/// <summary>A product row of the mobile order page, as the script service sends it to the page and gets it back.</summary>
public class MobileProductDetails
{
    public string Product_Code { get; set; }
    public string Product_Name { get; set; }
    public decimal Quantity { get; set; }
    public string Free { get; set; }
    public string Offer { get; set; }
    public decimal Price { get; set; }
    public decimal MRP { get; set; }
    public decimal Total { get; set; }
    public string Tax { get; set; }
    public string CompanyID { get; set; }
    public decimal Stock { get; set; }
    public string Prod_Expiry_Age { get; set; }
    public string Cmp_Shortname { get; set; }
    public string Prod_Alternatecode { get; set; }
    public string Prod_Minbillqty { get; set; }
    public string Prod_Maxbillqty { get; set; }
    public string Boxpack { get; set; }
    public string ConfigQty { get; set; }
    public string MFR { get; set; }
}

/// <summary>The picked customer's details on the mobile order page; visible says whether the outstanding is shown.</summary>
public class MobileCustomerInformation
{
    public string Address { get; set; }
    public string Company { get; set; }
    public string Area { get; set; }
    public string Mobile { get; set; }
    public string Outstandingamount { get; set; }
    public string Noofbills { get; set; }
    public string Executive { get; set; }
    public string Place { get; set; }
    public string Pincode { get; set; }
    public string Onaccount { get; set; }
    public bool visible { get; set; }
}
