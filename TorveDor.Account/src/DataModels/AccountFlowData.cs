using CyveTix.DataSources.DataModels;
using System;

namespace TorveDor.Account.DataModels
{
    /// <summary>
    /// An account as the account flow service (OpenNew, RetrieveAll, Action) hands it out: header,
    /// fields, actions, addresses and the card's monitors.
    /// </summary>
    public class AccountFlowData
    {
        public AccountHeaderData AccountHeader { get; set; }

        public ResultsList<AccountPropertyData> Fields { get; set; }

        public ResultsList<AccountActionData> Actions { get; set; }

        public ResultsList<AccountAddressData> Addresses { get; set; }

        public ResultsList<AccountMonitorData> Monitors { get; set; }
    }

    public class AccountHeaderData
    {
        public Guid AccountID { get; set; }
        public string AccountType { get; set; }
        public string AccountTypeDescription { get; set; }
        public string Status { get; set; }
        public string StatusDescription { get; set; }
    }

    public class AccountActionData
    {
        public string Name { get; set; }
        public string Caption { get; set; }
    }

    /// <summary>
    /// One address of the account; each line is a flow field of its own.
    /// </summary>
    public class AccountAddressData
    {
        public string Type { get; set; }
        public bool KeepSame { get; set; }
        public AccountPropertyData Line1Field { get; set; }
        public AccountPropertyData Line2Field { get; set; }
        public AccountPropertyData Line3Field { get; set; }
        public AccountPropertyData PostalCodeField { get; set; }
        public AccountPropertyData CityField { get; set; }
        public AccountPropertyData CountyField { get; set; }
        public AccountPropertyData CountryField { get; set; }
        public AccountPropertyData StateField { get; set; }
    }

    public class AccountMonitorData
    {
        public string Name { get; set; }
        public bool IsVisible { get; set; }
    }

    /// <summary>
    /// One field of an account with its metadata; Value arrives as text or as a JSON value.
    /// </summary>
    public class AccountPropertyData
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public string DataType { get; set; }
        public object Value { get; set; }
        public string DisplayValue { get; set; }
        public string DisplayDescription { get; set; }
        public string Entity { get; set; }
        public string BrowserID { get; set; }
        public string ResultCol { get; set; }
        public string SelectionValues { get; set; }
        public string LeadingFields { get; set; }
        public bool IsBrowseable { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsNoRights { get; set; }
    }
}
