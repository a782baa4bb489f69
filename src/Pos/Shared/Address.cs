/*
 * Holds a postal address and renders it as HTML lines.
 */
using System.Linq;

namespace Pos.Shared
{
    public class Address
    {
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string Locality { get; set; }
        public string PostalCode { get; set; }
        public string Region { get; set; }
        public string RegionCode { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }

        /// <summary>The address on lines, as HTML: street, city and province, postal code and country.</summary>
        public string ToHtml()
        {
            // Locality and region share one line, and postal code and country another, each joined
            // by a space with blank parts dropped. Blank lines are then skipped, and each
            // remaining line is HTML-encoded and followed by an HTML line break.
            var lines = new[] { Street1, Street2, string.Join(" ", new[] { Locality, Region }.Where(t => !string.IsNullOrWhiteSpace(t))), string.Join(" ", new[] { PostalCode, Country }.Where(t => !string.IsNullOrWhiteSpace(t))) };
            return string.Concat(lines.Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => System.Web.HttpUtility.HtmlEncode(l) + "<br />"));
        }
    }
}
