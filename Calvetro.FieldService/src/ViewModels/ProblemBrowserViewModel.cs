/*
 * Popup that lists problems from the master data repository, filtered by the Parameter string. The
 * list is loaded once, when the popup is initialized. Tapping a cell raises ProblemSelected with
 * the cell's BrowserItem and closes the popup. On an error result, only authentication exceptions
 * are handled, and the list keeps whatever it held before.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Helpers;
using Calvetro.FieldService.Controls.CellModels;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.Models;
using Calvetro.FieldService.Repositories;
using CyveTix.Exceptions;

namespace Calvetro.FieldService.ViewModels
{
  public class ProblemBrowserViewModel : BasePopupViewModel, IProblemBrowserViewModel
  {
    public event EventHandler<Problem> ProblemSelected;
    private Calvetro.FieldService.Repositories.IMasterDataRepository _repository;

    public ProblemBrowserViewModel(IMasterDataRepository repository)
    {
      AnalyticsScreenName = "ProblemBrowser";
      _repository = repository;

      SetTitle(Translator.Translate("38984", "Problems"));
      TapCommand = new Command<ProblemBrowserCellModel>(HandleTapCommand);
      Problems = new ObservableCollection<ProblemBrowserCellModel>();
    }

    protected override void OnInitialized()
    {
      base.OnInitialized();

      GetData();
    }

    /// <summary>
    /// Passed to GetProblems. Because data loads only in OnInitialized, it must be set before then
    /// to take effect.
    /// </summary>
    public string Parameter
    {
      get { return parameter; }
      set
      {
        if (string.Equals(parameter, value, StringComparison.Ordinal)) return;
        parameter = value;
        OnPropertyChanged();
      }
    }

    public bool IsProgressVisible
    {
      get { return isProgressVisible; }
      set
      {
        if (isProgressVisible == value) return;
        isProgressVisible = value;
        OnPropertyChanged();
      }
    }

    public ObservableCollection<ProblemBrowserCellModel> Problems
    {
      get { return problems; }
      set
      {
        if (Equals(problems, value)) return;
        problems = value;
        OnPropertyChanged();
      }
    }

    private async void GetData()
    {
      IsProgressVisible = true;
      NoDataFound = false;
      var result = await _repository.GetProblems(Parameter);

      // The no-data check uses the item count before the result type is examined, so it runs for
      // error results too.
      CheckNoDataFound(result.Data.Count(), false);

      if (result.Type == RepositoryResultType.Ok)
      {
        // The existing collection is cleared and refilled rather than replaced, so the view is
        // updated through collection change events instead of a property change.
        Problems.Clear();
        foreach (var item in result.Data)
        {
          var cell = new ProblemBrowserCellModel(item);
          Problems.Add(cell);
        }
      }
      else if (result.Type == RepositoryResultType.WithError)
      {
        // Only authentication failures go to the shared exception handler, and other errors are
        // passed over without a message.
        if (result.Exception is CalvetroAuthenticationException authenticationException)
        {
          await Utilities.HandleException(authenticationException);
        }
      }

      // Both flags are cleared on every path that reaches the end, whether the result was Ok or an
      // error.
      IsLoading = false;
      IsProgressVisible = false;
    }

    public ICommand TapCommand { get; }
    private void HandleTapCommand(ProblemBrowserCellModel selectedItem)
    {
      AnalyticsCore.SendEvent(AnalyticsScreenName, "ItemTapped");
      // The event carries the underlying BrowserItem, not the cell model, so subscribers get the
      // Problem itself.
      ProblemSelected?.Invoke(this, selectedItem.BrowserItem);
      Close(true);
    }
    private bool isProgressVisible;
    private ObservableCollection<ProblemBrowserCellModel> problems;
    private string parameter;
  }
}
