/*
 * Reads and writes accounts and their lookup data (countries, states, account types, external
 * references, person links) through an injected data source, and turns the wire data classes into
 * app models. Many methods branch on the server version from the application info. From version
 * 268 on, accounts are opened, read, saved and browsed by posting JSON messages, and the returned
 * field list becomes typed properties linked by dependencies. Older servers go through entity
 * endpoints built with EndpointBuilder and get a fixed property set. The account search,
 * recent-account and project-account queries share one skip token, so a "next" call continues
 * whichever of them ran last.
 */
using CyveTix.App;
using CyveTix.App.DataModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Interfaces;
using TorveDor.Account.Accounts;
using TorveDor.Account.DataModels;
using TorveDor.Account.DataModels.Accounts;
using TorveDor.Account.DataSources;
using TorveDor.Account.Models.Accounts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Forms;
using Address = TorveDor.Account.Accounts.Address;

namespace TorveDor.Account.Repositories
{
    /// <summary>
    /// Most requests pass the cancellation token from the base repository. The server version is
    /// read again on every call instead of being stored, so a change in the application info takes
    /// effect on the next request.
    /// </summary>
    public class AccountRepository : BaseRepository, IAccountRepository
    {
        /// <summary>
        /// Carries list and entity reads, plain posts and account message posts. After each list
        /// read it exposes the continuation token in SkipToken.
        /// </summary>
        private readonly IAccountDataSource _synergyDataSource;
        /// <summary>
        /// Holds the continuation token from the last paged account query. GetRecentAccounts,
        /// GetProjectAccounts and SearchAccounts all overwrite it after each request. A null or
        /// empty value means there is no further page, and "next" calls then return an empty list
        /// without sending a request.
        /// </summary>
        private string _skipToken;
        private readonly IApplicationInfo _applicationInfo;
        /// <summary>
        /// Used only by UploadRemarks, to store remarks text apart from the account record.
        /// </summary>
        private readonly IBinaryDataSource _binaryDataSource;

        public AccountRepository(IAccountDataSource synergyDataSource, IApplicationInfo appInfo, IBinaryDataSource binaryDataSource)
        {
            _binaryDataSource = binaryDataSource;
            _applicationInfo = appInfo;
            _synergyDataSource = synergyDataSource;
        }

        /// <summary>
        /// Returns every country ordered by description. If the source returns a null list, the
        /// converter turns it into an empty one.
        /// </summary>
        public async Task<List<Country>> GetCountries()
        {
            var endPoint = new EndpointBuilder("/services/calvetro.entity.rest.svc/Country")
            {
                OrderBy = "Description"
            };

            var result = await _synergyDataSource.GetListAsync<CountryData>(endPoint.Build(), this.CancellationTokenSource.Token);
            return this.ConvertToCountryListFromData(result);
        }

        /// <summary>
        /// Starts a browse at session 0. Later pages pass the SessionId from the previous
        /// GenericBrowserResult to GetNextBrowserData.
        /// </summary>
        public async Task<GenericBrowserResult> GetBrowserData(IEntityProperty prop, object type, object id, string search)
        {
            return await this.GetNextBrowserData(prop, type, id, 0, search);
        }

        /// <summary>
        /// Posts a browse request for one property and maps the returned rows through that
        /// property's result columns. Servers below version 268 raise NotSupportedException and
        /// send nothing.
        /// </summary>
        public async Task<GenericBrowserResult> GetNextBrowserData(IEntityProperty prop, object type, object id, int sessionId, string search)
        {
            if (this._applicationInfo.ServerInfo.ServerVersion >= CalvetroSynergyVersion.CALVETRO_SYNERGY_VERSION_268)
            {
                var stringType = string.Empty;
                // A null type is sent as an empty string, and any other object is sent as its
                // ToString text.
                if (type != null && type.ToString() != null)
                {
                    stringType = type.ToString();
                }
                // The id is sent as Guid.Empty when it is null or empty, or when it does not
                // parse. TryParse also writes Guid.Empty into the out value when it fails.
                var guidNull = Guid.Empty;
                if (id != null && !string.IsNullOrEmpty(id.ToString()))
                {
                    Guid.TryParse(id.ToString(), out guidNull);
                }
                var post = new AccountBrowserPost(prop, stringType, guidNull, sessionId, search);
                var postAsString = JsonConvert.SerializeObject(post);
                // The whole AccountBrowserPost is serialized with Json.NET and posted to the
                // "Browse" action. The property itself is passed on again so its result columns
                // can choose the value, display and description columns.
                var result = await _synergyDataSource.AccountPostAsync<BrowserResultData>("Browse", postAsString, this.CancellationTokenSource.Token);
                return this.ConvertToBrowserResultFromData(prop, result);
            }
            else
            {
                throw new NotSupportedException("Browse on document properties not supported yet in this version");
            }
        }

        /// <summary>
        /// Saves long remarks in two steps. It first uploads the text as binary data under a new
        /// message id, then saves the account with only the remarks property, which now holds that
        /// id. The upload must come first so the saved id points at stored data. The caller's
        /// property object is changed in place.
        /// </summary>
        public async Task<Account.Accounts.Account> UploadRemarks(Guid accountID, string remarks, AccountProperty<Guid?> remarksProperty)
        {
            var messageId = Guid.NewGuid();

            await this._binaryDataSource.UploadBinaryData(messageId, remarks, this.CancellationTokenSource);
            ((AccountProperty<Guid?>)remarksProperty).Value = messageId;

            var properties = new List<IAccountProperty>() { remarksProperty };

            // Runs the generic "Save" action with an empty account type and no addresses. Only the
            // remarks property goes to the server.
            return await this.DoAction(accountID, string.Empty, "Save", properties, null);
        }

        /// <summary>
        /// Returns account types ordered by description, leaving out codes "E" and "N". The first
        /// filter has an empty joining word and the second joins with "and", so the server receives
        /// Code ne 'E' and Code ne 'N'.
        /// </summary>
        public async Task<List<AccountType>> GetAccountTypes()
        {
            var endPoint = new EndpointBuilder("/services/calvetro.entity.rest.svc/AccountType")
            {
                OrderBy = "Description",
                Filters = new List<IFilter>() { new StringFilter(String.Empty, "ne", "Code", "E"), new StringFilter("and", "ne", "Code", "N") }
            };

            var result = await _synergyDataSource.GetListAsync<AccountTypeData>(endPoint.Build(), this.CancellationTokenSource.Token);
            return this.ConvertToAccountTypeListFromData(result);
        }

        /// <summary>
        /// Copies code, description and term id of each item and keeps the server's order.
        /// </summary>
        private List<AccountType> ConvertToAccountTypeListFromData(List<AccountTypeData> result)
        {
            var listAccountType = new List<AccountType>();

            foreach (var item in result)
            {
                var accountType = new AccountType
                {
                    Code = item.Code,
                    Description = item.Description,
                    TermId = item.TermId
                };
                listAccountType.Add(accountType);
            }

            return listAccountType;
        }

