namespace Pos.Shared
{
    /// <summary>What the products are grouped by (setting GroupBy, admin/InternalSettings).</summary>
    public enum GroupProductBy
    {
        None = 0,
        Name = 1,
    }
}
