/*
 * Code-behind for a field view whose single-line entry and multi-line editor both report focus
 * through one FocusChanged event, while clicks on its button are passed on as ClickerClicked.
 * Callers move the caption and content between a centered and a raised position with MoveCaptionUp
 * and MoveCaptionToCenter. GetEntry and GetEditor give callers the inner controls.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Controls.Views
{
    public partial class EditableFieldView : ContentView
    {
        public event Action<bool> FocusChanged;

        public event Action ClickerClicked;

        public EditableFieldView()
        {
            InitializeComponent();

            // The entry and the editor raise the same FocusChanged event, so subscribers can't
            // tell which control gained or lost focus.
            TheEntry.Focused += BorderlessEntry_Focused;
            TheEntry.Unfocused += BorderlessEntry_Unfocused;
            TheClicker.Clicked += TheClicker_Clicked;

            TheEditor.Focused += TheEditor_Focused;
            TheEditor.Unfocused += TheEditor_Unfocused;
        }

        private void TheEditor_Unfocused(object sender, FocusEventArgs e)
        {
            FocusChanged?.Invoke(false);
        }

        private void TheEditor_Focused(object sender, FocusEventArgs e)
        {
            FocusChanged?.Invoke(true);
        }
    
        public void MoveCaptionUp(bool skipAnimation, bool moveFurtherUp)
        {
            // A zero duration snaps the elements into place at once; otherwise each move takes 300
            // ms.
            uint delay = (uint)(skipAnimation ? 0 : 300);
            // The caption rises 16 units, or 64 when moveFurtherUp is set, while the entry and
            // button label shift 8 down.
            int translation = moveFurtherUp ? -64 : -16;

            TheCaption.TranslateTo(0, translation, delay, Easing.SinInOut);
            TheEntry.TranslateTo(0, 8, delay, Easing.SinInOut);
            TheButtonLabel.TranslateTo(0, 8, delay, Easing.SinInOut);
        }

        public void MoveCaptionToCenter(bool skipAnimation)
        {
            uint delay = (uint)(skipAnimation ? 0 : 300);

            // A translation of 0 returns each element to its layout position.
            TheCaption.TranslateTo(0, 0, delay, Easing.SinInOut);
            TheEntry.TranslateTo(0, 0, delay, Easing.SinInOut);
            TheButtonLabel.TranslateTo(0, 0, delay, Easing.SinInOut);
        }

        public Entry GetEntry()
        {
            return TheEntry;
        }

        public Editor GetEditor()
        {
            return TheEditor;
        }

        private void BorderlessEntry_Focused(object sender, FocusEventArgs e)
        {
            FocusChanged?.Invoke(true);
        }

        private void BorderlessEntry_Unfocused(object sender, FocusEventArgs e)
        {
            FocusChanged?.Invoke(false);
        }

        private void TheClicker_Clicked(object sender, EventArgs e)
        {
            ClickerClicked?.Invoke();
        }
    }
}
