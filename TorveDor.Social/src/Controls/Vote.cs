/*
 * Holds the id, caption and checked state of one poll option for data binding, and turns a tap
 * into a call to the delegate its owner supplied. Each setter raises PropertyChanged only when the
 * stored value actually changes.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using JetBrains.Annotations;
using Xamarin.Forms;

namespace TorveDor.Social.Controls
{
    /// <summary>
    /// One selectable poll option. A tap hands this instance to the callback given at construction.
    /// The option never changes IsChecked itself, so its owner must set it. With a null callback,
    /// taps do nothing.
    /// </summary>
    public class Vote : INotifyPropertyChanged
    {
        private readonly Action<Vote> _voteTapped;

        public Vote(Action<Vote> voteTapped)
        {
            _voteTapped = voteTapped;
            // The command is built once here and the property has no setter, so a view binds to
            // the same ICommand for the object's whole life.
            VoteItemTappedCommand = new Command(HandleVoteItemTappedCommand);
        }

        private string voteId;

        public string VoteId
        {
            get => voteId;
            set
            {
                // Ordinal comparison treats values differing only in case as a change, while null
                // equals null, so setting null twice raises nothing.
                if(string.Equals(voteId, value, StringComparison.Ordinal))
                    return;
                voteId = value;
                OnPropertyChanged(nameof(VoteId));
            }
        }
        
        private string caption;

        public string Caption
        {
            get => caption;
            set
            {
                if(string.Equals(caption, value, StringComparison.Ordinal))
                    return;
                caption = value;
                OnPropertyChanged(nameof(Caption));
            }
        }
        
        private bool isChecked;

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                // Only options whose state actually flips raise a notification.
                if(isChecked == value)
                    return;
                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public ICommand VoteItemTappedCommand { get; }
        
        private void HandleVoteItemTappedCommand()
        {
            // Passing this instance lets one shared callback tell which option was tapped.
            _voteTapped?.Invoke(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
