// CyveTix.App\Views\GroupedBoardView.xaml.cs

using System.Runtime.CompilerServices;

using CyveTix.App.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views
{
    /// <summary>
    ///     Represents a content view for a grouped board with one specific item grouped.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupedBoardView : ContentView
    {
    }
}
