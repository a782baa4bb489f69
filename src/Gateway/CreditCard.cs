namespace Gateway
{
    /// <summary>A credit card as the customer types it, for a payment gateway.</summary>
    public class CreditCard
    {
        public CreditCard(string name, string number, string year, string month, string cvv)
        {
            Name = name;
            Number = number;
            Year = year;
            Month = month;
            Cvv = cvv;
        }

        public string Name { get; set; }
        public string Number { get; set; }
        /// <summary>Year of expiry, 2 or 4 digits.</summary>
        public string Year { get; set; }
        public string Month { get; set; }
        public string Cvv { get; set; }
    }
}
