using System.Linq;
using Oblelor;
using Oblelor.Database;

namespace Pos.Shared
{
    /// <summary>A promotion (table Promotions).</summary>
    public class Promotion : StandardObject
    {
        private static readonly DatabaseWithNotification<Promotion> _table = new DatabaseWithNotification<Promotion>("Promotions", null);

        public string Description { get; set; }

        /// <summary>The promotion of the products sold at their liquidation price.</summary>
        public bool IsLiquidation { get; set; }

        /// <summary>Creates the liquidation promotion when there is none; true when it was created.</summary>
        public static bool AutoCreateLiquidationPromotion()
        {
            if (_table.Find().Any(p => p.IsLiquidation))
            {
                return false;
            }
            _table.Upsert(new Promotion { Description = "Liquidation", IsLiquidation = true });
            return true;
        }
    }
}
