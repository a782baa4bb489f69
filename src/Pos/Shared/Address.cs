namespace Pos.Shared
{
    public class Address
    {
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string Locality { get; set; }
        public string PostalCode { get; set; }
        public string Region { get; set; }
        public string RegionCode { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
    }
}
