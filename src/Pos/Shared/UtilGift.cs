using System.Text.RegularExpressions;

namespace Pos.Shared
{
    public static class UtilGift
    {
        /// <summary>The text reads as a gift card number (DatabaseInterface.GiftCardPattern, as the gift card import checks them).</summary>
        public static bool IsGiftCard(string number) =>
            number != null && Regex.IsMatch(number, DatabaseInterface.GiftCardPattern);
    }
}
