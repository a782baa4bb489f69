namespace Oblelor.Modules
{
    /// <summary>A module of the site, created at start with the database and registered.</summary>
    public interface IOblelorModule
    {
        void Register();
    }
}
