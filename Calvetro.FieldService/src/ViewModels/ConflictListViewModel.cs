/*
 * Drives the screen that lists service orders whose upload ended in a conflict and lets the user
 * act on each one. GetData asks the work repository for the conflict list and wraps each item in a
 * ConflictCellModel, wiring the cell's tap and action events back into this class. An action tap
 * stores the cell in _selectedCell and opens a shared action sheet; SheetButtonTapped then
 * resolves, removes, emails or shows error details for that stored cell. After resolve, remove or
 * email it reloads or checks the list, and offers to leave for the service list once no conflicts
 * remain. SendEmail and ComposeEmail build a plain-text or HTML summary of the order, plus any
 * orders signed with it, and hand it to the email service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.Controls.CellModels;
using Calvetro.FieldService.Controls.ViewModels;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.DataSources;
using Calvetro.FieldService.Helpers;
using Utilities = CyveTix.App.Helpers.Utilities;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Calvetro.FieldService.ViewModels
{
    /// <summary>The conflict list view model.</summary>
    public class ConflictListViewModel : BaseFieldServiceViewModel, IConflictListViewModel
    {
        private readonly IWorkRepository _workRepository;
        private readonly INavigationService _navigationService;
        private readonly IEmailExtended _email;
        private readonly ISettingsDataSource _settingsDataSource;
        private readonly IConflictSqlDataSource _conflictSqlDataSource;
        private readonly FieldServiceApplicationInfo _appinfo;
        private readonly ISettings _settings;
        /// <summary>
        /// Set by Cell_ActionTapped and read by every sheet action and by SendEmail, so it must be
        /// set before the sheet buttons or SendEmail's removal step run.
        /// </summary>
        private ConflictCellModel _selectedCell;
        /// <summary>
        /// One sheet is built in the constructor and reused for every cell; which order it acts on
        /// comes only from _selectedCell.
        /// </summary>
        private ActionSheet _sheet;

        /// <summary>The conflict actions.</summary>
        private enum ConflictAction
        {
            /// <summary>The resolved.</summary>
            resolved,

            /// <summary>The remove.</summary>
            remove,

            /// <summary>The email.</summary>
            email,

            /// <summary>The details.</summary>
            details
        }

        /// <summary>Initializes a new instance of the <see cref="ConflictListViewModel" /> class.</summary>
        /// <param name="workRepository">The work repository.</param>
        /// <param name="conflictSqlDataSource">The Conflict data source.</param>
        /// <param name="navigationService"> The navigation Service.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="applicationInfo">The application Info.</param>
        public ConflictListViewModel(IWorkRepository workRepository, IConflictSqlDataSource conflictSqlDataSource, INavigationService navigationService, ISettings settings, IApplicationInfo applicationInfo, IEmailExtended email, ISettingsDataSource settingsDataSource)
        {
            this._email = email;
            this._settingsDataSource = settingsDataSource;
            this._conflictSqlDataSource = conflictSqlDataSource;
            // The cast yields null for any other IApplicationInfo type, and OnViewIsAppearing then
            // fails on its first use, so the injected info must be a FieldServiceApplicationInfo.
            this._appinfo = applicationInfo as FieldServiceApplicationInfo;
            this._settings = settings;

            this._workRepository = workRepository;
            this._navigationService = navigationService;
            this.AnalyticsScreenName = "ConflictList";

            this.Titlebar = new ConnectionTitlebarViewModel(this.PageTitle, "", true);

            this.TapCommand = new Command<ConflictCellModel>(this.HandleTapCommand);

            this.RefreshCommand = new Command(this.HandleRefreshCommand);
            this._sheet = new ActionSheet();
            // Keeping the sheet open while a button's async work runs lets SheetButtonTapped
            // finish its awaits first; it closes the sheet itself as its last step.
            this._sheet.CloseOnButtonTap = false;
            // Each button's identifier is the enum member's name, which SheetButtonTapped compares
            // against to pick the action.
            this._sheet.AddButton(ConflictAction.resolved.ToString(), Translator.Translate("42524", "Resolved"), SvgIconLoader.GetStream(CoreIcons.OK));
            this._sheet.AddButton(ConflictAction.remove.ToString(), Translator.Translate("42527", "Remove from conflicts"), SvgIconLoader.GetStream(CoreIcons.Delete));
            this._sheet.AddButton(ConflictAction.email.ToString(), Translator.Translate("39343", "Email"), SvgIconLoader.GetStream(CoreIcons.Mail));
            this._sheet.AddButton(ConflictAction.details.ToString(), Translator.Translate("34372", "Show details"), SvgIconLoader.GetStream(CoreIcons.VerticalDots));
            this._sheet.Caption = Translator.TranslateToDo("Resolve conflict?");
            // Every button tap, whichever button, is routed to this single handler.
            this._sheet.ButtonTapped = this.SheetButtonTapped;
        }

        /// <inheritdoc/>
        protected override async void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            // The flag is set before the data loads, so it is already on while the list is fetched
            // and shown.
            this._appinfo.IsConflictMode = true;

            await this.GetData();
            // The first-conflict tip appears only when at least one conflict was loaded and the
            // tip is not yet in the read list; with an empty list it is skipped.
            if (this.ConflictList.Any() && !this._settingsDataSource.TipsRead.Contains(FieldServiceTooltips.FirstConflict))
            {
                this.ShowTip(FieldServiceTooltips.FirstConflict, Translator.TranslateToDo("Service orders that could not be (completely) uploaded to Synergy are placed on the conflict list. They are no longer on your normal Service list. You can view details of the conflict, remove the service order totally from your device (so you can download the original from Synergy via the Service list again), email the service order with changes to your planner, or put it back on the service list via the ‘resolved’ option."), LayoutOptions.Center, LayoutOptions.Center, new Thickness(8), TipHelper.TipDirection.Up);
            }

            // Run after loading so the title bar reflects the current connection state each time
            // the page appears.
            this.HandleReachability();
        }

        /// <inheritdoc/>
        public override void TipDismissed(string identifier)
        {
            base.TipDismissed(identifier);
            // Dismissing the first-conflict tip chains straight into a second tip shown inside the
            // opened menu; dismissing any other tip does nothing extra here.
            if (identifier.Equals(FieldServiceTooltips.FirstConflict))
            {
                this.OpenMenu();
                Thickness padding = new Thickness(16, 360, 16, 16);
                // On iOS the top and right padding values differ from the other platforms; the
                // bottom and left values stay the same.
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    padding = new Thickness(16, 380, 10, 16);
                }

                this.ShowTipInMenu(FieldServiceTooltips.ConflictInMenu, Translator.TranslateToDo("Service orders with conflicts during the upload to Synergy can be found in the conflict list. You need to solve these conflicts before you can switch from local mode to online mode."), LayoutOptions.Center, LayoutOptions.Start, padding);
            }
        }

        /// <summary>Gets the no results label.</summary>       
        public string NoResultsLabel => Translator.Translate("6450", "No data found");

        private ConnectionTitlebarViewModel titlebar;

        /// <summary>Gets or sets the titlebar.</summary>
        public ConnectionTitlebarViewModel Titlebar
        {
            get => this.titlebar;

            set
            {
                // Assigning the same instance again returns early, so no redundant property-change
                // notification is raised.
                if (Equals(this.titlebar, value))
                {
                    return;
                }

                this.titlebar = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Gets the page title.</summary>        
        public string PageTitle => Translator.Translate("13319", "Conflict");

        private ObservableCollection<ConflictCellModel> conflictList;

        /// <summary>Gets or sets the conflict list.</summary>
        public ObservableCollection<ConflictCellModel> ConflictList
        {
            get => this.conflictList;
            set
            {
                // Skipping equal assignments avoids re-notifying the view; GetData always assigns
                // a new collection, so each load still notifies.
                if (Equals(this.conflictList, value))
                {
                    return;
                }

                this.conflictList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Gets the refresh command.</summary>
        public ICommand RefreshCommand { get; }

        private async void HandleRefreshCommand()
        {
            // The refresh reloads the whole list through GetData rather than updating existing
            // cells.
            AnalyticsCore.SendEvent(this.AnalyticsScreenName, "Refreshed");
            await this.GetData();
        }

        /// <summary>Gets the tap command.</summary>
        public ICommand TapCommand { get; }

        private void HandleTapCommand(ConflictCellModel cell)
        {
            // A null cell, as can arrive from the command binding, is ignored without logging or
            // navigating.
            if (cell == null)
            {
                return;
            }

            AnalyticsCore.SendEvent(this.AnalyticsScreenName, "ItemTapped");
            // Opens the order's main card with the tapped item; Cell_Tapped does the same when the
            // cell raises its own Tapped event.
            this._navigationService.NavigateTo<IMainCardViewModel>(new MainCardParameter { Item = cell.Item }, null, true);
        }

        /// <summary>Handles the reachability.</summary>
        protected override void HandleReachability()
        {
            base.HandleReachability();

            // The local-mode setting is checked first and wins: with it on, the status is Offline
            // even when internet is available.
            if (this._settings.GetBoolValue("FieldServiceLocal"))
            {
                this.Titlebar.SetStatus(ConnectionStatus.Offline);
                return;
            }

            // Any network access other than full Internet, such as local-only or none, counts as
            // Disconnected.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                this.Titlebar.SetStatus(ConnectionStatus.Disconnected);
                return;
            }

            this.Titlebar.SetStatus(ConnectionStatus.Connected);
        }

        private async Task GetData()
        {
            // The list is replaced, not cleared, before the fetch, so the view shows an empty list
            // while the repository call is awaited.
            this.ConflictList = new ObservableCollection<ConflictCellModel>();

            RepositoryResult<IEnumerable<ToDoItem>> result = await this._workRepository.GetConflictList();
            // A null result or null data takes the else branch; an empty but non-null sequence
            // instead sets NoDataFound to true through the Any check.
            if (result != null && result.Data != null)
            {
                this.NoDataFound = !result.Data.Any();
                this.NoDataFoundIcon = SvgIconLoader.GetStream(CoreIcons.OK);
                this.NoDataFoundLabel = this.NoResultsLabel;
                foreach (ToDoItem toDoItem in result.Data)
                {
                    // Each loaded item gets its own cell whose ActionTapped and Tapped events feed
                    // back into this view model.
                    ConflictCellModel cell = new ConflictCellModel(toDoItem, false);
                    cell.ActionTapped += this.Cell_ActionTapped;
                    cell.Tapped += this.Cell_Tapped;
                    this.ConflictList.Add(cell);
                }
            }
            else
            {
                this.CheckNoDataFound(0, this.NoResultsLabel, false);
            }

            // Reset on both branches, after the list has been filled.
            this.IsLoading = false;
        }

        private void Cell_Tapped(object sender, ToDoItem e)
        {
            AnalyticsCore.SendEvent(this.AnalyticsScreenName, "ItemTapped");
            this._navigationService.NavigateTo<IMainCardViewModel>(new MainCardParameter { Item = e }, null, true);
        }

        private async void Cell_ActionTapped(object sender, EventArgs e)
        {
            // The sender is cast to the cell; anything that is not a ConflictCellModel leaves
            // _selectedCell null and no sheet is shown.
            this._selectedCell = sender as ConflictCellModel;
            if (this._selectedCell != null)
            {
                this._sheet?.Show();
            }
        }

        private async void SheetButtonTapped(string identifier, object sheetParameter, object cellParameter)
        {
            // Set for resolve, remove and email, but not for details, so only those three can
            // trigger the empty-list prompt below.
            bool shouldCheck = false;
            if (identifier.Equals(ConflictAction.resolved.ToString()))
            {
                AnalyticsCore.SendEvent(this.AnalyticsScreenName, "ResolveTapped");
                // Moves the selected order back by its job detail id, confirms it to the user,
                // then reloads so the order disappears from this list.
                await this._workRepository.MoveToList(this._selectedCell.Item.JobDetailId);
                await Utilities.ShowMessage(Translator.Translate("42526", "Service order has been resolved and put back on the service list."));
                await this.GetData();
                shouldCheck = true;
            }
            else if (identifier.Equals(ConflictAction.remove.ToString()))
            {
                AnalyticsCore.SendEvent(this.AnalyticsScreenName, "RemoveTapped");
                // Removes the order by job detail id and reloads; unlike resolve, no confirmation
                // message is shown.
                await this._workRepository.RemoveFromConflicts(this._selectedCell.Item.JobDetailId, false);
                await this.GetData();
                shouldCheck = true;
            }
            else if (identifier.Equals(ConflictAction.email.ToString()))
            {
                ToDoItem toDoItem = this._selectedCell.Item;

                AnalyticsCore.SendEvent(this.AnalyticsScreenName, "SendEmailTapped");
                // The email branch does not reload here itself; SendEmail reloads only when it
                // also removes the order after composing.
                await this.SendEmail(toDoItem);
                shouldCheck = true;
            }
            else if (identifier.Equals(ConflictAction.details.ToString()))
            {
                AnalyticsCore.SendEvent(this.AnalyticsScreenName, "ErrorDetailsTapped");
                ToDoItem todoItem = this._selectedCell.Item;
                // The parameter placeholder binds the job detail id, so only error rows for that
                // one order are returned, e.g. id 42 yields only rows whose JobDetailID is 42.
                List<DBError> errors = await this._conflictSqlDataSource.Connection.QueryAsync<DBError>("SELECT * FROM DBError WHERE JobDetailID = ?", todoItem.JobDetailId);

                ErrorDetailsParameter parameter = new ErrorDetailsParameter
                {
                    Errors = errors,
                    ServiceOrderDescription = todoItem.RequestDescription,
                };

                // Details opens a popup and leaves the list untouched, so no empty check follows.
                this._navigationService.ShowPopUp<IConflictErrorsViewModel>(parameter, true);
            }

            // Runs after the action's reload, so it sees the list as it is now; if, for example,
            // the last order was just resolved, the list is empty and the dialog is offered.
            if (shouldCheck && !this.ConflictList.Any())
            {
                if (!await Utilities.ShowDialog(Translator.Translate("4637", "Info"), Translator.Translate("42530", "There are no more conflicts. Do you want to go to the service list now?"), Translator.Translate("1015", "Yes"), Translator.Translate("1014", "No")))
                {
                    await this._navigationService.NavigateFromMenu(typeof(IToDoListViewModel), null, null);
                }
            }

            // Needed because CloseOnButtonTap is false; every action path, including details,
            // reaches this close.
            this._sheet.Close();
        }

        /// <summary>Sends the email.</summary>
        /// <param name="toDoItem">The to do item.</param>
        public async Task SendEmail(ToDoItem toDoItem)
        {
            try
            {
                // The main card is fetched fresh for the order's job detail id; any result type
                // other than Ok, or Ok with null data, ends the method without sending anything.
                RepositoryResult<MainCard> mainCard = await this._workRepository.GetMainCard(toDoItem.JobDetailId, false, -1, false);
                if (mainCard.Type == RepositoryResultType.Ok)
                {
                    if (mainCard.Data != null)
                    {
                        string jobDetailString = toDoItem.JobDetailId.ToString();
                        // Looks for a stored signature whose job id list text contains this
                        // order's id as a string; when one is found it is attached to the mail
                        // below.
                        DBSignData signature = await this._conflictSqlDataSource.Connection.Table<DBSignData>().Where(o => o.JobDetailIDs.Contains(jobDetailString))?.FirstOrDefaultAsync();

                        // HTML support is queried once here to choose the body markup, and again
                        // below to set the matching body format.
                        StringBuilder body = await this.ComposeEmail(mainCard, this._email.SupportsBodyFormat(EmailBodyFormat.Html));

                        EmailMessageExtended email = new EmailMessageExtended
                        {
                            Subject = Translator.Translate("42528", "Conflict in service order") + " :" + toDoItem.AccountName,
                            Body = body.ToString()
                        };

                        if (signature != null)
                        {
                            email.Attachments.Add(new MailAttachment { FileName = "signature.jpg", Data = signature.Signature, MimeType = "image/jpg" });
                        }

                        email.Body = body.ToString();
                        email.BodyFormat = this._email.SupportsBodyFormat(EmailBodyFormat.Html) ? EmailBodyFormat.Html : EmailBodyFormat.PlainText;
                        if (this._email != null)
                        {
                            await this._email.ComposeAsync(email);
                            if (!await Utilities.ShowDialog(Translator.Translate("3749", "Warning"), Translator.TranslateToDo("Do you want to remove the jobs sent by mail from the conflict list?"), Translator.Translate("1015", "Yes"), Translator.Translate("1014", "No")))
                            {
                                await this._workRepository.RemoveFromConflicts(this._selectedCell.Item.JobDetailId, false);

                                await this.GetData();
                            }
                        }
                    }
                }
            }
            catch (FeatureNotSupportedException)
            {
                await Utilities.ShowMessage(Translator.TranslateToDo("No E-Mail client defined"));
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        /// <summary>
        /// Builds the body as a StringBuilder so SendEmail can append or read it; supportsHtml
        /// switches every line between HTML paragraphs and plain text lines.
        /// </summary>
        private async Task<StringBuilder> ComposeEmail(RepositoryResult<MainCard> mainCard, bool supportsHtml)
        {
            DBSignData signature = null;
            List<MainCard> mainCards = new List<MainCard>();

            // Signature and all signed mainCards have same signIdentifier
            StringBuilder body = new StringBuilder();
            // The account header is written once, from the card that was passed in, before any
            // per-order sections.
            if (supportsHtml)
            {
                body.AppendLine("<h1>" + mainCard.Data.AccountName + "</h1>");
                body.AppendLine("<p><font face='helvetica'>" + mainCard.Data.AddressLine1 + "</font></p>");
                body.AppendLine("<p><font face='helvetica'>" + mainCard.Data.ZipCode + " " + mainCard.Data.City + "</font></p>");
                body.AppendLine("<p><font face='helvetica'>" + mainCard.Data.ContactPhone + "</font></p>");
                body.AppendLine("<p><font face='helvetica'>" + mainCard.Data.AccountContactName + "</font></p>");
            }
            else
            {
                body.AppendLine(mainCard.Data.AccountName);
                body.AppendLine(mainCard.Data.AddressLine1);
                body.AppendLine(mainCard.Data.ZipCode + " " + mainCard.Data.City);
                body.AppendLine(mainCard.Data.ContactPhone);
                body.AppendLine(mainCard.Data.AccountContactName);
            }

            // add the first/own mainCard to the list
            mainCards.Add(mainCard.Data);

            // With a sign identifier, say 7, the signature is loaded by key 7 and the list is
            // replaced by what GetMainCardsFromSignList returns for 7 and this card, so the
            // sections then follow that returned list.
            if (mainCard.Data.SignIdentifier.HasValue)
            {
                // get the signature
                signature = await this._conflictSqlDataSource.Connection.FindAsync<DBSignData>(mainCard.Data.SignIdentifier.Value);

                // get all other signed service orders
                mainCards = await this._workRepository.GetMainCardsFromSignList(mainCard.Data.SignIdentifier.Value, mainCard.Data);
            }

            // add all other mainCards content to the list
            foreach (MainCard card in mainCards)
            {
                if (supportsHtml)
                {
                    // Each order section opens with a banner of start date and time up to the end
                    // date, then the order's configuration and address lines.
                    body.AppendLine("<p style='background-color:grey'><font face='helvetica' color='white'>" + DateHelper.DateOnlyFromDate(card.StartDate) + " " + DateHelper.TimeOnlyFromDate(card.StartDate) + " - " + DateHelper.DateOnlyFromDate(card.EndDate) + "</font></p>");
                    body.AppendLine("<p><font face='helvetica' color='grey'>" + card.ConfigurationHeaderDescription + "</font></p>");
                    body.AppendLine("<p><font face='helvetica' color='grey'>" + card.ConfigurationLocation + "</font></p>");
                    body.AppendLine("<p><font face='helvetica' color='grey'>" + card.AddressLine1 + "</font></p>");
                    body.AppendLine("<p><font face='helvetica' color='grey'>" + card.ConfigurationHeaderDescription + "</font></p>");
                    body.AppendLine("<p><font face='helvetica' color='grey'>" + card.ZipCode + " " + card.City + "</font></p>");
                    // The Hours & Materials heading separates each order's details from its lines.
                    body.AppendLine("<p style='background-color:grey'><font face='helvetica' color='white'>" + Translator.Translate("40851", "Hours & Materials") + "</font></p>");
                }
                else
                {
                    body.AppendLine("");
                    body.AppendLine(DateHelper.DateOnlyFromDate(card.StartDate) + " " + DateHelper.TimeOnlyFromDate(card.StartDate) + " - " + DateHelper.DateOnlyFromDate(card.EndDate));
                    body.AppendLine(card.ConfigurationHeaderDescription);
                    body.AppendLine(card.ConfigurationLocation);
                    body.AppendLine(card.AddressLine1);
                    body.AppendLine("");
                    body.AppendLine(card.ConfigurationHeaderDescription);
                    body.AppendLine(card.ZipCode + " " + card.City);
                    body.AppendLine("");
                    body.AppendLine(Translator.Translate("40851", "Hours & Materials"));
                    body.AppendLine("");
                }

                foreach (MainCardLine line in card.Lines)
                {
                    // Only hour and material lines are written; any other line type is skipped
                    // without output.
                    if (line is HourLine hourLine)
                    {
                        string start = DateHelper.TimeOnlyFromDate(hourLine.StartDate) + " - " + DateHelper.TimeOnlyFromDate(hourLine.EndDate);
                        // For an hour line described as Repair, running 09:00 to 10:30, the plain
                        // text is "H Repair (09:00 - 10:30)", with times as DateHelper formats
                        // them; the HTML form puts two spaces after H.
                        body.AppendLine(supportsHtml ? "<p><font face='helvetica'>H  " + hourLine.ItemDescription + " (" + start + ")</font></p>" : "H " + hourLine.ItemDescription + " (" + start + ")");
                    }
                    else if (line is MaterialLine materialLine)
                    {
                        // Text items show their long description, others their item description;
                        // e.g. quantity 2 of a normal item gives "2 " followed by the item
                        // description.
                        body.AppendLine(supportsHtml ? $"<p><font face='helvetica'>{line.Quantity} {(materialLine.IsTextItem ? materialLine.LongDescription : materialLine.ItemDescription)}</font></p>" : $"{line.Quantity} {(materialLine.IsTextItem ? materialLine.LongDescription : materialLine.ItemDescription)}");
                    }
                }

                // In plain text a blank line separates one order's section from the next; HTML
                // relies on paragraph tags instead.
                if (!supportsHtml)
                {
                    body.AppendLine();
                }
            }

            // The signer's name and sign date are added once at the end, and only when a signature
            // was loaded through a sign identifier above.
            if (signature != null)
            {
                if (supportsHtml)
                {
                    body.AppendLine("<p>" + signature.Name + "</p><p>" + DateHelper.DateOnlyFromDate(signature.SignDate) + "</p>");
                }
                else
                {
                    body.AppendLine("");
                    body.AppendLine(signature.Name);
                    body.AppendLine(DateHelper.DateOnlyFromDate(signature.SignDate));
                }
            }

            return body;
        }
    }
}
