namespace Oblelor
{
    /// <summary>An employee who signs in to the admin area and the point of sale (table Employees).</summary>
    public class Employee : StandardObject
    {
        public string Username { get; set; }

        public Pos.Shared.Permission Permissions { get; set; }

        public bool HasPermission(Pos.Shared.Permission permission) => (Permissions & permission) == permission;

        public override string ToString() => $"#{Id} {Username}";
    }
}
