// Stand-in for the SameSite member of .NET Framework 4.7.2's System.Web (HttpCookie.SameSite and
// SameSiteMode), which Mono's System.Web, the one the site runs on, does not have. Compiled into
// the site: setting SameSite adds the attribute to the cookie's path, so the header still carries it.
namespace System.Web
{
    public enum SameSiteMode
    {
        None,
        Lax,
        Strict,
    }

    public static class HttpCookieSameSite
    {
        extension(HttpCookie cookie)
        {
            public SameSiteMode SameSite
            {
                get => cookie.Path?.Contains("; SameSite=Strict") == true ? SameSiteMode.Strict : cookie.Path?.Contains("; SameSite=Lax") == true ? SameSiteMode.Lax : SameSiteMode.None;
                set => cookie.Path = (cookie.Path ?? "/").Split(';')[0] + "; SameSite=" + value;
            }
        }
    }
}
