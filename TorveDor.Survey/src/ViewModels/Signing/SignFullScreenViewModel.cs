/*
 * Backs a full-screen signature pad and passes the result back to the caller. The view hands this
 * view model its pad control. If that control is already set when OnInitialized runs, the pad is
 * seeded with the parameter's earlier strokes. After each completed stroke or clear, the pad is
 * rendered again and the image and strokes are written onto the same Parameter object. Done then
 * sends a new parameter, which carries this instance, to the caller's SignatureSet handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using SignaturePad.Forms;
using Xamarin.Forms;

namespace TorveDor.Survey.ViewModels
{
    /// <summary>
    /// The signature drawn over the whole screen. Done hands the image and strokes back through
    /// the parameter's SignatureSet, whose handler closes this screen.
    /// </summary>
    public class SignFullScreenViewModel : BaseViewModel, ISignFullScreenViewModel
    {
        private readonly INavigationService _navigationService;

        public SignFullScreenViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            AnalyticsScreenName = "SurveySignFullScreen";
            // Clearing passes false, so IsDoneButtonEnabled drops, but the empty pad's image and
            // strokes still replace the ones in Parameter.
            ClearedCommand = new Command(async () => await CaptureSignature(false));
            StrokeCompletedCommand = new Command(async () => await CaptureSignature(true));
            DoneCommand = new Command(HandleDone);
            TitleBar = new TitlebarViewModel(Translator.Translate("40861", "Sign"));
            DoneButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("1381", "Done"))
            {
                Command = DoneCommand
            };
        }

        public SignFullScreenParameter Parameter { get; set; }
        public TitlebarViewModel TitleBar { get; }
        public IconLabelButtonViewModel DoneButton { get; }
        /// <summary>
        /// Set only by CaptureSignature: true after a finished stroke, false after a clear, and
        /// false until either happens.
        /// </summary>
        public bool IsDoneButtonEnabled { get; set; }
        /// <summary>
        /// Assigned by SignFullScreenView when this view model becomes its binding context.
        /// </summary>
        public SignaturePadView SignatureView { get; set; }
        public string ClearText => Translator.Translate("18360", "Clear");
        public string SignHereText => Translator.Translate("40922", "Sign here");

        public ICommand ClearedCommand { get; }
        public ICommand StrokeCompletedCommand { get; }
        public ICommand DoneCommand { get; }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Strokes are restored only if the view has already set SignatureView. Otherwise the
            // pad starts blank, and the null checks let initialization run without a parameter.
            if (Parameter?.Strokes != null && SignatureView != null)
            {
                SignatureView.Strokes = Parameter.Strokes;
            }
        }

        public void Close()
        {
            _navigationService.GoBack();
        }

        private async System.Threading.Tasks.Task CaptureSignature(bool hasStrokes)
        {
            IsDoneButtonEnabled = hasStrokes;
            if (Parameter != null && SignatureView != null)
            {
                // Renders as PNG with black ink on a white background, replacing the previous
                // Image stream.
                Parameter.Image = await SignatureView.GetImageStreamAsync(SignatureImageFormat.Png, Color.Black, Color.White);
                Parameter.Strokes = SignatureView.Strokes;
            }
        }

        private void HandleDone()
        {
            // If Done comes before any stroke or clear, Image and Strokes are still whatever the
            // caller put into Parameter. With no Parameter or no handler, nothing happens.
            Parameter?.SignatureSet?.Invoke(this, new SignFullScreenParameter
            {
                Instance = this,
                Image = Parameter.Image,
                Strokes = Parameter.Strokes
            });
        }
    }

    /// <summary>
    /// The strokes to start from, and the signature handed back when the full screen is done.
    /// </summary>
    public class SignFullScreenParameter
    {
        /// <summary>
        /// Each inner sequence is one stroke's points. They seed the pad and are overwritten by
        /// every capture.
        /// </summary>
        public IEnumerable<IEnumerable<Point>> Strokes { get; set; }
        public Stream Image { get; set; }
        /// <summary>
        /// A public delegate field rather than an event. HandleDone invokes it with the view model
        /// as sender.
        /// </summary>
        public EventHandler<SignFullScreenParameter> SignatureSet;
        public SignFullScreenViewModel Instance { get; set; }
    }
}
