/*
 * Code-behind that hands callers its map control, switches the layout, map and list regions into
 * one named visual state together, and scrolls the list to a given cell.
 */
using CyveTix.App;
using CyveTix.App.Controls;
using TorveDor.Account.Cells;
using TorveDor.Account.Cells.CellModels;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NearbyView : ContentView, IMapsPage
    {
        public NearbyView()
        {
            InitializeComponent();
         }

        public ExtendedMap GetMap()
        {
            return TheMap;
        }

        public void GoToState(string stateName)
        {
            // Each region gets the same state name, so all three change layout as one.
            VisualStateManager.GoToState(FlexLayout, stateName);
            VisualStateManager.GoToState(MapGrid, stateName);
            VisualStateManager.GoToState(ListGrid, stateName);
        }

        public void JumpToCell(NearbyCellModel cell)
        {
            // Centres the cell with an animated scroll.
            List.ScrollTo(cell, ScrollToPosition.Center, true);
        }
    }
}
