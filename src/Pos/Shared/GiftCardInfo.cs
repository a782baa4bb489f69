namespace Pos.Shared
{
    /// <summary>A gift card and what is left on it.</summary>
    public class GiftCardInfo
    {
        public string Number { get; set; }
        public decimal Balance { get; set; }

        private static readonly System.Random Random = new System.Random();

        /// <summary>A new card number: 16 random digits, not starting with 0.</summary>
        public static string GenerateNumber()
        {
            lock (Random)
            {
                var digits = new char[16];
                for (var i = 0; i < digits.Length; i++)
                {
                    digits[i] = (char)('0' + (i == 0 ? Random.Next(1, 10) : Random.Next(10)));
                }
                return new string(digits);
            }
        }
    }
}
