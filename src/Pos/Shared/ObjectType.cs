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
    }
}
