using System.Linq;

namespace Pos.Shared
{
    public static class UtilGift
    {
        /// <summary>The text reads as a gift card number: digits only, at least 8 (GiftCardInfo.GenerateNumber makes 16).</summary>
        public static bool IsGiftCard(string number) =>
            !string.IsNullOrEmpty(number) && number.Length >= 8 && number.All(char.IsDigit);
    }
}
