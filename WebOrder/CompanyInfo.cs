/// <summary>The company details the pages show in their labels, as WebCommon.CompanyName_Info fills them.</summary>
public class CompanyInfo
{
    public string lblCmpyName = "";
    public string lblCmpyNameCenter = "";
    public string lblStreet = "";
    public string labPhonenumber = "";
    public string lblPincode = "";
    public bool lblCmpyName_Visible;
    public bool lblStreet_Visible;
    public bool labPhonenumber_Visible;
    public bool lblPincode_Visible;
}
