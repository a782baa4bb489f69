namespace Pos.Shared
{
    /// <summary>The kinds of objects, as the deleted table ([type]) and the point-of-sale clients name them.</summary>
    public enum ObjectType
    {
        Product = 1,
        Category = 2,
        Customer = 3,
        GenericPage = 4,
        Transaction = 5,
        Employee = 6,
        Attrib = 7,
        Promotion = 8,
        /// <summary>Flags and orders sent to the point-of-sale clients (AdminGeneral, patches): a new program version to take,
        /// their error log to send, their local database to send again from the start, the settings to read again.</summary>
        Software = 9,
        Error = 10,
        Send = 11,
        Settings = 12,
    }
}
