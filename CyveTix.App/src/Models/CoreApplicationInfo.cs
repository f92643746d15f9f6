/*
 * Base class for an app's descriptive settings: identity, analytics keys, feature flags, theme
 * defaults and the side menu. Subclasses define the abstract members, notably Menu. BuildMenu then
 * copies every Menu item into EditableMenu, refills Menu with the selected items in their saved
 * order, and makes sure both lists start with a separator. WhatsNew is loaded lazily from an
 * embedded JSON resource named after AppIdentifier and the runtime platform. The core settings and
 * settings services are resolved from the IoC container on first use and cached in fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

using Xamarin.Essentials;

using CyveTix.App.Controls.CellModels;
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Models;

using DryIoc;

using Xamarin.Forms;

namespace CyveTix.App.Models
{
    public abstract class CoreApplicationInfo : Interfaces.ICoreApplicationInfo
    {
        #region  Private variables
        private ISettings              _settings;
        private ICoreSettings          _coreSettings;
        /// <summary>
        /// Holds the cached result of InitWhatsNew. It stays null if loading threw, so the next
        /// read of WhatsNew tries again.
        /// </summary>
        private List<WhatsNewDetail>   _whatsNew;
        #endregion

        #region Public properties
        /// <summary>
        /// Created once with the instance and never replaced, so handlers attached to its
        /// ImageChanged stay attached.
        /// </summary>
        public CalvetroUser CurrentUser { get; } = new CalvetroUser();

        public string Version
        {
            get;
            set;
        }

        public double ServerVersion
        {
            get;
            set;
        }

        public bool IsPinEnforced
        {
            get;
            set;
        }

        public virtual string PushHubPath => string.Empty;

        public virtual string PushHubAccessKey => string.Empty;

        public bool IsPinUnlocked
        {
            get;
            set;
        }

        public Type HomeViewModel
        {
            get;
            set;
        }

        public virtual string MapToken => string.Empty;

        public Type MainPage => typeof(Views.PageView);

        public virtual bool UseFullscreenLoadingIndicator => true;

        public virtual CyveTix.Helpers.MenuType MenuType { get; set; }

        public virtual CyveTix.Helpers.MenuType DefaultMenuType => CyveTix.Helpers.MenuType.Extended;

        /// <summary>
        /// Stays null until BuildMenu runs with IsEditMenuVisible true. After that it holds every
        /// item Menu had, whether selected or not.
        /// </summary>
        public virtual List<IMenuItem> EditableMenu { get; set; } = null;

        #endregion

        #region Abstract public properties

        public abstract string AppIdentifier
        {
            get;
        }

        public abstract string AppDisplayName
        {
            get;
        }

        public abstract string AndroidAnalyticsProperty
        {
            get;
        }

        public abstract string iOSAnalyticsProperty
        {
            get;
        }

        public abstract string UWPAnalyticsProperty
        {
            get;
        }

        public virtual string OpenInIntroText => Translator.Translate("43800", "What do you want to do with this file?");

        public abstract string ApplicationGlyph
        {
            get;
        }

        /// <summary>
        /// BuildMenu clears and refills this list in place, so a subclass must provide a non-null,
        /// mutable list before calling it.
        /// </summary>
        public abstract List<IMenuItem> Menu { get; protected set; }

        public virtual bool MenuIconsOriginalColor => false;

        public virtual string AndroidEULAFilename { get; }
        public virtual string iOSEULAFilename { get; }
        public virtual string UWPEULAFilename { get; }

        public virtual bool UseTips => true;

        public virtual bool MakeSafeInsetsVisible => false;

        public virtual bool HideNotificationsStateLabelInSettings => false;
        #endregion

        #region Single whats new definition
        public List<WhatsNewDetail> WhatsNew
        {
            get
            {
                // A failed load returns a fresh empty list without caching it, so every later read
                // repeats the attempt.
                if (_whatsNew == null)
                {
                    try
                    {
                        _whatsNew = InitWhatsNew();
                    }
                    catch (Exception)
                    {
                        return new List<WhatsNewDetail>();
                    }
                }

                return _whatsNew;
            }
        }
        #endregion

        public virtual bool IsEditMenuVisible => true;

        public virtual bool ShowNotificationCenterInMenu => true;

        public virtual bool IsPrivacyStatementVisible => true;

        public virtual bool ShowChevronsInMenu => false;
        public virtual bool IsThemeSettinsVisible => false;
        public virtual bool IsMailAppSelectionVisible => true;
        public virtual bool IsAboutVisibleInSettings => true;
        public virtual bool IsVersionHistoryVisibleInSettings => true;

        public virtual ThemeHelper.Theme DefaultTheme => ThemeHelper.Theme.Classic;

        public virtual string CustomMenuSubDescription => string.Empty;

        public virtual bool UseHardwareScanner => false;

        public virtual bool ShowConnectionNotifications => false;

        public virtual bool IgnoreConnectionOfflineErrors => false;

        /// <summary>
        /// By default switching is allowed and the error message is empty; overrides can refuse and
        /// supply a message.
        /// </summary>
        public virtual Task<Interfaces.SwitchResult> AllowSwitchEnvironment()
        {
            return Task.FromResult(new Interfaces.SwitchResult() { Allow = true, ErrorMessage = string.Empty });
        }

        /// <summary>
        /// Returns an already completed task and does nothing; subclasses override this to clear
        /// their own data.
        /// </summary>
        public virtual Task ResetData()
        {
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Rebuilds the visible menu from the items the subclass placed in Menu, applying the
        /// selection and order stored in core settings.
        /// </summary>
        public virtual void BuildMenu()
        {
            // When this flag is false, Menu stays exactly as the subclass built it and
            // EditableMenu keeps its current value.
            if (IsEditMenuVisible) 
            { 
                // Fill our Editable menu with all the items we define
                EditableMenu = new List<IMenuItem>();
                // Copies references, not items, so the Selected and Order changes below affect the
                // same objects in both lists.
                EditableMenu.AddRange(Menu);

                // Clear the menu
                Menu.Clear();

                // Add a temporary list of all menuitems we want to see in the original menu
                List<IMenuItem> setMenu = new List<IMenuItem>();

                // Each item is first reset to selected at its DefaultOrder, then overridden by any
                // saved setting.
                foreach (IMenuItem setting in EditableMenu)
                {
                    setting.Selected = true;
                    setting.Order = setting.DefaultOrder;

                    // The lookup key is the identifier prefixed with "menu_"; for example,
                    // identifier Home reads the key menu_Home.
                    MenuSetting savedMenuSetting = GetCoreSettings().GetMenuInfo("menu_" + setting?.Identifier);

                    if (savedMenuSetting != null)
                    {
                        setting.Selected = savedMenuSetting.IsSelected;
                        // A saved order of zero or less is ignored. For example, saved Order 0
                        // with DefaultOrder 3 leaves Order at 3, while saved Order 5 sets it to 5.
                        if (savedMenuSetting.Order > 0)
                        {
                            setting.Order = savedMenuSetting.Order;
                        }
                    }

                    if (setting.Selected)
                    {
                        setMenu.Add(setting);
                    }
                }

                // Readd the selected list to the original menu, in the desired order
                foreach (var selected in setMenu.OrderBy(o => o.Order))
                {
                    // OrderBy is a stable sort, so items with equal Order keep their EditableMenu
                    // sequence.
                    Menu.Add(selected);
                }

                // If the first item is not a seperator insert a seperator at the top so we can
                // still make modifications to the menu again.
                IMenuItem firstMenuItem = Menu.FirstOrDefault(x => x is SeperatorMenuItem || x is NavigationMenuItem);
                // Only separator and navigation items count when finding the first entry. Other
                // IMenuItem types are skipped.
                IMenuItem firstEditableMenuItem = EditableMenu.FirstOrDefault(x => x is SeperatorMenuItem || x is NavigationMenuItem);


                // If Menu has none of these items, firstMenuItem is null, which is not a
                // separator, so a separator is still inserted.
                bool isFirstMenuItemSeparatorItem = firstMenuItem is SeperatorMenuItem;
                if (!isFirstMenuItemSeparatorItem)
                {
                    // Each list gets its own new separator instance, so the two lists never share
                    // one object.
                    SeperatorMenuItem separatorItem = new SeperatorMenuItem("MandatorySeparator") { MenuItemIdentifier = 777 };
                    Menu.Insert(0, separatorItem);
                }

                bool isFirstEditableItemSeparatorItem = firstEditableMenuItem is SeperatorMenuItem;
                if (!isFirstEditableItemSeparatorItem)
                {
                    SeperatorMenuItem separatorItem = new SeperatorMenuItem("MandatorySeparator") { MenuItemIdentifier = 777 };
                    // Same check for EditableMenu: a separator is inserted only when its first
                    // separator-or-navigation entry is not a separator.
                    EditableMenu.Insert(0, separatorItem);
                }
            }
        }

        /// <summary>
        /// Returning null means the app adds no custom resources for the given theme.
        /// </summary>
        public virtual ResourceDictionary GetCustomTheme(ThemeHelper.Theme theme)
        {
            return null;
        }

        #region Load whats new
        private List<WhatsNewDetail> InitWhatsNew()
        {
            Assembly assembly = this.GetType().GetTypeInfo().Assembly;
            // The resource name is AppIdentifier + ".WhatsNew." + platform + ".json"; for example,
            // AppIdentifier X on Android gives X.WhatsNew.Android.json. It is looked up in the
            // assembly of the concrete subclass, since GetType returns the runtime type.
            Stream stream = assembly.GetManifestResourceStream(this.AppIdentifier + ".WhatsNew." + Device.RuntimePlatform + ".json");

            string text;
            if (stream != null)
            {
                // Disposing the reader also closes the resource stream.
                using (var reader = new System.IO.StreamReader(stream, Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }
            }
            else
            {
                // Fallback used when no resource exists: one placeholder entry, written in
                // single-quoted JSON, which Json.NET accepts.
                text = "[ {'vn': '0.0','d': [ {'en': 'Not supplied','nl': 'Niet ingegeven' } ] } ]";
            }

            // Malformed JSON throws here, and the WhatsNew getter catches that exception.
            return JsonConvert.DeserializeObject<List<WhatsNewDetail>>(text);
        }
        #endregion 

        #region Copy paste code to prevent multiple calls to GetSettings
        /// <summary>
        /// Resolved from the container on the first call and cached; later calls return that same
        /// instance.
        /// </summary>
        protected ICoreSettings GetCoreSettings()
        {     
            if (_coreSettings == null)
            {
                _coreSettings = IoC.Container.Resolve<ICoreSettings>();

            }

            return _coreSettings;
        }
        /// <summary>
        /// Uses the same lazy resolve-and-cache pattern as GetCoreSettings.
        /// </summary>
        protected ISettings GetSettings()
        {
            if (_settings == null)
            {
                _settings = IoC.Container.Resolve<ISettings>();

            }
            return _settings;
        }
        #endregion
    }
}
