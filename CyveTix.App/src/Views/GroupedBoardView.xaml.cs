/*
 * Code-behind for a view that hands out its collection control and animates a scroller so a chosen
 * group button comes into view.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupedBoardView : ContentView
    {
        public GroupedBoardView()
        {
            InitializeComponent();
        }

        public View PassCollectionView()
        {
            return Collection;
        }

        public async void ScrollGroupIntoView(int index)
        {
            // An index past the last button is ignored rather than scrolled to.
            if (GroupButtons.Children != null && index < GroupButtons.Children.Count)
            {
                var child = GroupButtons.Children[index];
                if (child != null)
                {
                    // The button's X within its parent layout becomes the horizontal scroll
                    // offset, so the scroller moves that button to the left edge.
                    var childX = child.X;
                    await GroupScroller.ScrollToAsync(childX, 0, true);
                }
            }
        }
    }
}
