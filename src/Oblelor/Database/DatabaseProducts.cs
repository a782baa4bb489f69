/*
 * The product table, named products, which adds one extra column to what its base writes.
 */
using System.Collections.Generic;
using Pos.Shared;

namespace Oblelor.Database
{
    public class DatabaseProducts : DatabaseWithNotification<Product>
    {
        public DatabaseProducts(CommunicationServer server) : base("products", server)
        {
        }

        /// <summary>
        /// Maps the column code to the product's Code.
        /// </summary>
        protected override Dictionary<string, object> Columns(Product obj) => new Dictionary<string, object> { ["code"] = obj.Code };
    }
}
