namespace Pos.Shared
{
    public enum ProductStatus
    {
        Regular = 0,
        Hidden = 1,
    }
}
