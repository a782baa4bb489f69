using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Oblelor;
using Oblelor.Database;
using WebSite;

namespace Pos.Shared
{
    /// <summary>A tax code of the products (table taxes): its federal and provincial rates in percent.</summary>
    public class Tax : StandardObject
    {
        private static readonly ConcurrentDictionary<char, Tax> _cache = new ConcurrentDictionary<char, Tax>();
        private static readonly DatabaseWithNotification<Tax> _table = new DatabaseWithNotification<Tax>("taxes", null);

        public char TaxCode { get; set; }
        public string Name { get; set; }
        public decimal Rate1 { get; set; }
        public decimal Rate2 { get; set; }
        /// <summary>The rule that limits the tax to some products or places; empty for a tax of general use.</summary>
        public string Match { get; set; }

        public static List<Tax> Find() => _table.Find();

        /// <summary>The same as Rate1 and Rate2.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public decimal Tax1 => Rate1;
        [Newtonsoft.Json.JsonIgnore]
        public decimal Tax2 => Rate2;

        /// <summary>The federal and the provincial tax on the amount, to the cent.</summary>
        public decimal Tax1For(decimal amount) => System.Math.Round(amount * Rate1 / 100, 2, System.MidpointRounding.AwayFromZero);
        public decimal Tax2For(decimal amount) => System.Math.Round(amount * Rate2 / 100, 2, System.MidpointRounding.AwayFromZero);

        /// <summary>The tax of the code (Cache).</summary>
        public static Tax Select(char code) => Cache(code);

        /// <summary>Creates the standard (S), federal only (F) and no tax (Z) codes that are missing.</summary>
        public static void AutoCreateTaxes()
        {
            var existing = _table.Find();
            var defaults = new List<Tax>
            {
                new Tax { TaxCode = Transaction.DefautTax, Name = "TPS et TVQ", Rate1 = 5m, Rate2 = 9.975m },
                new Tax { TaxCode = 'F', Name = "TPS seulement", Rate1 = 5m },
                new Tax { TaxCode = 'Z', Name = "Non taxable" },
            };
            foreach (var tax in defaults.Where(t => existing.All(e => e.TaxCode != t.TaxCode)))
            {
                _table.Upsert(tax);
            }
        }

        /// <summary>The federal-only tax (code F); null when it does not exist.</summary>
        public static Tax GetFederalOnlyTax() => Cache('F');

        /// <summary>The name of the tax code; the code itself when it does not exist.</summary>
        public static string GetTaxName(char code) => Cache(code)?.Name ?? code.ToString();

        /// <summary>The tax of the code, read once from the database; null when it does not exist.</summary>
        public static Tax Cache(char code)
        {
            if (_cache.TryGetValue(code, out var tax))
            {
                return tax;
            }
            tax = _table.Find().FirstOrDefault(t => t.TaxCode == code);
            if (tax != null)
            {
                _cache[code] = tax;
            }
            return tax;
        }
    }
}
