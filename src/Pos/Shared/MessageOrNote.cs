namespace Pos.Shared
{
    /// <summary>A message of the customer or a note of an employee on an order.</summary>
    public class MessageOrNote
    {
        public string Text { get; set; }
        /// <summary>The employee who wrote it; none for the customer's.</summary>
        public string Employee { get; set; }
        public bool IsCustomer { get; set; }
        /// <summary>An employee's note the customer may read.</summary>
        public bool IsVisibleToCustomer { get; set; }
        /// <summary>Its own identifier on the order, by which it is deleted.</summary>
        public string Tag { get; set; }
    }
}
