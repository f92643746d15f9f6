using System;
using System.Windows.Input;
using CyveTix.App.Controls;
using CyveTix.App.Views.Cells;
using Xamarin.Forms;

namespace CyveTix.App.Models
{
    /// <summary>
    /// A row of the licences screen: a library, its version and licence; a tap reports it through
    /// LicenseTapped.
    /// </summary>
    public class LicenseInfoCellModel : BaseCellModel<LicenseInfoCell>
    {
        public event EventHandler LicenseTapped;

        public LicenseInfoCellModel(string name, string version, string type, string link)
        {
            Name = name;
            Version = version;
            Type = type;
            Link = link;
            TapCommand = new Command(() => LicenseTapped?.Invoke(this, EventArgs.Empty));
        }

        public string Name { get; }

        public string Version { get; }

        public string Type { get; }

        public string Link { get; }

        public ICommand TapCommand { get; }
    }
}
