/*
 * Cleans URL strings and probes whether a URL answers over HTTP, taking every prefix, marker and
 * request method from Resources2.StringTable.
 */
using System;
using System.Runtime.CompilerServices;

internal class UrlHelper
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string StripPrefix(string url, bool removeMarker = true)
    {
        string text = string.Empty;
        // Only the first of the three table prefixes that the url starts with is handled, and the
        // checks run in this order.
        if (url.StartsWith(Resources2.StringTable.twngEIxItv(28764)))
        {
            if (removeMarker)
            {
                // Replace removes every occurrence of the prefix and of the marker string, not
                // just a leading one.
                text = url.Replace(Resources2.StringTable.twngEIxItv(28764), "").Replace(Resources2.StringTable.twngEIxItv(22452), "");
            }
            else
            {
                text = url.Replace(Resources2.StringTable.twngEIxItv(28764), "");
            }
        }
        else if (url.StartsWith(Resources2.StringTable.twngEIxItv(28782)))
        {
            if (removeMarker)
            {
                text = url.Replace(Resources2.StringTable.twngEIxItv(28782), "").Replace(Resources2.StringTable.twngEIxItv(22452), "");
            }
            else
            {
                text = url.Replace(Resources2.StringTable.twngEIxItv(28782), "");
            }
        }
        else if (url.StartsWith(Resources2.StringTable.twngEIxItv(388)))
        {
            if (removeMarker)
            {
                text = url.Replace(Resources2.StringTable.twngEIxItv(388), "").Replace(Resources2.StringTable.twngEIxItv(22452), "");
            }
            else
            {
                text = url.Replace(Resources2.StringTable.twngEIxItv(388), "");
            }
        }
        else if (removeMarker)
        {
            // With no known prefix, the marker is still removed when removeMarker is true;
            // otherwise the url comes back unchanged.
            text = url.Replace(Resources2.StringTable.twngEIxItv(22452), "");
        }
        else
        {
            text = url;
        }
        return text;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool UrlExists(string url)
    {
        Uri uri = null;
        try
        {
            // A string that Uri cannot parse makes the method return false before any request is
            // sent.
            uri = new Uri(url);
        }
        catch
        {
            return false;
        }
        bool flag = false;
        var httpWebRequest = System.Net.WebRequest.Create(uri) as System.Net.HttpWebRequest;
        httpWebRequest.Method = Resources2.StringTable.twngEIxItv(28802);
        try
        {
            var httpWebResponse = httpWebRequest.GetResponse() as System.Net.HttpWebResponse;
            // A successful response counts only when its status is exactly 200, so another success
            // code yields false.
            if (httpWebResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                flag = true;
            }
            httpWebResponse.Close();
        }
        catch (System.Net.WebException ex)
        {
            try
            {
                var response = ex.Response as System.Net.HttpWebResponse;
                // An error response means the server answered, and every status but 404 counts:
                // 403 or 500 give true, while 404 gives false.
                flag = response.StatusCode != System.Net.HttpStatusCode.NotFound;
            }
            catch
            {
                // With no HTTP response, reading StatusCode throws, and the result falls back to
                // whether ex.Status is Success.
                flag = ex.Status == System.Net.WebExceptionStatus.Success;
            }
            // An error response holds a pooled connection as well until it is closed.
            ex.Response?.Close();
        }
        return flag;
    }
}
