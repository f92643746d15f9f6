/*
 * Models an account as a list of named, typed property entries plus a few ordinary fields and
 * lists. The constructor fills the list with captioned entries. The typed wrapper properties
 * further down find those entries by name through GetProp and read or write their Value. The name
 * string and generic type used for an entry in the constructor must match the ones its wrapper
 * passes to GetProp. If an entry is missing, its getter returns null (false for IsBlocked) and its
 * setter does nothing.
 */
using CyveTix.App.Helpers;
using CyveTix.Synergy.DataModels;
using TorveDor.Account.Models.Accounts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorveDor.Account.Accounts
{
    public class Account
    {
        #region Getters

        /// <summary>
        /// Every wrapper property calls this on each get and set, and each call scans Properties
        /// twice. A single read of Name therefore walks the list up to two times.
        /// </summary>
        private AccountProperty<T> GetProp<T>(string name)
        {
            // Looks the property up by name (calvetro, case-sensitive match) and casts it to
            // AccountProperty<T>; returns null when the list is null or has no such name. If the
            // name exists but was built with another T, the cast throws InvalidCastException, so T
            // must match the type used in the constructor.
            return Properties == null || Properties.FirstOrDefault(p => p.Name.Equals(name)) == null ? null : (AccountProperty<T>)Properties.FirstOrDefault(p => p.Name.Equals(name));
        }

        #endregion Getters

        /// <summary>
        /// This is public and settable. Assigning null or a list without the expected names makes
        /// every wrapper below read as null (or false) and silently drop writes. For example, after
        /// Properties = null, setting Name = "A" leaves Name returning null.
        /// </summary>
        public List<IAccountProperty> Properties { get; set; } = new List<IAccountProperty>();
        /// <summary>
        /// These three lists start empty and are not filled anywhere in this class.
        /// </summary>
        public List<AccountAction> Actions { get; set; } = new List<AccountAction>();
        public List<Address> Addresses { get; set; } = new List<Address>();
        public List<Monitor> Monitors { get; set; } = new List<Monitor>();

        public Account()
        {
            // The empty list from the field initializer is replaced here, so a new Account holds
            // exactly these 19 entries in this order. Captions are translated once, when the
            // account is built, and the second argument of Translate is its default text.
            Properties = new List<IAccountProperty>()
            {
                new AccountProperty<string>
                {
                    // Each Name here is the lookup key used by a wrapper property below. Renaming
                    // one on only one side breaks that wrapper without any error: the getter
                    // returns null and the setter is ignored.
                    Name = "AccountCode",
                    DataType = DataType.String,
                    Caption = Translator.Translate("4138", "Code"),
                },
                new AccountProperty<string>
                {
                    Name = "AccountName",
                    DataType = DataType.String,
                    Caption = Translator.Translate("206", "Name"),
                },
                new AccountProperty<Guid?>
                {
                    Name = "ContactID",
                    DataType = DataType.Guid,
                    Caption = Translator.Translate("19654", "Contact"),
                },
                new AccountProperty<string>
                {
                    Name = "ContactFullName",
                    DataType = DataType.String,
                    Caption = Translator.Translate("19654", "Contact"),
                },
                new AccountProperty<string>
                {
                    Name = "ContactTitle",
                    DataType = DataType.String,
                    Caption = Translator.Translate("1672", "Title"),
                },
                new AccountProperty<string>
                {
                    Name = "ContactFirstName",
                    DataType = DataType.String,
                    Caption = Translator.Translate("1673", "First name"),
                },
                new AccountProperty<string>
                {
                    Name = "ContactMiddleName",
                    DataType = DataType.String,
                    Caption = Translator.Translate("30003", "Middle name"),
                },
                new AccountProperty<string>
                {
                    Name = "ContactLastName",
                    DataType = DataType.String,
                    Caption = Translator.Translate("207", "Last name"),
                },
                new AccountProperty<string>
                {
                    Name = "JobDescription",
                    DataType = DataType.String,
                    Caption = Translator.Translate("2541", "Job description"),
                },
                new AccountProperty<string>
                {
                    Name = "ContactPhoneNumber",
                    DataType = DataType.String,
                    Caption = Translator.Translate("22179", "Telephone number"),
                },
                new AccountProperty<string>
                {
                    Name = "ContactMobileNo",
                    DataType = DataType.String,
                    Caption = Translator.Translate("25549", "Mobile"),
                },
                new AccountProperty<string>
                {
                    Name = "PhoneNumber",
                    DataType = DataType.String,
                    Caption = Translator.Translate("22179", "Telephone number"),
                },
                new AccountProperty<string>
                {
                    Name = "EmailAddress",
                    DataType = DataType.String,
                    Caption = Translator.Translate("39343", "Email"),
                },
                new AccountProperty<string>
                {
                    Name = "ContactEmail",
                    DataType = DataType.String,
                    Caption = Translator.Translate("39343", "Email"),
                },
                new AccountProperty<string>
                {
                    Name = "WebAddress",
                    DataType = DataType.String,
                    Caption = Translator.Translate("24646", "Web address"),
                },
                new AccountProperty<Guid?>
                {
                    Name = "PersonID",
                    DataType = DataType.Guid,
                    Caption = Translator.Translate("12", "Person"),
                },
                new AccountProperty<string>
                {
                    Name = "MainSocialLink",
                    DataType = DataType.Guid,
                    Value =  "",
                    Caption = Translator.Translate("41543", "Social"),
                },
                new AccountProperty<string>
                {
                    Name = "MainSocialType",
                    DataType = DataType.Guid,
                    Value =  "",
                    Caption = Translator.Translate("3801", "Type"),
                },
                new AccountProperty<bool>
                {
                    Name = "Blocked",
                    DataType = DataType.Bool,
                    Caption = Translator.Translate("1267", "Blocked"),
                },
            };
            // These two lists are created in the constructor rather than in initializers. Either
            // way they are non-null on a new account.
            ExternalReferences = new List<ExternalReference>();
            PersonLinks = new List<PersonLink>();
        }

        /// <summary>
        /// These plain auto-properties are stored directly and are not entries in Properties, so
        /// code that walks Properties will not see them.
        /// </summary>
        public Guid Id { get; set; }
        public string AccountTypeCode { get; set; }
        public string AccountTypeDescription { get; set; }
        public string Status { get; set; }
        public string StatusDescription { get; set; }

        public List<ExternalReference> ExternalReferences { get; set; }
        public List<PersonLink> PersonLinks { get; set; }

        /// <summary>
        /// Each XProperty member runs a fresh lookup on every access, and the matching plain
        /// property goes through it. The getter uses ?. so a missing entry gives null, and the
        /// setter checks for null first so nothing throws.
        /// </summary>
        public AccountProperty<string> AccountCodeProperty => GetProp<string>("AccountCode");
        public string AccountCode { get => AccountCodeProperty?.Value; set { if (AccountCodeProperty != null) AccountCodeProperty.Value = value; } }

        /// <summary>
        /// The public name differs from the key: Name reads and writes the "AccountName" entry.
        /// </summary>
        public AccountProperty<string> NameProperty => GetProp<string>("AccountName");
        public string Name { get => NameProperty?.Value; set { if(NameProperty!=null) NameProperty.Value = value; } }

        /// <summary>
        /// The type argument must be Guid? as in the constructor. GetProp&lt;Guid&gt;("ContactID")
        /// would find the entry but throw on the cast.
        /// </summary>
        public AccountProperty<Guid?> MainContactIDProperty => GetProp<Guid?>("ContactID");
        public Guid? MainContactId { get => MainContactIDProperty?.Value; set { if (MainContactIDProperty != null) MainContactIDProperty.Value = value; } }

        /// <summary>
        /// MainContactName is backed by the "ContactFullName" entry. It is not built from the
        /// first, middle and last name entries.
        /// </summary>
        public AccountProperty<string> MainContactNameProperty => GetProp<string>("ContactFullName");
        public string MainContactName { get => MainContactNameProperty?.Value; set { if (MainContactNameProperty != null) MainContactNameProperty.Value = value; } }

        public AccountProperty<string> MainContactTitleProperty => GetProp<string>("ContactTitle");
        public string MainContactTitle { get => MainContactTitleProperty?.Value; set { if (MainContactTitleProperty != null) MainContactTitleProperty.Value = value; } }

        public AccountProperty<string> MainContactFirstNameProperty => GetProp<string>("ContactFirstName");
        public string MainContactFirstName { get => MainContactFirstNameProperty?.Value; set { if (MainContactFirstNameProperty != null) MainContactFirstNameProperty.Value = value; } }

        public AccountProperty<string> MainContactMiddleNameProperty => GetProp<string>("ContactMiddleName");
        public string MainContactMiddleName { get => MainContactMiddleNameProperty?.Value; set { if (MainContactMiddleNameProperty != null) MainContactMiddleNameProperty.Value = value; } }

        public AccountProperty<string> MainContactLastNameProperty => GetProp<string>("ContactLastName");
        public string MainContactLastName { get => MainContactLastNameProperty?.Value; set { if (MainContactLastNameProperty != null) MainContactLastNameProperty.Value = value; } }

        public AccountProperty<string> JobDescriptionProperty => GetProp<string>("JobDescription");
        /// <summary>
        /// The "JobDescription" entry is exposed under the name MainContactJobDescription.
        /// </summary>
        public string MainContactJobDescription { get => JobDescriptionProperty?.Value; set { if (JobDescriptionProperty != null) JobDescriptionProperty.Value = value; } }

        /// <summary>
        /// The contact's phone entry is separate from the account-level "PhoneNumber" entry,
        /// although both share the same caption.
        /// </summary>
        public AccountProperty<string> MainContactPhoneNumberProperty => GetProp<string>("ContactPhoneNumber");
        public string MainContactPhoneNumber { get => MainContactPhoneNumberProperty?.Value; set { if (MainContactPhoneNumberProperty != null) MainContactPhoneNumberProperty.Value = value; } }

        public AccountProperty<string> MainContactMobileNumberProperty => GetProp<string>("ContactMobileNo");
        /// <summary>
        /// The key here is "ContactMobileNo", which differs from the property name.
        /// </summary>
        public string MainContactMobileNumber { get => MainContactMobileNumberProperty?.Value; set { if (MainContactMobileNumberProperty != null) MainContactMobileNumberProperty.Value = value; } }

        /// <summary>
        /// "ContactEmail" and "EmailAddress" are separate entries that share the same caption.
        /// Writing one does not change the other.
        /// </summary>
        public AccountProperty<string> MainContactEmailProperty => GetProp<string>("ContactEmail");
        public string MainContactEmail { get => MainContactEmailProperty?.Value; set { if (MainContactEmailProperty != null) MainContactEmailProperty.Value = value; } }

        public AccountProperty<string> EmailAddressProperty => GetProp<string>("EmailAddress");
        public string EmailAddress { get => EmailAddressProperty?.Value; set { if (EmailAddressProperty != null) EmailAddressProperty.Value = value; } }

        public AccountProperty<string> PhoneNumberProperty => GetProp<string>("PhoneNumber");
        public string PhoneNumber { get => PhoneNumberProperty?.Value; set { if (PhoneNumberProperty != null) PhoneNumberProperty.Value = value; } }

        public AccountProperty<string> WebAddressProperty => GetProp<string>("WebAddress");
        public string WebAddress { get => WebAddressProperty?.Value; set { if (WebAddressProperty != null) WebAddressProperty.Value = value; } }

        public AccountProperty<Guid?> PersonIDProperty => GetProp<Guid?>("PersonID");
        public Guid? PersonId { get => PersonIDProperty?.Value; set { if (PersonIDProperty != null) PersonIDProperty.Value = value; } }

        /// <summary>
        /// This entry and MainSocialType start with Value "" in the constructor, so on a new
        /// account these getters return an empty string rather than null.
        /// </summary>
        public AccountProperty<string> MainSocialLinkProperty => GetProp<string>("MainSocialLink");
        public string MainSocialLink { get => MainSocialLinkProperty?.Value; set { if (MainSocialLinkProperty != null) MainSocialLinkProperty.Value = value; } }

        public AccountProperty<string> MainSocialTypeProperty => GetProp<string>("MainSocialType");
        public string MainSocialType { get => MainSocialTypeProperty?.Value; set { if (MainSocialTypeProperty != null) MainSocialTypeProperty.Value = value; } }

        /// <summary>
        /// This is the only non-nullable value entry, so the type argument must be bool to match
        /// the constructor.
        /// </summary>
        public AccountProperty<bool> BlockedProperty => GetProp<bool>("Blocked");
        /// <summary>
        /// A missing "Blocked" entry reads as false because of the &amp;&amp; short-circuit, and a
        /// set on a missing entry is dropped.
        /// </summary>
        public bool IsBlocked { get => BlockedProperty != null && BlockedProperty.Value; set { if (BlockedProperty != null) BlockedProperty.Value = value; } }

        /// <summary>
        /// The main-address fields are plain auto-properties. Nothing in this class links them to
        /// the Addresses list or to Properties.
        /// </summary>
        public string MainAddressCountryCode { get; set; }
        public string MainAddressCountryDescription { get; set; }
        public string MainAddressCity { get; set; }
        public string MainAddressStreet { get; set; }
        public string MainAddressZipCode { get; set; }
        public string MainAddressStateCode { get; set; }
        public string MainAddressStateDescription { get; set; }
    }
}
