/*
 * Shows the documents, contracts or files stored on the device, chosen by the Parameter, and lets
 * the user open or delete each one or move on to an online search. OnInitialized refreshes the
 * connection state and sets the title and analytics name from the Parameter. It then subscribes to
 * "DocumentAdded" messages and loads the list, and every such message reloads it. GetData rebuilds
 * Documents from the repository and wires each cell's tap and delete events back to handlers in
 * this class. HandleReachability keeps the title bar status and the search-more button in step
 * with network access and the "FieldServiceLocal" setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Calvetro.FieldService.Controls.CellModels;
using Calvetro.FieldService.Controls.ViewModels;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.Helpers;
using Utilities = CyveTix.App.Helpers.Utilities;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix;
using TorveDor.Document.Constants;
using Xamarin.Essentials;
using CyveTix.App.Models;

namespace Calvetro.FieldService.ViewModels
{
  public class OfflineDocumentsViewModel : BaseFieldServiceViewModel, IOfflineDocumentsViewModel
  {
    private readonly IFSDocumentRepository _documentRepository;
    private readonly ISettings _settings;
    private readonly INavigationService _navigationService;
    /// <summary>
    /// The title starts as "Available documents". OnInitialized replaces it only for contracts or
    /// for files with no main card. The search-more command is created once here and is never
    /// replaced by this class.
    /// </summary>
    public OfflineDocumentsViewModel(IFSDocumentRepository documentRepository, INavigationService navigationService, ISettings settings)
    {
      AnalyticsScreenName = "OfflineDocumentsView";
      _settings = settings;
      _documentRepository = documentRepository;
      _navigationService = navigationService;
      this.TitleBar = new ConnectionTitlebarViewModel(Translator.Translate("42502", "Available documents"), "", true);
      this.SearchMoreCommand = new Command(HandleSearchMore);
    }

    /// <summary>
    /// Starts as a non-null instance, so OnInitialized and GetData can read IsContracts and
    /// MainCard even if no parameter was ever assigned.
    /// </summary>
    private DocumentListParameter parameter = new DocumentListParameter();
    private string noDataFoundLabel;
    private ConnectionTitlebarViewModel titleBar;
    private ObservableCollection<FSDocumentCellModel> documents;
    private Color searchOnlineColor;
    private bool isOnline;
    private bool isSearchMoreEnabled;
    private ICommand searchMoreCommand;

    protected override void OnInitialized()
    {
      base.OnInitialized();

      // Runs before the list loads, so the title bar status and the search-more button are already
      // correct while loading.
      this.HandleReachability();
      // There are three outcomes. Contracts get "Available contracts". A parameter with no
      // MainCard gets "Files". A MainCard that is not for contracts keeps the constructor's
      // "Available documents".
      if (this.Parameter.IsContracts)
      {
        TitleBar.Title = Translator.Translate("42503", "Available contracts");
        AnalyticsScreenName = "OfflineContractsView";
      }
      else if (this.Parameter.MainCard == null)
      {
        TitleBar.Title = Translator.Translate("5888", "Files");
        AnalyticsScreenName = "OfflineFilesView";
      }
      // Unsubscribing first means repeated initialization leaves a single handler, so one
      // "DocumentAdded" message triggers one reload rather than several.
      MessagingCenter.Instance.Unsubscribe<BaseViewModel>(this, "DocumentAdded");
      MessagingCenter.Instance.Subscribe<BaseViewModel>(this, "DocumentAdded", this.HandleDocumentAdded, null);
      this.GetData();
    }

    private void HandleDocumentAdded(BaseViewModel obj)
    {
      GetData();
    }

    /// <summary>
    /// There are three states. Without internet the status is Disconnected, the button is disabled
    /// and it is greyed with "NeutralLight". With internet and the local setting on, the status is
    /// Offline and the button is enabled, but its colour is left as it was. With internet and the
    /// setting off, the status is Connected, the button is enabled and it uses
    /// "CellBackgroundColor".
    /// </summary>
    protected override void HandleReachability()
    {
      base.HandleReachability();
      IsOnline = Connectivity.NetworkAccess == NetworkAccess.Internet;

      var local = _settings.GetBoolValue("FieldServiceLocal");

      if (Connectivity.NetworkAccess != NetworkAccess.Internet)
      {
        TitleBar.SetStatus(ConnectionStatus.Disconnected);
        IsSearchMoreEnabled = false;
        SearchOnlineColor = (Color)Application.Current.Resources["NeutralLight"];
        // The early return keeps the local setting from overriding the disconnected state.
        return;
      }

      if (local)
      {
        TitleBar.SetStatus(ConnectionStatus.Offline);
        IsSearchMoreEnabled = true;
      }
      else
      {
        TitleBar.SetStatus(ConnectionStatus.Connected);
        IsSearchMoreEnabled = true;
        SearchOnlineColor = (Color)Application.Current.Resources["CellBackgroundColor"];
      }
    }

    /// <summary>
    /// Each setter below returns early when the value is unchanged, so bound views are notified
    /// only on a real change.
    /// </summary>
    public string NoDataFoundLabel
    {
      get { return noDataFoundLabel; }
      set
      {
        if (string.Equals(noDataFoundLabel, value, StringComparison.Ordinal)) return;
        noDataFoundLabel = value;
        OnPropertyChanged();
      }
    }
    public DocumentListParameter Parameter
    {
      get { return parameter; }
      set
      {
        if (Equals(parameter, value)) return;
        parameter = value;
        OnPropertyChanged();
      }
    }
    public string SearchMoreText
    {
      get { return Translator.Translate("42506", "Search more online"); }
    }
    public ConnectionTitlebarViewModel TitleBar
    {
      get { return titleBar; }
      set
      {
        if (Equals(titleBar, value)) return;
        titleBar = value;
        OnPropertyChanged();
      }
    }
    public ObservableCollection<FSDocumentCellModel> Documents
    {
      get { return documents; }
      set
      {
        if (Equals(documents, value)) return;
        documents = value;
        OnPropertyChanged();
      }
    }
    /// <summary>
    /// Every read asks SvgIconLoader for the search-online icon again.
    /// </summary>
    public System.IO.Stream SearchOnlineIcon
    {
      get
      {
        return SvgIconLoader.GetStream(this.GetType(), FieldServiceIcons.SearchOnline);
      }
    }
    public Color SearchOnlineColor
    {
      get { return searchOnlineColor; }
      set
      {
        if (searchOnlineColor == value) return;
        searchOnlineColor = value;
        OnPropertyChanged();
      }
    }
    public bool IsOnline
    {
      get { return isOnline; }
      set
      {
        if (isOnline == value) return;
        isOnline = value;
        OnPropertyChanged();
      }
    }
    public bool IsSearchMoreEnabled
    {
      get { return isSearchMoreEnabled; }
      set
      {
        if (isSearchMoreEnabled == value) return;
        isSearchMoreEnabled = value;
        OnPropertyChanged();
      }
    }
    public ICommand SearchMoreCommand
    {
      get { return searchMoreCommand; }
      set
      {
        if (Equals(searchMoreCommand, value)) return;
        searchMoreCommand = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// The current Parameter is passed on, so the online search opens in the same contracts, files
    /// or service-order context.
    /// </summary>
    private async void HandleSearchMore()
    {
      AnalyticsCore.SendEvent(AnalyticsScreenName, "HandleMoreTapped");
      await _navigationService.NavigateTo<IDocumentsViewModel>(Parameter);
    }

    /// <summary>
    /// Documents is replaced with an empty collection first, so the bound list clears at once while
    /// the repository call runs.
    /// </summary>
    private async void GetData()
    {
      IsLoading = true;
      Documents = new ObservableCollection<FSDocumentCellModel>();

      var result = new List<DocumentListItem>();

      // With no MainCard and not contracts, every offline document is loaded, whatever service
      // order it belongs to.
      if (!Parameter.IsContracts && Parameter.MainCard == null)
      {
        NoDataFoundLabel = Translator.Translate("43922", "The list of files that you have downloaded to your device is shown here. You have no files downloaded yet. With the 'search online' button, you can search for documents. You can download them or directly open them.");
        result = (await _documentRepository.GetOfflineDocuments()).ToList();
      }
      else if (Parameter.IsContracts)
      {
        NoDataFoundIcon = SvgIconLoader.GetStream(typeof(FieldServiceIcons), FieldServiceIcons.Contracts);
        NoDataFoundLabel = Translator.Translate("43923", "The list of contracts that you have downloaded to your device is shown here. You have no contracts downloaded yet. With the 'search online' button, you can search for contracts. You can download them or directly open them.");
        // Contracts are loaded only when the main card has a RequestID. Without one, result stays
        // the empty list and the view shows no data. Guid.Parse throws a FormatException if the ID
        // is not a valid GUID.
        if (!string.IsNullOrEmpty(Parameter?.MainCard?.RequestID))
        {
          var id = Guid.Parse(Parameter.MainCard.RequestID);
          result = (await _documentRepository.GetOfflineContracts( id, Parameter.MainCard?.Division)).ToList();
        }
      }
      else
      {
        NoDataFoundIcon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Document);
        if (Parameter.MainCard != null)
        {
          // This branch is reached only when a MainCard exists and this is not contracts.
          // Documents are filtered by the card's JobHeaderID, and an empty ID leaves the list
          // empty.
          if (!string.IsNullOrEmpty(Parameter?.MainCard.JobHeaderID))
          {
            NoDataFoundLabel = Translator.TranslateToDo("The list of documents that you have downloaded to your device is shown here. You have no documents downloaded yet. With the 'search more online' button, you can see the relevant documents for this service order." +
                                                        "You can download them if necessary or directly open them.");
            var jobHeaderID = Guid.Parse(Parameter.MainCard.JobHeaderID);
            result = (await _documentRepository.GetOfflineDocuments(jobHeaderID)).ToList();
          }
        }
      }

      if (result != null)
      {
        foreach (var item in result)
        {
          var docCell = new FSDocumentCellModel(item);
          // The cell's action button is the delete icon set just below, so action taps go to the
          // delete handler and ordinary taps open the document.
          docCell.ActionTappedEvent += this.Doc_DeleteTappedEvent;
          docCell.CellTappedEvent += this.CellOnCellTappedEvent;
          docCell.SetAction((Color)Application.Current.Resources["AccentColor"], SvgIconLoader.GetStream(this.GetType(), FieldServiceIcons.CircleDelete));

          Documents.Add(docCell);
        }

        // An empty result, including the case where a required ID was missing, shows the no-data
        // label and icon.
        NoDataFound = result.Count == 0;
      }

      IsLoading = false;
    }

    /// <summary>
    /// The local copy is loaded into the item first. It is then written to DocumentCache under the
    /// item's ID, marked as not online and carrying the current contracts flag and main card. Only
    /// after that does navigation to the "Document" entity run with that same ID.
    /// </summary>
    private async void CellOnCellTappedEvent(object sender, DocumentListItem e)
    {
      AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
      e.OffLineDocument = await _documentRepository.GetLocalDocument(e.ID);
      DocumentCache.SetDocument(new DocumentCacheData(e.ID)
      {
        Document = e,
        IsContracts = Parameter.IsContracts,
        IsOnline = false,
        MainCard = Parameter.MainCard
      });
      await _navigationService.NavigateToEntity("Document", e.ID);
    }
    /// <summary>
    /// Nothing happens unless the user confirms. The local copy is deleted from the repository
    /// before the cell is removed, and NoDataFound becomes true once the last cell is gone.
    /// </summary>
    private async void Doc_DeleteTappedEvent(object sender, DocumentListItem item)
    {
      var delete = await Utilities.ShowDialog(Translator.Translate("16636", "Delete"), Translator.Translate("43977", "Are you sure you want to remove this file?"), Translator.Translate("1014", "Yes"), Translator.Translate("1015", "No"));
      if (delete)
      {
        AnalyticsCore.SendEvent(AnalyticsScreenName, "DeleteItemTapped");
        if (sender is FSDocumentCellModel cell)
        {
          await _documentRepository.DeleteLocalDocument(item.ID);
          Documents.Remove(cell);
          NoDataFound = !Documents.Any();
        }
      }
    }
  }
}
