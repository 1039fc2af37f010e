/*
 * Reads and writes browser settings as key/value pairs inside one cookie; both loads return null
 * when that cookie is missing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Collections.Specialized;

public static class Util
{
    // All settings of a browser share one cookie, one value per key.
    private const string SettingsCookieName = "Settings";

    public static string LoadSettingFromCookie(HttpRequest Request, string Key)
    {
        HttpCookie Cookie = Request.Cookies[SettingsCookieName];
        return Cookie == null ? null : Cookie.Values[Key];
    }

    public static NameValueCollection LoadSettingsFromCookie(Page Page)
    {
        HttpCookie Cookie = Page.Request.Cookies[SettingsCookieName];
        return Cookie == null ? null : Cookie.Values;
    }

    public static void SaveSettingToCookie(Page Page, string Key, string Value)
    {
        // Reusing the incoming cookie keeps keys saved earlier; each save also pushes expiry one
        // year ahead and sends the whole cookie back.
        HttpCookie Cookie = Page.Request.Cookies[SettingsCookieName] ?? new HttpCookie(SettingsCookieName);
        Cookie.Values[Key] = Value;
        Cookie.Expires = DateTime.Now.AddYears(1);
        Page.Response.Cookies.Set(Cookie);
    }
}
