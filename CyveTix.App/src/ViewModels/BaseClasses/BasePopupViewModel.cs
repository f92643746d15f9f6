using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels.BaseClasses
{
    /// <summary>
    /// Base of the view models shown as popups, drawers and flyouts. The popup host page
    /// (DrawerView, FlyoutContainerView) is bound to this view model; the navigation service hands
    /// in the close action and the size request.
    /// </summary>
    public abstract class BasePopupViewModel : BaseViewModel
    {
        private Func<bool, Task> _closeAction;
        private Action<double, double> _sizeAction;
        private bool _closeWhenBackgroundIsClicked = true;
        private bool _allowCloseViaHardwareBack = true;

        /// <summary>
        /// Set while the view model closes the popup itself: Close then only calls OnBeforeClose,
        /// and neither a tap on the background nor the hardware back closes the popup.
        /// </summary>
        protected bool _noDefaultClose;

        /// <summary>
        /// Set when the popup is shown as a flyout rather than as a drawer.
        /// </summary>
        protected bool _isFlyout;

        protected BasePopupViewModel()
        {
            CloseCommand = new Command(async () =>
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "PopupClosed");
                await Close(true);
            });
            OutsideTapCommand = new Command(async () =>
            {
                if (CloseWhenBackgroundIsClicked)
                {
                    await Close(true);
                }
            });
            SwipedDownCommand = new Command(async () =>
            {
                if (CanBeClosedViaSwipeDown)
                {
                    await Close(true);
                }
            });
        }

        public ICommand CloseCommand { get; }

        public ICommand OutsideTapCommand { get; }

        public ICommand SwipedDownCommand { get; }

        public Stream CloseIcon { get; set; } = SvgIconLoader.GetStream(CoreIcons.Cancel);

        public bool ShowCloseButton { get; set; } = true;

        public bool IsTitlebarVisible { get; set; } = true;

        public bool IsBackgroundVisible { get; set; } = true;

        public Color BackgroundColor { get; set; } = Color.Default;

        public LayoutOptions VerticalContentAlignment { get; set; } = LayoutOptions.FillAndExpand;

        public bool CloseWhenBackgroundIsClicked
        {
            get => _closeWhenBackgroundIsClicked && !_noDefaultClose;
            set => _closeWhenBackgroundIsClicked = value;
        }

        public bool CanBeClosedViaSwipeDown { get; set; }

        public bool AllowCloseViaHardwareBack
        {
            get => _allowCloseViaHardwareBack && !_noDefaultClose;
            set => _allowCloseViaHardwareBack = value;
        }

        public bool IsOpen => _closeAction != null;

        /// <summary>
        /// Set by the navigation service when the popup is shown.
        /// </summary>
        public void SetPopupHost(Func<bool, Task> closeAction, Action<double, double> sizeAction, bool isFlyout = false)
        {
            _closeAction = closeAction;
            _sizeAction = sizeAction;
            _isFlyout = isFlyout;
        }

        /// <summary>
        /// Asks the host to take the given size; -1 leaves a dimension as it is.
        /// </summary>
        protected void HideTitleBar()
        {
            IsTitlebarVisible = false;
        }

        protected void ShowTitleBar()
        {
            IsTitlebarVisible = true;
        }

        protected void SetCustomSize(double width, double height)
        {
            _sizeAction?.Invoke(width, height);
        }

        protected virtual void OnBeforeClose()
        {
        }

        /// <summary>
        /// Closes the popup that shows this view model.
        /// </summary>
        public async Task Close(bool animated = true)
        {
            var closeAction = _closeAction;
            if (closeAction == null)
            {
                return;
            }

            OnBeforeClose();
            if (_noDefaultClose)
            {
                return;
            }

            _closeAction = null;
            await closeAction(animated);
            Destroy();
        }
    }
}
