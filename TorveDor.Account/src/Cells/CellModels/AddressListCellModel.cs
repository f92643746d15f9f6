/*
 * Builds the display values for one account address: a label and icon chosen from the address
 * type, a multi-line text of its non-empty parts, and a command that hands the same parts,
 * comma-joined, to the navigation helper.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Account.Accounts;
using TorveDor.Account.Cells.CellViews;
using TorveDor.Account.Constants;
using Xamarin.Forms;

namespace TorveDor.Account.Cells.CellModels
{
    /// <summary>
    /// One address of an account: its kind, its lines, and a tap that opens it in the selected
    /// maps app.
    /// </summary>
    public class AddressListCellModel : BaseCellModel<AddressListCellView>
    {
        public AddressListCellModel(Address address)
        {
            Address = address;
            // Upper-casing makes the type match case-insensitive. A null type becomes empty and
            // falls through to the postal case.
            var type = address.Type?.ToUpperInvariant() ?? string.Empty;
            // Only the prefix is compared, so "Invoice" and "inv" both match. Any type that
            // matches none of the prefixes is shown as postal.
            if (type.StartsWith("INV"))
            {
                AddressLabel = Translator.TranslateToDo("Invoice address");
                Icon = SvgIconLoader.GetStream(GetType(), AccountIcons.AddressInvoice);
            }
            else if (type.StartsWith("DEL"))
            {
                AddressLabel = Translator.TranslateToDo("Delivery address");
                Icon = SvgIconLoader.GetStream(GetType(), AccountIcons.AddressDelivery);
            }
            else if (type.StartsWith("VIS"))
            {
                AddressLabel = Translator.TranslateToDo("Visit address");
                Icon = SvgIconLoader.GetStream(GetType(), AccountIcons.AddressVisit);
            }
            else
            {
                AddressLabel = Translator.TranslateToDo("Postal address");
                Icon = SvgIconLoader.GetStream(GetType(), AccountIcons.AddressPostal);
            }

            // Postal code and city share one line, e.g. code 1000 and city Oslo give "1000 Oslo".
            // When one part is missing, the line holds only the other.
            var cityLine = string.Join(" ", new[] { address.PostalCodeField?.Value, address.CityField?.Value }.Where(x => !string.IsNullOrWhiteSpace(x)));
            // The country's display description is preferred; its raw value is used when the
            // description is blank.
            var country = string.IsNullOrWhiteSpace(address.CountryField?.BrowserDisplayDescription) ? address.CountryField?.Value : address.CountryField.BrowserDisplayDescription;
            // Blank parts are dropped, so the text has no empty rows and the navigation string has
            // no doubled commas.
            var lines = new[] { address.Line1Field?.Value, address.Line2Field?.Value, address.Line3Field?.Value, cityLine, country }
                .Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            AddressLines = string.Join(Environment.NewLine, lines);

            // The lambda captures this same filtered list, so navigation uses exactly the lines
            // shown, joined with ", " instead of line breaks.
            NavigateCommand = new Command(() => Utilities.NavigateToAddress(string.Join(", ", lines)));
        }

        public Address Address { get; }
        public string AddressLabel { get; }
        public string AddressLines { get; }
        public Stream Icon { get; }
        public ICommand NavigateCommand { get; }
    }
}
