/*
 * Declares the bindable properties of a grouped board view: a data template for items, one for
 * headers, and a single header group. Setting ListHeader runs a change callback that replaces
 * ListHeaderWrapper with a new one-element array holding that group, so the same group is also
 * exposed as a sequence.
 */
using System.Collections.Generic;
using CyveTix.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views
{
    public partial class GroupedBoardView : ContentView
    {
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate),
            typeof(DataTemplate), typeof(GroupedBoardView));

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate),
            typeof(DataTemplate), typeof(GroupedBoardView));

        public DataTemplate HeaderTemplate
        {
            get => (DataTemplate)GetValue(HeaderTemplateProperty);
            set => SetValue(HeaderTemplateProperty, value);
        }

        /// <summary>
        /// Setting this to null gives the wrapper a one-element array holding null, not an empty
        /// sequence. Until ListHeader first changes, the wrapper keeps its default of null.
        /// </summary>
        public static readonly BindableProperty ListHeaderProperty = BindableProperty.Create(nameof(ListHeader),
            typeof(BoardGroup), typeof(GroupedBoardView), propertyChanged: (b, o, n) =>
            {
                ((GroupedBoardView)b).ListHeaderWrapper = new[] { (BoardGroup)n };
            });

        public BoardGroup ListHeader
        {
            get => (BoardGroup)GetValue(ListHeaderProperty);
            set => SetValue(ListHeaderProperty, value);
        }

        /// <summary>
        /// A value set here directly is replaced the next time ListHeader changes.
        /// </summary>
        public static readonly BindableProperty ListHeaderWrapperProperty = BindableProperty.Create(nameof(ListHeaderWrapper),
            typeof(IEnumerable<BoardGroup>), typeof(GroupedBoardView));

        public IEnumerable<BoardGroup> ListHeaderWrapper
        {
            get => (IEnumerable<BoardGroup>)GetValue(ListHeaderWrapperProperty);
            set => SetValue(ListHeaderWrapperProperty, value);
        }
    }
}
