/*
 * Compiled XAML supplies this list cell's layout, which sits on BaseViewCell and defines only a
 * constructor here.
 */
using System;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectableCell : BaseViewCell
    {
        public SelectableCell()
        {
            #pragma warning disable CS0618 // Type or member is obsolete
            InitializeComponent();
            #pragma warning restore CS0618 // Type or member is obsolete
        }
    }
}
