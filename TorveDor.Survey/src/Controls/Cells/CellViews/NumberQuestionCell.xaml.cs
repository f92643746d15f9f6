/*
 * A survey cell for numeric answers that passes its appearing event to its binding context when
 * that context implements IPageLifeCylceEvents, and rejects entry text that is not a whole number.
 */
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumberQuestionCell : NonTappableViewCell
    {
        public NumberQuestionCell() { InitializeComponent(); }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as IPageLifeCylceEvents)?.OnAppearing();
        }

        void AnswerNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Blank text is allowed through; other text that int.TryParse rejects, such as "12a"
            // or "3.5", is replaced with the previous text.
            if (!string.IsNullOrWhiteSpace(e.NewTextValue) && !int.TryParse(e.NewTextValue, out _))
                if (sender is BorderlessEntry borderlessEntry)
                    borderlessEntry.Text = e.OldTextValue;
        }
    }
}
