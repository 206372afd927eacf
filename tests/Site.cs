using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// What the tests share: the running site (./run.sh start) over HTTP as the app and the page scripts call it,
// its database through the site's own QueryExecuteObject, and a request context for in-process calls.
public static class Site
{
    public const string Url = "http://127.0.0.1:8080/";
    public const string SessionCookie = "WOweborderSessionValue";
    public const string Cart = "WOweborderCart";

    static HttpClient Client(CookieContainer cookies)
    {
        return new HttpClient(new BrowserHandler(cookies ?? new CookieContainer())) { Timeout = TimeSpan.FromSeconds(120) };
    }

    static string Post(string path, object body, CookieContainer cookies)
    {
        using (HttpClient client = Client(cookies))
        {
            HttpResponseMessage answer = client.PostAsync(Url + path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result;
            string text = answer.Content.ReadAsStringAsync().Result;
            if (!answer.IsSuccessStatusCode)
                throw new HttpRequestException((int)answer.StatusCode + " " + path + ": " + text);
            return text;
        }
    }

    /// <summary>An OrderService operation, posted as the mobile app posts it: a JSON object of the named arguments.</summary>
    public static JToken Svc(string operation, object args)
    {
        return JToken.Parse(Post("OrderService.svc/" + operation, args, null));
    }

    /// <summary>An AutoCompleteService method as the page scripts call it; its answer's "d".</summary>
    public static JToken Asmx(string method, object args, CookieContainer cookies = null)
    {
        return JObject.Parse(Post("AutoCompleteService.asmx/" + method, args ?? new { }, cookies))["d"];
    }

    /// <summary>The statement's first result set, on the site's database; the values go as parameters @p0, @p1, ...</summary>
    public static DataTable Db(string sql, params object[] values)
    {
        DataTable dt = new DataTable();
        using (SqlConnection con = new SqlConnection(WebConfigINI.DatabaseConnetion(WebConfigINI.SectionName.WebOrderConnection)))
        using (SqlCommand cmd = new SqlCommand(sql, con))
        {
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            new SqlDataAdapter(cmd).Fill(dt);
        }
        return dt;
    }

    /// <summary>Cookies of a login, "UserID~uType~isactive", as Stockorder restores its session from them, and the cart cookie when given.</summary>
    public static CookieContainer Login(string value, string cart = null)
    {
        CookieContainer cookies = new CookieContainer();
        cookies.Add(new Uri(Url), new Cookie(SessionCookie, value));
        if (cart != null)
            SetCookie(cookies, Cart, cart);
        return cookies;
    }

    /// <summary>A cookie's value as the site wrote it; null when there is none.</summary>
    public static string Cookie(CookieContainer cookies, string name)
    {
        Cookie c = cookies.GetCookies(new Uri(Url))[name];
        return c == null ? null : HttpUtility.UrlDecode(c.Value);
    }

    /// <summary>The cart cookie's lines, {"C": code, "Q": quantity}.</summary>
    public static JArray CartOf(CookieContainer cookies)
    {
        return JArray.Parse(Cookie(cookies, Cart));
    }

    /// <summary>Sets a cookie to a raw value as a page script does: CookieContainer.Add refuses the cart's JSON (commas), its Value setter doesn't.</summary>
    public static void SetCookie(CookieContainer cookies, string name, string value)
    {
        cookies.Add(new Uri(Url), new Cookie(name, ""));
        cookies.GetCookies(new Uri(Url))[name].Value = value;
    }

    /// <summary>A request context for in-process calls, with a session.</summary>
    public static HttpContext Context(string url = Url + "Stockorder.aspx")
    {
        HttpContext context = new HttpContext(new HttpRequest("", url, ""), new HttpResponse(new StringWriter()));
        SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
            new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        HttpContext.Current = context;
        return context;
    }
}

/// <summary>A Web Forms page in a browser's place: GET it, then post back its own form with view state and event target.</summary>
public class BrowserPage
{
    public readonly CookieContainer Cookies;
    public string Html = "";
    string path;

    public BrowserPage(string path, CookieContainer cookies)
    {
        this.path = path;
        Cookies = cookies;
        using (HttpClient client = new HttpClient(new BrowserHandler(Cookies)))
            Html = client.GetStringAsync(Site.Url + path).Result;
    }

    /// <summary>The form's fields: every input with a name and its value.</summary>
    public Dictionary<string, string> Fields()
    {
        Dictionary<string, string> fields = new Dictionary<string, string>();
        foreach (Match m in Regex.Matches(Html, "<input[^>]*>"))
        {
            string tag = m.Value, type = Attr(tag, "type");
            if (type == "submit" || type == "button" || type == "checkbox" && !tag.Contains("checked"))
                continue;
            string name = Attr(tag, "name");
            if (name != null)
                fields[name] = HttpUtility.HtmlDecode(Attr(tag, "value") ?? "");
        }
        return fields;
    }

    static string Attr(string tag, string name)
    {
        Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
        return m.Success ? m.Groups[1].Value : null;
    }

    /// <summary>Posts the form back: a button's name (value "x") or a link's __EVENTTARGET, with changed fields.</summary>
    public BrowserPage Post(string button = null, string eventTarget = null, Dictionary<string, string> changes = null)
    {
        Dictionary<string, string> fields = Fields();
        if (button != null)
            fields[button] = "x";
        if (eventTarget != null)
        {
            fields["__EVENTTARGET"] = eventTarget;
            fields["__EVENTARGUMENT"] = "";
        }
        if (changes != null)
            foreach (KeyValuePair<string, string> c in changes)
                fields[c.Key] = c.Value;
        using (HttpClient client = new HttpClient(new BrowserHandler(Cookies)))
            Html = client.PostAsync(Site.Url + path, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
        return this;
    }

    public string Cookie(string name)
    {
        return Site.Cookie(Cookies, name);
    }
}

/// <summary>Keeps cookies as a browser does. The site's cart cookie is JSON with commas, which CookieContainer's own
/// Set-Cookie parsing splits into several cookies: here a Set-Cookie value runs to its first ';', and redirects are
/// followed with the cookies just set.</summary>
public class BrowserHandler : DelegatingHandler
{
    readonly CookieContainer cookies;

    public BrowserHandler(CookieContainer cookies) : base(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false })
    {
        this.cookies = cookies;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
    {
        for (int hop = 0; ; hop++)
        {
            request.Headers.Remove("Cookie");
            request.Headers.TryAddWithoutValidation("Cookie", cookies.GetCookieHeader(request.RequestUri));
            HttpResponseMessage answer = await base.SendAsync(request, token);
            IEnumerable<string> lines;
            if (answer.Headers.TryGetValues("Set-Cookie", out lines))
                foreach (string line in lines)
                {
                    string pair = line.Split(';')[0];
                    int eq = pair.IndexOf('=');
                    if (eq > 0)
                        Site.SetCookie(cookies, pair.Substring(0, eq).Trim(), pair.Substring(eq + 1));
                }
            if (answer.Headers.Location == null || (int)answer.StatusCode / 100 != 3 || hop == 10)
                return answer;
            request = new HttpRequestMessage(HttpMethod.Get, new Uri(request.RequestUri, answer.Headers.Location));
        }
    }
}
