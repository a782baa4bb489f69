namespace Pos.Shared
{
    public enum ProductType
    {
        Normal = 0,
        Service = 1,
    }
}
