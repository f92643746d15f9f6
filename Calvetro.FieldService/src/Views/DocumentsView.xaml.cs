/*
 * A XAML-backed content view; its constructor does nothing but build the controls declared in
 * markup.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calvetro.FieldService.Views
{
    public partial class DocumentsView : ContentView
    {
        public DocumentsView ()
        {
            InitializeComponent ();
        }
    }
}
