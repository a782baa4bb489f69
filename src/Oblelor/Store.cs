namespace Oblelor
{
    public class Store : StandardObject
    {
        public string Name { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string NameNotNull => Name ?? "";
        public bool Enable { get; set; }
        /// <summary>What the store is; a store the shop sells at by default.</summary>
        public StoreType Type { get; set; }
        /// <summary>When the store is open.</summary>
        public OpeningHours OpeningHours { get; set; }

        public enum StoreType
        {
            Branch = 0,
        }
        /// <summary>The store is the setting DefaultStore (set by the admin's store page).</summary>
        public bool IsDefault { get; set; }
        public bool VisibleOnline { get; set; }
        public bool InventoryForShipping { get; set; }
        public bool InventoryForPickup { get; set; }
        /// <summary>Province code, e.g. QC.</summary>
        public string Province { get; set; }

        // What the store's printed orders and invoices (POSViewOrder) show.
        /// <summary>The header: the store's name, address and phone.</summary>
        public string PrintTop { get; set; }
        public WebSite.Bilingual PrintBottomOnline { get; set; } = new WebSite.Bilingual();
        public WebSite.Bilingual PrintBottomInStore { get; set; } = new WebSite.Bilingual();
        public WebSite.Bilingual PrintReservationBottom { get; set; } = new WebSite.Bilingual();
        /// <summary>A page the QR code of the invoices leads to, with the text of its link.</summary>
        public WebSite.Bilingual QRCodeUrl { get; set; } = new WebSite.Bilingual();
        public WebSite.Bilingual QRCodeMsg { get; set; } = new WebSite.Bilingual();
        public string UrlLogo { get; set; }
        /// <summary>The address the e-mails to the store's customers come from (the site's when empty).</summary>
        public string EmailCustomers { get; set; }
        /// <summary>The store's registration numbers for the federal and the provincial tax.</summary>
        public string Tax1 { get; set; }
        public string Tax2 { get; set; }
        /// <summary>Its id in the shop an import read it from (the PrestaShop id_store); 0 for none.</summary>
        public int IdReference { get; set; }

        /// <summary>The store serves orders of that delivery: pickup from its inventory for pickup, the others from its inventory for shipping.</summary>
        public bool Can(DeliveryOption delivery) => delivery == DeliveryOption.PICKUP ? InventoryForPickup : InventoryForShipping;

        public void Save() => GlobalDb.DefaultNotNull.Stores.Upsert(this);
    }
}
