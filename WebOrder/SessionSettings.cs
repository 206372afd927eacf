using System;
using System.Web;

/// <summary>
/// The names of the site's cookies: the cart (cookieName), the picked customer
/// (custoInfoCookieName, "code~name"), the last order's status (placedOrderStatusCookieName) and
/// the login (SessionValue, "UserID~uType~isactive"). setCookieTag tags them with the site's
/// database so that two sites on one host keep separate cookies.
/// </summary>
public static class cookiesNameSetting
{
    public static string cookieName = "";
    public static string custoInfoCookieName = "";
    public static string placedOrderStatusCookieName = "";
    public static string SessionValue = "";

    public static void setCookieTag()
    {
        WebConfigINI.SQLConnectionMember db = WebConfigINI.getDatabaseConnetionMember(WebConfigINI.SectionName.WebOrderConnection);
        string tag = "WO" + (db.IsException ? "" : db.Database);
        custoInfoCookieName = tag + "CustomerInfo";
        placedOrderStatusCookieName = tag + "PlacedOrderStatus";
        SessionValue = tag + "SessionValue";
        // Set last: callers test cookieName to see whether the names are set.
        cookieName = tag + "Cart";
    }
}

/// <summary>
/// The login and customer of the current request for the script service's web methods: from the
/// session where the method has one (UserID, uType, customercompanyid), otherwise from the login
/// cookie, and the customer from the customer-info cookie ("code~name") that
/// WebPlaceOrder.CookiesSave writes. A customer login orders for itself.
/// </summary>
public static class SessionValueSetting
{
    public static object objuserid;
    public static object objutype;
    public static object accesscompanyid;
    public static string cuscode = "";
    public static string cusname = "";

    public static void SetSessionValue()
    {
        HttpContext context = HttpContext.Current;
        if (cookiesNameSetting.cookieName == "")
            cookiesNameSetting.setCookieTag();

        objuserid = null;
        objutype = null;
        accesscompanyid = null;
        cuscode = "";
        cusname = "";
        if (context.Session != null && context.Session["uType"] != null)
        {
            objuserid = context.Session["UserID"];
            objutype = context.Session["uType"];
            accesscompanyid = context.Session["customercompanyid"];
        }
        else
        {
            HttpCookie login = context.Request.Cookies[cookiesNameSetting.SessionValue];
            string[] values = login == null || login.Value == null ? new string[0] : login.Value.Split('~');
            if (values.Length >= 2)
            {
                objuserid = values[0];
                objutype = values[1];
            }
        }

        HttpCookie customer = context.Request.Cookies[cookiesNameSetting.custoInfoCookieName];
        string[] customerValues = customer == null || customer.Value == null ? new string[0] : customer.Value.Split(new char[] { '~' }, 2);
        if (customerValues.Length == 2)
        {
            cuscode = customerValues[0];
            cusname = customerValues[1];
        }
        if (objutype != null && objutype.ToString().Equals("C"))
            cuscode = objuserid.ToString();
    }
}

/// <summary>The last order's state for the script service's order calls, passed by ref to WebPlaceOrder.</summary>
public static class pageCommonVariable
{
    public static WebCommon.orderStatusLevel orderStatus = WebCommon.orderStatusLevel.none;
    public static long orderSeqNo;
    public static long OrderNo;
    public static int companyid;
    public static string splitorderno = "";
}

/// <summary>The last order's state for Stockorder.aspx, passed by ref to WebPlaceOrder.</summary>
public static class stockorderpageCommonVariable
{
    public static WebCommon.orderStatusLevel orderStatus = WebCommon.orderStatusLevel.none;
    public static long orderSeqNo;
    public static long OrderNo;
    public static int companyid;
}
