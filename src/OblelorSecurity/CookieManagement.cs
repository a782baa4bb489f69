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
    }
}
