/*
 * Cell for an amount question that forwards its appearing event to a binding context implementing
 * IPageLifeCylceEvents and reverts typed text that is not a number.
 */
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Controls.Cells.CellViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmountQuestionCell:CyveTix.App.Controls.NonTappableViewCell
    {
        public AmountQuestionCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            (this.BindingContext as IPageLifeCylceEvents)?.OnAppearing();
        }

        void AnswerAmount_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            float number;
            // Blank text is allowed; other text that float.TryParse rejects under the current
            // culture is undone, so typing "12a" after "12" restores "12".
            if (!string.IsNullOrWhiteSpace(e.NewTextValue) && !float.TryParse(e.NewTextValue, out number))
            {
                if ((sender as CyveTix.App.Controls.BorderlessEntry) is var entry && entry != null)
                {
                    // Only applies when the sender is a BorderlessEntry; other senders keep the
                    // rejected text.
                    entry.Text = e.OldTextValue;
                }
            }
        }
    }
}
