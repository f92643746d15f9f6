/*
 * Drives an edit screen for one MainCard's configuration: its location text and a set of typed
 * free fields, plus a read-only description and address. After initialization, HandleReachability
 * decides from the local-mode setting and network access whether edits are allowed. SetData then
 * (in online mode after enriching the card from the work repository) wraps each free field in a
 * typed RequestProperty and cell model and stores that property back on the field. Back navigation
 * and HandleSave both read those properties' dirty state: back asks for confirmation when anything
 * changed, while save copies edited values into the fields and sends the card to
 * UpdateConfiguration. A successful save, or a configuration picked in the ConfigurationsViewModel
 * popup, is broadcast through MessagingCenter as "ConfigurationSaved".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Synergy.Controls.CellModels;
using CyveTix.Synergy.Controls.Controls.CellModels;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.Controls.ViewModels;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using TorveDor.Request.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Calvetro.FieldService.ViewModels
{
    public partial class ConfigurationViewModel : BaseFieldServiceViewModel, IConfigurationViewModel
    {
        private readonly IWorkRepository _workRepository;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// True unless the "FieldServiceLocal" setting is set; it decides whether SetData enriches
        /// the card from the repository and whether changing configuration first shows the
        /// local-mode notice.
        /// </summary>
        private bool online;
        private ISettings _settings;
        private ObservableCollection<BaseEntityCellModel> freeFields;
        private List<FreeField> oldValues;
        private string configurationValue;
        private string locationValue;
        private string addressValue;
        private MainCard parameter;
        /// <summary>
        /// Set by HandleReachability before it calls SetData, which reads it when building each
        /// property's IsReadOnly.
        /// </summary>
        private bool isEditable;
        private ConnectionTitlebarViewModel titlebar;
        private IconLabelButtonViewModel saveButton;


        /// <summary>
        /// Loads no data; the card is read later, when OnInitialized runs HandleReachability.
        /// </summary>
        public ConfigurationViewModel(IWorkRepository workRepository, INavigationService navigationService, ISettings settings)
        {
            _navigationService = navigationService;
            _workRepository = workRepository;
            _settings = settings;

            this.AnalyticsScreenName = "Configuration";

            Titlebar = new ConnectionTitlebarViewModel(Translator.Translate("16797", "Configuration"), "", true);

            SaveCommand = new Command(HandleSave);
            ChangeConfigurationCommand = new Command(HandleChangeConfiguration);
            AddressCommand = new Command(HandleAddressTapped);

            // The button is bound to SaveCommand, so tapping it and invoking the command both run
            // HandleSave.
            SaveButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("31381", "Done"),
                                                                  false, true, false, false, false)
            { Command = this.SaveCommand };
        }

        /// <summary>
        /// In the local and connected cases HandleReachability reads Parameter's ActualRealization
        /// and ReadOnly flags directly, so the card must be assigned before this runs.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            this.HandleReachability();
        }

        /// <summary>
        /// Whether the free field was edited here: its property, or the property related to it, is
        /// dirty, as the save reads it.
        /// </summary>
        private bool FieldHasDifferentValue(FreeField field)
        {
            return field.RequestProperty != null && (field.RequestProperty.IsDirty() || (field.RequestProperty.RelatedProperty != null && field.RequestProperty.RelatedProperty.IsDirty()));
        }

        /// <summary>
        /// Returns true in every case, so the platform's own back handling is suppressed and this
        /// method decides: with no edited free field and an unchanged location it goes back at
        /// once, otherwise it asks first.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            bool save = true;
            foreach (var field in Parameter.FreeFields)
            {
                if (this.FieldHasDifferentValue(field))
                {
                    save = false;
                }
            }

            // string.Equals on two strings compares ordinally, so a null card location and an
            // empty edited location count as a change.
            if (!string.Equals(this.LocationValue, this.Parameter.ConfigurationLocation))
            {
                save = false;
            }

            if (save)
            {
                _navigationService.GoBack();
            }
            else
            {
                // ShowBackButtonDialog is async void, so this method returns true before the user
                // has answered.
                this.ShowBackButtonDialog();
            }

            return true;
        }

        /// <summary>
        /// Yes leaves without saving; No keeps the screen and its pending edits.
        /// </summary>
        public async void ShowBackButtonDialog()
        {
            bool result = await Utilities.ShowDialog(Translator.Translate("18944", "Are you sure you want to cancel?"), Translator.Translate("15595", "Your changes will not be saved"), Translator.Translate("1014", "Yes"), Translator.Translate("1015", "No"));
            if (result)
            {
                await _navigationService.GoBack();
            }
        }

        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
        }

        /// <summary>
        /// Three outcomes: local mode keeps editing allowed unless the card is realized or
        /// read-only and shows Offline; online without internet access disables editing and shows
        /// Disconnected; online with internet uses the same editability rule as local mode and
        /// shows Connected.
        /// </summary>
        protected override void HandleReachability()
        {
            base.HandleReachability();
            var status = ConnectionStatus.Connected;
            this.online = !_settings.GetBoolValue("FieldServiceLocal");

            if (!this.online)
            {
                this.IsEditable = !this.Parameter.ActualRealization && !this.Parameter.ReadOnly;
                status = ConnectionStatus.Offline;
            }
            else if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                this.IsEditable = false;
                status = ConnectionStatus.Disconnected;
            }
            else
            {
                this.IsEditable = !this.Parameter.ActualRealization && !this.Parameter.ReadOnly;
            }

            // Must follow the IsEditable assignment, since SetData reads IsEditable for every
            // property it creates; being async void, it may still be awaiting the enrichment when
            // the status is set.
            this.SetData();
            this.Titlebar?.SetStatus(status);
        }

        public ObservableCollection<BaseEntityCellModel> FreeFields
        {
            get => this.freeFields;
            set
            {
                if (Equals(this.freeFields, value))
                {
                    return;
                }

                this.freeFields = value;
                this.OnPropertyChanged(nameof(this.FreeFields));
            }
        }

        /// <summary>
        /// After SetData this is the same list instance as Parameter.FreeFields, not a copy, so it
        /// reflects every later change to those fields.
        /// </summary>
        public List<FreeField> OldValues
        {
            get => this.oldValues;
            set
            {
                if (Equals(this.oldValues, value))
                {
                    return;
                }

                this.oldValues = value;
                this.OnPropertyChanged(nameof(this.OldValues));
            }
        }

        public string ConfigurationValue
        {
            get => this.configurationValue;
            set
            {
                if (string.Equals(this.configurationValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.configurationValue = value;
                this.OnPropertyChanged(nameof(this.ConfigurationValue));
            }
        }

        public string LocationValue
        {
            get => this.locationValue;
            set
            {
                if (string.Equals(this.locationValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.locationValue = value;
                this.OnPropertyChanged(nameof(this.LocationValue));
            }
        }

        public string AddressValue
        {
            get => this.addressValue;
            set
            {
                if (string.Equals(this.addressValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.addressValue = value;
                this.OnPropertyChanged(nameof(this.AddressValue));
            }
        }

        public MainCard Parameter
        {
            get => this.parameter;
            set
            {
                if (Equals(this.parameter, value))
                {
                    return;
                }

                this.parameter = value;
                this.OnPropertyChanged(nameof(this.Parameter));
            }
        }

        public string FreeFieldsLabel
        {
            get
            {
                return Translator.Translate("13808", "Free fields");
            }
        }

        public string LocationLabel
        {
            get
            {
                return Translator.Translate("9610", "Location");
            }
        }

        public string ConfigurationLabel
        {
            get
            {
                return Translator.Translate("16797", "Configuration");
            }
        }

        public string SaveLabel
        {
            get
            {
                return Translator.Translate("24522", "Save");
            }
        }

        public string AddressLabel
        {
            get
            {
                return Translator.Translate("6817", "Address");
            }
        }

        public bool IsEditable
        {
            get => this.isEditable;
            set
            {
                if (this.isEditable == value)
                {
                    return;
                }

                this.isEditable = value;
                this.OnPropertyChanged(nameof(this.IsEditable));
            }
        }

        public Stream MapIcon
        {
            get
            {
                return SvgIconLoader.GetStream(this.GetType(), FieldServiceIcons.Maps);
            }
        }

        public Stream BrowserIcon
        {
            get
            {
                return SvgIconLoader.GetStream(CoreIcons.CalvetroBrowser);
            }
        }

        public ConnectionTitlebarViewModel Titlebar
        {
            get => this.titlebar;
            set
            {
                if (Equals(this.titlebar, value))
                {
                    return;
                }

                this.titlebar = value;
                this.OnPropertyChanged(nameof(this.Titlebar));
            }
        }

        public IconLabelButtonViewModel SaveButton
        {
            get => saveButton;
            set
            {
                if (Equals(this.saveButton, value))
                    return;

                saveButton = value;
                OnPropertyChanged(nameof(SaveButton));
            }
        }

        public ICommand AddressCommand { get; }

        /// <summary>
        /// Passes the space-joined address built in SetData, trailing space included.
        /// </summary>
        private void HandleAddressTapped()
        {
            Utilities.NavigateToAddress(this.AddressValue);
        }

        public ICommand SaveCommand { get; }

        /// <summary>
        /// Commits edits in three steps: the location is copied onto the card, edited free fields
        /// are written back from their request properties, then the card is sent to
        /// UpdateConfiguration.
        /// </summary>
        private async void HandleSave()
        {
            AnalyticsCore.SendEvent(this.AnalyticsScreenName, "SaveTapped");
            this.Parameter.ConfigurationLocation = this.LocationValue;

            // Same condition as FieldHasDifferentValue, so fields with no RequestProperty are
            // skipped; the query runs lazily as the loop below enumerates it.
            var dirtyFreeFields = Parameter.FreeFields.Where(field => (field.RequestProperty != null && field.RequestProperty.IsDirty()) || (field.RequestProperty != null && field.RequestProperty.RelatedProperty != null && field.RequestProperty.RelatedProperty.IsDirty()));

            foreach (var field in dirtyFreeFields)
            {
                // Changed is set even when the value is not copied below, which happens when the
                // field has no name.
                field.Changed = true;

                if (!string.IsNullOrEmpty(field.Name))
                {
                    // Each cast matches the property type SetData created for that FreeFieldType,
                    // with Number as double? and NumberInt as int?; every other type was built as
                    // a string property.
                    switch (field.Type)
                    {
                        case FreeFieldType.Bool:
                            var boleanRequestProperty = field.RequestProperty as RequestProperty<bool>;
                            field.BooleanValue = boleanRequestProperty.Value;
                            break;
                        case FreeFieldType.NumberInt:
                            var intRequestProperty = field.RequestProperty as RequestProperty<int?>;
                            field.IntValue = intRequestProperty.Value;
                            break;
                        case FreeFieldType.Number:
                            var doubleRequestProperty = field.RequestProperty as RequestProperty<double?>;
                            field.DoubleValue = doubleRequestProperty.Value;
                            break;
                        case FreeFieldType.Date:
                            var dateRequestProperty = field.RequestProperty as RequestProperty<DateTime?>;
                            field.DateValue = dateRequestProperty.Value;
                            break;
                        default:
                            var stringRequestProperty = field.RequestProperty as RequestProperty<string>;
                            field.Value = stringRequestProperty.Value;
                            break;
                    }
                }
            }

            // IsLoading is not reset on success, since the page is left; on error it is cleared.
            this.IsLoading = true;
            // The whole card is sent, including the location and every free field with its Changed
            // flag.
            RepositoryResult<Status> result = await _workRepository.UpdateConfiguration(Parameter);

            switch (result.Type)
            {
                case RepositoryResultType.Ok:
                    // Listeners receive the saved card before this screen closes.
                    MessagingCenter.Instance.Send<IConfigurationViewModel, MainCard>(this, "ConfigurationSaved", Parameter);
                    await _navigationService.GoBack();
                    break;

                case RepositoryResultType.WithError:
                    this.IsLoading = false;
                    // The error is reported to the user and the screen stays open with the edit.
                    switch (result.Exception)
                    { 
                        case CalvetroAuthenticationException ex:
                            await Utilities.HandleException(ex, memberName: nameof(HandleSave));
                            break;
                        default:
                            await Utilities.HandleException(result.Exception, memberName: nameof(HandleSave));
                            break;
                    }
                    break;
            }
        }

        public ICommand ChangeConfigurationCommand { get; }

        /// <summary>
        /// Requires internet access in either mode, because the configuration list is fetched
        /// online; in local mode a notice is shown first and the popup still opens afterwards.
        /// </summary>
        private async void HandleChangeConfiguration()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (!online)
                {
                    await Utilities.ShowMessage(Translator.Translate("43920", "Although you are working in local mode, the list of configurations will be retrieved online and changes you make will be applied online."));
                }

                // The resolved instance is used only when it is the concrete
                // ConfigurationsViewModel, since the ConfigurationChanged event is subscribed on
                // that class; otherwise nothing opens.
                if (DryIoc.Resolver.Resolve<IConfigurationsViewModel>(CyveTix.App.IoC.Container) is ConfigurationsViewModel viewModel)
                {
                    viewModel.ConfigurationChanged += this.ConfigurationViewModel_ConfigurationChanged;
                    _navigationService.ShowPopUp<IConfigurationsViewModel>(viewModel, Parameter, true);
                    AnalyticsCore.SendEvent(this.AnalyticsScreenName, "ChangeConfiguration");
                }
            }
            else
            {
                string title = Translator.Translate("43973", "Oops!Looks like you have limited connectivity.");
                string desc = Translator.Translate("43975", "In order to change a configuration, you need to have a good connection.");
                // Title and description are joined with ", " into a single message.
                await Utilities.ShowMessage(title + ", " + desc);
            }
        }

        /// <summary>
        /// Replaces the edited card with the one chosen in the popup, announces it as saved, and
        /// rebuilds every cell, so unsaved free-field and location edits on the old card are
        /// dropped.
        /// </summary>
        private async void ConfigurationViewModel_ConfigurationChanged(object sender, MainCard mainCard)
        {
            this.Parameter = mainCard;
            MessagingCenter.Instance.Send<IConfigurationViewModel, MainCard>(this, "ConfigurationSaved", Parameter);
            this.SetData();
        }

        /// <summary>
        /// Rebuilds the screen from Parameter; a null card leaves everything unchanged. The
        /// FreeFields collection is replaced rather than cleared, so bound views get one property
        /// change and then one Add per field.
        /// </summary>
        private async void SetData()
        {
            if (Parameter != null)
            {
                this.IsLoading = true;
                this.FreeFields = new ObservableCollection<BaseEntityCellModel>();

                if (this.online)
                {
                    // Only in online mode is the card replaced by the repository's enriched copy;
                    // in local mode the card is used as given.
                    this.Parameter = await this._workRepository.EnrichWithConfigurationData(this.Parameter);
                }

                this.ConfigurationValue = Parameter.ConfigurationDescription;

                // Parts are joined with spaces plus a trailing space, and null parts concatenate
                // as empty; address "Main St 5", zip "1011" and city "Town" give "Main St 5 1011
                // Town ".
                this.AddressValue = Parameter.ConfigurationAddress + " " + Parameter.ZipCode + " " + Parameter.ConfigurationCity + " ";

                LocationValue = Parameter.ConfigurationLocation;

                if (Parameter.FreeFields != null)
                {
                    foreach (var field in Parameter.FreeFields)
                    {
                        switch (field.Type)
                        {
                            case FreeFieldType.Bool:
                                // Each property is read-only when the field itself is read-only or
                                // the screen is not editable.
                                var boleanRequestProperty = new RequestProperty<bool>
                                {
                                    Name = field.Name,
                                    Value = field.BooleanValue,
                                    Caption = field.FieldDescription,
                                    IsReadOnly = field.ReadOnly || !IsEditable,
                                };
                                // Sets the freshly loaded value as the initial one, so the dirty
                                // checks in FieldHasDifferentValue and HandleSave start from what
                                // was loaded.
                                boleanRequestProperty.SetInitialValue(boleanRequestProperty.Value);

                                // Unlike the other cells, the check cell gets its IsEnabled set
                                // here, from the combined read-only flag.
                                CheckViewCellModel boleanCell = new CheckViewCellModel(boleanRequestProperty, field.ReadOnly);
                                boleanCell.IsEnabled = !boleanRequestProperty.IsReadOnly;

                                this.FreeFields.Add(boleanCell);
                                // Storing the property on the field is what lets
                                // OnBackButtonPressed and HandleSave find the edited value later.
                                field.RequestProperty = boleanRequestProperty;
                                break;
                            case FreeFieldType.Number:
                            case FreeFieldType.NumberInt:

                                // Number and NumberInt share a case; this check splits them into
                                // int? and double? properties, whose DataType tells the numeric
                                // cell which kind it edits.
                                if (field.Type == FreeFieldType.NumberInt)
                                {
                                    var intRequestProperty = new RequestProperty<int?>
                                    {
                                        Name = field.Name,
                                        Value = field.IntValue,
                                        Caption = field.FieldDescription,
                                        IsReadOnly = field.ReadOnly || !IsEditable,
                                    };

                                    intRequestProperty.DataType = CyveTix.Synergy.DataModels.DataType.Int;
                                    intRequestProperty.SetInitialValue(intRequestProperty.Value);

                                    NumericCellModel intNumericCell = new NumericCellModel(intRequestProperty);

                                    this.FreeFields.Add(intNumericCell);
                                    field.RequestProperty = intRequestProperty;
                                }
                                else
                                {
                                    var doubleRequestProperty = new RequestProperty<double?>
                                    {
                                        Name = field.Name,
                                        Value = field.DoubleValue,
                                        Caption = field.FieldDescription,
                                        IsReadOnly = field.ReadOnly || !IsEditable,
                                    };

                                    doubleRequestProperty.DataType = CyveTix.Synergy.DataModels.DataType.Double;
                                    doubleRequestProperty.SetInitialValue(doubleRequestProperty.Value);

                                    NumericCellModel doubleNumericCell = new NumericCellModel(doubleRequestProperty);

                                    this.FreeFields.Add(doubleNumericCell);
                                    field.RequestProperty = doubleRequestProperty;
                                }


                                break;
                            case FreeFieldType.Date:
                                var dateRequestProperty = new RequestProperty<DateTime?>
                                {
                                    Name = field.Name,
                                    Value = field.DateValue,
                                    Caption = field.FieldDescription,
                                    IsReadOnly = field.ReadOnly || !IsEditable,
                                    DataType = CyveTix.Synergy.DataModels.DataType.Date,
                                };
                                dateRequestProperty.SetInitialValue(field.DateValue);

                                DateTimeCellModel dateTimeCell = new DateTimeCellModel(dateRequestProperty);
                                this.FreeFields.Add(dateTimeCell);
                                field.RequestProperty = dateRequestProperty;
                                break;
                            // Every other FreeFieldType, text included, is edited as a string.
                            default:
                                var stringRequestProperty = new RequestProperty<string>
                                {
                                    Name = field.Name,
                                    Value = field.Value,
                                    Caption = field.FieldDescription,
                                    IsReadOnly = field.ReadOnly || !IsEditable,
                                    DataType = CyveTix.Synergy.DataModels.DataType.String,
                                };
                                stringRequestProperty.SetInitialValue(field.Value);

                                TextCellModel textCell = new TextCellModel(stringRequestProperty);
                                this.FreeFields.Add(textCell);
                                field.RequestProperty = stringRequestProperty;
                                break;
                        }
                    }

                    OldValues = Parameter.FreeFields;
                }

                // When online, IsLoading stays set across the enrichment await and is cleared only
                // here.
                this.IsLoading = false;
            }
        }
    }
}
