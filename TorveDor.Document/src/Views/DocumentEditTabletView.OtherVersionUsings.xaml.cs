using CyveTix.App.Base.Extensions;
using CyveTix.App.Controls.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.Base.Services.Interfaces;
using CyveTix.Base.Services.Interfaces.ServerLink;
using CyveTix.Logger;
using CyveTix.Synergy.Base.Extensions;
using CyveTix.Synergy.Base.Interfaces.Entities;
using CyveTix.Synergy.Controls.CellModels;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.Controls.DataMarkup.Interfaces;
using CyveTix.Synergy.Controls.Utils;
using CyveTix.Synergy.Controls.Validation.Controls;
using CyveTix.Synergy.Data;
using CyveTix.Synergy.EntityClasses;
using CyveTix.Synergy.Forms.Controls;
using CyveTix.Synergy.Repository;
using CyveTix.Synergy.Repository.QueryBuilder;
using TorveDor.Document.Controls.ViewModels;
using TorveDor.Document.Enums;
using TorveDor.Document.Models;
using TorveDor.Document.Utils;
using TorveDor.Document.ViewModels;
using Telerik.XamarinForms.RichTextEditor;
using Telerik.XamarinForms.RichTextEditor.Commands;
using Telerik.XamarinForms.RichTextEditor.Interactivity;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Document.Views
{
    public partial class DocumentEditTabletView : ContentView
    {
    }
}
