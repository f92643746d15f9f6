/*
 * Models one option of a single-choice question; its tap command passes the option itself to the
 * callback given at construction, so the owner can tell which option was chosen.
 */
using System;
using System.Windows.Input;
using JetBrains.Annotations;
using Xamarin.Forms;

namespace TorveDor.Survey.Controls.Cells.CellModels
{
    /// <summary>
    /// One option of a single-choice question; tapping it hands the option to the cell.
    /// </summary>
    public class SingleChoiceAnswer : System.ComponentModel.INotifyPropertyChanged
    {
        private readonly Action<SingleChoiceAnswer> _answerTapped;

        public SingleChoiceAnswer([NotNull] Action<SingleChoiceAnswer> answerTapped)
        {
            _answerTapped = answerTapped;
            // The command captures this instance; with a null callback the tap does nothing
            // instead of throwing.
            SingleChoiceAnswerTappedCommand = new Command(() => _answerTapped?.Invoke(this));
        }

        public string AnswerId { get; set; }
        public string Caption { get; set; }
        public bool IsChecked { get; set; }
        public ICommand SingleChoiceAnswerTappedCommand { get; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
