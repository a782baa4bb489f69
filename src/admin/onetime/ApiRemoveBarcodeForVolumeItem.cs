/*
 * Goes over all products grouped by their group key. In each group of two or more where every
 * product has a positive volume, it takes the first product that is not the bulk reference, clears
 * its barcodes and adds the SAC suffix to its code. Only products that were changed and saved are
 * listed, by title, in the JSON response.
 */
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace WebSite.Admin.onetime
{
    /// <summary>
    /// Retire le code-barre et ajoute le suffixe SAC au produit non vrac des groupes de produits vendus au volume
    /// </summary>
    public class ApiRemoveBarcodeForVolumeItem : Oblelor.Api.ApiBaseJson
    {
        public ApiRemoveBarcodeForVolumeItem() : base(true)
        {
        }

        public override string HandlerPath
        {
            get
            {
                return "api/remove-barcode-from-volume";
            }
        }

        public override object _ProcessRequest(HttpContext context)
        {
            var list = new List<string>();


            foreach (var g in Product.FindAll(false).GroupBy(p => p.GroupByKey))
            {
                if (string.IsNullOrWhiteSpace(g.Key))
                    continue;

                if (g.Count() <= 1)
                    continue;

                // A single product with zero or negative volume leaves its whole group out.
                if (!g.All(p => p.Volume > 0))
                {
                    continue;
                }

                // Only one product per group is changed, even when several are not the bulk
                // reference.
                var product = g.FirstOrDefault(p => !p.IsBulkReference);
                if (product == null)
                    continue;
                bool isModified = false;
                if (!string.IsNullOrWhiteSpace(product.Barcodes)){
                    product.Barcodes = null;
                    isModified = true;
                }

                if (!string.IsNullOrWhiteSpace(product.Code))
                {
                    // The suffix test ignores case: "ABC12" becomes "ABC12SAC", while "abc-sac" is
                    // left as it is.
                    if (!product.Code.EndsWith("sac", StringComparison.CurrentCultureIgnoreCase))
                    {
                        product.Code += "SAC";
                        isModified = true;
                    }
                    // A code that is exactly SAC is cleared instead of kept.
                    if (product.Code == "SAC")
                    {
                        product.Code = null;
                        isModified = true;
                    }
                }

                if (isModified)
                {
                    product.Save(null, null);
                    list.Add(product.Title);
                }
            }

            return list;
        }
    }
}
