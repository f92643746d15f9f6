/*
 * Describes a poll inside a post: question, answers, vote state, and the captions and messages
 * shown around voting.
 */
using System.Collections.Generic;

namespace TorveDor.Social.DataModels
{
    public class SocialPollInfoData
    {
        public string PollID { get; set; }
        public string PollQuestion { get; set; }
        public string PollPictureUrl { get; set; }
        public string PollVoteChart { get; set; }
        /// <summary>
        /// PollType, PollStatus and PollResultType are plain ints whose codes are not defined in
        /// this class.
        /// </summary>
        public int PollType { get; set; }
        /// <summary>
        /// Answers are keyed by string with string values, so a key can appear only once and
        /// enumeration order is not guaranteed.
        /// </summary>
        public Dictionary<string, string> PollAnsWers { get; set; }
        public int PollStatus { get; set; }
        public bool IsVoted { get; set; }
        public int PollVoteCount { get; set; }
        public string PollExpiryCaption { get; set; }
        public string PollRunningExpiryCaption { get; set; }
        public string PollMaxRangeLabel { get; set; }
        public string PollMinRangeLabel { get; set; }
        public string VoteCloseImageSource { get; set; }
        public string VoteCloseMessage { get; set; }
        public string ThankYouMessage { get; set; }

        public bool IsPollCreator { get; set; }

        public string AfterVoteMessage { get; set; }
        public int PollResultType { get; set; }
        public string YouVotedMessage { get; set; }
    }
}
