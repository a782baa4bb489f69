using System;

namespace Pos.Shared
{
    /// <summary>What an employee may do.</summary>
    [Flags]
    public enum Permission : long
    {
    }
}
