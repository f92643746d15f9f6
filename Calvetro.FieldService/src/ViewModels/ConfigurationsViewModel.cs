/*
 * Shows a popup where the user picks a different configuration node for a service activity card
 * and saves that choice back through the repository. The configuration tree is kept as a flat
 * observable list of cell models, and each cell's level and parent link give it its place in the
 * tree. On start, the path from each root down to the current configuration is loaded and the
 * current node is selected. Cells then ask to expand or collapse through events, which insert or
 * remove rows in the list. Saving links a job header and the card's lines to the selected node,
 * then refreshes the card and raises ConfigurationChanged.
 */
using CyveTix.Helpers.Collections;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.Controls.CellModels;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// Parameter must be set before initialization, because loading the tree and saving both read
    /// its service activity and configuration IDs.
    /// </summary>
    public class ConfigurationsViewModel : BasePopupViewModel, IConfigurationsViewModel
    {

        /// <summary>
        /// Supplies configuration lookups, job header creation, line updates and the free field
        /// refresh used on save.
        /// </summary>
        private readonly IWorkRepository _repository;
        private readonly IApplicationInfo _applicationInfo;

        /// <summary>
        /// Raised with the updated card only after the repository refresh succeeds, so the caller
        /// receives the new configuration and free fields.
        /// </summary>
        public event EventHandler<MainCard> ConfigurationChanged;

        public ConfigurationsViewModel(IWorkRepository repository, IApplicationInfo applicationInfo)
        {
            AnalyticsScreenName = "Configurations";
            _applicationInfo = applicationInfo;
            _repository = repository;
            SaveCommand = new Command(HandleSaveCommand);
            SetTitle(Translator.Translate("16797", "Configuration"));
        }

        /// <summary>
        /// GetMainNodes is async void, so this returns before loading ends; IsLoading stays true
        /// until GetMainNodes clears it.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            ShowSaveButton = false;
            IsListVisible = true;
            IsLoading = true;
            GetMainNodes();
        }

        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
        }

        /// <summary>
        /// Collapsing is refused while the selected node lies somewhere below this cell, so the
        /// selection never drops out of the visible list.
        /// </summary>
        private void Model_CloseNode(object sender, EventArgs e)
        {
            if (sender is ConfigurationCellModel cell)
            {
                if (NodeInTree(cell.Node))
                    return;
                CloseNode(cell.Node);
                cell.SetData();
            }
        }

        /// <summary>
        /// Sets the node open first so the cell shows it right away, then loads children from the
        /// repository only if none are cached and NumberChildren says some exist.
        /// </summary>
        private async void Model_OpenNode(object sender, EventArgs e)
        {
            if (!(sender is ConfigurationCellModel cell))
            {
                return;
            }
            cell.Node.IsOpen = true;
            cell.SetData();

            if (cell.Node.Children == null || cell.Node.Children.Count == 0)
            {
                if (cell.Node.NumberChildren > 0)
                {
                    cell.Node.IsLoading = true;
                    var result = await _repository.GetConfigurationsByParent(cell.Node.ID.ToString(), Parameter.ConfigurationID, Parameter.ServiceActivityID);
                    cell.Node.Children = result.ToList();
                }
            }
            // Each child gets a level one deeper and a back link to its parent, so CloseNode and
            // the tap handling can find it again later.
            if (cell.Node.Children != null && cell.Node.Children.Count > 0)
            {
                var i = 0;
                foreach (var child in cell.Node.Children)
                {
                    i++;
                    child.Level = cell.Node.Level + 1;
                    child.ParentNode = cell.Node;
                    var childCell = new ConfigurationCellModel(child);
                    childCell.OpenNode += Model_OpenNode;
                    childCell.CloseNode += Model_CloseNode;
                    childCell.ContentTapped += Model_OnContentTapped;
                    // A child that has a configuration and is not the current one is only marked
                    // open here; its own children are not inserted until that cell raises
                    // OpenNode.
                    if (child.HasConfiguration)
                    {
                        if (!child.ID.Equals(Parameter.ConfigurationID))
                        {
                            child.IsOpen = true;
                        }
                    }
                    childCell.SetData();
                    // The counter keeps the children in their order right under the parent; for a
                    // parent at index 3 with three children, they land at indexes 4, 5 and 6.
                    Configurations.Insert(Configurations.IndexOf(cell) + i, childCell);
                }
            }
            // Cleared after the children are inserted, so the cell's loading state covers the
            // whole fetch and insert.
            cell.Node.IsLoading = false;
            cell.SetData();
        }

        /// <summary>
        /// Root cells (level 0) cannot be selected; tapping one does nothing.
        /// </summary>
        private void Model_OnContentTapped(object sender, EventArgs eventArgs)
        {
            var node = sender as ConfigurationCellModel;
            if (node.Node.Level > 0)
            {
                SelectedNode = node;
                foreach (var config in Configurations)
                {
                    config.IsSelected = false;
                    // Every cell's selection and expand color are reset first, so at most one cell
                    // stays selected and only one parent keeps a marked color.
                    config.ExpandColor = (Color)Application.Current.Resources["AccentColor"];
                }
                node.IsSelected = true;
                // Save is offered only when the tapped node differs from the card's current
                // configuration, which matches the early return in HandleSaveCommand.
                ShowSaveButton = !node.Node.ID.ToString().Equals(Parameter.ConfigurationID);
                // The parent is found by ID in the flat list, because cells hold no direct link to
                // their parent's cell.
                if (node.Node.ParentID.HasValue)
                {
                    var parentNode = Configurations.FirstOrDefault(x => x.Node.ID.Equals(node.Node.ParentID));
                    if (parentNode != null)
                    {
                        parentNode.ExpandColor = NodeInTree(node.Node) ? (Color)Application.Current.Resources["OrangeMedium"] : (Color)Application.Current.Resources["NeutralMedium"];
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when SelectedNode's node is a child or deeper descendant of the given node,
        /// walking down through the loaded Children lists only.
        /// </summary>
        private bool NodeInTree(ConfigurationNode node)
        {
            if (node.Children == null || SelectedNode == null)
                return false;

            // Children are compared by reference, so a match needs the same node object that
            // SelectedNode wraps.
            return node.Children.Any(c => c == SelectedNode.Node || NodeInTree(c));
        }

        /// <summary>
        /// Removes every descendant row, not only the direct children: each call removes the rows
        /// whose ParentID is this node, then recurses into each loaded child.
        /// </summary>
        private void CloseNode(ConfigurationNode node)
        {
            Configurations.RemoveAll(c => c.Node.ParentID.HasValue && c.Node.ParentID.Value.Equals(node.ID));
            node.IsOpen = false;
            if (node.Children != null)
            {
                foreach (var child in node.Children)
                {
                    child.IsOpen = false;
                    CloseNode(child);
                }
            }
        }

        /// <summary>
        /// Builds a new list, then for each root that has a configuration walks down one chain of
        /// nodes and adds each level's children as rows until the current configuration is found.
        /// </summary>
        private async void GetMainNodes()
        {
            // A new collection is assigned rather than cleared, so the property setter tells
            // bindings that the list was replaced.
            Configurations = new ObservableCollection<ConfigurationCellModel>();
            var rootCells = await _repository.GetMainConfigurationsByServiceActivity(Parameter.ServiceActivityID, Parameter.ConfigurationID);
            foreach (var root in rootCells)
            {
                var rootCell = new ConfigurationCellModel(root);
                rootCell.CloseNode += Model_CloseNode;
                rootCell.OpenNode += Model_OpenNode;
                rootCell.ContentTapped += Model_OnContentTapped;
                Configurations.Add(rootCell);

                if (root.HasConfiguration)
                {
                    var isDone = false;
                    root.IsLoading = true;
                    root.IsOpen = true;
                    root.Level = 0;
                    var parentNode = root;
                    var parentID = "";
                    // For example, root R has children A and B, and only B has a configuration: B
                    // becomes the next parent, B's children are fetched on the next pass, and the
                    // pass that meets the current configuration ID selects it and stops.
                    while (!isDone)
                    {
                        // If no child in the last pass became the new parent, parentNode keeps the
                        // ID just fetched, and this check ends the loop instead of fetching the
                        // same children again.
                        if (parentID.Equals(parentNode.ID.ToString()))
                        {
                            isDone = true;
                            continue;
                        }
                        parentID = parentNode.ID.ToString();
                        var configurationsResult = await _repository.GetConfigurationsByParent(parentID, Parameter.ConfigurationID, Parameter.ServiceActivityID);
                        var level = parentNode.Level + 1;
                        parentNode.Children = configurationsResult.ToList();
                        foreach (var config in configurationsResult)
                        {
                            config.Level = level;
                            config.ParentNode = parentNode;
                            var cell = new ConfigurationCellModel(config);
                            cell.OpenNode += Model_OpenNode;
                            cell.CloseNode += Model_CloseNode;
                            cell.ContentTapped += Model_OnContentTapped;
                            Configurations.Add(cell);

                            // When several children have a configuration, the last one in the
                            // result becomes the next parent.
                            if (config.HasConfiguration)
                            {
                                if (!config.ID.Equals(Parameter.ConfigurationID))
                                {
                                    config.IsLoading = true;
                                    parentNode = config;
                                }
                            }

                            // When the current configuration is found, its cell is selected and
                            // the loop stops after this batch of children.
                            if (config.ID.ToString().Equals(Parameter.ConfigurationID))
                            {
                                if (parentNode != null && parentNode.ParentNode != null)
                                {
                                    parentNode.ParentNode.IsOpen = true;
                                }
                                SelectedNode = cell;
                                cell.IsSelected = true;
                                isDone = true;
                            }
                            cell.SetData();

                        }
                    }
                    // Loading flags were set during the walk, so they are cleared and redrawn for
                    // every row once the chain is built.
                    Configurations.ForEach(cw =>
                    {
                        cw.Node.IsLoading = false;
                        cw.SetData();
                    });
                }
            }
            // Cleared only after all roots are processed, since each await inside the loop gives
            // control back to the UI.
            IsLoading = false;
        }

        #region Public Properties

        /// <summary>
        /// This setter and the ones below raise PropertyChanged only when the value really changes.
        /// </summary>
        public bool ShowSaveButton
        {
            get => _showSaveButton;
            set
            {
                if (_showSaveButton == value)
                {
                    return;
                }
                _showSaveButton = value;
                OnPropertyChanged(nameof(ShowSaveButton));
            }
        }

        public bool IsListVisible
        {
            get => _isListVisible;
            set
            {
                if (_isListVisible == value)
                {
                    return;
                }
                _isListVisible = value;
                OnPropertyChanged(nameof(IsListVisible));
            }
        }

        /// <summary>
        /// Read by NodeInTree when a cell is closed or tapped, and by HandleSaveCommand to know
        /// what to save.
        /// </summary>
        public ConfigurationCellModel SelectedNode
        {
            get => _selectedNode;
            set
            {
                if (Equals(_selectedNode, value))
                {
                    return;
                }
                _selectedNode = value;
                OnPropertyChanged(nameof(SelectedNode));
            }
        }

        public string SaveLabel => Translator.Translate("24522", "Save");

        /// <summary>
        /// The card being edited; on a successful save its job header, configuration and free field
        /// values are overwritten in place.
        /// </summary>
        public MainCard Parameter
        {
            get => _parameter;
            set
            {
                if (Equals(_parameter, value))
                {
                    return;
                }
                _parameter = value;
                OnPropertyChanged(nameof(Parameter));
            }
        }

        public ObservableCollection<ConfigurationCellModel> Configurations
        {
            get => _configurations;
            set
            {
                if (Equals(_configurations, value))
                {
                    return;
                }
                _configurations = value;
                OnPropertyChanged(nameof(Configurations));
            }
        }

        public ICommand SaveCommand
        {
            get => _saveCommand;
            set
            {
                if (Equals(_saveCommand, value))
                {
                    return;
                }
                _saveCommand = value;
                OnPropertyChanged(nameof(SaveCommand));
            }
        }

        #endregion

        #region Private Members

        private bool _showSaveButton;
        private bool _isListVisible;
        private ConfigurationCellModel _selectedNode;
        private MainCard _parameter;
        private ObservableCollection<ConfigurationCellModel> _configurations;
        private ICommand _saveCommand;

        #endregion

        #region Private methods
        /// <summary>
        /// Does nothing when no node is selected or the selected node is already the current
        /// configuration; any other path ends by closing the popup.
        /// </summary>
        private async void HandleSaveCommand()
        {
            if (SelectedNode == null)
                return;
            if (SelectedNode.Node.ID.ToString().Equals(Parameter.ConfigurationID))
                return;

            IsLoading = true;
            IsListVisible = false;
            LoadingText = Translator.Translate("10217", "Saving");

            // Saving runs only when the server version is from 254.3 up to below 255, or 255.2 and
            // above; any other version shows a message and no data is changed.
            if ((_applicationInfo.ServerInfo.ServerVersion >= 254.3 && _applicationInfo.ServerInfo.ServerVersion < 255) || _applicationInfo.ServerInfo.ServerVersion >= 255.2)
            {
                // A job header is created only if the node lacks one; if creation fails or returns
                // no data, the popup closes without touching the card.
                if (!SelectedNode.Node.JobHeaderID.HasValue)
                {
                    var jobHeaderResult = await _repository.CreateJobHeader(Parameter, SelectedNode.Node);
                    if (jobHeaderResult.Type != RepositoryResultType.Ok || jobHeaderResult.Data == null)
                    {
                        IsListVisible = true;
                        IsLoading = false;
                        Close(true);
                        return;
                    }
                    SelectedNode.Node.JobHeaderID = jobHeaderResult.Data.ID;
                }

                // Lines flagged New are not sent to the repository but still get the new job
                // header locally; one failed update makes everythingOk false.
                var everythingOk = true;
                LoadingText = Translator.Translate("43921", "Updating service activity.");
                foreach (var item in Parameter.Lines)
                {
                    if (!item.Status.HasFlag(Status.New))
                    {
                        var result = await _repository.UpdateJobDetailWithJobHeader(item.Id.ToString(), SelectedNode.Node.JobHeaderID.ToString());
                        everythingOk = everythingOk && result.Data;
                    }
                    item.JobHeader = SelectedNode.Node.JobHeaderID.ToString();
                }

                // The card's configuration fields are changed only when every line update
                // succeeded; otherwise the popup just closes.
                if (everythingOk)
                {
                    Parameter.JobHeaderID = SelectedNode.Node.JobHeaderID.Value.ToString();
                    Parameter.ConfigurationID = SelectedNode.Node.ID.ToString();
                    Parameter.ConfigurationHeaderID = SelectedNode.Node.ConfigurationHeader;
                    Parameter.ConfigurationDescription = SelectedNode.Node.Description;

                    LoadingText = Translator.Translate("6473", "Retrieving data");

                    foreach (MainCardLine item in Parameter.Lines)
                    {
                        item.JobHeader = Parameter.JobHeaderID;
                    }
                    // IgnoreOnline is set only around the refresh call and reset right after it
                    // returns.
                    _repository.IgnoreOnline = true;
                    RepositoryResult<MainCard> result = await _repository.RefreshFreefieldData(Parameter.JobDetailID.ToString());
                    _repository.IgnoreOnline = false;
                    // ConfigurationChanged is raised only when the refresh succeeds; the card's
                    // IDs and description have already been updated either way.
                    if (result.Type == RepositoryResultType.Ok)
                    {
                        Parameter.ConfigurationHeaderID = result.Data.ConfigurationHeaderID;
                        Parameter.FreeFields = result.Data.FreeFields;
                        ConfigurationChanged?.Invoke(this, Parameter);
                    }
                }
            }
            else
            {
                await Utilities.ShowMessage($"Changing a configuration is only supported using the latest version of Calvetro Synergy Enterprise PU 254 or the latest version of Calvetro Synergy Enterprise PU 255.Please contact your Service Planner to change it in Calvetro Synergy Enterprise");
            }

            // Restores the list and loading state before closing, on both the save path and the
            // unsupported version path.
            IsListVisible = true;
            IsLoading = false;
            Close(true);
        }
        #endregion

    }
}
