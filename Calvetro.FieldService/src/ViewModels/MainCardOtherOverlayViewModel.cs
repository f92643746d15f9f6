/*
 * Backs a popup of secondary card actions: cancel, history, related jobs, documents and contracts.
 * Each command built in the constructor only raises its matching event, so the subscriber decides
 * what the action does. Show and Hide drive the view's overlay and popup animations and are meant
 * to alternate. Hide leaves the popup transparent and scaled to zero, and Show reverses both. The
 * other properties supply bound text, state flags and SVG icon streams.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.Views;
using TorveDor.Document.Constants;
using Xamarin.Forms;

namespace Calvetro.FieldService.ViewModels
{
    public class MainCardOtherOverlayViewModel
        : BaseUserControl<MainCardOtherOverlayView>
    {
        /// <summary>
        /// IsNotRealized and IsRealized are stored separately, and setting one never updates the
        /// other, so callers must keep them consistent.
        /// </summary>
        private bool _isNotRealized;
        private bool _isRealized;
        private string _relatedJobsLabel;
        private string _requestIdLabel;

        public event EventHandler CancelTapped;
        public event EventHandler DocumentsTapped;
        public event EventHandler HistoryTapped;
        public event EventHandler RelatedJobsTapped;
        public event EventHandler ContractsTapped;

        /// <summary>
        /// Commands are created once and exposed through getter-only properties. Each one raises
        /// its event with null EventArgs, so handlers must not use the args.
        /// </summary>
        public MainCardOtherOverlayViewModel()
        {
            CancelCommand = new Command(() =>
            {
                CancelTapped?.Invoke(this, null);
            });

            HistoryCommand = new Command(() =>
            {
                HistoryTapped?.Invoke(this, null);
            });

            RelatedJobsCommand = new Command(() =>
            {
                RelatedJobsTapped?.Invoke(this, null);
            });

            DocumentsCommand = new Command(() =>
            {
                DocumentsTapped?.Invoke(this, null);
            });

            ContractsCommand = new Command(() =>
            {
                ContractsTapped?.Invoke(this, null);
            });
        }

        public void Redraw() => View.ForceLayout();

        public void SetRequestId(string requestId) => RequestIdLabel = requestId;

        /// <summary>
        /// Nothing is awaited, so the method returns at once and the animations overlap. Opacity
        /// jumps to 1, the popup springs from its current scale (zero after Hide) to full size in
        /// 200 ms, and the overlay fades in over 300 ms.
        /// </summary>
        public void Show()
        {
            var overlay = (View as MainCardOtherOverlayView)?.GetOverlay();
            var popup = (View as MainCardOtherOverlayView)?.GetPopup();

            popup?.FadeTo(1, 0);
            popup?.ScaleTo(1, 200, Easing.SpringOut);
            overlay?.FadeTo(1, 300, Easing.Linear);
        }

        /// <summary>
        /// The steps run in order: a 200 ms popup fade, an instant scale reset to zero for the next
        /// Show, then a 200 ms overlay fade, so awaiting callers resume after about 400 ms.
        /// </summary>
        public async Task Hide()
        {
            var overlay = (View as MainCardOtherOverlayView)?.GetOverlay();
            var popup = (View as MainCardOtherOverlayView)?.GetPopup();

            await popup?.FadeTo(0, 200, Easing.Linear);
            popup?.ScaleTo(0, 0);
            await overlay?.FadeTo(0, 200, Easing.Linear);
        }

        public bool IsNotRealized
        {
            get => _isNotRealized;
            set => SetValue(ref _isNotRealized, value);
        }

        public bool IsRealized
        {
            get => _isRealized;
            set => SetValue(ref _isRealized, value);
        }

        public string HistoryLabel => Translator.Translate("10703", "History");

        public string DocumentsLabel => Translator.Translate("8550", "Documents");

        public string ContractsLabel => Translator.Translate("24148", "Contracts");

        public string RelatedJobsLabel
        {
            get => _relatedJobsLabel;
            set => SetValue(ref _relatedJobsLabel, value);
        }

        public string RequestIdLabel
        {
            get => _requestIdLabel;
            set => SetValue(ref _requestIdLabel, value);
        }

        public ICommand CancelCommand { get; }
        public ICommand RelatedJobsCommand { get; }
        public ICommand HistoryCommand { get; }
        public ICommand DocumentsCommand { get; }
        public ICommand ContractsCommand { get; }

        public Stream HistoryIcon =>
            SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Hourglass);

        public Stream ConfigIcon =>
            SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Config);

        /// <summary>
        /// DocumentIcon anchors on typeof(DocumentIcons) rather than GetType(), because its name
        /// comes from that constants class.
        /// </summary>
        public Stream DocumentIcon =>
            SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Document);

        public Stream ContractIcon =>
            SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Contracts);
    }
}
