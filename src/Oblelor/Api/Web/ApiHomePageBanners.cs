using System.Collections.Generic;
using WebSite;

namespace Oblelor.Api.Web
{
    /// <summary>The banners of the home page, in their order, for its script.</summary>
    public class ApiHomePageBanners : ApiObject<Nothing, List<Banner>>
    {
        public ApiHomePageBanners() : base("/api/homepage/banners")
        {
        }

        public override List<Banner> Process(Nothing input) => Banner.Load();
    }
}
