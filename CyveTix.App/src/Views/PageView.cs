using System;
using System.Collections.Generic;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Controls.Views;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CyveTix.App.Views
{
    /// <summary>
    /// The page that hosts a view model's view. Its binding context is the view model, so the
    /// title, the navigation bar and the loading overlay follow it; the view itself sits in
    /// CurrentView. Tip balloons are laid over the view.
    /// </summary>
    public class PageView : ContentPage
    {
        private readonly Grid _root;
        private readonly ContentView _theView;
        private readonly Label _loadingLabel;
        private ContentView _currentView;
        private readonly Dictionary<string, View> _tips = new Dictionary<string, View>();

        public PageView()
        {
            NameScope.SetNameScope(this, new NameScope());

            _theView = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            NameScope.GetNameScope(this).RegisterName("TheView", _theView);

            _loadingLabel = new Label { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };
            var cancelButton = new Button { Text = Translator.Translate("9831", "Cancel"), HorizontalOptions = LayoutOptions.Center };
            cancelButton.Clicked += (sender, e) => (BindingContext as BaseViewModel)?.OnLoadingCancelled();
            var loadingScreen = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Children = { new ActivityIndicator { IsRunning = true }, _loadingLabel, cancelButton }
            };
            loadingScreen.SetBinding(IsVisibleProperty, nameof(BaseViewModel.IsLoading));

            _root = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            _root.Children.Add(_theView);
            _root.Children.Add(loadingScreen);
            Content = _root;

            this.SetBinding(TitleProperty, nameof(BaseViewModel.Title));
            MessagingCenter.Subscribe<BaseViewModel, string>(this, "CloseTooltip", (sender, identifier) => RemoveTip(identifier));
            MessagingCenter.Subscribe<BaseUserControl, string>(this, "CloseTooltip", (sender, identifier) => RemoveTip(identifier));
            this.SetBinding(NavigationPage.HasNavigationBarProperty, nameof(BaseViewModel.IsNavigationBarVisible));
        }

        /// <summary>
        /// The view shown on this page; its binding context is the page's view model.
        /// </summary>
        public ContentView CurrentView
        {
            get => _currentView;
            set
            {
                if (Equals(_currentView, value))
                {
                    return;
                }

                _currentView = value;
                _theView.Content = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set by views that pad themselves for the keyboard, so the page does not add padding too.
        /// </summary>
        public bool KeyboardPaddingOverride { get; set; }

        public void SetLoadingText(string text)
        {
            _loadingLabel.Text = text;
        }

        /// <summary>
        /// Closes the side menu of the shell, if one is open.
        /// </summary>
        public void CloseMenu()
        {
            if (Application.Current?.MainPage is FlyoutPage shell)
            {
                shell.IsPresented = false;
            }
        }

        /// <summary>
        /// Lays a tip balloon over the view; dismissing it removes it and tells the view model.
        /// </summary>
        public void ShowTip(BaseViewModel owner, string identifier, string text, LayoutOptions horizontalAlignment, LayoutOptions verticalAlignment,
            Thickness margin, TipHelper.TipDirection direction, LayoutOptions iconAlignment, int rotation = 0)
        {
            var tip = CreateTip(identifier, text, horizontalAlignment, verticalAlignment, margin, direction, iconAlignment, rotation);
            var tipLayer = new Grid { BackgroundColor = Color.FromRgba(0, 0, 0, 0.3) };
            tipLayer.Children.Add(tip.View);
            tip.DismissTapped += (sender, e) =>
            {
                RemoveTip(identifier);
                owner?.TipDismissed(identifier);
            };
            RemoveTip(identifier);
            _tips[identifier] = tipLayer;
            _root.Children.Add(tipLayer);
        }

        /// <summary>
        /// A tip balloon whose arrow points the direction's way, turned by rotation degrees more.
        /// </summary>
        public static TipBalloonViewModel CreateTip(string identifier, string text, LayoutOptions horizontalAlignment, LayoutOptions verticalAlignment,
            Thickness margin, TipHelper.TipDirection direction, LayoutOptions iconAlignment, int rotation)
        {
            return new TipBalloonViewModel(identifier)
            {
                Text = text,
                Margin = margin,
                HorizontalAlignment = horizontalAlignment,
                VerticalAlignment = verticalAlignment,
                IconAlignment = iconAlignment,
                ShowIconInTop = direction == TipHelper.TipDirection.Up || direction == TipHelper.TipDirection.Top || direction == TipHelper.TipDirection.Custom,
                ShowIconInBottom = direction == TipHelper.TipDirection.Down || direction == TipHelper.TipDirection.Bottom || direction == TipHelper.TipDirection.BottomRight,
                IconRotation = GetIconRotation(direction) + rotation,
                TipIcon = SvgIconLoader.GetStream(CoreIcons.ArrowRight)
            };
        }

        public void RemoveAllTips()
        {
            foreach (var identifier in new List<string>(_tips.Keys))
            {
                RemoveTip(identifier);
            }
        }

        /// <summary>
        /// Takes the tip away without reporting it as dismissed.
        /// </summary>
        public void RemoveTip(string identifier)
        {
            if (identifier != null && _tips.TryGetValue(identifier, out var tipLayer))
            {
                _tips.Remove(identifier);
                _root.Children.Remove(tipLayer);
            }
        }

        /// <summary>
        /// Lays a notification banner over the top of the page.
        /// </summary>
        public void ShowNotification(NotificationBar bar)
        {
            if (!_root.Children.Contains(bar))
            {
                _root.Children.Add(bar);
            }
        }

        public void RemoveNotification(NotificationBar bar)
        {
            _root.Children.Remove(bar);
        }

        /// <summary>
        /// The tab bar of the tabbed shell, under the view.
        /// </summary>
        public void SetTabMenu(View tabMenu)
        {
            // One tab bar serves every page of the tabbed shell: it moves to the newest page.
            (tabMenu.Parent as Layout<View>)?.Children.Remove(tabMenu);
            _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _root.Children.Add(tabMenu, 0, 1);
        }

        private static int GetIconRotation(TipHelper.TipDirection direction)
        {
            switch (direction)
            {
                case TipHelper.TipDirection.Up:
                case TipHelper.TipDirection.Top:
                case TipHelper.TipDirection.Custom:
                    return -90;
                case TipHelper.TipDirection.Down:
                case TipHelper.TipDirection.Bottom:
                    return 90;
                case TipHelper.TipDirection.BottomRight:
                    return 45;
                case TipHelper.TipDirection.Left:
                    return 180;
                default:
                    return 0;
            }
        }
    }
}
