using System;
using System.Collections.Generic;
using System.Linq;
using TorveDor.Account.Accounts;

namespace TorveDor.Account.DataModels
{
    /// <summary>
    /// Body of an account flow Action: the action name and, as InputMessage, the changed fields
    /// (the address lines included), then the account id and type.
    /// </summary>
    internal class AccountPost
    {
        public AccountPost(string action, Guid? accountId, string accountType, IEnumerable<IAccountProperty> properties, List<Address> addresses)
        {
            Name = action;
            InputMessage = new List<AccountDataProperty>();

            var fields = (properties ?? Enumerable.Empty<IAccountProperty>()).ToList();
            foreach (var address in addresses ?? new List<Address>())
            {
                fields.AddRange(new[] { address.Line1Field, address.Line2Field, address.Line3Field, address.PostalCodeField, address.CityField, address.CountyField, address.CountryField, address.StateField });
            }

            foreach (var property in fields.Where(p => p != null && p.IsDirty()))
            {
                InputMessage.Add(new AccountDataProperty(property.DataTypeString, property.Name, property.ToDataString()));
            }

            // A new account has no id yet: it is sent as an empty string.
            InputMessage.Add(new AccountDataProperty("Guid", "ID", accountId.HasValue && accountId.Value != Guid.Empty ? accountId.Value.ToString() : string.Empty));
            if (!string.IsNullOrEmpty(accountType))
            {
                InputMessage.Add(new AccountDataProperty("String", "Type", accountType));
            }
        }

        public string Name { get; set; }
        public List<AccountDataProperty> InputMessage { get; set; }
    }

    internal class AccountDataProperty
    {
        public AccountDataProperty(string dataType, string name, string value)
        {
            DataType = dataType;
            Name = name;
            Value = value;
        }

        public string DataType { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
