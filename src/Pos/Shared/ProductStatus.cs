namespace Pos.Shared
{
    public enum ProductStatus
    {
        Regular = 0, Featured = Regular,
        Hidden = 1,
        HIDDEN = Hidden, Cache = Hidden,
        /// <summary>No longer bought from the supplier: sold while the inventory lasts.</summary>
        Disabled = 2,
        GRATUIT = Disabled, Desactife = Disabled,
        /// <summary>Not kept in inventory: ordered from the supplier for each sale.</summary>
        SpecialOrederOnly = 3,
        ON_ORDER = SpecialOrederOnly,
        /// <summary>Announced, not received yet: arrives on AvailableAt.</summary>
        Planned = 4,
    }
}
