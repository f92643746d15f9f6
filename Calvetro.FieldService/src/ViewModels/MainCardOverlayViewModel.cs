/*
 * Backs the main card action popup: sign now, sign-list handling, adding material, hours or a
 * photo, creating a request, and cancel. The constructor wires each command only to raise its
 * event, so subscribers do the actual work. Show and Hide animate the view's overlay and popup and
 * are meant to alternate. Hide leaves the popup transparent and scaled to zero, and Show reverses
 * that. The visibility, realized-state and connection flags are bindable values that this class
 * only stores and never acts on.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.Views;
using TorveDor.Request.Constants;
using Xamarin.Forms;
using CoreIcons = CyveTix.App.Constants.CoreIcons;

namespace Calvetro.FieldService.ViewModels
{
    public class MainCardOverlayViewModel
        : BaseUserControl<MainCardOverlayView>
    {
        /// <summary>
        /// The three sign-list flags are independent, and nothing here makes Add and Remove
        /// exclusive, so the caller must set each one.
        /// </summary>
        private bool _isSignListVisible;
        private bool _isAddToSignListVisible;
        private bool _isRemoveFromSignListVisible;
        private bool _isNotRealized;
        private bool _isRealized;
        /// <summary>
        /// HasConnection is only stored; no code here reads it or checks connectivity.
        /// </summary>
        private bool _hasConnection;

        public event EventHandler SignNowTapped;
        public event EventHandler CancelTapped;
        public event EventHandler AddMaterialTapped;
        public event EventHandler AddHourTapped;
        public event EventHandler AddToSignListTapped;
        public event EventHandler RemoveFromSignListTapped;
        public event EventHandler SignListTapped;
        public event EventHandler AddPhotoTapped;
        public event EventHandler CreateRequestTapped;

        /// <summary>
        /// Commands are created once and exposed through getter-only properties. Each raises its
        /// event with null EventArgs, so handlers must not dereference the args.
        /// </summary>
        public MainCardOverlayViewModel()
        {
            CancelCommand = new Command(() =>
            {
                CancelTapped?.Invoke(this, null);
            });

            AddMaterialCommand = new Command(() =>
            {
                AddMaterialTapped?.Invoke(this, null);
            });

            AddHourCommand = new Command(() =>
            {
                AddHourTapped?.Invoke(this, null);
            });

            SignNowCommand = new Command(() =>
            {
                SignNowTapped?.Invoke(this, null);
            });

            AddToSignListCommand = new Command(() =>
            {
                AddToSignListTapped?.Invoke(this, null);
            });

            RemoveFromSignListCommand = new Command(() =>
            {
                RemoveFromSignListTapped?.Invoke(this, null);
            });

            SignListCommand = new Command(() =>
            {
                SignListTapped?.Invoke(this, null);
            });

            AddPhotoCommand = new Command(() =>
            {
                AddPhotoTapped?.Invoke(this, null);
            });

            CreateRequestCommand = new Command(() =>
            {
                CreateRequestTapped?.Invoke(this, null);
            });
        }

        public void Redraw() => View.ForceLayout();

        /// <summary>
        /// This method starts the animations and returns without awaiting them. Opacity is set to 1
        /// at once. The popup then springs from its current scale to 1 over 200 ms while the
        /// overlay fades in over 300 ms.
        /// </summary>
        public void Show()
        {
            var overlay = (View as MainCardOverlayView)?.GetOverlay();
            var popup = (View as MainCardOverlayView)?.GetPopup();

            popup?.FadeTo(1, 0);
            popup?.ScaleTo(1, 200, Easing.SpringOut);
            overlay?.FadeTo(1, 300, Easing.Linear);
        }

        /// <summary>
        /// The steps run strictly in order. The popup fades for 200 ms, then its scale snaps to
        /// zero so the next Show grows it from nothing. The overlay then fades for 200 ms, about
        /// 400 ms in total.
        /// </summary>
        public async Task Hide()
        {
            var overlay = (View as MainCardOverlayView)?.GetOverlay();
            var popup = (View as MainCardOverlayView)?.GetPopup();

            await popup?.FadeTo(0, 200, Easing.Linear);
            popup?.ScaleTo(0, 0);
            await overlay?.FadeTo(0, 200, Easing.Linear);
        }

        public bool IsSignListVisible
        {
            get => _isSignListVisible;
            set => SetValue(ref _isSignListVisible, value);
        }

        public bool IsAddToSignListVisible
        {
            get => _isAddToSignListVisible;
            set => SetValue(ref _isAddToSignListVisible, value);
        }

        public bool IsRemoveFromSignListVisible
        {
            get => _isRemoveFromSignListVisible;
            set => SetValue(ref _isRemoveFromSignListVisible, value);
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

        public bool HasConnection
        {
            get => _hasConnection;
            set => SetValue(ref _hasConnection, value);
        }

        /// <summary>
        /// Each label getter calls Translator on every read with a numeric key and an English text,
        /// and nothing is cached.
        /// </summary>
        public string AddToSignListLabel => Translator.Translate("40937", "Add to sign list");

        public string RemoveFromSignListLabel => Translator.Translate("42074", "Remove from sign list");

        public string SignNowLabel => Translator.Translate("40912", "Sign now");

        public string AddMaterialLabel => Translator.Translate("39900", "Add Material");

        public string AddHourLabel => Translator.Translate("39899", "Add Hour");

        public string SignListLabel => Translator.Translate("40915", "Sign list");

        public string AddPhotoLabel => Translator.Translate("29555", "Photo");

        public string CreateRequestLabel => Translator.Translate("16", "Request");

        public ICommand CreateRequestCommand { get; }
        public ICommand RemoveFromSignListCommand { get; }
        public ICommand AddToSignListCommand { get; }
        public ICommand AddMaterialCommand { get; }
        public ICommand AddHourCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand SignNowCommand { get; }
        public ICommand SignListCommand { get; }
        public ICommand AddPhotoCommand { get; }

        /// <summary>
        /// Icons from FieldServiceIcons pass GetType() as the resource anchor. That is the runtime
        /// type, so a subclass would pass its own type instead.
        /// </summary>
        public Stream SignNowIcon =>
            SvgIconLoader.GetStream(GetType(), FieldServiceIcons.SignNow);

        public Stream AddSignIcon =>
            SvgIconLoader.GetStream(GetType(), FieldServiceIcons.SignAdd);

        public Stream RemoveSignIcon =>
            SvgIconLoader.GetStream(GetType(), FieldServiceIcons.SignRemove);

        public Stream SignListIcon =>
            SvgIconLoader.GetStream(GetType(), FieldServiceIcons.SignList);

        public Stream ItemIcon =>
            SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Box);

        public Stream TimeIcon =>
            SvgIconLoader.GetStream(GetType(), FieldServiceIcons.Clock);

        /// <summary>
        /// CameraIcon and RequestIcon take their names from CoreIcons and RequestIcons rather than
        /// FieldServiceIcons. The camera uses the overload with no anchor type, and the request
        /// icon anchors on typeof(RequestIcons).
        /// </summary>
        public Stream CameraIcon =>
            SvgIconLoader.GetStream(CoreIcons.Camera);

        public Stream RequestIcon =>
            SvgIconLoader.GetStream(typeof(RequestIcons), RequestIcons.Request);
    }
}
