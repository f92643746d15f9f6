/*
 * Lets the user pick the receivers of a new social post, showing them in sections of selectable
 * cells with recently used receivers, the user's groups and search results. Prepare clears the
 * lists and loads the default sections, and the search overlay's SearchStarted event replaces them
 * with either the defaults or a sorted result section. Tapping a cell toggles it and adds the
 * receiver to or removes it from PostData.Receivers, which is the selection state shared by every
 * method here. Parameter and PostData must be set before Prepare, since building sections reads
 * both. Done fires only when at least one receiver is selected.
 */
using CyveTix.Attributes;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using TorveDor.Social.Repositories;
using System.Collections.Generic;
using System.Linq;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Controls;
using System.Collections.ObjectModel;
using TorveDor.Social.Models;
using CyveTix.App.Models;
using TorveDor.Social.Views;
using System.Threading.Tasks;
using SQLite;
using TorveDor.Social.CellModels;
using TorveDor.Social.Helpers;

namespace TorveDor.Social.ViewModels
{
    public class NewSocialPostSelectReceiversViewModel : BaseUserControl<NewSocialPostSelectReceiversView>, INewSocialPostSelectReceiversViewModel
    {
        private readonly ISocialRepository _socialRepository;

        [NotifyPropertyChanged]
        public Color DoneButtonBackgroundColor { get; set; }

        [NotifyPropertyChanged]
        public SearchOverlayViewModel SearchOverlay { get; set; }

        [NotifyPropertyChanged]
        public ObservableCollection<GroupingCollection<SelectablePostReceiverCellModel>> AvailableReceivers { get; set; }

        public string DoneButtonText => Translator.Translate("42756", "Post");

        public ICommand DoneTappedCommand { get; }

        [NotifyPropertyChanged]
        public SocialPostData PostData { get; set; }

        [NotifyPropertyChanged]
        public string ReceiversCount { get; set; }

        [NotifyPropertyChanged]
        public PostParameter Parameter { get; internal set; }

        /// <summary>
        /// Raises Done with a null argument when a receiver is chosen; otherwise it shows an error
        /// message and does not raise Done.
        /// </summary>
        public async void HandleDoneTapped()
        {
            if (PostData.Receivers.Any())
                Done?.Invoke(this, null);
            else
                await Utilities.ShowMessage(Translator.Translate("4467", "Error"), Translator.TranslateToDo("Do enter at least one recipient"));
        }

        public event EventHandler<string> Done;
        public event EventHandler<bool> SetLoading;

        public ICommand ReceiverTapCommand { get; }

        private async void HandleReceiverTapCommand(SelectablePostReceiverCellModel cell)
        {
            if (cell != null)
            {
                // Cells whose receiver carries a ProjectId are the single project-members row
                // built in MakeCollection, which stays selected, so taps on it are ignored.
                if (cell.Receiver != null && !string.IsNullOrEmpty(cell.Receiver.ProjectId))
                    return;

                cell.SetSelected(!cell.Selected);
                try
                {
                    if (cell.Selected)
                    {
                        PostData.Receivers.Add(cell.Receiver);
                        // Each selection also records the receiver as recent in the repository,
                        // which feeds the Recently Used section the next time defaults are loaded.
                        _socialRepository.MarkSocialReceiverAsRecent(cell.Receiver);
                    }
                    else
                        PostData.Receivers.Remove(GetSelectedReceiver(cell.Receiver));
                }
                catch (CalvetroAuthenticationException e)
                {
                    await Utilities.HandleAuthenticationException(e);
                }
                catch (Exception e)
                {
                    await Utilities.HandleException(e);
                }

                // Runs after both success and a handled exception, so the count and button colour
                // follow whatever the list holds.
                UpdateReceiversCount();
            }
        }

        private void UpdateReceiversCount()
        {
            // With two receivers the count reads "2" and the button uses ButtonColor. With none it
            // reads "!" and uses NeutralMedium, both colours coming from the application
            // resources.
            ReceiversCount = PostData.Receivers.Any() ? PostData.Receivers.Count.ToString() : "!";
            DoneButtonBackgroundColor = PostData.Receivers.Any() ? (Color)Application.Current.Resources["ButtonColor"] : (Color)Application.Current.Resources["NeutralMedium"];
        }

