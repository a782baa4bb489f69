namespace Pos.Shared
{
    /// <summary>A line of a transaction, with the amounts the point of sale computed for it.</summary>
    public class TransactionLine : OrderLine
    {
        /// <summary>Amount of the line before taxes, after its rebate.</summary>
        public new decimal SubTotal { get; set; }
        public decimal Tax1 { get; set; }
        public decimal Tax2 { get; set; }
        /// <summary>Cost of the quantity sold; null when the product had no cost.</summary>
        public decimal? Cost { get; set; }
        /// <summary>Rebate given on the line.</summary>
        public new decimal Discount { get; set; }
        /// <summary>The promotional code that gave the rebate.</summary>
        public string PromotionalCodeUsed { get; set; }
        /// <summary>Description of the line (of a line without product, as petty cash).</summary>
        public string Desc { get; set; }
        /// <summary>The product's code when sold ("Note", "DepotSecurite" for the lines that are no product).</summary>
        public string ProductCode { get; set; }
        /// <summary>The tax code the line was taxed with; '\0' for the product's.</summary>
        public char TaxCode { get; set; }
        /// <summary>The line's row (OrderLine.id) and the product's quantity on hand before it (OrderLine.InvBefore), read by LoadLines.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public int Id { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public decimal InvBefore { get; set; }

        /// <summary>Cost of the line's quantity; at the product's cost when the line has none.</summary>
        public decimal GetCostTotal(Product product) => Cost ?? (product?.CostTotal ?? 0) * Qty;

        public decimal GetCostUnit(Product product) => Util.SafeDivision(GetCostTotal(product), Qty);
    }
}
