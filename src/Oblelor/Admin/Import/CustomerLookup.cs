using System;
using System.Collections.Generic;
using Oblelor.Database;
using Pos.Shared;

namespace Oblelor.Admin.Import
{
    /// <summary>The customers, found by e-mail (any case) or by phone or cell (their digits), read once for an import.</summary>
    public class CustomerLookup
    {
        private readonly Dictionary<string, Customer> _byEmail = new Dictionary<string, Customer>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Customer> _byPhone = new Dictionary<string, Customer>();

        public CustomerLookup(DatabaseCustomer customers)
        {
            foreach (var customer in customers.Find())
            {
                AddCustomer(customer);
            }
        }

        /// <summary>Makes the customer found by its e-mail, phone and cell.</summary>
        public void AddCustomer(Customer customer)
        {
            if (!string.IsNullOrWhiteSpace(customer.Email))
            {
                _byEmail[customer.Email.Trim()] = customer;
            }
            foreach (var phone in new[] { customer.Phone, customer.Cell })
            {
                var digits = Util.PhoneNormalized(phone);
                if (!string.IsNullOrEmpty(digits))
                {
                    _byPhone[digits] = customer;
                }
            }
        }

        /// <summary>The customer of the e-mail; null for none.</summary>
        public Customer GetByEmail(string email) =>
            !string.IsNullOrWhiteSpace(email) && _byEmail.TryGetValue(email.Trim(), out var customer) ? customer : null;

        /// <summary>The customer whose phone or cell has the same digits; null for none.</summary>
        public Customer GetByPhone(string phone)
        {
            var digits = Util.PhoneNormalized(phone);
            return !string.IsNullOrEmpty(digits) && _byPhone.TryGetValue(digits, out var customer) ? customer : null;
        }
    }
}
