using DryIoc;
using CyveTix.App.Constants;
using CyveTix.App.Controls.Views;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.ViewModels.UserSettings;
using CyveTix.DataSources.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
    public class TabMenuViewModel : BaseUserControl<TabMenuView>, ITabMenuViewModel
    {
        private readonly ICoreApplicationInfo _applicationInfo;
        private readonly INavigationService _navigationService;
        private readonly ICoreSettings _settings;
        private readonly List<IMenuItem> _menu;
        private bool _showCaptions;
        private bool _isNotificationIndicatorVisible;
        private bool _isPreviewVisible;
        private string _previewCaption;
        private Stream _previewIcon;
        private bool _isRetrievingMenuCounters;
        private ObservableCollection<TabItem> _items;

        public bool IsNotificationIndicatorVisible
        {
            get => _isNotificationIndicatorVisible;
            private set => SetValue(ref _isNotificationIndicatorVisible, value);
        }

        public bool IsPreviewVisible
        {
            get => _isPreviewVisible;
            set => SetValue(ref _isPreviewVisible, value);
        }

        public string PreviewCaption
        {
            get => _previewCaption;
            set => SetValue(ref _previewCaption, value);
        }

        public Stream PreviewIcon
        {
            get => _previewIcon;
            set => SetValue(ref _previewIcon, value);
        }

        public TabMenuViewModel(
            ICoreApplicationInfo applicationInfo,
            INavigationService navigationService,
            ICoreSettings settings)
        {
            _settings = settings;
            _applicationInfo = applicationInfo;
            _navigationService = navigationService;
            Items = new ObservableCollection<TabItem>();
            _menu = new List<IMenuItem>();

            MessagingCenter.Subscribe<MenuEditorViewModel>(this, "FilterChanged", _ =>
            {
                InitTabs(true);
            });

            MessagingCenter.Subscribe<BaseViewModel>(this, "UpdateMenu", _ =>
            {
                InitTabs(true);
            });

            MessagingCenter.Subscribe<CalvetroApplication>(this, "SetMenuCounters", _ =>
            {
                SetMenuCounters();
            });

            MessagingCenter.Subscribe<BaseViewModel>(this, "SetMenuCounters", _ =>
            {
                SetMenuCounters();
            });

            MessagingCenter.Subscribe<IThemeChanged>(this, "ThemeChanged", _ =>
            {
                foreach (var item in Items)
                {
                    item.RefreshTheme();
                }
            });
        }

        public ObservableCollection<TabItem> Items
        {
            get => _items;
            set => SetValue(ref _items, value);
        }

        public void ResetSelectedTab()
        {
            if (_applicationInfo.HomeViewModel != null)
            {
                var homeItem = Items?.FirstOrDefault(x => x.NavigationMenuItem.ViewModelType == _applicationInfo.HomeViewModel);
                SetSelected(homeItem);
            }
            else
            {
                SetSelected(Items?.FirstOrDefault());
            }
        }

        public void InitTabs()
        {
            InitTabs(false);
        }

        private async void SetMenuCounters()
        {
            if (_isRetrievingMenuCounters)
            {
                return;
            }

            var menuItems = _applicationInfo.Menu;

            if (menuItems != null)
            {
                _isRetrievingMenuCounters = true;
                var application = (CalvetroApplication)Application.Current;
                foreach (var item in menuItems)
                {
                    if (item is NavigationMenuItem navItem && navItem.HasUnreadCounter)
                    {
                        try
                        {
                            navItem.UnreadCount = await application.GetMenuCounter(navItem.Identifier);
                            var tabItem = Items.FirstOrDefault(x => x.Identifier != null && x.Identifier.Equals(navItem.Identifier));
                            tabItem?.UpdateUnreadCount();
                        }
                        catch (Exception)
                        {
                            navItem.UnreadCount = 0;
                        }
                    }
                }

                IsNotificationIndicatorVisible = NotificationService.HasUnreadNotifications();
                _isRetrievingMenuCounters = false;
            }
        }

        public void InitTabs(bool rebuild)
        {
            Items.Clear();
            _menu.Clear();

            if (_applicationInfo.Menu != null)
            {
                var tabCount = 0;
                foreach (var item in _applicationInfo.Menu.OrderBy(o => o.Order))
                {
                    if (tabCount < 4)
                    {
                        if (item is NavigationMenuItem navItem)
                        {
                            var tabItem = new TabItem(navItem, new Command<TabItem>(OnTapped))
                            {
                                ShowCaption = _showCaptions,
                                OnLongPressCommand = new Command<TabItem>(OnLongPress)
                            };
                            var menuInfo = _settings.GetMenuInfo("menu_" + item.Identifier);
                            if (menuInfo != null)
                            {
                                if (!string.IsNullOrWhiteSpace(menuInfo.CustomCaption))
                                {
                                    tabItem.Caption = menuInfo.CustomCaption;
                                }
                            }
                            Items.Add(tabItem);
                            tabCount++;
                        }
                        else
                        {
                            if (!(item is SeperatorMenuItem))
                            {
                                _menu.Add(item);
                            }
                        }
                    }
                    else
                    {
                        _menu.Add(item);
                    }
                }

                var moreItem = new TabItem(
                    new NavigationMenuItem("more")
                    {
                        Caption = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Translator.Translate("38529", "More")),
                        IconSource = SvgIconLoader.GetStream(typeof(CoreIcons), CoreIcons.MenuMore),
                        AltIconSource = SvgIconLoader.GetStream(typeof(CoreIcons), CoreIcons.MenuMoreDark),
                        SelectedIconSource = SvgIconLoader.GetStream(typeof(CoreIcons), CoreIcons.MenuMoreSelect),
                        ViewModelType = typeof(IMoreViewModel)
                    },
                    new Command<TabItem>(OnTapped))
                    {
                        OnLongPressCommand = new Command<TabItem>(OnLongPress),
                        ShowCaption = _showCaptions
                    };

                Items.Add(moreItem);
                if (rebuild)
                {
                    SetSelected(moreItem);
                    MessagingCenter.Send(this, "MoreMenuChanged", _menu);
                }
                else
                {
                    if (_applicationInfo.HomeViewModel != null)
                    {
                        var tabItem = Items.FirstOrDefault(x => x.NavigationMenuItem.ViewModelType == _applicationInfo.HomeViewModel);
                        SetSelected(tabItem);
                    }
                    else
                    {
                        SetSelected(Items.First());
                    }
                }
            }

            SetMenuCounters();
        }

        private async void OnLongPress(TabItem item)
        {
            if (item != null && !string.IsNullOrWhiteSpace(item.TooltipCaption))
            {
                IsPreviewVisible = true;
                PreviewCaption = item.TooltipCaption;
                PreviewIcon = item.IconSource;
                Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                {
                    if (PreviewCaption.Equals(item.Caption))
                    {
                        IsPreviewVisible = false;
                    }

                    return false;
                });
            }
        }

        private void OnTapped(TabItem item)
        {
            if (item != null)
            {
                IsPreviewVisible = false;
                SetSelected(item);

                var navItem = item.NavigationMenuItem;
                if ("more".Equals(navItem.Identifier))
                {
                    var settings = IoC.Container.Resolve<ICoreSettings>();
                    TipHelper.StoreReadSetting(CoreTooltips.AdvertiseMoreButton, settings);
                    MessagingCenter.Send<BaseUserControl, string>(this, "CloseTooltip", CoreTooltips.AdvertiseMoreButton);

                    _navigationService.NavigateFromMenu(navItem.ViewModelType, _menu);
                }
                else
                {
                    _navigationService.NavigateFromMenu(navItem.ViewModelType);
                }
            }
        }

        private void SetSelected(TabItem item)
        {
            foreach (var i in Items)
            {
                i.SetSelected(false);
            }

            item?.SetSelected(true);
        }
    }
}
