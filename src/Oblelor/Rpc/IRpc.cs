namespace Oblelor.Rpc
{
    /// <summary>A handler that is given the site's database when its route is registered.</summary>
    public interface IRpc
    {
        IDatabase Db { get; set; }
    }
}
