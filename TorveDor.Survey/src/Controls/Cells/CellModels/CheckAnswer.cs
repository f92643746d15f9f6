/*
 * Models one tappable answer in a survey cell: its bound command calls a private handler that
 * passes this instance to the callback given at construction, and the class itself changes nothing
 * on a tap.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using JetBrains.Annotations;
using PropertyChanged;
using Xamarin.Forms;

namespace TorveDor.Survey.Controls.Cells.CellModels
{
    public class CheckAnswer : INotifyPropertyChanged
    {
        private readonly Action<CheckAnswer> _answerTapped;
        public CheckAnswer([NotNull] Action<CheckAnswer> answerTapped)
        {
            _answerTapped = answerTapped;
            CheckAnswerTappedCommand = new Command(HandleAnswerItemTappedCommand);
        }

        public  string AnswerId { get; set; }
        public  string Caption { get; set; }

        public bool IsChecked { get; set; }

        public ICommand CheckAnswerTappedCommand { get; }

        private void HandleAnswerItemTappedCommand()
        {
            // Passing this lets one shared callback tell which answer was tapped, and a null
            // callback makes the tap do nothing.
            _answerTapped?.Invoke(this);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
            => PropertyChanged?.Invoke(this, eventArgs);
    }
}