        public NewSocialPostSelectReceiversViewModel(ISocialRepository socialRepository)
        {
            ReceiverTapCommand = new Command<SelectablePostReceiverCellModel>(HandleReceiverTapCommand);
            DoneTappedCommand = new Command(HandleDoneTapped);

            _socialRepository = socialRepository;

            SearchOverlay = new SearchOverlayViewModel(Translator.Translate("8788", "Search"), false, "NewPostReceiversSelection", false);
            SearchOverlay.ShowTopSeparator = false;
            // Every search, including one with an empty term, runs through this handler.
            SearchOverlay.SearchStarted += HandleSearchOverlaySearchStarted;
            SearchOverlay?.SetBusy(false);

            AvailableReceivers = new ObservableCollection<GroupingCollection<SelectablePostReceiverCellModel>>();
        }

        private async void HandleSearchOverlaySearchStarted(object sender, SearchParameter newSearchParameter)
        {
            AnalyticsCore.SendEvent("NewPostReceiversSelection", "DoSearch");

            // The sections are cleared before the lookups, so the view shows an empty list while
            // SetLoading is true.
            AvailableReceivers.Clear();
            SetLoading?.Invoke(this, true);
            try
            {
                // An empty or missing term restores the default sections instead of searching.
                if (string.IsNullOrEmpty(newSearchParameter?.SearchTerm))
                    await GetDefaultReceivers();
                else 
                {
                    var listPpl = await _socialRepository.SearchAvailableReceiversForNewPost(newSearchParameter.SearchTerm);
                    var listGrps = await _socialRepository.SearchAvailableGroupsForNewPost(newSearchParameter.SearchTerm);

                    if (listPpl != null && listGrps != null)
                    {
                        // People and groups are merged into one section sorted by name; Union
                        // drops entries that SocialReceiver's equality treats as duplicates. If
                        // either search returns null, no section is added.
                        var grp = listPpl.Union(listGrps);
                        grp = grp.OrderBy(x => x.Name);
                        var col = MakeCollection(grp.ToList(), Translator.TranslateToDo("Search Results"));
                        AvailableReceivers.Add(col);
                    }
                }
            }
            catch (Exception) { }

            SearchOverlay?.SetBusy(false);
            SetLoading?.Invoke(this, false);
        }
       
        /// <summary>
        /// Order matters here: the overlay is reset, the default sections are rebuilt against the
        /// current Parameter, and only then is the count recalculated from PostData.Receivers. The
        /// method always returns true.
        /// </summary>
        public async Task<bool> Prepare()
        {
            AvailableReceivers.Clear();
            SearchOverlay?.SetInMonitorTab(true);
            SearchOverlay?.SetBusy(false);
            SearchOverlay.SearchText = "";

            await GetDefaultReceivers();
            UpdateReceiversCount();

            return true;
        }

