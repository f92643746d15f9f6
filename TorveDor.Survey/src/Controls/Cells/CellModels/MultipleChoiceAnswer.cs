/*
 * Models one tappable multiple-choice answer with a check icon; as with CheckAnswer, its command
 * hands this instance to the owner's callback, and the class itself alters no state on a tap.
 */
using System;
using System.Windows.Input;
using JetBrains.Annotations;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using PropertyChanged;
using Xamarin.Forms;

namespace TorveDor.Survey.Controls.Cells.CellModels
{

    public class MultipleChoiceAnswer : System.ComponentModel.INotifyPropertyChanged
    {
        private readonly System.Action<MultipleChoiceAnswer> _answerTapped;
        public MultipleChoiceAnswer([NotNull] Action<MultipleChoiceAnswer> answerTapped)
        {
            _answerTapped = answerTapped;
            MultipleChoiceAnswerTappedCommand = new Command(HandleAnswerItemTappedCommand);
        }

        public string AnswerId { get; set; }
        public string Caption { get; set; }

        public bool IsChecked { get; set; }

        /// <summary>
        /// Computed on every read: each access calls the loader again, since nothing here caches
        /// the stream.
        /// </summary>
        public System.IO.Stream CheckIcon => SvgIconLoader.GetStream(CoreIcons.OK);

        public ICommand MultipleChoiceAnswerTappedCommand { get; }

        private void HandleAnswerItemTappedCommand()
        {
            // A null callback makes the tap a no-op rather than throwing.
            _answerTapped?.Invoke(this);
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
            => PropertyChanged?.Invoke(this, eventArgs);
    }
}
