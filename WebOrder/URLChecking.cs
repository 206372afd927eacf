using System;

/// <summary>Checks an address before the site posts to it: it must be an absolute http or https URL.</summary>
public class URLChecking
{
    public URLChecking(string url)
    {
        Uri uri;
        if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            throw new UriFormatException("Invalid URL: " + url);
    }
}
