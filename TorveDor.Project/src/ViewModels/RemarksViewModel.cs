/*
 * Popup view model for remarks. On initialization it copies Parameter into RemarksBar and sets the
 * translated title, so Parameter must be set before initialization; later changes to Parameter do
 * not reach RemarksBar. Each property setter returns early when the new value equals the old one
 * and otherwise raises a change notification.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using TorveDor.Project.Models;

namespace TorveDor.Project.ViewModels
{
    public class RemarksViewModel : BasePopupViewModel, IRemarksViewModel
    {
        private TitlebarViewModel _titlebar;
        private ProjectItem _currentProjectItem;
        private string _parameter;
        private string _remarksBar;
        public TitlebarViewModel Titlebar
        {
            get => _titlebar;
            set
            {
                // Uses Equals, so a different TitlebarViewModel instance counts as a change unless
                // that type overrides equality.
                if (Equals(_titlebar, value))
                {
                    return;
                }
                _titlebar = value;
                RaisePropertyChanged();
            }
        }
        public ProjectItem _currentProject
        {
            get => _currentProjectItem;
            set
            {
                if (Equals(_currentProjectItem, value))
                {
                    return;
                }
                _currentProjectItem = value;
                RaisePropertyChanged();
            }
        }
        public string Parameter
        {
            get => _parameter;
            set
            {
                // Ordinal comparison, so values that differ only in letter case still count as a
                // change and notify.
                if (string.Equals(_parameter, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _parameter = value;
                RaisePropertyChanged();
            }
        }
        public string RemarksBar
        {
            get => _remarksBar;
            set
            {
                if (string.Equals(_remarksBar, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _remarksBar = value;
                RaisePropertyChanged();
            }
        }
        protected override void OnInitialized()
        {
            base.OnInitialized();
            CreateRemarksView();
            SetTitle(Translator.Translate("228", "Remarks"));
        }
        private void CreateRemarksView()
        {
            RemarksBar = Parameter;
        }
    }
}
