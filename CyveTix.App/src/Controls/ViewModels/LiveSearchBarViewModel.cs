/*
 * Runs a search on every change of SearchText: a non-empty term goes to SearchCommand, and an
 * empty or null one goes to CancelCommand. ClearCommand only empties the text, so clearing cancels
 * through the same setter.
 */
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.Views;
using CyveTix.App.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
    /// <summary>
    /// A search field that searches while the user types: every change runs SearchCommand with
    /// the term; clearing runs CancelCommand.
    /// </summary>
    public class LiveSearchBarViewModel : BaseUserControl<LiveSearchBarView>
    {
        private string _searchText;

        public LiveSearchBarViewModel()
        {
            ClearCommand = new Command(() => SearchText = string.Empty);
        }

        public string Placeholder { get; set; }

        public ICommand SearchCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public ICommand ClearCommand { get; }

        public Stream SearchIcon => SvgIconLoader.GetStream(CoreIcons.Search);

        public Stream CancelIcon => SvgIconLoader.GetStream(CoreIcons.Cancel);

        public bool IsClearVisible => !string.IsNullOrEmpty(SearchText);

        public string SearchText
        {
            get => _searchText;
            set
            {
                // Assigning the current text again runs no search or cancel. Null and empty count
                // as different here, so a change from null to empty still runs CancelCommand.
                if (_searchText == value)
                {
                    return;
                }

                _searchText = value;
                OnPropertyChanged();
                // IsClearVisible is computed from SearchText, so its change is raised here as
                // well.
                OnPropertyChanged(nameof(IsClearVisible));
                if (string.IsNullOrEmpty(value))
                {
                    CancelCommand?.Execute(null);
                }
                else
                {
                    SearchCommand?.Execute(value);
                }
            }
        }
    }
}
