/*
 * Backs the timeline notification settings screen. IsPushEnabled reads and writes the social
 * notifications flag straight through ISocialSettingsDataSource, so there is no local copy to keep
 * in sync. OnInitialized reads the stored DBSocialPushType rows once. It then builds a single
 * Timeline group with one cell model per type from SocialPushTypes, each marked blocked when a row
 * shares its ID. The finished group is published through SocialTypeList, with IsLoading set for
 * the length of the load.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers.Collections;
using CyveTix.Synergy.Interfaces;
using TorveDor.Social.Constants;
using TorveDor.Social.Controls.Cells.CellModels;
using TorveDor.Social.DataSources;
using TorveDor.Social.Models;

namespace TorveDor.Social.ViewModels
{
    /// <summary>
    /// Social push settings: one switch for all timeline notifications and, while it is on, a
    /// switch per notification kind. A kind that is switched off is kept as a DBSocialPushType row,
    /// which SocialPushHandler reads to drop those pushes.
    /// </summary>
    public class SocialPushSettingsViewModel : BaseViewModel, ISocialPushSettingsViewModel
    {
        private readonly IApplicationInfo _applicationInfo;
        private readonly ISqlDataSource _sqlDataSource;
        private readonly ISocialSettingsDataSource _socialSettings;
        private ObservableCollection<GroupingCollection<SocialPushTypeCellModel>> _socialTypeList;

        public SocialPushSettingsViewModel(IApplicationInfo applicationInfo, ISqlDataSource sqlDataSource, ISocialSettingsDataSource socialSettings)
        {
            AnalyticsScreenName = "SocialPushSettings";
            _applicationInfo = applicationInfo;
            _sqlDataSource = sqlDataSource;
            _socialSettings = socialSettings;
            Titlebar = new TitlebarViewModel(Translator.Translate("42826", "Timeline"), true, false);
        }

        public TitlebarViewModel Titlebar { get; }

        public Stream BlockPushIcon => SvgIconLoader.GetStream(CoreIcons.Bell);

        public string BlockAllText => Translator.TranslateToDo("Timeline notifications");

        public string BlockPushExplanation => Translator.TranslateToDo("Choose the timeline notifications you want to receive.");

        /// <summary>
        /// The social notifications setting itself, the same one the push handler switches.
        /// </summary>
        public bool IsPushEnabled
        {
            get => _socialSettings.SocialNotificationsEnabled;
            set
            {
                // Writes and notifies only on a real change, so rebinding the current value
                // neither touches the stored setting nor raises PropertyChanged.
                if (_socialSettings.SocialNotificationsEnabled == value)
                {
                    return;
                }

                _socialSettings.SocialNotificationsEnabled = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<GroupingCollection<SocialPushTypeCellModel>> SocialTypeList
        {
            get => _socialTypeList;
            private set
            {
                // ObservableCollection does not override Equals, so this compares references and
                // only a new list instance raises PropertyChanged.
                if (Equals(_socialTypeList, value))
                {
                    return;
                }

                _socialTypeList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// An async void override, so nothing awaits it: the base initialisation runs first, and
        /// load errors are caught and reported inside.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();
            IsLoading = true;

            // Created before the try so that a failed load still publishes a list, holding
            // whatever cells were added before the exception.
            var group = new GroupingCollection<SocialPushTypeCellModel>(Translator.Translate("42826", "Timeline"));

            try
            {
                // Reads all blocked rows in one query; the loop below searches this in-memory
                // list, so each type costs a linear scan rather than another query.
                var blockedTypes = await _sqlDataSource.Connection.Table<DBSocialPushType>().ToListAsync();

                foreach (var socialType in new SocialPushTypes().getList())
                {
                    var item = new BlockedSocialType
                    {
                        ID = socialType.ID,
                        Type = socialType.Type,
                        RequestTypeDescription = socialType.RequestTypeDescription,
                        Blocked = blockedTypes.Any(x => x.ID == socialType.ID)
                    };
                    group.Add(new SocialPushTypeCellModel(item, _applicationInfo, _sqlDataSource));
                }
            }
            catch (Exception ex)
            {
                await Utilities.HandleException(ex, null, "LoadSocialPushTypes");
            }

            // Reached on success and failure alike, so the view always gets exactly one group,
            // which is empty when the table read itself failed.
            SocialTypeList = new ObservableCollection<GroupingCollection<SocialPushTypeCellModel>> { group };
            IsLoading = false;
        }
    }
}
