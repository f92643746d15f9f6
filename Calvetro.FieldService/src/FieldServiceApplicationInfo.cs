/*
 * Configures the field service app on top of the shared ApplicationInfo base. It fixes identity,
 * theme and analytics values, picks the signing mode from a server setting and the server version,
 * and builds the side menu. Local storage is two SQLite sources, the main one and a conflict one,
 * with the same table set: EnsureData creates missing tables in both, and ResetData drops and
 * recreates them and clears two device flags. Switching environment is refused while the conflict
 * store holds any to-do row or the work repository reports local changes. The
 * UseDevicePreviewWarning flag links BuildMenu, which sets it after warning once, and ResetData,
 * which clears it.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.Models;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.DataSources;
using Calvetro.FieldService.Helpers;
using Calvetro.FieldService.Repositories;
using Calvetro.FieldService.ViewModels;
using TorveDor.Document.Constants;
using TorveDor.Request.Constants;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;
using Calvetro.FieldService.Models;
using CyveTix.App.Models;
using CyveTix.Models;
using System.Net.Http;
using SQLite;
using TorveDor.Item.Constants;
using Newtonsoft.Json;

namespace Calvetro.FieldService
{
    public class FieldServiceApplicationInfo : ApplicationInfo
    {
        /// <summary>
        /// Menu identifiers are fixed keys, not positions: files is 4 and master data is 3 even
        /// though files comes first in the list. Separators and the switch use 97 to 99, above the
        /// navigation keys.
        /// </summary>
        public const int MENU_SERVICELIST = 1;
        public const int MENU_CONFLICTLIST = 2;
        public const int MENU_FILES = 4;
        public const int MENU_MASTER = 3;
        public const int MENU_REQUESTS = 5;
        public const int MENU_WORKFLOW = 6;
        public const int MENU_SEPARATOR1 = 97;
        public const int MENU_SEPARATOR2 = 98;
        public const int MENU_SWITCH = 99;

        public FieldServiceApplicationInfo() : base()
        {
        }
        public bool IsConflictMode { get; set; }

        public SignProcessMode SignProcessMode
        {
            get
            {
                // Reads the UseDevicePreview value requested through the SERVICEMANAGEMENT group
                // in SynergySettingsToRetrieve. A missing setting or a null value means
                // Device_Signature.
                var setting = SynergySettings.FirstOrDefault(s => s.Name.Equals("UseDevicePreview"));

                if (setting is null || setting.Value is null)
                {
                    return SignProcessMode.Device_Signature;
                }
                int result = 0;

                // A value that does not parse leaves result at 0, so it is handled exactly like a
                // stored 0.
                Int32.TryParse(setting.Value.ToString(), out result);

                // The same stored number maps to different modes depending on the server version.
                // For example, a value of 2 gives Device_Signature below 258 and also from 258 up
                // to below 258.1, but SSRS_Signature from 258.1 on. Below 258, only 0 gives
                // SSRS_Composed.
                if (ServerInfo.ServerVersion < 258)
                {
                    if (result == 0) return SignProcessMode.SSRS_Composed;
                    return SignProcessMode.Device_Signature;
                }
                else if (ServerInfo.ServerVersion < 258.1)
                {
                    // In this range, 0 and any value above 3 fall through to the final
                    // Device_Signature return.
                    if (result == 1) return SignProcessMode.SSRS_Composed;
                    if (result == 2) return SignProcessMode.Device_Signature;
                    if (result == 3) return SignProcessMode.SSRS_Signature;
                }
                else
                {
                    // From 258.1 on, both 2 and 3 give SSRS_Signature, and values above 3 fall
                    // through to Device_Signature.
                    if (result == 0) return SignProcessMode.SSRS_Composed;
                    if (result == 1) return SignProcessMode.Device_Signature;
                    if (result == 2) return SignProcessMode.SSRS_Signature;
                    if (result == 3) return SignProcessMode.SSRS_Signature;
                }
                return SignProcessMode.Device_Signature;
            }
        }

        public override async Task<SwitchResult> AllowSwitchEnvironment()
        {
            // Any row in the conflict store's DBTodoItem table blocks the switch and returns a
            // translated message.
            var conflictDataSource = IoC.Container.Resolve<IConflictSqlDataSource>();
            if (conflictDataSource != null)
            {
                var conflicts = await conflictDataSource.Connection.QueryAsync<DBTodoItem>($"SELECT * FROM {nameof(DBTodoItem)}");
                if (conflicts.Count > 0)
                {
                    return new SwitchResult() { Allow = false, ErrorMessage = Translator.Translate("42522", "Conflicts found during last update.") };
                }

                // The local-change check runs only when the conflict source resolved. If that
                // resolve gave null, both checks are skipped and the switch is allowed.
                var iWorkRepository = IoC.Container.Resolve<IWorkRepository>();
                if (iWorkRepository != null)
                {
                    if (await iWorkRepository.HasLocalChanges())
                    {
                        return new SwitchResult() { Allow = false, ErrorMessage = Translator.Translate("43918", "You have local changes. Please update your work first to Calvetro Synergy Enterprise.") };
                    }
                }
            }
            return new SwitchResult() { Allow = true, ErrorMessage = string.Empty };
        }

        public override bool UseAdminMenuRights
        {
            get => true;
        }

        public override NetworkCredential DemoCredentials
        {
            get
            {
                return new NetworkCredential("DEMOUSER", "<DEMO_PASSWORD>");
            }
        }


        public override bool AllowOfflineStartup => true;

        public override bool UseTips => true;


        public override string AppIdentifier => "Calvetro.FieldService";


        public override string AppDisplayName => "Field Service H";

        public override double MinimumVersion => 252;

        public override string ApplicationGlyph => Characters.MAN_ACCESS_SLASH;


        /// <summary>
        /// Switch follows the system dark mode setting, which GetCustomTheme resolves to Dark or
        /// Light.
        /// </summary>
        public override ThemeHelper.Theme DefaultTheme => ThemeHelper.Theme.Switch;

        public override bool IsThemeSettinsVisible => true;

        public override bool MenuIconsOriginalColor => false;

        /// <summary>
        /// Builds a new dictionary on every read. It maps the settings group name to each setting
        /// name and the type its value is read as. UseDevicePreview from this list feeds
        /// SignProcessMode.
        /// </summary>
        public override Dictionary<string, Dictionary<string, Type>> SynergySettingsToRetrieve => new Dictionary<string, Dictionary<string, Type>>()
        {
            {
                "SERVICEMANAGEMENT", new Dictionary<string, Type>()
                {
                    {"UseDevicePreview", typeof(int) },
                    {"DocTypeServiceSlip", typeof(int) },
                    {"DocTypeServiceContract", typeof(int) },
                    {"ReportMobileServicesWithSignature", typeof(string) },
                }
            }
        };

        public override List<IMenuItem> Menu { get; protected set; }

        public override string AndroidAnalyticsProperty => "<ANDROID_ANALYTICS_APP_ID>";

        public override string iOSAnalyticsProperty => "<IOS_ANALYTICS_APP_ID>";

        public override string UWPAnalyticsProperty => "<UWP_ANALYTICS_APP_ID>";

        /// <summary>
        /// The base reset runs first, and then both SQLite sources are emptied and rebuilt.
        /// Clearing UseDevicePreviewWarning lets BuildMenu show its sign mode notification again
        /// after a reset.
        /// </summary>
        public override async Task ResetData()
        {
            await base.ResetData();
            var sqlDataSource = IoC.Container.Resolve<CyveTix.DataSources.Interfaces.ISqlDataSource>();
            if (sqlDataSource != null)
            {
                await ResetDataSource(sqlDataSource);
            }
            var sqlConflictDataSource = IoC.Container.Resolve<IConflictSqlDataSource>();
            if (sqlConflictDataSource != null)
            {
                await ResetDataSource(sqlConflictDataSource);
            }

            var settings = IoC.Container.Resolve<ISettings>();
            if (settings != null)
            {
                settings.SetBoolValue("FieldServiceLocal", false);
                settings.SetBoolValue("UseDevicePreviewWarning", false);
            }
        }

        /// <summary>
        /// Drops the app's tables and then recreates them through CreateTables. When it finishes,
        /// the source has the full table set with no rows.
        /// </summary>
        public static async Task ResetDataSource(ISqlDataSource sqlDataSource)
        {
            await sqlDataSource.Connection.DropTableAsync<DBWarehouse>();
            await sqlDataSource.Connection.DropTableAsync<DBHourItem>();
            await sqlDataSource.Connection.DropTableAsync<DBProblem>();
            await sqlDataSource.Connection.DropTableAsync<DBSolution>();
            await sqlDataSource.Connection.DropTableAsync<DBMaterialItem>();
            await sqlDataSource.Connection.DropTableAsync<DBDocument>();
            await sqlDataSource.Connection.DropTableAsync<DBDocumentAttachment>();
            await sqlDataSource.Connection.DropTableAsync<DBAttachment>();
            await sqlDataSource.Connection.DropTableAsync<DBError>();
            await sqlDataSource.Connection.DropTableAsync<DBMainCard>();
            await sqlDataSource.Connection.DropTableAsync<DBSolution>();
            await sqlDataSource.Connection.DropTableAsync<DBHourLine>();
            await sqlDataSource.Connection.DropTableAsync<DBMaterialLine>();
            await sqlDataSource.Connection.DropTableAsync<DBSignData>();
            await sqlDataSource.Connection.DropTableAsync<DBConfigurationHeader>();
            await sqlDataSource.Connection.DropTableAsync<DBFreeField>();
            await sqlDataSource.Connection.DropTableAsync<DBFreeFieldDescription>();
            await sqlDataSource.Connection.DropTableAsync<DBSerialNumberItem>();
            await sqlDataSource.Connection.DropTableAsync<DBTodoItem>();
            await sqlDataSource.Connection.DropTableAsync<DBRating>();
            await CreateTables(sqlDataSource);
        }

        /// <summary>
        /// Both resolved sources must be non-null here, because no null check is made. sqlite-net's
        /// CreateTableAsync creates a table only when it is missing and keeps the rows of an
        /// existing one, so this can run on every start without losing data.
        /// </summary>
        public override async Task EnsureData()
        {
            await base.EnsureData();

            await CreateTables(IoC.Container.Resolve<ISqlDataSource>());
            await CreateTables(IoC.Container.Resolve<IConflictSqlDataSource>());
        }

        /// <summary>
        /// Covers the same table types that ResetDataSource drops. A new table type needs an entry
        /// in both lists, or a reset would keep its rows or the table would never be created.
        /// </summary>
        private static async Task CreateTables(ISqlDataSource sqlDataSource)
        {
            await sqlDataSource.Connection.CreateTableAsync<DBWarehouse>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBHourItem>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBProblem>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBSolution>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBMaterialItem>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBDocument>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBDocumentAttachment>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBAttachment>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBMainCard>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBSolution>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBHourLine>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBMaterialLine>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBSignData>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBConfigurationHeader>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBError>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBFreeField>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBFreeFieldDescription>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBSerialNumberItem>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBTodoItem>(CreateFlags.None);
            await sqlDataSource.Connection.CreateTableAsync<DBRating>(CreateFlags.None);
        }

        /// <summary>
        /// The notification fires only while UseDevicePreviewWarning is false, and then the flag is
        /// set. It is therefore shown once until ResetData clears the flag.
        /// </summary>
        public override void BuildMenu()
        {
            if (SignProcessMode == SignProcessMode.SynergyClassic)
            {
                var settings = IoC.Container.Resolve<ISettings>();
                if (settings != null)
                {
                    if (!settings.GetBoolValue("UseDevicePreviewWarning"))
                    {
                        NotificationService.ShowAndSaveNotification(Translator.TranslateToDo("The classical sign process mode is not supported in this App. You are not able to sign unless changed by your Synergy administrator."), Translator.Translate("8606", "General"), "system", string.Empty, true, 7);
                        settings.SetBoolValue("UseDevicePreviewWarning", true);
                    }
                }
            }

            // List order is display order, and the optional ZALREZO insert below depends on these
            // positions.
            Menu = new List<IMenuItem>()
            {
                new FSMenuItem()
                {
                    Identifier = "LocalSwitch",
                    Caption = Translator.TranslateToDo("Local / Online Switch"),
                    IconSource = SvgIconLoader.GetStream(typeof(FieldServiceIcons), FieldServiceIcons.Toggle),
                    MenuItemIdentifier = MENU_SWITCH,
                },
                new SeperatorMenuItem("Separator1") { MenuItemIdentifier = MENU_SEPARATOR1 },
                new NavigationMenuItem("ServiceList")
                {
                    MenuItemIdentifier = MENU_SERVICELIST,
                    Caption = "Service list",
                    TermId = "40910",
                    AnalyticsEvent = "TodoListTapped",
                    IconSource = SvgIconLoader.GetStream(typeof(FieldServiceIcons), FieldServiceIcons.TodoList),
                    ViewModelType = typeof(IToDoListViewModel),
                    HasUnreadCounter = false
                },
                new NavigationMenuItem("Workflow")
                {
                    MenuItemIdentifier = MENU_WORKFLOW,
                    Caption = "$Workflow",
                    TermId = "224",
                    AnalyticsEvent = "Inbox",
                    IconSource = SvgIconLoader.GetStream(typeof(RequestIcons), RequestIcons.Inbox),
                    ViewModelType = typeof(IInboxViewModel),
                    HasUnreadCounter = true,
                    AvailableForHomeView = true
                },
                new NavigationMenuItem("DocumentList")
                {
                    MenuItemIdentifier = MENU_FILES,
                    Caption = "Files",
                    TermId = "5888",
                    AnalyticsEvent = "DocumentListTapped",
                    IconSource = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Document),
                    ViewModelType = typeof(IOfflineDocumentsViewModel),
                    HasUnreadCounter = false
                },
                new NavigationMenuItem("ConflictList")
                {
                    MenuItemIdentifier = MENU_CONFLICTLIST,
                    Caption = "Conflict list",
                    TermId = "42523",
                    AnalyticsEvent = "ConflictListTapped",
                    IconSource = SvgIconLoader.GetStream(typeof(FieldServiceIcons), FieldServiceIcons.Conflicts),
                    ViewModelType = typeof(IConflictListViewModel),
                    HasUnreadCounter = true
                },
                new SeperatorMenuItem("Separator2") { MenuItemIdentifier = MENU_SEPARATOR2} ,
                new NavigationMenuItem("MasterData")
                {
                    MenuItemIdentifier = MENU_MASTER,
                    Caption = "Master data",
                    TermId = "8837",
                    AnalyticsEvent = "MasterDataTapped",
                    IconSource = SvgIconLoader.GetStream(typeof(FieldServiceIcons), FieldServiceIcons.MasterData),
                    ViewModelType = typeof(ISynchronizeDataViewModel),
                    HasUnreadCounter = false,
                },
                new NavigationMenuItem("Requests")
                {
                    MenuItemIdentifier = MENU_REQUESTS,
                    Caption = "$Requests",
                    TermId = "17",
                    AnalyticsEvent = "ActivitiesList",
                    IconSource = SvgIconLoader.GetStream(typeof(RequestIcons), RequestIcons.Request),
                    ViewModelType = typeof(IRequestListViewModel),
                    HasUnreadCounter = false,
                },
            };
            // When the server reports the ZALREZO module, an hour overview item is inserted at
            // index 5. The items before it are the switch at 0, separator 1, service list 2,
            // workflow 3 and files 4, so it lands between Files and Conflict list.
            if (ServerInfo.CSModules.Contains("ZALREZO"))
            {
                Menu.Insert(5, new NavigationMenuItem("ZALREZOHourOverview")
                {
                    Caption = "Hour overview",
                    TermId = "219704",
                    AnalyticsEvent = "ZALREZOHourOverviewTapped",
                    IconSource = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Document),
                    ViewModelType = typeof(IZALREZOHourOverviewViewModel),
                    HasUnreadCounter = false,
                });
            }

            // DefaultOrder is numbered from 1 only after the optional insert, so it matches the
            // final list. Without ZALREZO the conflict list gets 6, and with it the conflict list
            // gets 7. base.BuildMenu runs last, after Menu and the orders are set.
            var order = 0;
            foreach (var menuItem in Menu)
            {
                order++;
                menuItem.DefaultOrder = order;
            }

            base.BuildMenu();
        }

        /// <summary>
        /// None falls back to DefaultTheme, which is Switch, and Switch picks Dark or Light from
        /// the system setting, so the recursion ends within two further calls. Dark and Red_Dark
        /// share the dark theme, and every other value gets the light theme.
        /// </summary>
        public override ResourceDictionary GetCustomTheme(ThemeHelper.Theme theme)
        {
            if (theme == ThemeHelper.Theme.None)
            {
                return GetCustomTheme(DefaultTheme);
            }
            if (theme == ThemeHelper.Theme.Switch)
            {
                if (ThemeHelper.SystemIsDarkMode())
                    return GetCustomTheme(ThemeHelper.Theme.Dark);
                return GetCustomTheme(ThemeHelper.Theme.Light);
            }
            if (theme == ThemeHelper.Theme.Dark || theme == ThemeHelper.Theme.Red_Dark)
            {
                return new Themes.FieldServiceDarkTheme();
            }
            return new Themes.FieldServiceLightTheme();
        }
    }

}
