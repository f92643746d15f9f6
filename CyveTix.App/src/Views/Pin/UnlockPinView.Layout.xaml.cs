/*
 * Builds the PIN unlock screen in code. A root grid holds two layers, each shown or hidden by its
 * own view-model flag: the PIN area (a message, a sub-message, four dots and a 0–9 keypad) and the
 * fingerprint dialog. Every element binds by property name to the binding context, so these paths
 * must match the names of UnlockPinViewModel's properties. All keys share one command and pass
 * their digit as its parameter. The four dots follow four boolean flags. The fingerprint icon is
 * resized each time the view's size changes, using the handler that InitializeComponent
 * subscribes.
 */
using System;
using CyveTix.App.Controls;
using CyveTix.App.ViewModels.Pin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.Pin
{
    public partial class UnlockPinView : ContentView
    {
        private CalvetroSvgIcon TheFinger;
        private StylableBorder FingerDialog;
        private StackLayout CodeArea;
        private Grid MainStack;

        /// <summary>
        /// FingerDialog is added to the root grid after MainStack, so it draws on top when both are
        /// visible.
        /// </summary>
        private void InitializeComponent()
        {
            SizeChanged += ContentView_SizeChanged;

            TheFinger = new CalvetroSvgIcon();
            TheFinger.SetBinding(CalvetroSvgIcon.StreamProperty, nameof(UnlockPinViewModel.TouchIcon));
            TheFinger.SetBinding(CalvetroSvgIcon.ColorProperty, nameof(UnlockPinViewModel.FingerColor));

            var fingerPrintLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            fingerPrintLabel.SetBinding(Label.TextProperty, nameof(UnlockPinViewModel.FingerPrintText));

            var fingerprintErrorLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            fingerprintErrorLabel.SetBinding(Label.TextProperty, nameof(UnlockPinViewModel.FingerprintErrorText));

            var pinButton = new Button();
            pinButton.SetBinding(Button.CommandProperty, nameof(UnlockPinViewModel.PINButtonCommand));
            pinButton.SetBinding(Button.TextProperty, nameof(UnlockPinViewModel.FingerPrintButtonText));

            FingerDialog = new StylableBorder
            {
                Content = new StackLayout
                {
                    Children = { TheFinger, fingerPrintLabel, fingerprintErrorLabel, pinButton }
                }
            };
            FingerDialog.SetBinding(VisualElement.IsVisibleProperty, nameof(UnlockPinViewModel.IsFingerPrintDialogVisible));

            var messageLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            messageLabel.SetBinding(Label.TextProperty, nameof(UnlockPinViewModel.Message));

            var subMessageLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            subMessageLabel.SetBinding(Label.TextProperty, nameof(UnlockPinViewModel.SubMessage));

            CodeArea = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };
            CodeArea.Children.Add(CreateDot(nameof(UnlockPinViewModel.Dot1Filled)));
            CodeArea.Children.Add(CreateDot(nameof(UnlockPinViewModel.Dot2Filled)));
            CodeArea.Children.Add(CreateDot(nameof(UnlockPinViewModel.Dot3Filled)));
            CodeArea.Children.Add(CreateDot(nameof(UnlockPinViewModel.Dot4Filled)));

            var keyPad = new Grid { HorizontalOptions = LayoutOptions.Center };
            keyPad.SetBinding(Grid.ColumnProperty, nameof(UnlockPinViewModel.KeyColumn));
            keyPad.SetBinding(Grid.RowProperty, nameof(UnlockPinViewModel.KeyRow));
            for (var digit = 1; digit <= 9; digit++)
            {
                keyPad.Children.Add(CreateNumberButton(digit.ToString()), (digit - 1) % 3, (digit - 1) / 3);
            }
            keyPad.Children.Add(CreateNumberButton("0"), 1, 3);

            MainStack = new Grid();
            MainStack.SetBinding(VisualElement.IsVisibleProperty, nameof(UnlockPinViewModel.IsPinVisible));
            MainStack.Children.Add(new StackLayout
            {
                Children = { messageLabel, subMessageLabel, CodeArea }
            });
            MainStack.Children.Add(keyPad);

            Content = new Grid
            {
                Children = { MainStack, FingerDialog }
            };
        }

        /// <summary>
        /// Builds one PIN dot whose fill follows the boolean property named by filledPath; the
        /// keypad row shows Dot1Filled to Dot4Filled from left to right.
        /// </summary>
        private static View CreateDot(string filledPath)
        {
            // A 12×12 frame with corner radius 6 draws as a circle.
            var dot = new Frame
            {
                WidthRequest = 12,
                HeightRequest = 12,
                CornerRadius = 6,
                Padding = 0,
                HasShadow = false,
                BorderColor = Color.Gray
            };
            // The dot turns gray only while the bound flag is true. When the flag goes false, the
            // trigger's setter is undone.
            var filledTrigger = new DataTrigger(typeof(Frame)) { Binding = new Binding(filledPath), Value = true };
            // Only the background changes, and the border stays gray in both states, so an empty
            // dot draws as a gray ring and a filled dot as a solid gray disc.
            filledTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Gray });
            dot.Triggers.Add(filledTrigger);
            return dot;
        }

        /// <summary>
        /// The keypad puts digit d (1–9) at column (d−1)%3 and row (d−1)/3. For example, 5 goes to
        /// column 1, row 1, and 9 to column 2, row 2. The 0 key sits under 8, at column 1, row 3.
        /// </summary>
        private static Button CreateNumberButton(string digit)
        {
            // The digit travels as the command parameter, so one shared ButtonCommand handles
            // every key.
            var button = new Button { Text = digit, CommandParameter = digit };
            button.SetBinding(Button.CommandProperty, nameof(UnlockPinViewModel.ButtonCommand));
            // Width and height bind to the same value, so the keys stay square whatever size the
            // view model gives.
            button.SetBinding(VisualElement.WidthRequestProperty, nameof(UnlockPinViewModel.NumberButtonSize));
            button.SetBinding(VisualElement.HeightRequestProperty, nameof(UnlockPinViewModel.NumberButtonSize));
            // One flag enables or disables every key at once.
            button.SetBinding(VisualElement.IsEnabledProperty, nameof(UnlockPinViewModel.ButtonsAreEnabled));
            button.SetBinding(Button.FontSizeProperty, nameof(UnlockPinViewModel.NumberFontSize));
            return button;
        }

        /// <summary>
        /// Sizes the fingerprint icon from the dialog's width. For a dialog width of 200, the
        /// height request is about 351 and the width request about 114.
        /// </summary>
        private void ContentView_SizeChanged(object sender, EventArgs e)
        {
            var availableWidth = FingerDialog.Width;
            var heightByWidthRatio = 1.7557251908396947;
            var heightSizeByWidth = availableWidth * heightByWidthRatio;

            // The width is the dialog width divided by the ratio and the height is the dialog
            // width times it, so the icon's height is the ratio squared times its width.
            TheFinger.WidthRequest = availableWidth / heightByWidthRatio;
            TheFinger.HeightRequest = heightSizeByWidth;
        }
    }
}
