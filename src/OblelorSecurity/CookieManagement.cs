using System;
using System.Web;

namespace OblelorSecurity
{
    /// <summary>The site's cookies of one request: read from the request, written to the response.</summary>
    public class CookieManagement
    {
        private readonly HttpContext _context;

        public CookieManagement(HttpContext context)
        {
            _context = context;
        }

        /// <summary>Remembers the store the visitor chose, for a year (cookie "store").</summary>
        public void SetStore(int idStore)
        {
            _context.Response.Cookies.Add(new HttpCookie("store", idStore.ToString()) { Expires = DateTime.Today.AddYears(1), HttpOnly = true });
        }
    }
}