        /// <summary>
        /// Searches countries with two requests. The first matches codes that start with the term
        /// and is ordered by code. The second matches descriptions that contain the term and is
        /// ordered by description. A country from the second list is appended only when its code is
        /// not in the first. For example, a country whose code starts with the term and whose
        /// description also contains it appears once, in the code-ordered first part, and
        /// description-only matches follow it.
        /// </summary>
        public async Task<List<Country>> SearchCountries(string searchTerm)
        {
            // Doubling single quotes keeps the term inside the quoted string literal of the filter
            // expression, so "Côte d'Ivoire" is sent as "Côte d''Ivoire".
            var escapedTerm = searchTerm?.Replace("'", "''");

            var endPoint = new EndpointBuilder("/services/calvetro.entity.rest.svc/Country")
            {
                OrderBy = "Code",
                Filters = new List<IFilter>() { new BoolFilter($"startswith(Code, '{escapedTerm}')", true) }
            };

            var result = await _synergyDataSource.GetListAsync<CountryData>(endPoint.Build(), this.CancellationTokenSource.Token);

            endPoint = new EndpointBuilder("/services/calvetro.entity.rest.svc/Country")
            {
                OrderBy = "Description",
                Filters = new List<IFilter>() { new BoolFilter($"substringof('{escapedTerm}', Description)", true) }
            };

            foreach (var item in await _synergyDataSource.GetListAsync<CountryData>(endPoint.Build(), this.CancellationTokenSource.Token))
            {
                // Duplicates are found by exact code equality, so the combined list holds each
                // country code at most once.
                if (!result.Any(x => x.Code.Equals(item.Code)))
                    result.Add(item);
            }

            return this.ConvertToCountryListFromData(result);
        }

        /// <summary>
        /// Returns the states of one country, filtered on CountryCode, in server order.
        /// </summary>
        public async Task<List<CountryState>> GetCountryStates(string countryCode)
        {
            var endPoint = new EndpointBuilder("/services/calvetro.entity.rest.svc/AddressStates")
            {
                Filters = new List<IFilter>() { new StringFilter("CountryCode", countryCode) }
            };

            var result = await _synergyDataSource.GetListAsync<CountryStateData>(endPoint.Build(), this.CancellationTokenSource.Token);
            return this.ConvertToCountryStateListFromData(result);
        }

        /// <summary>
        /// Like GetCountryStates, plus a "Search" field filter joined with "and" to narrow the
        /// states by the search term.
        /// </summary>
        public async Task<List<CountryState>> SearchCountryStates(string countryCode, string searchTerm)
        {
            var endPoint = new EndpointBuilder("/services/calvetro.entity.rest.svc/AddressStates")
            {
                Filters = new List<IFilter>() { new StringFilter("CountryCode", countryCode), new StringFilter("and", "Search", searchTerm) }
            };

            var result = await _synergyDataSource.GetListAsync<CountryStateData>(endPoint.Build(), this.CancellationTokenSource.Token);
            return this.ConvertToCountryStateListFromData(result);
        }

        /// <summary>
        /// On version 268 and later, asks the server to open a new account of the given type. The
        /// reply carries the header, fields, actions, addresses and monitors, and is mapped by
        /// ConvertToAccountFromData. Older servers get an empty Account and no request is made.
        /// </summary>
        public async Task<Account.Accounts.Account> OpenNew(string accountType)
        {
            if (this._applicationInfo.ServerInfo.ServerVersion >= CalvetroSynergyVersion.CALVETRO_SYNERGY_VERSION_268)
            {
                var request = "{\"InputMessage\":{\"AccountType\":\"" + accountType + "\"}}";
                var result = await _synergyDataSource.AccountPostAsync<AccountFlowData>("OpenNew", request, this.CancellationTokenSource.Token);
                return this.ConvertToAccountFromData(result);
            }
            else
            {
                return new Account.Accounts.Account();
            }

        }

        /// <summary>
        /// Loads one account. On version 268 and later, the "RetrieveAll" message returns the full
        /// field-driven account. Older servers read the entity endpoint filtered by ID and get the
        /// fixed property set from AccountFromData.
        /// </summary>
        public async Task<Account.Accounts.Account> GetAccount(Guid id)
        {
            if (this._applicationInfo.ServerInfo.ServerVersion >= CalvetroSynergyVersion.CALVETRO_SYNERGY_VERSION_268)
            {
                // Doubled braces are literal braces in an interpolated string, so the body reads
                // {"InputMessage":{"AccountID":"…"}} with the Guid in its default hyphenated form.
                var request = $"{{\"InputMessage\":{{\"AccountID\":\"{id}\"}}}}";
                var result = await _synergyDataSource.AccountPostAsync<AccountFlowData>("RetrieveAll", request, this.CancellationTokenSource.Token);
                return this.ConvertToAccountFromData(result);
            }
            else
            {
                var endPoint = new EndpointBuilder(this.GetEntityName())
                {
                    Filters = new List<IFilter>() { new GuidFilter("ID", id) }
                };

                var result = await _synergyDataSource.GetEntityAsync<AccountData>(endPoint.Build(), this.CancellationTokenSource.Token);
                return AccountFromData(result);
            }
        }

