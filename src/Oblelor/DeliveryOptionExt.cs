using Pos.Shared;

namespace Oblelor
{
    /// <summary>A delivery option as the admin pages' scripts show it: its value, its name and its text.</summary>
    public class DeliveryOptionExt
    {
        public DeliveryOptionExt(DeliveryOption option)
        {
            Id = (int)option;
            Name = option.ToString();
            Text = new DeliveryInfo(option).Text;
        }

        public int Id { get; }
        public string Name { get; }
        public string Text { get; }
    }
}
