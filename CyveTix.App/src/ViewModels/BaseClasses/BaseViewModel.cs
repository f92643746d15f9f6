using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.App.Views;
using CyveTix.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels.BaseClasses
{
    /// <summary>
    /// Base of every page view model. The navigation service creates the view model, sets its
    /// Parameter, binds it to its view and attaches it to the page that hosts the view; the page's
    /// life cycle then reaches the view model through the On... methods.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The page that hosts the view, or null while the view is shown in a popup.
        /// </summary>
        protected PageView _page;

        /// <summary>
        /// Set while a tap is being handled, so a second tap is ignored until it is done.
        /// </summary>
        protected bool _itemTapped;

        private Page _hostPage;
        private bool _appearingHeld;
        private Orientation _orientation = Orientation.NotSet;

        public event PropertyChangedEventHandler PropertyChanged;

        public string AnalyticsScreenName { get; set; }

        public string Title { get; set; }

        public bool IsLoading { get; set; }

        private string _loadingText;

        /// <summary>
        /// The text under the loading indicator of the hosting page.
        /// </summary>
        public string LoadingText
        {
            get => _loadingText;
            set
            {
                _loadingText = value;
                _page?.SetLoadingText(value);
                OnPropertyChanged();
            }
        }

        public bool IsNavigationBarVisible { get; set; } = true;

        public bool TitlebarHasShadow { get; set; } = true;

        /// <summary>
        /// The picture behind the screen (welcome screens), by file name.
        /// </summary>
        public string BackgroundImageName { get; set; }

        public bool NoDataFound { get; set; }

        public string NoDataFoundLabel { get; set; }

        public Stream NoDataFoundIcon { get; set; }

        public NoDataType NoDataType { get; set; }

        public bool IsInitialized { get; private set; }

        public Orientation CurrentOrientation => _orientation;

        #region Life cycle

        /// <summary>
        /// Called by the navigation service once the view model has its parameter and its view.
        /// The host page's appearing, disappearing and size changes are forwarded from now on.
        /// Without initialize, Initialize follows once the host is shown.
        /// </summary>
        public void Attach(Page hostPage, bool initialize = true)
        {
            Detach();
            _hostPage = hostPage;
            _page = hostPage as PageView;
            if (_hostPage != null)
            {
                _hostPage.Appearing += HostPageAppearing;
                _hostPage.Disappearing += HostPageDisappearing;
                _hostPage.SizeChanged += HostPageSizeChanged;
            }

            if (initialize)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Runs OnInitialized once; an appearing of the host before it is passed on after it.
        /// </summary>
        public void Initialize()
        {
            if (!IsInitialized)
            {
                IsInitialized = true;
                OnInitialized();
                if (_appearingHeld)
                {
                    _appearingHeld = false;
                    ViewIsAppearing(_hostPage, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Called by the navigation service when the view leaves the stack for good.
        /// </summary>
        public void Destroy()
        {
            Detach();
            OnViewDestroyed();
        }

        private void Detach()
        {
            if (_hostPage != null)
            {
                _hostPage.Appearing -= HostPageAppearing;
                _hostPage.Disappearing -= HostPageDisappearing;
                _hostPage.SizeChanged -= HostPageSizeChanged;
            }
            _hostPage = null;
            _appearingHeld = false;
        }

        private void HostPageAppearing(object sender, EventArgs e)
        {
            _appearingHeld = !IsInitialized;
            if (!_appearingHeld)
            {
                ViewIsAppearing(sender, e);
            }
        }

        private void HostPageDisappearing(object sender, EventArgs e)
        {
            if (!_appearingHeld)
            {
                ViewIsDisappearing(sender, e);
            }
            _appearingHeld = false;
        }

        private void HostPageSizeChanged(object sender, EventArgs e)
        {
            if (sender is VisualElement element)
            {
                SizeChanged(element.Width, element.Height);
            }
        }

        public void ViewIsAppearing(object sender, EventArgs e) => OnViewIsAppearing(sender, e);

        public void ViewIsDisappearing(object sender, EventArgs e) => OnViewIsDisappearing(sender, e);

        /// <summary>
        /// Passes the size on and reports an orientation change when width and height swap.
        /// </summary>
        public void SizeChanged(double width, double height)
        {
            if (width <= 0 || height <= 0)
            {
                return;
            }

            OnSizeChanged(width, height);
            var orientation = width > height ? Orientation.Landscape : Orientation.Portrait;
            if (orientation != _orientation)
            {
                _orientation = orientation;
                OnOrientationChanged(orientation);
            }
        }

        protected virtual void OnInitialized()
        {
        }

        protected virtual void OnViewIsAppearing(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(AnalyticsScreenName))
            {
                AnalyticsCore.SendScreen(AnalyticsScreenName);
            }
        }

        protected virtual void OnViewIsDisappearing(object sender, EventArgs e)
        {
        }

        public virtual void OnViewDestroyed()
        {
        }

        /// <summary>
        /// The user cancelled the loading overlay.
        /// </summary>
        public virtual void OnLoadingCancelled()
        {
            IsLoading = false;
        }

        /// <summary>
        /// Returns true when the view model handled the hardware back button itself.
        /// </summary>
        public virtual bool OnBackButtonPressed()
        {
            return false;
        }

        public virtual void OnOrientationChanged(Orientation orientation)
        {
        }

        public virtual void OnSizeChanged(double width, double height)
        {
        }

        #endregion

        public void SetTitle(string title)
        {
            Title = title;
        }

        /// <summary>
        /// Runs the action unless one is still running, so a double tap runs it once.
        /// </summary>
        protected async void ExecuteIfNotBusy(Func<Task> action)
        {
            if (_itemTapped)
            {
                return;
            }

            _itemTapped = true;
            try
            {
                await action();
            }
            finally
            {
                _itemTapped = false;
            }
        }

        /// <summary>
        /// The same guard as ExecuteIfNotBusy: a second tap while the first is handled is ignored.
        /// </summary>
        protected void DoubleTapProtect(Func<Task> action)
        {
            ExecuteIfNotBusy(action);
        }

        /// <summary>
        /// Asks before leaving a screen with changes; Yes goes back and the changes are lost.
        /// </summary>
        protected async void ShowChangedMessageOnBackButtonPress(INavigationService navigationService)
        {
            var leave = await Utilities.ShowDialog(Translator.Translate("18944", "Are you sure you want to cancel?"),
                Translator.Translate("15595", "Your changes will not be saved"),
                Translator.Translate("1014", "Yes"), Translator.Translate("1015", "No"));
            if (leave)
            {
                await navigationService.GoBack();
            }
        }

        /// <summary>
        /// Stops (true) or allows again (false) opening the side menu by swiping, for screens where
        /// the user draws or drags, such as a signature.
        /// </summary>
        protected void SetSlidingMenuLocked(bool locked)
        {
            if (Application.Current?.MainPage is FlyoutPage shell)
            {
                shell.IsGestureEnabled = !locked;
            }
        }

        /// <summary>
        /// Focuses the element of the view that has the given x:Name.
        /// </summary>
        protected void SetFocus(string elementName)
        {
            _hostPage?.Descendants().OfType<ContentView>().Where(view => view.BindingContext == this)
                .Select(view => view.FindByName<VisualElement>(elementName)).FirstOrDefault(element => element != null)?.Focus();
        }

        #region Tips

        /// <summary>
        /// Shows a tip balloon on the hosting page; dismissing it calls TipDismissed. Rotation turns
        /// the arrow by that many degrees from the direction's own.
        /// </summary>
        protected void ShowTip(string identifier, string text, LayoutOptions horizontalAlignment, LayoutOptions verticalAlignment,
            Thickness margin, TipHelper.TipDirection direction = TipHelper.TipDirection.None, LayoutOptions? iconAlignment = null, int rotation = 0)
        {
            _page?.ShowTip(this, identifier, text, horizontalAlignment, verticalAlignment, margin, direction, iconAlignment ?? LayoutOptions.Center, rotation);
        }

        /// <summary>
        /// Shows a tip balloon on the side menu, which OpenMenu shows; dismissing it calls TipDismissed.
        /// </summary>
        protected void ShowTipInMenu(string identifier, string text, LayoutOptions horizontalAlignment, LayoutOptions verticalAlignment,
            Thickness margin, TipHelper.TipDirection direction = TipHelper.TipDirection.None, LayoutOptions? iconAlignment = null, int rotation = 0)
        {
            Menu?.ShowTip(this, identifier, text, horizontalAlignment, verticalAlignment, margin, direction, iconAlignment ?? LayoutOptions.Center, rotation);
        }

        protected void RemoveTip(string identifier)
        {
            _page?.RemoveTip(identifier);
        }

        /// <summary>
        /// Takes every tip away, from the page and from the side menu.
        /// </summary>
        protected void RemoveAllTips()
        {
            _page?.RemoveAllTips();
            Menu?.RemoveTip(null);
        }

        /// <summary>
        /// Opens the side menu of the shell.
        /// </summary>
        protected void OpenMenu()
        {
            if (Application.Current?.MainPage is FlyoutPage shell)
            {
                shell.IsPresented = true;
            }
        }

        private static MenuViewModel Menu => (Application.Current?.MainPage as FlyoutPage)?.Flyout?.BindingContext as MenuViewModel;

        public virtual void TipDismissed(string identifier)
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "TipDismissed" + identifier);
        }

        #endregion

        #region No data

        protected void CheckNoDataFound(int count, bool isFiltered)
        {
            CheckNoDataFound(count, null, isFiltered);
        }

        /// <summary>
        /// Sets NoDataFound when count is zero. An empty label keeps the default text, which
        /// depends on whether a search or filter narrowed the list.
        /// </summary>
        protected void CheckNoDataFound(int count, string label = null, bool isFiltered = false)
        {
            NoDataFound = count == 0;
            NoDataType = isFiltered ? NoDataType.Search : NoDataType.NoData;
            if (!NoDataFound)
            {
                return;
            }

            if (!string.IsNullOrEmpty(label))
            {
                NoDataFoundLabel = label;
            }
            else
            {
                NoDataFoundLabel = isFiltered
                    ? Translator.Translate("6452", "No results found")
                    : Translator.Translate("6450", "No Data Found");
            }

            if (NoDataFoundIcon == null || isFiltered)
            {
                NoDataFoundIcon = SvgIconLoader.GetStream(isFiltered ? CoreIcons.Search : CoreIcons.CircleInfo);
            }
        }

        #endregion

        #region INotifyPropertyChanged

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            if (property.Body is MemberExpression member)
            {
                OnPropertyChanged(member.Member.Name);
            }
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected bool SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref field, value, propertyName);
        }

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref field, value, propertyName);
        }

        /// <summary>
        /// The same as OnPropertyChanged; older screens use these names.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(propertyName);
        }

        protected void Notify([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(propertyName);
        }

        protected void KiNotify([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(propertyName);
        }

        protected void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(propertyName);
        }

        protected void NotifyOfPropertyChange<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(property);
        }

        /// <summary>
        /// The name of the property in () => Property, for NotifyPropertyChanged.
        /// </summary>
        protected static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            return property.Body is MemberExpression member ? member.Member.Name : null;
        }

        #endregion
    }
}
