/*
 * Gives a transaction type its printed title, and tells whether a type is a sale. Each known type
 * passes a key and a French text to Translation.GetText.
 */
namespace Pos.Shared
{
    public static class TransactionTypeUtil
    {
        /// <summary>The title of a printed transaction of the type.</summary>
        public static string Title(TransactionType type)
        {
            switch (type)
            {
                // Both sale types share the invoice title.
                case TransactionType.Sales:
                case TransactionType.SalesOtherStore: return Translation.GetText("Invoice", "Facture");
                case TransactionType.TransfertIn: return Translation.GetText("TransactionReceive", "Réception de marchandise");
                case TransactionType.Transfer: return Translation.GetText("TransactionTransfer", "Transfert");
                case TransactionType.Return: return Translation.GetText("TransactionReturn", "Retour au fournisseur");
                case TransactionType.SupplierOrder: return Translation.GetText("TransactionSupplierOrder", "Commande au fournisseur");
                case TransactionType.AccountPayable: return Translation.GetText("TransactionAccountPayable", "Compte à payer");
                case TransactionType.Waste: return Translation.GetText("TransactionWaste", "Perte");
                case TransactionType.Inventory: return Translation.GetText("TransactionInventory", "Inventaire");
                case TransactionType.CostChange: return Translation.GetText("TransactionCostChange", "Changement de coût");
                // Any type not listed above, such as Adjust, is printed as its enum name.
                default: return type.ToString();
            }
        }

        /// <summary>A sale, of this store or of another one: a document the customer gets.</summary>
        public static bool IsSalesOrInvoice(this TransactionType type) => type == TransactionType.Sales || type == TransactionType.SalesOtherStore;
    }
}
