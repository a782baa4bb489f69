/*
 * Kinds of referrer actions, stored as integers.
 */
namespace Oblelor.Models
{
    public enum ReferrerActionType
    {
        Visit = 0,
    }
}
