using System;
using System.Collections.Generic;
using Oblelor;
using Oblelor.Security;
using WebSite;

namespace Pos.Shared
{
    /// <summary>A customer of the shop and the stores (table customer).</summary>
    public class Customer : StandardObject
    {
        /// <summary>The provinces and territories by code, with their names.</summary>
        public static readonly Dictionary<string, string> Provinces = new Dictionary<string, string>
        {
            ["AB"] = "Alberta", ["BC"] = "Colombie-Britannique", ["MB"] = "Manitoba", ["NB"] = "Nouveau-Brunswick",
            ["NL"] = "Terre-Neuve-et-Labrador", ["NS"] = "Nouvelle-Écosse", ["NT"] = "Territoires du Nord-Ouest", ["NU"] = "Nunavut",
            ["ON"] = "Ontario", ["PE"] = "Île-du-Prince-Édouard", ["QC"] = "Québec", ["SK"] = "Saskatchewan", ["YT"] = "Yukon",
        };
        private static string _defaultProvince;

        /// <summary>Deleted; undelete (admin/api/deleted-object-undelete) clears it.</summary>
        public bool IsDeleted { get; set; }

        /// <summary>Province of the customers who gave none: the default store's.</summary>
        public static string DefaultProvinceCode { get; set; } = "QC";

        /// <summary>Name of the default province, found again from DefaultProvinceCode when set to null.</summary>
        public static string DefaultProvince
        {
            get => _defaultProvince ?? (Provinces.TryGetValue(DefaultProvinceCode ?? "", out var name) ? _defaultProvince = name : DefaultProvinceCode);
            set => _defaultProvince = value;
        }

        /// <summary>The customer groups (table groups) the customer is in.</summary>
        public HashSet<int> IdGroups { get; set; }

        public bool IsPartOfGroup(int idGroup) => IdGroups?.Contains(idGroup) == true;
        /// <summary>The products the customer wishes (the wish list), each with the date someone bought it for them: DateTime.MinValue until then.</summary>
        public Dictionary<int, DateTime> Wishlist { get; set; }
        /// <summary>The code of the link that shows the wish list to others (fr/POS_VoirList.aspx?code=).</summary>
        public string WishListCode { get; set; }

        public string Email { get; set; }
        /// <summary>MD5 of the password (UtilCrypto.ComputeMd5).</summary>
        public string Password { get; set; }
        /// <summary>The salt of Password when the shop it was imported from hashed it with one.</summary>
        public string Salt { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        /// <summary>First and last names; set, the last word becomes the last name and the words before it the first name.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Name
        {
            get => $"{FirstName} {LastName}".Trim();
            set
            {
                var name = value?.Trim() ?? "";
                var i = name.LastIndexOf(' ');
                FirstName = i == -1 ? name : name.Substring(0, i).Trim();
                LastName = i == -1 ? "" : name.Substring(i + 1);
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public string NameWithoutCompany => $"{FirstName} {LastName}".Trim();
        public string Phone { get; set; }
        public string Cell { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Province { get; set; }
        public string ProvinceCode { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string ShipAddress1 { get; set; }
        public string ShipAddress2 { get; set; }
        public string ShipCity { get; set; }
        public string ShipPostalCode { get; set; }
        public string ShipProvince { get; set; }
        public string ShipProvinceCode { get; set; }
        public string ShipCountry { get; set; }
        public string ShipCountryCode { get; set; }
        public bool IsShipAddressDifferent { get; set; }
        /// <summary>How the customer heard of the shop.</summary>
        public string Source { get; set; }
        public int IdReferrer { get; set; }
        public string Lang { get; set; }
        public string Company { get; set; }
        /// <summary>The customer's web site.</summary>
        public string WebSite { get; set; }

        /// <summary>The name a customer of that contact and company goes by: the contact, with the company in parentheses; either alone when the other is blank.</summary>
        public static string NameAndCompany(string company, string contact)
        {
            company = company?.Trim();
            contact = contact?.Trim();
            if (string.IsNullOrEmpty(company))
            {
                return contact ?? "";
            }
            return string.IsNullOrEmpty(contact) ? company : $"{contact} ({company})";
        }
        /// <summary>The customer's credit note balance (negative: what they owe).</summary>
        public decimal Credit { get; set; }
        public string Carrier { get; set; }
        public string CarrierClientId { get; set; }
        public bool Disabled { get; set; }
        public bool Newsletter { get; set; }
        /// <summary>The customer takes part in the current contest (column contest).</summary>
        public bool Contest { get; set; }
        public DateTime DateCreated { get; set; } = DateTime.Now;
        public DateTime LastLogIn { get; set; }
        /// <summary>The id of the last order the customer completed on the web site.</summary>
        public int LastCompletedOrderOnline { get; set; }
        /// <summary>Loyalty points.</summary>
        public int Points { get; set; }
        /// <summary>A note about the customer, shown when billing them unless NoteDoNotPopupOnBilling.</summary>
        public string Notes { get; set; }
        public bool NoteDoNotPopupOnBilling { get; set; }
        /// <summary>The birthday (year 1900 when only its month is known); DateTime.MinValue for none.</summary>
        public DateTime BirthDay { get; set; }

        /// <summary>The number (its digits) is the customer's phone or cell already.</summary>
        public bool HasPhoneOrCell(string phone)
        {
            var digits = Util.PhoneNormalized(phone) ?? "";
            return digits == (Util.PhoneNormalized(Phone) ?? "") || digits == (Util.PhoneNormalized(Cell) ?? "");
        }

        public Address GetBillingAddress() => new Address
        {
            Street1 = Address1, Street2 = Address2, Locality = City, PostalCode = PostalCode,
            Region = Province, RegionCode = ProvinceCode, Country = Country, CountryCode = CountryCode,
        };

        public void SetBillingAddress(Address address)
        {
            if (address == null)
            {
                return;
            }
            Address1 = address.Street1;
            Address2 = address.Street2;
            City = address.Locality;
            PostalCode = address.PostalCode;
            Province = address.Region;
            ProvinceCode = address.RegionCode;
            Country = address.Country;
            CountryCode = address.CountryCode;
        }

        public void SetShippingAddress(Address address)
        {
            if (address == null)
            {
                return;
            }
            ShipAddress1 = address.Street1;
            ShipAddress2 = address.Street2;
            ShipCity = address.Locality;
            ShipPostalCode = address.PostalCode;
            ShipProvince = address.Region;
            ShipProvinceCode = address.RegionCode;
            ShipCountry = address.Country;
            ShipCountryCode = address.CountryCode;
        }

        public void Save() => GlobalDb.DefaultNotNull.Customers.Upsert(this);

        /// <summary>The customer of its stored data (customer.data).</summary>
        public static Customer Deserialize(byte[] data) => Oblelor.Database.DatabaseWithNotification<Customer>.Deserialize(data);

        /// <summary>Deletes the customer; the deleted objects keep a copy.</summary>
        public void Delete() => GlobalDb.DefaultNotNull.Customers.Delete(Id);

        /// <summary>E-mails the customer a link to choose a new password (Password_Change.aspx?code=...).</summary>
        public void SendEmailToConfirmEmail()
        {
            var code = Guid.NewGuid();
            CustomerExt.SetPasswordReset(this, code);
            var url = $"{Settings.Current.WebSite}/{Translation.Lang}/Password_Change.aspx?code={code}";
            SendEmail.Send(Email, Translation.GetText("PasswordResetSubject"), string.Format(Translation.GetText("PasswordResetBody"), url));
        }
    }
}
