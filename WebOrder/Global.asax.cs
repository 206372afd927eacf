using System;
using System.Web;

/// <summary>
/// The site's start: names its cookies before any page or service runs, and loads the order
/// settings (WebCommon's configuration values) that the script service's order calls read.
/// </summary>
public class Global : HttpApplication
{
    protected void Application_Start(object sender, EventArgs e)
    {
        cookiesNameSetting.setCookieTag();
        try
        {
            WebCommon.setConfigVariable();
        }
        catch (Exception ex)
        {
            Log.writeLog(ex);
        }
    }
}
