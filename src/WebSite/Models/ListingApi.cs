using System.Collections.Generic;
using Oblelor.Views.ProductListing;

namespace WebSite.Models
{
    /// <summary>A listing as the pages' scripts show it (_listing): title, breadcrumb, the page of products, paging, pictures, attribute filters.</summary>
    public class ListingApi
    {
        public string Title;
        /// <summary>Links from the home page down: {a: address, c: title}.</summary>
        public List<ac<string, string>> Breadcrumb;
        public List<ProductApi> Products;
        public PagingApi Paging;
        public string UrlCategoryImage;
        /// <summary>The brand's picture, or the promotion's.</summary>
        public string UrlBrandImg;
        public List<FilterByAttributeController.Filter> FilterByAttribs;
    }
}
