namespace Oblelor.Database.SqlServer
{
    /// <summary>The point-of-sale computers of the table Computers, as the views of employees online are given them.</summary>
    public class SqlServerComputer
    {
    }
}
