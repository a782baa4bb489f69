namespace Pos.Shared
{
    public static class PermissionExtensions
    {
        /// <summary>The permissions with the flags added to them.</summary>
        public static Permission SetFlags(this Permission permissions, Permission flags) => permissions | flags;
    }
}
