/*
 * Turns one poll attachment into view state for a voting UI: it decides whether to show answer
 * checkboxes, a numeric slider or a result chart, builds the selectable answers, loads pictures in
 * the background and records a vote. The constructor calls SetVoteResult to compute the visibility
 * flags, then builds Votes and slider bounds only when results are hidden. LoadResultImage picks a
 * close image, a chart URL or none from poll status, result type and creator flag, and reports
 * through its callbacks. Rebuild swaps in a newer poll from a post and reruns those steps, and
 * VoteTapped marks the poll voted and returns the chosen answers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.Synergy.Helpers;
using TorveDor.Social.Helpers;
using TorveDor.Social.Models;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TorveDor.Social.Controls
{
    public class PollContainer : INotifyPropertyChanged
    {
        /// <summary>
        /// Source of every flag below; Rebuild replaces it and VoteTapped changes its vote fields
        /// in place.
        /// </summary>
        private SocialAttachedPollInfo _poll;
        /// <summary>
        /// Set only inside a loader callback after a non-null image arrives; it stops repeat loads
        /// and decides what GetPollImage returns.
        /// </summary>
        private bool _isPollImageLoaded;
        private bool _isResultImageLoaded;

        public PollContainer(SocialAttachedPollInfo poll)
        {
            _poll = poll;
            // Placeholder shown until LoadResultImage delivers a real image.
            ResultImage = ImageLoader.DefaultPhotoImage(); 
            PollQuestion = poll.PollQuestion;
            ClosedMessage = _poll.VoteCloseMessage;
            IsClosedMessageVisible = false;
            // Must run before the check below, because it sets ResultImageIsVisible,
            // CheckboxesVisible and SliderIsVisible.
            SetVoteResult();

            // Answers and slider exist only when results are hidden; otherwise Votes and
            // VoteRoller stay null, which HandleVoteItemTapped and VoteTapped rely on not being
            // reached.
            if (!ResultImageIsVisible)
            {
                VoteNowIsVisible = true;
                Votes = new ObservableCollection<Vote>();
                foreach (var item in poll.PollAnsWers)
                {
                    Votes.Add(new Vote(HandleVoteItemTapped)
                    {
                        Caption = item.Value,
                        VoteId = item.Key
                    });
                }

                VoteRoller = new SliderModel();
                // Each answer row takes 62 units, so four answers give a height of 248.
                VotesHeight = Votes.Count * 62;
                VoteRoller.Max = 10;
                VoteRoller.Min = 1;

                if (SliderIsVisible)
                {
                    VoteRoller.SlideValueChanged += VoteRoller_SlideValueChanged;
                    try
                    {
                        var min = 1;
                        var max = 10;
                        // The first and last answer values become the slider bounds, e.g. answers
                        // "1" to "5" give Min 1 and Max 5; a value that does not parse sets that
                        // bound to 0, since TryParse writes 0 on failure.
                        var minDecimal =
                            poll.PollAnsWers?.FirstOrDefault();

                        if (minDecimal != null) int.TryParse(minDecimal.Value.Value, out min);

                        var maxDecimal = poll.PollAnsWers?.LastOrDefault();
                        if (maxDecimal != null) int.TryParse(maxDecimal.Value.Value, out max);

                        VoteRoller.Min = min;
                        VoteRoller.Max = max;
                    }
                    catch (Exception)
                    {
                    }

                    // Range labels are only set for the slider layout and cannot change after
                    // construction.
                    MinLabel = poll.PollMinRangeLabel;
                    MaxLabel = poll.PollMaxRangeLabel;
                }
            }
        }

        public ImageSource PollImage { get; private set; }
        public ImageSource ResultImage { get; private set; }
        public bool CheckboxesVisible { get; private set; }
        public bool SliderIsVisible { get; private set; }
        public bool ResultImageIsVisible { get; private set; }
        public string PollQuestion { get; }
        public string VotesLabel { get; private set; }
        public string VoteNowLabel => Translator.Translate("42900", "Vote");
        public bool VoteNowIsVisible { get; private set; }
        public double VotesHeight { get; set; } = 200;
        public SliderModel VoteRoller { get; set; }
        public string MinLabel { get; }
        public string MaxLabel { get; }
        public int SliderValue { get; set; }
        public string ClosedMessage { get; private set; }
        public bool IsClosedMessageVisible { get; set; }
        public bool IsNoResultVisible { get; set; }

        public ObservableCollection<Vote> Votes
        {
            get;
            set;
        }

        public string AnswerWhenNoResult { get; set; }
        public string YouHaveVoted { get; set; }
        public string ThanksMessage { get; set; }

        /// <summary>
        /// Normal and Linear polls act as single choice by clearing every answer before checking
        /// the tapped one; other types toggle, allowing several answers. The vote button shows
        /// while at least one answer is checked.
        /// </summary>
        private void HandleVoteItemTapped(Vote vote)
        {
            if (_poll.PollType == PollType.Normal || _poll.PollType == PollType.Linear)
            {
                Votes.ForEach(v => v.IsChecked = false);
                vote.IsChecked = true;
            }
            else
            {
                vote.IsChecked = !vote.IsChecked;
            }

            VoteNowIsVisible = Votes.Count(v => v.IsChecked) > 0;
        }

        public SocialAttachedPollInfo GetPollInfo()
        {
            return _poll;
        }

        public ImageSource GetPollImage()
        {
            // Returns null until a poll picture has actually been loaded.
            if (!_isPollImageLoaded) return null;
            return PollImage;
        }

        public ImageSource GetResultImage()
        {
            // Falls back to the default photo rather than null while no result image has loaded.
            if (!_isResultImageLoaded) return ImageLoader.DefaultPhotoImage();
            return ResultImage;
        }

        /// <summary>
        /// Does nothing when the callback is null, the picture is already loaded or there is no
        /// picture URL; loading runs on a thread-pool task.
        /// </summary>
        public void LoadPollImage(Action<ImageSource> imageLoaded)
        {
            if (imageLoaded == null) return;

            if (!_isPollImageLoaded && !string.IsNullOrWhiteSpace(_poll.PollPictureUrl))
            {
                Task.Run(() =>
                {
                    ImageLoader.LoadImage(_poll.PollPictureUrl, 
                    (ImageSource image, bool isLarge) =>
                    {
                        if (image == null) return;
                        PollImage = image;
                        _isPollImageLoaded = true;
                        imageLoaded(PollImage);
                    });
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The branch order matters: a closed poll with zero votes shows the close image; a closed
        /// no-result poll seen by a non-creator calls noResult if they voted, else shows the close
        /// image; hidden results (NoResult, or AfterClose while open) call noResult for
        /// non-creators and load the chart for the creator; everything else loads the chart.
        /// Example: an open AfterClose poll viewed by a voter who is not the creator calls noResult
        /// and loads nothing.
        /// </summary>
        public void LoadResultImage(Action<ImageSource> imageLoaded, Action noResult)
        {
            // Reset on every call so a previous outcome does not linger.
            IsNoResultVisible = false;

            if (imageLoaded == null) return;

            var url = string.Empty;

            if (_poll.PollStatus == PollStatus.Closed && _poll.PollVoteCount == 0)
            {
                // The close image is addressed as a relative path under /docs.
                url = $"/docs/{_poll.VoteCloseImageSource}";
                IsClosedMessageVisible = true;
            }
            else if (_poll.PollStatus == PollStatus.Closed &&
                     _poll.PollResultType == PollResultType.NoResult &&
                     !_poll.IsPollCreator)
            {
                IsClosedMessageVisible = false;
                ClosedMessage = _poll.VoteCloseMessage;

                IsNoResultVisible = _poll.IsVoted;
                VoteNowIsVisible = false;
                if (_poll.IsVoted)
                {
                    noResult();
                }
                else
                {
                    url = $"/docs/{_poll.VoteCloseImageSource}";
                    IsClosedMessageVisible = true;
                }
            }
            else if ((_poll.PollResultType == PollResultType.NoResult) ||
                     (_poll.PollResultType == PollResultType.AfterClose && _poll.PollStatus == PollStatus.Open))
            {
                if (!_poll.IsPollCreator)
                {
                    IsClosedMessageVisible = false;
                    IsNoResultVisible = _poll.IsVoted;
                    VoteNowIsVisible = !_poll.IsVoted;
                    noResult();
                }
                else
                {
                    url = _poll.PollVoteChartUrl;
                    IsClosedMessageVisible = false;
                }
            }
            else
            {
                url = _poll.PollVoteChartUrl;
                IsClosedMessageVisible = false;
            }

            // An empty URL skips loading, and a result already loaded is not fetched again until
            // Rebuild clears the flag.
            if (!_isResultImageLoaded && !string.IsNullOrWhiteSpace(url))
            {
                Task.Run(() =>
                {
                    ImageLoader.LoadImage(url, 
                    (ImageSource image, bool isLarge) =>
                    {
                        if (image == null) return;
                        ResultImage = image;
                        _isResultImageLoaded = true;
                        imageLoaded(ResultImage);
                    });
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Uses only the first poll attachment and does nothing when there is none. It clears the
        /// loaded flag so the chart is fetched again, passing empty callbacks so only ResultImage
        /// and the flags change; Votes and the slider are not rebuilt.
        /// </summary>
        public void Rebuild(SocialPost post)
        {
            if (post.AttachedObjects != null && post.AttachedObjects.Any())
            {
                var att = post.GetAttachmentsOfType(SocialAttachmentType.poll)?.FirstOrDefault();
                if (att is SocialAttachedPollInfo poll)
                {
                    _poll = poll;
                    SetVoteResult();
                    _isResultImageLoaded = false;
                    LoadResultImage(image => { }, () => { });
                }
            }
        }

        /// <summary>
        /// Sets IsVoted and increments the local count before returning the selection.
        /// </summary>
        public List<Vote> VoteTapped()
        {
            _poll.IsVoted = true;
            _poll.PollVoteCount++;

            if (_poll.PollType == PollType.Linear)
            {
                // A linear vote matches the answer whose text equals the slider value, e.g. slider
                // 7 matches answer "7"; with no match the default pair has a null Key and the
                // method returns null.
                var answers = _poll.PollAnsWers
                    .FirstOrDefault(p => p.Value.Equals(SliderValue.ToString()));

                if (answers.Key != null)
                    return Votes.Where(v => v.VoteId.Equals(answers.Key)).ToList();
            }
            else
            {
                return Votes.Where(v => v.IsChecked).ToList();
            }

            return null;
        }

        private void VoteRoller_SlideValueChanged(object sender, EventArgs e)
        {
            var sliderModel = sender as SliderModel;
            // Math.Round uses banker's rounding, so a slider at 6.5 gives 6 and at 7.5 gives 8.
            SliderValue = (int) Math.Round(sliderModel.SelectedSlideValue);
        }

        private void SetVoteResult()
        {
            // Results become visible once the user has voted or the poll is closed.
            ResultImageIsVisible = _poll.IsVoted || _poll.PollStatus == PollStatus.Closed;

            if (ResultImageIsVisible)
            {
                if ((_poll.PollResultType == PollResultType.NoResult) ||
                    (_poll.PollResultType == PollResultType.AfterClose && _poll.PollStatus == PollStatus.Open))
                {
                    // Hidden result types keep results away from non-creators while the poll is
                    // open.
                    if (!_poll.IsPollCreator && _poll.PollStatus == PollStatus.Open) ResultImageIsVisible = false;
                }
            }

            // NormalPoll and LinearPoll check
            if (ResultImageIsVisible)
            {
                CheckboxesVisible = false;
                SliderIsVisible = false;
                VoteNowIsVisible = false;
            }
            else
            {
                CheckboxesVisible = _poll.PollType != PollType.Linear;
                SliderIsVisible = _poll.PollType == PollType.Linear;
            }

            // Applies regardless of the outcome above: a non-creator who voted on a hidden-result
            // poll gets messages instead of controls, and the result image is forced hidden even
            // when closed.
            if (_poll.PollResultType == PollResultType.NoResult ||
                _poll.PollResultType == PollResultType.AfterClose && _poll.PollStatus == PollStatus.Open)
            {
                if (!_poll.IsPollCreator && _poll.IsVoted)
                {
                    CheckboxesVisible = false;
                    SliderIsVisible = false;
                    VoteNowIsVisible = false;
                    IsClosedMessageVisible = _poll.PollStatus != PollStatus.Open;
                    YouHaveVoted = _poll.YouVotedMessage;
                    ResultImageIsVisible = false;
                    AnswerWhenNoResult = _poll.AfterVoteMessage;

                    // Example: an AfterClose poll yields the close message, a period, then the
                    // thank-you message.
                    if (_poll.PollResultType == PollResultType.AfterClose ||
                        (_poll.PollResultType == PollResultType.NoResult && _poll.PollStatus == PollStatus.Closed))
                        ThanksMessage = $"{_poll.VoteCloseMessage}. {_poll.ThankYouMessage}";
                    else
                        ThanksMessage = _poll.ThankYouMessage;
                }
            }

            // Produces text such as "12 Votes | " followed by the expiry caption, with the
            // translated word for votes.
            VotesLabel = $"{_poll.PollVoteCount} {Translator.Translate("42901", "Votes")} | {_poll.PollExpiryCaption}";
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