        private async Task GetDefaultReceivers()
        {
            try
            {
                // The recent groups and recent employees lookups are each called with 3.
                var recentGrps = await _socialRepository.GetRecentSocialReceiverGroups(3);
                var recentPpl = await _socialRepository.GetRecentSocialReceiverEmployees(3);
                var listAvailable = await _socialRepository.GetAvailableReceiversForNewPost();

                // No section is built unless all three lookups return a list.
                if (listAvailable != null && recentPpl != null && recentGrps != null)
                {
                    var listRecent = recentPpl.Union(recentGrps);
                    // The most recently used receivers come first.
                    listRecent = listRecent.OrderByDescending(x => x.LastUsed);

                    // The Recently Used section is shown when there are recents or when Parameter
                    // preselects a person or a list of receivers.
                    if (listRecent.Any() || Parameter?.PersonId != null || (Parameter?.Receivers?.Any() ?? false))
                    {
                        if (Parameter?.PersonId != null)
                        {
                            // A preselected person is added and selected even if they were never
                            // used recently. For example, a person id of 17 with no recent match
                            // appends a new employee entry for 17.
                            listRecent = AddReceiver(listRecent.ToList(), Parameter.PersonId.Value, Parameter.PersonFullName);
                            // The count is set directly here; UpdateReceiversCount in
                            // Prepare later overwrites this with the real list count.
                            ReceiversCount = "1";
                        }
                        else if (Parameter?.Receivers?.Any() ?? false)
                        {
                            foreach (var employee in Parameter.Receivers)
                                listRecent = AddReceiver(listRecent.ToList(), employee.ResId, employee.Name);
                        }

                        var ownCol = MakeCollection(listRecent.ToList(), Translator.Translate("37378", "Recently Used"));
                        AvailableReceivers.Add(ownCol);
                    }

                    var remainingGroups = new List<SocialReceiver>();
                    foreach (var grp in listAvailable)
                    {
                        // A group is left out of My Groups when a recent receiver of type group
                        // has the same SocialIdentifier, so it appears only once, under Recently
                        // Used.
                        if (recentGrps.FirstOrDefault(x => x.Type == SocialReceiverType.group && x.SocialIdentifier.Equals(grp.SocialIdentifier)) == null)
                            remainingGroups.Add(grp);
                    }
                    if (remainingGroups.Any())
                    {
                        var col = MakeCollection(remainingGroups, Translator.Translate("42679", "My Groups"));
                        AvailableReceivers.Add(col);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// An existing entry with this ResId is marked selected and added to PostData.Receivers;
        /// otherwise a new selected employee is appended to the list and to PostData.Receivers,
        /// with LastUsed set to now.
        /// </summary>
        private List<SocialReceiver> AddReceiver(List<SocialReceiver> listRecent, int personId, string personName)
        {
            // An existing entry is matched by ResId only, so a group entry with the same ResId
            // would also be matched.
            var socialReceiver = listRecent.FirstOrDefault(p => p.ResId.Equals(personId));
            if (socialReceiver != null)
            {
                socialReceiver.Selected = true;
                PostData.Receivers.Add(socialReceiver);
            }
            else
            {
                socialReceiver = new SocialReceiver
                {
                    Name = personName,
                    ResId = personId,
                    LastUsed = DateTime.Now,
                    Selected = true,
                    Type = SocialReceiverType.employee
                };
                listRecent.Add(socialReceiver);
                PostData.Receivers.Add(socialReceiver);
            }

            return listRecent;
        }

        private GroupingCollection<SelectablePostReceiverCellModel> MakeCollection(List<SocialReceiver> receivers, string header)
        {
            var groupedByYearCollection = new GroupingCollection<SelectablePostReceiverCellModel>(header);

            foreach (var item in receivers)
            {
                // Parameter must not be null. When a project is set, people in Parameter.Receivers
                // are hidden here because the single members row below stands for them.
                if (string.IsNullOrEmpty(Parameter.ProjectId) || Parameter.Receivers == null || !Parameter.Receivers.Any(r => r.ResId.Equals(item.ResId)))
                {
                    var tmp = new SelectablePostReceiverCellModel(item);

                    // A cell starts selected when PostData.Receivers already holds a matching
                    // receiver, which keeps selections across searches.
                    tmp.SetSelected(GetSelectedReceiver(item) != null);
                    groupedByYearCollection.Add(tmp);
                }
            }

            // The members row is added to every section this method builds while a ProjectId is
            // set, and Parameter.Receivers must then be non-null for its count.
            if (!string.IsNullOrEmpty(Parameter.ProjectId))
            {
                var data = new SocialReceiver
                {
                    Type = SocialReceiverType.employee,
                    ProjectId = Parameter.ProjectId,
                    Name = $"{Translator.Translate("6171", "Members")} : {Parameter.ProjectId} - {Parameter.ProjectName} (#{Parameter.Receivers.Count})",
                };

                var receiver = new SelectablePostReceiverCellModel(data);

                receiver.SetSelected(true);
                // The row is disabled and always selected, and tap handling ignores it through its
                // ProjectId.
                receiver.IsEnabled = false;
                groupedByYearCollection.Add(receiver);
            }
            return groupedByYearCollection;
        }

        private SocialReceiver GetSelectedReceiver(SocialReceiver findMe)
        {
            // Employees are matched by ResId; all other types are matched by SocialIdentifier, and
            // entries without one are skipped.
            if (findMe.Type == SocialReceiverType.employee)
                return PostData.Receivers.FirstOrDefault(x => x.ResId == findMe.ResId);
            else
                return PostData.Receivers.FirstOrDefault(x => x.SocialIdentifier != null && x.SocialIdentifier.Equals(findMe.SocialIdentifier));
        }
    }

    /// <summary>
    /// Holds the content of the post being composed. The view model adds to and removes from
    /// Receivers directly, so it must be set to a non-null list before Prepare or any tap.
    /// </summary>
    public class SocialPostData
    {
        public List<SocialReceiver> Receivers { get; set; }
        public string Text { get; set; }
        public List<AttachedObjectContainer> SelectedEntities { get; set; }
    }
}
