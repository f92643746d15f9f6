/*
 * Bundles a MainCard with an IsContracts flag into one settable object, so both values travel
 * together as a single parameter. Unset, they hold the language defaults of null and false.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Models;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.Controls;
using Calvetro.FieldService.Controls.CellModels;
using Calvetro.FieldService.Controls.ViewModels;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;

namespace Calvetro.FieldService.ViewModels
{
    public class DocumentListParameter
    {
        public MainCard MainCard { get; set; }

        public bool IsContracts { get; set; }
    }
}
