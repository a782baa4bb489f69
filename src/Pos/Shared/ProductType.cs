namespace Pos.Shared
{
    public enum ProductType
    {
        Normal = 0,
        NORMAL = Normal,
        Sell = Normal,
        ITEM = Normal,
        Inventory = Normal,
        Product = Normal,
        /// <summary>Not kept in inventory (a service, a composite of other products).</summary>
        Service = 1,
        COMPOSIT_VIRTUAL = Service,
        /// <summary>A place at an event on the date AvailableAt; its inventory is the places left.</summary>
        Event = 2,
        EVENT = Event,
    }
}
