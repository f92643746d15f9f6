/*
 * Shows a progress overlay whose animation plays one of three frame segments in response to state
 * callbacks from the bound ProgressOverlayViewModel: 0–120 while open, 120–239 on completion and
 * 240–359 on failure. A state that arrives while currentState is not Undefined is only recorded.
 * It takes effect when the playing segment finishes. The view model's text fades in partway
 * through an outcome segment. After a failure a tap label appears, and the overlay can only be
 * closed once it is shown.
 */
using System;
using CyveTix.App.Controls;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using Lottie.Forms;
using Rg.Plugins.Popup.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views
{
    public partial class ProgressOverlayView : ContentView
    {
        /// <summary>
        /// A single args instance is reused for every frame update. Once a handler sets IsCanceled,
        /// OnAnimationViewUpdate stops forwarding progress, and nothing in this class clears it.
        /// </summary>
        private CustomAnimationViewProgressEventArgs _args;
        private ProgressOverlayViewModel viewModel;
        /// <summary>
        /// Records which outcome segment was last started. Unlike currentState it stays set while
        /// that segment plays, so the finish handler can tell a failure from a completion.
        /// </summary>
        private AnimationState state = AnimationState.None;
        /// <summary>
        /// Holds the pending overlay state. Undefined means nothing is waiting, so a new state can
        /// be applied at once.
        /// </summary>
        private ProgressOverlayState currentState = ProgressOverlayState.Undefined;
        private bool updatingText;
        
        public ProgressOverlayView()
        {
            InitializeComponent();
            _args = new CustomAnimationViewProgressEventArgs();
            Color backgroundColor = (Color) Application.Current.Resources[nameof(StyleConstants.PageBackground)];
            // Keeps the page background's colour but at 80% opacity, so the page beneath shows
            // through.
            backgroundView.BackgroundColor = Color.FromRgba(backgroundColor.R, backgroundColor.G, backgroundColor.B, 0.8);
            // Disables automatic repeats. The open segment is looped instead by replaying it from
            // the finished handler.
            animationView.RepeatCount = 0;
        }
        
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (text?.Height > -1)
            {
                int additionalSpacing = 16;
                // Places the text below the animation. For example, an animation 200 high at Y 100
                // with text 20 high gives 200 + 100 + 20 + 16 = 336.
                text.TranslationY = animationView.Height + animationView.Y + text.Height + additionalSpacing;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is ProgressOverlayViewModel viewModel)
            {
                this.viewModel = viewModel;
                // Registers the callback through which the view model reports Opened, Completed or
                // Failed.
                viewModel.OnStateChange = OnStateChanged;
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Applies only when the view is hosted three levels down inside the unclosable popup.
            if (Parent?.Parent?.Parent is PopupUnclosableFullView popupView)
            {
                popupView.Animation = new Rg.Plugins.Popup.Animations.FadeAnimation();
                popupView.HasSystemPadding = false;
            }
        }

        private void OnAnimationViewProgress(object sender, CustomAnimationViewProgressEventArgs args)
        {
            switch (state)
            {
                // Each case runs at most once, because IsCanceled blocks all later frames. Failure
                // text appears near the end of its segment and completion text after 60% progress.
                case AnimationState.Failed when args.Progress > 0.9:
                {
                    UpdateText(viewModel.Text);
                    args.IsCanceled = true;
                    break;
                }
                case AnimationState.Completed when args.Progress > 0.6:
                {
                    args.IsCanceled = true;
                    UpdateText(viewModel.Text);
                    break;
                }
            }
        }
        
        private void OnAnimationViewClicked(object sender, EventArgs e)
        {
            TriggerCloseOverlayCommand();
        }

        private void OnBackgroundTapped(object sender, EventArgs e)
        {
            TriggerCloseOverlayCommand();
        }

        private void OnAnimationViewFinishedAnimation(object sender, EventArgs e)
        {
            HandleAnimationState(currentState);
        }
        
        private void HandleAnimationState(ProgressOverlayState overlayState)
        {
            switch (overlayState)
            {
                // The failure segment has finished, so the tap label is revealed, which also
                // allows closing through TriggerCloseOverlayCommand.
                case ProgressOverlayState.Undefined when state == AnimationState.Failed:
                    tapLabel.Opacity = 0;
                    tapLabel.IsVisible = true;
                    tapLabel.FadeTo(1, 250);
                    break;
                // A completion segment has finished, or nothing is pending, so the view model is
                // told to complete.
                case ProgressOverlayState.Undefined:
                    viewModel.Complete();
                    break;
                // Runs again on every finish while Opened stays pending, which loops the open
                // segment.
                case ProgressOverlayState.Opened:
                    UpdateText(viewModel.Text);
                    animationView.PlayMinAndMaxFrame(0, 120);
                    break;
                case ProgressOverlayState.Failed:
                    state = AnimationState.Failed;
                    animationView.PlayMinAndMaxFrame(240, 359);
                    // Resetting to Undefined makes the next finish run the Undefined cases above.
                    currentState = ProgressOverlayState.Undefined;
                    break;
                case ProgressOverlayState.Completed:
                    state = AnimationState.Completed;
                    animationView.PlayMinAndMaxFrame(120, 239);
                    currentState = ProgressOverlayState.Undefined;
                    break;
            }
        }

        private void OnStateChanged(ProgressOverlayState overlayState)
        {
            // Nothing is pending, so the matching segment starts now.
            if (currentState == ProgressOverlayState.Undefined)
            {
                currentState = overlayState;
                HandleAnimationState(currentState);
            }
            else
            {
                // A segment is running, so the state is kept for the finished handler; for Opened
                // only the text is refreshed now.
                currentState = overlayState;
                if (overlayState == ProgressOverlayState.Opened)
                {
                    UpdateText(viewModel.Text);
                }
            }
        }
        
        private void TriggerCloseOverlayCommand()
        {
            // Closing is possible only after a failure, once the tap label is visible.
            if (tapLabel.IsVisible)
            {
                viewModel.CloseOverlayCommand?.ExecuteCommandIfPossible(null);
            }
        }

        private async void UpdateText(string value)
        {
            // A new value requested while a fade is running is dropped, not queued.
            if (text.Text != value && !updatingText)
            {
                updatingText = true;
                await text.FadeTo(0, 100);
                text.Text = value;
                await text.FadeTo(1, 250);
                updatingText = false;
            }
        }
        
        private void OnAnimationViewUpdate(object sender, float e)
        {
            _args.Progress = e;
            if (!_args.IsCanceled)
            {
                OnAnimationViewProgress(sender, _args);
            }
        }
        
        private enum AnimationState
        {
            None = 0,
            Failed = 1,
            Completed = 2
        }
    }
}