        /// <summary>
        /// Runs a named server action on an account. UploadRemarks and SaveAccount both use "Save".
        /// A null accountId means the action targets an account that does not exist yet. The posted
        /// body is the Json.NET serialization of AccountPost. A null reply gives null, and any
        /// other reply becomes a full Account.
        /// </summary>
        public async Task<Account.Accounts.Account> DoAction(Guid? accountId, string accountType, string name, IEnumerable<IAccountProperty> properties, List<Address> addresses)
        {
            var post = new AccountPost(name, accountId, accountType, properties, addresses);
            var postAsString = JsonConvert.SerializeObject(post);
            var result = await _synergyDataSource.AccountPostAsync<AccountFlowData>("Action", postAsString, this.CancellationTokenSource.Token);
            if (result != null)
            {
                return this.ConvertToAccountFromData(result);
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Builds the field-driven property list in two passes. The first pass converts every
        /// field. The second links each browseable property to its leading fields. Two passes are
        /// needed because a leading field may come later in the field list than the property that
        /// depends on it. Nothing is set when the header is missing.
        /// </summary>
        private static void FillPropertiesData(AccountFlowData accountData, Account.Accounts.Account account)
        {
            if (accountData.AccountHeader != null)
            {
                var properties = new List<IAccountProperty>();
                // Any existing property list on the account is replaced, not extended.
                account.Properties = new List<IAccountProperty>();
                foreach (var item in accountData.Fields.results)
                {
                    var p = GetPropertyFromData(item);
                    properties.Add(p);
                }

                foreach (var property in properties)
                {
                    if (property.IsBrowseable)
                    {
                        if (property.LeadingFields?.Count > 0)
                        {
                            foreach (var leadingField in property.LeadingFields)
                            {
                                var founds = properties.Where(x => x.Name.Equals(leadingField, StringComparison.OrdinalIgnoreCase)).ToList();
                                // A leading field is linked only when exactly one property has
                                // that name, compared case-insensitively. Zero matches or several
                                // matches leave it unlinked. For example, a browseable "State"
                                // property with leading field "Country" and one property named
                                // "country" puts Country in State.DependencyParents and State in
                                // Country.DependencyChildren.
                                if (founds.Count() == 1)
                                {
                                    var found = founds[0];
                                    property.DependencyParents.Add(found);
                                    found.DependencyChildren.Add(property);
                                }
                            }
                        }
                    }

                    // Properties are added in field order, whether or not they are browseable.
                    account.Properties.Add(property);
                }
            }
        }

        /// <summary>
        /// Turns a browse reply into columns and rows, choosing three roles among the columns: the
        /// value, the display value and the display description. Each role is taken from the
        /// property's result columns when enough are given, and otherwise is guessed from the
        /// column flags. A null reply gives an empty result whose SessionId keeps its default.
        /// </summary>
        private GenericBrowserResult ConvertToBrowserResultFromData(IEntityProperty prop, BrowserResultData data)
        {
            GenericBrowserResult ret = new GenericBrowserResult();

            if (data != null)
            {
                var valueColumnLocal = string.Empty;

                var localBrowserColumnInfoData = data.ColumnInfo;
                var localBrowserRowData = data.Rows;

                var valueColumn = string.Empty;
                var displayValueColumn = string.Empty;

                ret.SessionId = data.SessionID;

                // The result columns come from GetPropertyFromData, which always sets a list,
                // possibly empty.
                var resultColumns = prop.ResultColumns;

                // With at least one result column, the first one is both the value and the display
                // column.
                if (resultColumns.Count >= 1)
                {
                    valueColumn = resultColumns[0];
                    displayValueColumn = resultColumns[0];
                }
                else
                {
                    // With no result columns, the value column is the first visible column whose
                    // base name equals the property name, ignoring case. If there is none, it is
                    // the first visible and searchable column. The display column then follows the
                    // value column.
                    valueColumn = data.ColumnInfo.results.FirstOrDefault(c => c.IsVisible && c.BaseName.ToLowerInvariant().Equals(prop.Name.ToLowerInvariant()))?.BaseName;
                    if (string.IsNullOrEmpty(valueColumn))
                    {
                        valueColumn = data.ColumnInfo.results.FirstOrDefault(c => c.IsVisible && c.IsSearchable)?.BaseName;
                    }

                    displayValueColumn = valueColumn;
                }

                // A second result column names the description column.
                if (resultColumns.Count > 1)
                {
                    valueColumnLocal = resultColumns[1];
                }
                else
                {
                    // Without a second result column, the description is the first visible column
                    // whose name contains "description". If there is none, it is the first
                    // visible, searchable column that is not the display column.
                    valueColumnLocal = data.ColumnInfo.results.FirstOrDefault(c => c.IsVisible && c.BaseName.ToLowerInvariant().Contains("description"))?.BaseName;
                    if (string.IsNullOrEmpty(valueColumnLocal))
                    {
                        valueColumnLocal = data.ColumnInfo.results.FirstOrDefault(c => c.BaseName != displayValueColumn && c.IsVisible && c.IsSearchable)?.BaseName;
                    }
                }

                // With three or more result columns the roles shift: the second is the display
                // column and the third is the description. For example,
                // ["ID","Code","Description"] gives value ID, display Code and description
                // Description, while ["Code","Description"] gives value and display Code and
                // description Description.
                if (resultColumns.Count > 2)
                {
                    displayValueColumn = resultColumns[1];
                    valueColumnLocal = resultColumns[2];
                }

                // A role whose column is never found keeps its flag false, and that field is then
                // left unset on every row. The indexes start at 0 but are read only when their
                // flag is set.
                var valueRead = false;
                var valueColIndex = 0;
                var displayColRead = false;
                var displayColIndex = 0;
                var valueColLocalIndex = 0;
                var valueColLocalRead = false;

                if (localBrowserColumnInfoData?.results != null)
                {
                    foreach (var columnData in localBrowserColumnInfoData.results)
                    {
                        var column = new BrowserColumn();

                        var baseName = columnData.BaseName;

                        if (baseName.Equals(valueColumn, StringComparison.OrdinalIgnoreCase))
                        {
                            // The position in the column list is also the position of that
                            // column's value in each row's split value array.
                            valueColIndex = localBrowserColumnInfoData.results.IndexOf(columnData);
                            valueRead = true;
                        }

                        // Display and description also match qualified names ending in "." plus
                        // the column name, such as "Account.Code" for "Code". The value column
                        // matches calvetro names only. When several columns match, the last one wins.
                        if (baseName.Equals(displayValueColumn, StringComparison.OrdinalIgnoreCase) || baseName.ToLowerInvariant().Contains("." + displayValueColumn?.ToLowerInvariant()))
                        {
                            displayColIndex = localBrowserColumnInfoData.results.IndexOf(columnData);
                            displayColRead = true;
                        }

                        if (baseName.Equals(valueColumnLocal, StringComparison.OrdinalIgnoreCase) || baseName.ToLowerInvariant().Contains("." + valueColumnLocal?.ToLowerInvariant()))
                        {
                            valueColLocalIndex = localBrowserColumnInfoData.results.IndexOf(columnData);
                            valueColLocalRead = true;
                        }

                        column.BaseName = columnData.BaseName;
                        column.DataType = columnData.DataType;
                        column.Name = columnData.Name;
                        column.SelectionValues = columnData.SelectionValues;
                        column.IsQuickSearch = columnData.IsQuickSearch;
                        column.IsSearchable = columnData.IsSearchable;
                        column.IsVisible = columnData.IsVisible;

                        // Every column is copied to ColumnInfo, whatever role it has.
                        ret.ColumnInfo.Add(column);
                    }

                    foreach (var rowsData in localBrowserRowData.results)
                    {
                        var row = new BrowserRow();
                        var values = rowsData.Values;
                        // A row's values arrive as one string. Two characters are dropped from
                        // each end, and the rest is split on the escaped quote-comma-quote
                        // separator. For example, the text \"ABC\",\"Acme\" loses \" at both ends,
                        // leaving ABC\",\"Acme, which splits into ABC and Acme. Values are not
                        // unescaped further.
                        var valueField = values.Substring(2, values.Length - 4).Split(new[] { "\\\",\\\"" }, StringSplitOptions.None);
                        if (valueRead)
                        {
                            row.Value = valueField[valueColIndex];
                        }

                        if (displayColRead)
                        {
                            row.DisplayValue = valueField[displayColIndex];
                        }

                        if (valueColLocalRead)
                        {
                            row.DisplayDescription = valueField[valueColLocalIndex];
                        }

                        ret.Records.Add(row);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds one typed property from a field description. Its data type name picks the value
        /// type and how the raw value is parsed. Metadata, result columns and selection values are
        /// then copied. A null item, or a type name DataTypeFromString does not know, gives null.
        /// </summary>
        private static IAccountProperty GetPropertyFromData(AccountPropertyData item)
        {
            if (item == null)
            {
                return null;
            }

            IAccountProperty p = null;

            var dataType = DataTypeFromString(item.DataType);
            switch (dataType)
            {
                // DataTypeFromString returns the default value for an unknown name. Matching that
                // value here leaves p null, so the method returns null without copying metadata.
                case default(DataType):
                    {
                        break;
                    }

                case DataType.Int:
                    {
                        p = new AccountProperty<int?>();
                        if (item.Value != null)
                        {
                            int intValue;
                            // Text that is not an integer is stored as null instead of raising an
                            // error.
                            if (int.TryParse(item.Value.ToString(), out intValue))
                            {
                                ((AccountProperty<int?>)p).SetInitialValue(intValue);
                            }
                            else
                            {
                                ((AccountProperty<int?>)p).SetInitialValue(null);
                            }
                        }
                        else
                        {
                            ((AccountProperty<int?>)p).SetInitialValue(null);
                        }

                        break;
                    }

                case DataType.String:
                    {
                        p = new AccountProperty<string>();
                        // A null string value becomes an empty string, so string properties built
                        // here never start out null.
                        if (item.Value != null)
                        {
                            ((AccountProperty<string>)p).SetInitialValue(item.Value.ToString());
                        }
                        else
                        {
                            ((AccountProperty<string>)p).SetInitialValue(string.Empty);
                        }

                        break;
                    }

                case DataType.Double:
                    {
                        p = new AccountProperty<double?>();
                        if (item.Value != null)
                        {
                            double doubleValue;
                            // Parsing uses "." as the decimal separator whatever the device
                            // culture. NumberStyles.Any also accepts the default "," group
                            // separator, so "1,234.5" reads as 1234.5.
                            var numberInfo = new NumberFormatInfo { NumberDecimalSeparator = "." };
                            if (double.TryParse(item.Value.ToString(), NumberStyles.Any, numberInfo, out doubleValue))
                            {
                                ((AccountProperty<double?>)p).SetInitialValue(doubleValue);
                            }
                            else
                            {
                                ((AccountProperty<double?>)p).SetInitialValue(null);
                            }
                        }
                        else
                        {
                            ((AccountProperty<double?>)p).SetInitialValue(null);
                        }

                        break;
                    }

                case DataType.Bool:
                    {
                        p = new AccountProperty<bool>();
                        ((AccountProperty<bool>)p).SetInitialValue(item.Value != null && !string.IsNullOrEmpty(item.Value.ToString()) && (item.Value.ToString().Equals("1") || item.Value.ToString().Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase)));
                        break;
                    }

                case DataType.Date:
                    {
                        p = new AccountProperty<DateTime?>();
                        // A missing or empty date leaves the property without an initial value.
                        if (item.Value == null || string.IsNullOrEmpty(item.Value.ToString()))
                        {
                            // ignore!
                        }
                        else
                        {
                            var dateTimeValue = ReadDate(item);
                            if (dateTimeValue.HasValue)
                            {
                                ((AccountProperty<DateTime?>)p).SetInitialValue(dateTimeValue);
                            }
                        }

                        break;
                    }

                case DataType.Time:
                    {
                        p = new AccountProperty<DateTime?>();
                        ((AccountProperty<DateTime?>)p).SetInitialValue(item.Value != null && !string.IsNullOrEmpty(item.Value.ToString()) ? DateTime.Parse(item.Value.ToString()) : (DateTime?)null);
                        break;
                    }

                case DataType.Guid:
                    {
                        p = new AccountProperty<Guid?>();
                        ((AccountProperty<Guid?>)p).SetInitialValue(item.Value != null && !string.IsNullOrEmpty(item.Value.ToString()) ? new Guid(item.Value.ToString()) : (Guid?)null);
                        break;
                    }

                default:
                    {
                        // Reached only for a DataType value that has no case above.
                        throw new ArgumentOutOfRangeException();
                    }
            }

            if (p != null)
            {
                p.Name = item.Name;
                p.Caption = item.Caption;
                p.DataType = dataType;
                p.DataTypeString = item.DataType;
                p.Entity = item.Entity;
                p.BrowserID = item.BrowserID;
                p.IsMandatory = item.IsMandatory;
                p.HasNoRights = item.IsNoRights;
                p.IsReadOnly = item.IsReadOnly;
                // Splits ResultCol on commas. When ResultCol holds more than whitespace, the next
                // step replaces this list with one split that also trims spaces around the commas,
                // so "ID, Code ,Description" becomes ["ID","Code","Description"].
                p.ResultColumns = string.IsNullOrEmpty(item.ResultCol) ? new List<string>() : new List<string>(item.ResultCol.Split(','));
                p.IsBrowseable = item.IsBrowseable;

                if (p.IsBrowseable)
                {
                    (p as EntityProperty).SetInitialBrowserValue(item.DisplayValue, item.DisplayDescription);
                }

                if (!string.IsNullOrWhiteSpace(item.ResultCol))
                {
                    p.ResultColumns = Regex.Split(item.ResultCol, @"\s*,\s*").ToList();
                }

                if (!string.IsNullOrWhiteSpace(item.SelectionValues))
                {
                    // Selection values are separated by ";" and their fields by ",", with
                    // surrounding whitespace dropped. The first field is always the stored value.
                    // "A" alone gives value A and no description. "A, Active" gives description
                    // "Active". A blank second field falls back to the value as description.
                    foreach (var selval in Regex.Split(item.SelectionValues, @"\s*;\s*").ToList())
                    {
                        var sel = new SelectionValue();

                        var parts = Regex.Split(selval, @"\s*,\s*").ToList();

                        sel.Value = parts[0];

                        if (parts.Count == 2)
                        {
                            var descStr = $"{(parts.Count > 1 ? parts[1] : "")} {(parts.Count > 3 ? parts[3] : "")}";

                            sel.Description = string.IsNullOrWhiteSpace(descStr) ? sel.Value : descStr.Trim();
                        }

                        // With three or more fields, an integer second field is read as the term
                        // id, followed by the description: "A,100,Active" gives TermId "100" and
                        // Description "Active". Otherwise the order is swapped: "A,Active,100"
                        // gives Description "Active" and TermId "100". A blank description again
                        // falls back to the value.
                        if (parts.Count > 2)
                        {
                            if (int.TryParse(parts[1], out var val))
                            {
                                sel.Description = string.IsNullOrWhiteSpace(parts[2]) ? sel.Value : parts[2].Trim();
                                sel.TermId = parts[1];
                            }
                            else
                            {
                                sel.Description = string.IsNullOrWhiteSpace(parts[1]) ? sel.Value : parts[1].Trim();
                                sel.TermId = parts[2];
                            }
                        }

                        p.SelectionValues.Add(sel);
                    }
                }
            }

            return p;
        }

        /// <summary>
        /// Maps type names case-insensitively, with "DateTime" mapping to Date. Null and any other
        /// name give default(DataType), which GetPropertyFromData treats as unknown.
        /// </summary>
        private static DataType DataTypeFromString(string type)
        {
            if ("Int32".Equals(type, StringComparison.OrdinalIgnoreCase))
            {
                return DataType.Int;
            }

            if ("String".Equals(type, StringComparison.OrdinalIgnoreCase))
            {
                return DataType.String;
            }

            if ("Boolean".Equals(type, StringComparison.OrdinalIgnoreCase))
            {
                return DataType.Bool;
            }

            if ("Double".Equals(type, StringComparison.OrdinalIgnoreCase))
            {
                return DataType.Double;
            }

            if ("DateTime".Equals(type, StringComparison.OrdinalIgnoreCase))
            {
                return DataType.Date;
            }

            if ("Time".Equals(type, StringComparison.OrdinalIgnoreCase))
            {
                return DataType.Time;
            }

            if ("Guid".Equals(type, StringComparison.OrdinalIgnoreCase))
            {
                return DataType.Guid;
            }

            return default(DataType);
        }

        /// <summary>
        /// The caller has already checked that Value is not null or empty. It tries a
        /// culture-dependent parse first, then the exact invariant pattern yyyy-MM-ddTHH:mm:s,
        /// whose single "s" also accepts one-digit seconds. If both fail it returns null, and the
        /// date property then stays unset.
        /// </summary>
        private static DateTime? ReadDate(AccountPropertyData item)
        {
            if (DateTime.TryParse(item.Value.ToString(), out var result))
            {
                return result;
            }

            if (DateTime.TryParseExact(item.Value.ToString(), "yyyy-MM-ddTHH:mm:s", CultureInfo.InvariantCulture, DateTimeStyles.None, out var calvetroResult))
            {
                return calvetroResult;
            }

            return null;
        }

        /// <summary>
        /// Builds the full field-driven account from a flow reply. A null reply gives null. The
        /// header, Actions, Addresses and Monitors are all read directly, so the reply must carry
        /// each of them. Actions and addresses keep server order.
        /// </summary>
        private Account.Accounts.Account ConvertToAccountFromData(AccountFlowData result)
        {
            if (result == null)
            {
                return null;
            }

            var account = new Account.Accounts.Account
            {
                Id = result.AccountHeader.AccountID,
                Status = result.AccountHeader.Status,
                AccountTypeCode = result.AccountHeader.AccountType,
                AccountTypeDescription = result.AccountHeader.AccountTypeDescription,
                StatusDescription = result.AccountHeader.StatusDescription,
                Actions = new List<AccountAction>(),
                Addresses = new List<Address>()
            };

            // Properties are filled before the addresses. The address fields do not join the
            // property list or its dependency links.
            FillPropertiesData(result, account);

            foreach (var action in result.Actions.results)
            {
                account.Actions.Add(new AccountAction { Caption = action.Caption, Name = action.Name });
            }

            foreach (var address in result.Addresses.results)
            {
                // Each address field is converted like any other property and cast to a string
                // property. A missing field stays null, and a field with another data type fails
                // the cast.
                var tAddress = new Address
                {
                    KeepSame = address.KeepSame,
                    Type = address.Type,
                    CityField = (AccountProperty<string>)GetPropertyFromData(address.CityField),
                    Line1Field = (AccountProperty<string>)GetPropertyFromData(address.Line1Field),
                    Line2Field = (AccountProperty<string>)GetPropertyFromData(address.Line2Field),
                    Line3Field = (AccountProperty<string>)GetPropertyFromData(address.Line3Field),
                    PostalCodeField = (AccountProperty<string>)GetPropertyFromData(address.PostalCodeField),
                    CountryField = (AccountProperty<string>)GetPropertyFromData(address.CountryField),
                    CountyField = (AccountProperty<string>)GetPropertyFromData(address.CountyField),
                    StateField = (AccountProperty<string>)GetPropertyFromData(address.StateField)
                };
                account.Addresses.Add(tAddress);

                // The "MAIL" address, matched in any case, feeds the account's main-address
                // summary fields, with country and state descriptions taken from their browser
                // display text. If several addresses are MAIL, the last one wins. SaveAccount
                // copies these summary fields back into the MAIL address before saving.
                if ("MAIL".Equals(address.Type, StringComparison.OrdinalIgnoreCase))
                {
                    account.MainAddressCity = tAddress.CityField?.Value;
                    account.MainAddressCountryCode = tAddress.CountryField?.Value;
                    account.MainAddressCountryDescription = tAddress.CountryField?.BrowserDisplayDescription;
                    account.MainAddressStateCode = tAddress.StateField?.Value;
                    account.MainAddressStateDescription = tAddress.StateField?.BrowserDisplayDescription;
                    account.MainAddressZipCode = tAddress.PostalCodeField?.Value;
                    account.MainAddressStreet = tAddress.Line1Field?.Value;
                }
            }

            foreach (var monitor in result.Monitors.results)
            {
                // Monitors is not created in the initializer above, so this step relies on the
                // Account instance already holding a list.
                account.Monitors.Add(new Monitor { IsVisible = monitor.IsVisible, Name = monitor.Name });
            }

            return account;
        }

        /// <summary>
        /// Lists the external references of any entity by its type name and id, with the id sent as
        /// text.
        /// </summary>
        public async Task<List<Models.Accounts.ExternalReference>> GetExternalReferences(string entityType, Guid id)
        {
            var endPoint = new EndpointBuilder("/services/calvetro.entity.rest.svc/ExternalReferenceList")
            {
                Filters = new List<IFilter>() { new StringFilter("Entity", entityType), new StringFilter("and", "EntityID", id.ToString()) }
            };

            var result = await _synergyDataSource.GetListAsync<ExternalReferenceData>(endPoint.Build(), this.CancellationTokenSource.Token);
            return ExternalReferenceListFromData(result);
        }

        /// <summary>
        /// Saves an account by one of three paths chosen by server version. Servers at or below
        /// version 256_4 are refused before any request is built. Below 262, the summary fields are
        /// posted as data without an account code. From 268 on, the field-driven "Save" action is
        /// used. In between, the summary fields are posted as AccountData. The two posting paths
        /// map the reply back through AccountFromData.
        /// </summary>
        public async Task<Account.Accounts.Account> SaveAccount(Account.Accounts.Account account, bool isNew)
        {
            if (!this.CanEditAccounts())
            {
                throw new CalvetroException("Not supported on this version of Calvetro Synergy");
            }

            // The entity endpoint name itself depends on the server version; see GetEntityName.
            var endpoint = new EndpointBuilder(this.GetEntityName());

            var data = this.AccountDataFromAccount(account);

            BaseAccountData result;
            if (this._applicationInfo.ServerInfo.ServerVersion < CalvetroSynergyVersion.CALVETRO_SYNERGY_VERSION_262)
            {
                result = await _synergyDataSource.PostAsync<AccountWithoutCodeData>(endpoint.Build(), JsonConvert.SerializeObject(data), this.CancellationTokenSource.Token);
            }
            else if (this._applicationInfo.ServerInfo.ServerVersion >= CalvetroSynergyVersion.CALVETRO_SYNERGY_VERSION_268)
            {
                Guid? accountId = null;
                // A new account is sent with a null id so the action creates it instead of
                // updating one.
                if (!isNew)
                {
                    accountId = account.Id;
                }

                var mailAddress = account.Addresses.FirstOrDefault(a => a.Type.Equals("MAIL", StringComparison.OrdinalIgnoreCase));
                if (mailAddress != null)
                {
                    mailAddress.CityField.Value = account.MainAddressCity;
                    mailAddress.CountryField.Value = account.MainAddressCountryCode;
                    if (mailAddress.StateField != null)
                    {
                        mailAddress.StateField.Value = account.MainAddressStateCode;
                    }

                    mailAddress.PostalCodeField.Value = account.MainAddressZipCode;
                    mailAddress.Line1Field.Value = account.MainAddressStreet;
                }

                return await DoAction(accountId, account.AccountTypeCode, "Save", account.Properties, account.Addresses);
            }
            else
            {
                result = await _synergyDataSource.PostAsync<AccountData>(endpoint.Build(), JsonConvert.SerializeObject(data), this.CancellationTokenSource.Token);
            }

            return AccountFromData(result);
        }

        public bool CanEditAccounts()
        {
            // Editing needs a server strictly above version 256_4. SaveAccount checks this first.
            return this._applicationInfo.ServerInfo.ServerVersion > CalvetroSynergyVersion.CALVETRO_SYNERGY_VERSION_256_4;
        }

        /// <summary>
        /// Posts a usage log entry saying that the account with this id was opened. The method
        /// returns void, so callers get no task to await.
        /// </summary>
        public async void RegisterAccountOpened(string id)
        {
            string postData = "{ \"InputMessage\": { \"Entity\":\"Account\", \"Value\":\"" + id + "\"} }";
            await _synergyDataSource.SendBacoAppLogAsync(postData);
        }

        /// <summary>
        /// First page of an account search: any stored skip token is ignored and then replaced.
        /// </summary>
        public async Task<List<AccountListItem>> SearchAccounts(string query, bool isMy, bool activeOnly = false)
        {
            return await this.SearchAccounts(query, false, isMy, activeOnly);
        }

        /// <summary>
        /// Next page of the last paged query. It returns an empty list when no continuation token
        /// is stored.
        /// </summary>
        public async Task<List<AccountListItem>> SearchNextAccounts(string query, bool isMy, bool activeOnly = false)
        {
            return await this.SearchAccounts(query, true, isMy, activeOnly);
        }

        /// <summary>
        /// Pages through recently used accounts, 20 at a time. A "next" call without a stored token
        /// returns an empty list without a request. After each request the shared token is replaced
        /// by the source's new token.
        /// </summary>
        public async Task<List<AccountListItem>> GetRecentAccounts(bool isNext, bool activeOnly)
        {
            var endPoint = new EndpointBuilder("/services/calvetro.entity.rest.svc/RecentAccountList")
            {
                Top = 20,
            };

            if (isNext)
            {
                if (string.IsNullOrEmpty(this._skipToken))
                {
                    return new List<AccountListItem>();
                }
                endPoint.SkipToken = this._skipToken;
            }

            var result = await _synergyDataSource.GetListAsync<AccountListItemData>(endPoint.Build(), this.CancellationTokenSource.Token);
            this._skipToken = this._synergyDataSource.SkipToken;
            return HandleAccountListResult(result);
        }

        public async Task<List<AccountListItem>> GetProjectAccounts(string projectNumber, bool isNext)
        {
            // The project number is URL-encoded before it goes into the filter value, so
            // characters such as spaces or "&" do not break the query string.
            var endPoint = new EndpointBuilder("/services/calvetro.entity.rest.svc/ProjectAccount")
            {
                Top = 20,
                Filters = new List<IFilter>() { new StringFilter("ProjectNumber", HttpUtility.UrlEncode(projectNumber)) }
            };

            if (isNext)
            {
                if (string.IsNullOrEmpty(this._skipToken))
                {
                    return new List<AccountListItem>();
                }
                endPoint.SkipToken = this._skipToken;
            }

            var result = await _synergyDataSource.GetListAsync<ProjectAccountListItemData>(endPoint.Build(), this.CancellationTokenSource.Token);
            // Shares the same skip token as the account searches, so a following "next" call
            // continues this project list.
            this._skipToken = this._synergyDataSource.SkipToken;
            return HandleProjectListResult(result);
        }

        /// <summary>
        /// A null result gives an empty list, and each item keeps server order.
        /// </summary>
        private static List<AccountListItem> HandleProjectListResult(List<ProjectAccountListItemData> result)
        {
            var listAccounts = new List<AccountListItem>();

            if (result != null)
            {
                foreach (var data in result)
                {
                    var account = ProjectListItemFromData(data);
                    listAccounts.Add(account);
                }
            }

            return listAccounts;
        }

        /// <summary>
        /// Project rows carry only name, contact, mailing city and id. The other list-item fields
        /// stay unset.
        /// </summary>
        private static AccountListItem ProjectListItemFromData(ProjectAccountListItemData data)
        {
            return new AccountListItem
            {
                AccountName = data.AccountName,
                ContactFullName = data.ContactFullName,
                City = data.MailingCity,
                Id = data.AccountID,
            };
        }

        public Task<List<AccountListItem>> GetRecentAccounts()
        {
            return this.GetRecentAccounts(false, false);
        }

        public Task<List<AccountListItem>> GetNextRecentAccounts()
        {
            return this.GetRecentAccounts(true, false);
        }

        /// <summary>
        /// Lists the accounts and contacts linked to one person, filtered by PersonID.
        /// </summary>
        public async Task<List<PersonLink>> GetPersonLinks(Guid personId)
        {
            var endPoint = new EndpointBuilder("/services/calvetro.entity.rest.svc/PersonLinksList")
            {
                Filters = new List<IFilter>() { new GuidFilter("PersonID", personId) }
            };

            var result = await _synergyDataSource.GetListAsync<PersonLinkData>(endPoint.Build(), this.CancellationTokenSource.Token);
            return this.ConvertToPersonLinkListFromData(result);
        }

        /// <summary>
        /// Builds the flat save body for the older save paths. Below version 262 it uses the data
        /// class without an account code, otherwise AccountData. A null account gives null. Only
        /// the summary fields are copied; the property list and addresses are not.
        /// </summary>
        private BaseAccountData AccountDataFromAccount(Account.Accounts.Account account)
        {
            if (account != null)
            {
                BaseAccountData data;
                if (this._applicationInfo.ServerInfo.ServerVersion < CalvetroSynergyVersion.CALVETRO_SYNERGY_VERSION_262)
                {
                    data = new AccountWithoutCodeData();
                }
                else
                {
                    data = new AccountData();
                }

                data.ID = account.Id;
                data.AccountName = account.Name;
                data.CustomerType = account.AccountTypeCode;
                data.CustomerStatus = account.Status;
                data.MailingAddress1 = account.MainAddressStreet;
                data.MailingPostcode = account.MainAddressZipCode;
                data.MailingCity = account.MainAddressCity;
                data.MailingCountry = account.MainAddressCountryCode;
                data.MailingCountryDescription = account.MainAddressCountryDescription;
                data.MailingState = account.MainAddressStateCode;
                data.MailingStateDescription = account.MainAddressStateDescription;
                data.PhoneNumber = account.PhoneNumber;
                data.WebAddress = account.WebAddress;
                data.EmailAddress = account.EmailAddress;
                data.ContactFullName = account.MainContactName;
                data.ContactFirstName = account.MainContactFirstName;
                data.ContactMiddleName = account.MainContactMiddleName;
                data.ContactLastName = account.MainContactLastName;
                data.JobDescription = account.MainContactJobDescription;
                data.ContactPhoneNumber = account.MainContactPhoneNumber;
                data.ContactMobileNo = account.MainContactMobileNumber;
                data.ContactEmail = account.MainContactEmail;
                data.ContactTitle = account.MainContactTitle;

                return data;
            }

            return null;
        }

        /// <summary>
        /// Chooses between the MobileAccount and Account entities by version. Because &amp;&amp;
        /// binds tighter than ||, the test reads: (above 252_6 and below 253) or above 253_1. So
        /// versions 253 and 253_1 themselves use Account, and versions from 253_2 on use
        /// MobileAccount.
        /// </summary>
        private string GetEntityName()
        {
            if (this._applicationInfo.ServerInfo.ServerVersion > CalvetroSynergyVersion.CALVETRO_SYNERGY_VERSION_252_6 && this._applicationInfo.ServerInfo.ServerVersion < CalvetroSynergyVersion.CALVETRO_SYNERGY_VERSION_253 || this._applicationInfo.ServerInfo.ServerVersion > CalvetroSynergyVersion.CALVETRO_SYNERGY_VERSION_253_1)
            {
                return "/services/calvetro.entity.rest.svc/MobileAccount";
            }
            else
            {
                return "/services/calvetro.entity.rest.svc/Account";
            }
        }

        /// <summary>
        /// Builds a paged account search: 20 rows ordered by account name, a fixed column
        /// selection, type "E" excluded and EnableMainSocial required. Later steps add optional
        /// filters for active accounts, the name query and the current account manager. The result
        /// is then fetched and the shared skip token refreshed.
        /// </summary>
        private async Task<List<AccountListItem>> SearchAccounts(string query, bool isNext, bool isMy, bool activeOnly)
        {
            var endPoint = new EndpointBuilder(this.GetEntityName())
            {
                Top = 20,
                OrderBy = "AccountName",
                Select = new List<string>() { "ID", "AccountName", "CustomerType", "CustomerTypeDescription", "MainSocialType", "MainSocialLink", "ContactFullName", "PersonID", "MailingCity" },
                Filters = new List<IFilter>() { new StringFilter("", "ne", "CustomerType", "E"), new BoolFilter("and", "EnableMainSocial", true) }
            };

            // Active-only searches also exclude blocked accounts and status "E", but only on
            // version 254_3 or later. Older servers ignore the flag.
            if (activeOnly && this._applicationInfo.ServerInfo.ServerVersion >= CalvetroSynergyVersion.CALVETRO_SYNERGY_VERSION_254_3)
            {
                endPoint.Filters.Add(new BoolFilter("and", "Blocked", false));
                endPoint.Filters.Add(new StringFilter("and", "ne", "CustomerStatus", "E"));
            }

            // MailingStateDescription is requested only when an CalvetroApplication is running and
            // the server is above version 254.
            var app = Application.Current as CalvetroApplication;
            if (app != null)
            {
                if (this._applicationInfo.ServerInfo.ServerVersion > CalvetroSynergyVersion.CALVETRO_SYNERGY_VERSION_254)
                {
                    endPoint.Select.Add("MailingStateDescription");
                }
            }

            if (!string.IsNullOrEmpty(query))
            {
                // Quotes are doubled before URL escaping so the doubled quote survives into the
                // filter literal. For example, O'Neil becomes O''Neil and is then escaped as URL
                // data, with spaces becoming %20.
                query = Uri.EscapeDataString(query.Replace("'", "''"));
                endPoint.Filters.Add(new BoolFilter("and", $"substringof('{query}', AccountName)", true));
            }

            if (isMy)
            {
                // When the current application is not an CalvetroApplication, the account-manager
                // filter uses 0.
                var resourceId = 0;
                if (app != null)
                {
                    resourceId = _applicationInfo.UserInfo.ResourceId;
                }

                // Limits results to accounts whose manager id equals the current user's resource
                // id.
                endPoint.Filters.Add(new IntegerFilter("and", "AccountManagerID", resourceId));
            }

            if (isNext)
            {
                if (string.IsNullOrEmpty(this._skipToken))
                {
                    return new List<AccountListItem>();
                }
                // The filters above are still built on a "next" call, but the server continues
                // from the stored token.
                endPoint.SkipToken = this._skipToken;
            }

            var result = await _synergyDataSource.GetListAsync<AccountListItemData>(endPoint.Build(), this.CancellationTokenSource.Token);
            this._skipToken = this._synergyDataSource.SkipToken;
            return HandleAccountListResult(result);
        }

        /// <summary>
        /// A null result gives an empty list. Otherwise each row is converted in server order.
        /// </summary>
        private static List<AccountListItem> HandleAccountListResult(List<AccountListItemData> result)
        {
            var listAccounts = new List<AccountListItem>();

            if (result != null)
            {
                foreach (var data in result)
                {
                    var account = AccountListItemFromData(data);
                    listAccounts.Add(account);
                }
            }

            return listAccounts;
        }

        /// <summary>
        /// Copies each reference. When both a format and a link are present, it also builds a web
        /// address by putting the link in place of every "#" in the format, so the format
        /// "prefix/#" with the link "abc" gives "prefix/abc".
        /// </summary>
        private List<Models.Accounts.ExternalReference> ExternalReferenceListFromData(List<ExternalReferenceData> data)
        {
            var list = new List<Models.Accounts.ExternalReference>();
            if (data != null)
            {
                foreach (var exRefData in data)
                {
                    var exRef = new Models.Accounts.ExternalReference
                    {
                        Link = exRefData.Link,
                        SocialMediaType = exRefData.SocialMediaType,
                        SocialMediaTypeDescription = exRefData.SocialMediaTypeDescription,
                        SocialMediaTypeFormat = exRefData.SocialMediaTypeFormat
                    };

                    if (!string.IsNullOrEmpty(exRef.SocialMediaTypeFormat) && !string.IsNullOrEmpty(exRef.Link))
                    {
                        exRef.SocialMediaTypeURL = exRef.SocialMediaTypeFormat.Replace("#", exRef.Link);
                    }

                    list.Add(exRef);
                }
            }

            return list;
        }

        /// <summary>
        /// A null list gives an empty one. Only code and description are copied.
        /// </summary>
        private List<Country> ConvertToCountryListFromData(List<CountryData> data)
        {
            var retVal = new List<Country>();

            if (data != null)
            {
                foreach (var item in data)
                {
                    var country = new Country
                    {
                        Code = item.Code,
                        Description = item.Description
                    };
                    retVal.Add(country);
                }
            }

            return retVal;
        }

        /// <summary>
        /// The state's StateCode becomes the model's Code. A null list gives an empty one.
        /// </summary>
        private List<CountryState> ConvertToCountryStateListFromData(List<CountryStateData> data)
        {
            var retVal = new List<CountryState>();

            if (data != null)
            {
                foreach (var item in data)
                {
                    var countryState = new CountryState
                    {
                        Code = item.StateCode,
                        Name = item.Name
                    };
                    retVal.Add(countryState);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Builds an account from the flat entity data of older servers. It sets the summary fields
        /// and a fixed list of properties, each with a caption from Translator.Translate, which
        /// takes a key and fallback text. A null input gives null.
        /// </summary>
        private static Account.Accounts.Account AccountFromData(BaseAccountData data)
        {
            if (data != null)
            {
                var acc = new Account.Accounts.Account
                {
                    Id = data.ID,
                    Name = data.AccountName,
                    AccountTypeCode = data.CustomerType,
                    AccountTypeDescription = data.CustomerTypeDescription,
                    PhoneNumber = data.PhoneNumber,
                    MainContactName = data.ContactFullName,
                    MainContactFirstName = data.ContactFirstName,
                    MainContactMiddleName = data.ContactMiddleName,
                    MainContactLastName = data.ContactLastName,
                    MainContactEmail = data.ContactEmail,
                    MainContactJobDescription = data.JobDescription,
                    MainContactMobileNumber = data.ContactMobileNo,
                    MainContactTitle = data.ContactTitle,
                    MainContactPhoneNumber = data.ContactPhoneNumber,
                    MainAddressCountryCode = data.MailingCountry,
                    MainAddressCountryDescription = data.MailingCountryDescription,
                    MainAddressCity = data.MailingCity,
                    MainAddressStreet = data.MailingAddress1,
                    MainAddressZipCode = data.MailingPostcode,
                    MainAddressStateCode = data.MailingState,
                    MainAddressStateDescription = data.MailingStateDescription,
                    EmailAddress = data.EmailAddress,
                    PersonId = data.PersonID,
                    WebAddress = data.WebAddress,
                    Status = data.CustomerStatus,
                    MainContactId = data.ContactID
                };

                var accountData = data as AccountData;
                // Only AccountData carries an account code, so for the older data class the cast
                // gives null and AccountCode stays null. The code is trimmed here but not in the
                // AccountCode property below.
                acc.AccountCode = accountData?.AccountCode?.Trim();

                // This fixed list mirrors the summary fields so that property-based screens can
                // show accounts from older servers. The two social entries start empty.
                acc.Properties = new List<IAccountProperty>()
                {
                    new AccountProperty<string>() { Name = "AccountCode", DataType = DataType.String, Value = accountData?.AccountCode, Caption = Translator.Translate("4138", "Code") },
                    new AccountProperty<string>() { Name = "AccountName", DataType = DataType.String, Value = data.AccountName, Caption = Translator.Translate("206", "Name") },
                    new AccountProperty<Guid?>() { Name = "ContactID", DataType = DataType.Guid, Value = data.ContactID, Caption = Translator.Translate("19654", "Contact") },
                    new AccountProperty<string>() { Name = "ContactFullName", DataType = DataType.String, Value = data.ContactFullName, Caption = Translator.Translate("19654", "Contact") },
                    new AccountProperty<string>() { Name = "ContactTitle", DataType = DataType.String, Value = data.ContactTitle, Caption = Translator.Translate("1672", "Title") },
                    new AccountProperty<string>() { Name = "ContactFirstName", DataType = DataType.String, Value = data.ContactFirstName, Caption = Translator.Translate("1673", "First name") },
                    new AccountProperty<string>() { Name = "ContactMiddleName", DataType = DataType.String, Value = data.ContactMiddleName, Caption = Translator.Translate("30003", "Middle name") },
                    new AccountProperty<string>() { Name = "ContactLastName", DataType = DataType.String, Value = data.ContactLastName, Caption = Translator.Translate("207", "Last name") },
                    new AccountProperty<string>() { Name = "JobDescription", DataType = DataType.String, Value = data.JobDescription, Caption = Translator.Translate("2541", "Job description") },
                    new AccountProperty<string>() { Name = "ContactPhoneNumber", DataType = DataType.String, Value = data.ContactPhoneNumber, Caption = Translator.Translate("22179", "Telephone number") },
                    new AccountProperty<string>() { Name = "ContactMobileNo", DataType = DataType.String, Value = data.ContactMobileNo, Caption = Translator.Translate("25549", "Mobile") },
                    new AccountProperty<string>() { Name = "PhoneNumber", DataType = DataType.String, Value = data.PhoneNumber, Caption = Translator.Translate("22179", "Telephone number") },
                    new AccountProperty<string>() { Name = "EmailAddress", DataType = DataType.String, Value = data.EmailAddress, Caption = Translator.Translate("39343", "Email") },
                    new AccountProperty<string>() { Name = "ContactEmail", DataType = DataType.String, Value = data.ContactEmail, Caption = Translator.Translate("39343", "Email") },
                    new AccountProperty<string>() { Name = "WebAddress", DataType = DataType.String, Value = data.WebAddress, Caption = Translator.Translate("24646", "Web address") },
                    new AccountProperty<Guid?>() { Name = "PersonID", DataType = DataType.Guid, Value = data.PersonID, Caption = Translator.Translate("12", "Person") },
                    new AccountProperty<string>() { Name = "MainSocialLink", DataType = DataType.Guid, Value = "", Caption = Translator.Translate("41543", "Social") },
                    new AccountProperty<string>() { Name = "MainSocialType", DataType = DataType.Guid, Value = "", Caption = Translator.Translate("3801", "Type") },
                    new AccountProperty<bool>() { Name = "Blocked", DataType = DataType.Bool, Value = data.Blocked, Caption = Translator.Translate("1267", "Blocked") }
                };

                if (!string.IsNullOrEmpty(acc.Status))
                {
                    // An empty status leaves StatusDescription unset. Other codes are translated
                    // by GetStatusDescription.
                    acc.StatusDescription = GetStatusDescription(acc.Status);
                }

                acc.IsBlocked = data.Blocked;

                return acc;
            }

            return null;
        }

        /// <summary>
        /// The mailing city is shown when present; otherwise the visiting city is used.
        /// </summary>
        private static AccountListItem AccountListItemFromData(AccountListItemData data)
        {
            return new AccountListItem
            {
                AccountName = data.AccountName,
                CustomerTypeDescription = data.CustomerTypeDescription,
                CustomerType = data.CustomerType,
                MailingStateDescription = data.MailingStateDescription,
                MainSocialLink = data.MainSocialLink,
                MainSocialType = data.MainSocialType,
                ContactFullName = data.ContactFullName,
                City = string.IsNullOrEmpty(data.MailingCity) ? data.VisitCity : data.MailingCity,
                Id = data.ID,
                PersonId = data.PersonID
            };
        }

        /// <summary>
        /// Translates the single-letter account status codes. The comparison is case-sensitive, so
        /// lowercase or unknown codes give an empty string.
        /// </summary>
        private static string GetStatusDescription(string status)
        {
            switch (status)
            {
                case "A":
                    return Translator.Translate("2212", "Active");
                case "B":
                    return Translator.Translate("1267", "Blocked");
                case "E":
                    return Translator.Translate("29544", "Inactive");
                case "N":
                    return Translator.Translate("29", "Not validated");
                case "P":
                    return Translator.Translate("41", "Pilot");
                case "R":
                    return Translator.Translate("20344", "Reference");
                case "S":
                    return Translator.Translate("38", "Passive");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A null list gives an empty one. The link's Type and TypeDescription become the account
        /// type code and description.
        /// </summary>
        private List<PersonLink> ConvertToPersonLinkListFromData(List<PersonLinkData> data)
        {
            var retVal = new List<PersonLink>();

            if (data != null)
            {
                foreach (var item in data)
                {
                    var personlink = new PersonLink
                    {
                        AccountName = item.AccountName,
                        AccountId = item.AccountID,
                        ContactId = item.ContactID,
                        AccountTypeCode = item.Type,
                        AccountTypeDescription = item.TypeDescription,
                        ContactJobDescription = item.JobDescription,
                    };
                    retVal.Add(personlink);
                }
            }

            return retVal;
        }
    }
}
