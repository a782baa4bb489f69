/*
 * Merges the product list in App_Data/product.json into the product store during page load, with
 * no button involved. It first caches existing categories by CacheKeyByName and attributes by
 * French name, and works out the next free attribute display order. Entries without a main picture
 * are skipped. Entries whose IdRef matches an existing IdReference get their picture, French
 * description and attributes refreshed, and the others are created with a brand, a category chain
 * built from CategoryStr, and attributes. GetCategory and GetAttribut create missing records and
 * add them to the caches, so a name repeated in the file maps to one record.
 */
using Oblelor;
using Oblelor.Admin.Import;
using Oblelor.Database;
using Newtonsoft.Json;
using Pos.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WebSite.Admin.onetime
{
    public partial class ImportProductFromOblelorViaJson : AdminPage
    {
        /// <summary>
        /// Temporary db for this import
        /// </summary>
        IDatabase db = new DatabaseSqlServer();
        /// <summary>
        /// Keyed by French name, ignoring case under the current culture, so "Couleur" and
        /// "couleur" share one attribute.
        /// </summary>
        readonly Dictionary<string, Oblelor.Attribut> _attributesCache = new Dictionary<string, Oblelor.Attribut>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Keyed by Category.GetCacheKeyByName of name, parent and type, ignoring case.
        /// </summary>
        readonly Dictionary<string, int> _categoryCacheKey = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// One above the highest existing display order once loading is done; each new attribute
        /// takes the current value and increments it.
        /// </summary>
        int _attribDisplayOrder;

        protected void Page_Load(object sender, EventArgs e)
        {
            using (StreamReader reader = File.OpenText(Server.MapPath("/App_Data/product.json")))
            {
                foreach(var c in Db.Categories.Find())
                {
                    _categoryCacheKey[c.CacheKeyByName] = c.Id;
                }

                foreach(Oblelor.Attribut attrib in db.Attributs.Find())
                {
                    // For example, existing orders 3 and 7 leave 7 here, and the increment below
                    // makes the first new attribute order 8.
                    _attribDisplayOrder = Math.Max(_attribDisplayOrder, attrib.DisplayOrder);
                    _attributesCache[attrib.NameFr ?? ""] = attrib;
                }
                _attribDisplayOrder++;

                JsonTextReader jr = new JsonTextReader(reader);
                JsonSerializer ser = JsonSerializer.Create(Util.JsonSettings);
                List<ProductImport> lstProduct = ser.Deserialize<List<ProductImport>>(jr);

                // Grouping first keeps only the first product for each IdReference, since
                // ToDictionary would throw on a duplicate key.
                var productByIdRef = Product.FindAll(false).GroupBy(p=> p.IdReference).ToDictionary(g=> g.Key, g=> g.First());

                foreach (ProductImport pImport in lstProduct)
                {
                    if(pImport.PictureId != 0)
                    {
                        if (productByIdRef.TryGetValue(pImport.IdRef, out Product pSave))
                        {
                            // already exist in database
                            if (pSave.PictureId != pImport.PictureId || pSave.DescriptionFr != pImport.DescriptionFr || ImportAttribute(pSave, pImport))
                            {
                                pSave.PictureId = pImport.PictureId;
                                pSave.DescriptionFr = pImport.DescriptionFr;
                                ImportAttribute(pSave, pImport);
                                pSave.Save();
                            }
                        }
                        else
                        {
                            pSave = new Product();

                            pSave.IdReference = pImport.IdRef;
                            pSave.TitleFr = pImport.TitleFr;
                            pSave.DescriptionFr = pImport.DescriptionFr;
                            pSave.Price = pImport.Price;
                            pSave.CostMaterial = pImport.Cost;
                            pSave.PictureId = pImport.PictureId;
                            pSave.PicturesSecondary = pImport.PicturesSecondary;
                            pSave.IdCategoryBrand = GetCategory(pImport.Brand, CategoryType.Brand);

                            if (pImport.CategoryStr != null)
                            {
                                // The chain starts at parent id 1, the same default parent
                                // GetCategory uses.
                                pSave.IdCategoryDefault = 1;
                                // Each " - " segment is nested under the previous one; "Maison -
                                // Cuisine" creates or finds Maison under 1 and then Cuisine under
                                // Maison, and the deepest segment ends up as the default category.
                                foreach (string catName in pImport.CategoryStr.Split(new[] { " - " }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    pSave.IdCategoryDefault = GetCategory(catName, CategoryType.Category, pSave.IdCategoryDefault);
                                }
                            }

                            ImportAttribute(pSave, pImport);

                            pSave.Save();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false without changes when the import has no attributes, or when the product
        /// already holds the same number of attributes, which is taken to mean they were imported
        /// before. Otherwise each name/value pair is resolved to an attribute and value id and set
        /// on the product, and true is returned.
        /// </summary>
        private bool ImportAttribute(Product pSave, ProductImport pImport)
        {
            if (pImport.Attributes == null || pImport.Attributes.Count == 0)
            {
                return false;
            }

            if (pSave.Attributes != null && pSave.Attributes.Count == pImport.Attributes.Count)
            {
                return false;
            }

            foreach (var attrib in pImport.Attributes)
            {
                Oblelor.Attribut attribut = GetAttribut(attrib.Key);
                ushort idValue = GetAttributValue(attribut, attrib.Value);
                pSave.AttributSet(attribut.Id, idValue);
            }

            return true;
        }

        /// <summary>
        /// Returns the cached attribute for the normalised name, or creates one as a matrix
        /// attribute that allows multiple values and sorts automatically, gives it the next display
        /// order, saves it through the class's own db instance and caches it. A blank name returns
        /// null.
        /// </summary>
        private Oblelor.Attribut GetAttribut(string title)
        {
            if(string.IsNullOrWhiteSpace(title))
            {
                return null;
            }
            title = Util.LowerCaseName(title, false);

            if (!_attributesCache.TryGetValue(title, out Oblelor.Attribut res))
            {
                res = new Oblelor.Attribut(db);
                res.NameFr = title;
                res.IsMatrix = true;
                res.CanAssignMultipleValues = true;
                res.DisplayOrder = _attribDisplayOrder++;
                res.SortingAutomatic = true;
                res.Save();

                _attributesCache.Add(title, res);
            }

            return res;
        }

        /// <summary>
        /// Finds a value by its trimmed French title, ignoring case, or appends a new one and saves
        /// the whole attribute before its Id is returned. A null Values list is replaced with an
        /// empty one first.
        /// </summary>
        private ushort GetAttributValue(Oblelor.Attribut attribut, string strValue)
        {
            if(attribut.Values == null)
            {
                attribut.Values = new List<AttributValue>();
            }
            strValue = strValue.Trim();
            var res = attribut.Values.FirstOrDefault(a => a.TitleFr.Equals(strValue, StringComparison.CurrentCultureIgnoreCase));
            if (res == null)
            {
                res = new AttributValue
                {
                    TitleFr = strValue
                };
                attribut.Values.Add(res);
                attribut.Save();
            }
            return res.Id;
        }

        /// <summary>
        /// Returns 0 for a blank name. Otherwise it looks up the trimmed name under the given
        /// parent and type, and on a miss creates an active category whose French title is the
        /// normalised name and whose Ref is the raw trimmed name. Only ordinary categories other
        /// than "Importé" keep the given parent, with 0 mapped to root; brands and "Importé" always
        /// go under root. The new id is cached under the same key that was looked up.
        /// </summary>
        private int GetCategory(string categoryName, CategoryType type, int idCategoryParent = 1)
        {
            if (string.IsNullOrWhiteSpace(categoryName))
            {
                return 0;
            }
            categoryName = categoryName.Trim();

            string nameRef = categoryName;
            string cacheKey = Category.GetCacheKeyByName(categoryName, idCategoryParent, type);

            if (_categoryCacheKey.TryGetValue(cacheKey, out int idCategory))
            {
                return idCategory;
            }

            // add it
            Category c = new Category();
            c.Active = true;
            c.Type = type;
            c.TitleFr = Util.LowerCaseName(categoryName, false);
            c.Ref = nameRef;
            c.IdParent = idCategoryParent;

            if (c.Type == CategoryType.Category && categoryName != "Importé")
            {
                if (idCategoryParent == 0)
                {
                    c.IdParent = DatabaseCategory.IdRoot;
                }
                else
                {
                    c.IdParent = idCategoryParent;
                }
            }
            else
            {
                c.IdParent = DatabaseCategory.IdRoot;
            }

            c.Save();

            _categoryCacheKey[cacheKey] = c.Id;
            return c.Id;
        }

        /// <summary>
        /// Shape of one element of product.json, read by the Newtonsoft serializer with
        /// Util.JsonSettings; the field names must match the JSON keys.
        /// </summary>
        private class ProductImport
        {
            public int IdRef;
            public string TitleFr;
            public string DescriptionFr;
            public string CategoryStr;
            public string Brand;
            public decimal Price;
            public decimal Cost;
            public int PictureId;
            public List<int> PicturesSecondary = new List<int>();
            public Dictionary<string, string> Attributes = new Dictionary<string, string>();
        }
    }
}
