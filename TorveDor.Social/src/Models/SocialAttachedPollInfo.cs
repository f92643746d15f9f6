using TorveDor.Social.Helpers;
using System;
using System.Collections.Generic;

namespace TorveDor.Social.Models
{
    /// <summary>
    /// Social attached polll information
    /// </summary>
    public class SocialAttachedPollInfo : BaseSocialAttachedObject
    {
        /// <summary>
        /// Poll Id
        /// </summary>
        public string PollID { get; set; }

        /// <summary>
        /// Poll question
        /// </summary>
        public string PollQuestion { get; set; }

        /// <summary>
        /// Poll picture URL
        /// </summary>
        public string PollPictureUrl { get; set; }

        /// <summary>
        /// Type of the poll
        /// </summary>
        public PollType PollType { get; set; }

        /// <summary>
        /// Poll answers
        /// </summary>
        public Dictionary<string, string> PollAnsWers { get; set; }

        /// <summary>
        /// Poll status
        /// </summary>
        public PollStatus PollStatus { get; set; }

        /// <summary>
        /// Whether the user has voted
        /// </summary>
        public bool IsVoted { get; set; }

        /// <summary>
        /// Total vote count
        /// </summary>
        public int PollVoteCount { get; set; }

        /// <summary>
        /// Vote chart URl
        /// </summary>
        public string PollVoteChartUrl { get; set; }

        /// <summary>
        /// Poll expiry caption
        /// </summary>
        public string PollExpiryCaption { get; set; }

        /// <summary>
        /// Runnung poll expiry caption
        /// </summary>
        public string PollRunningExpiryCaption { get; set; }

        /// <summary>
        /// Minimum range lable
        /// </summary>
        public string PollMinRangeLabel { get; set; }

        /// <summary>
        /// Max range lable
        /// </summary>
        public string PollMaxRangeLabel { get; set; }

        /// <summary>
        /// Vote closed image source
        /// </summary>
        public string VoteCloseImageSource { get; set; }

        /// <summary>
        /// Vote close message
        /// </summary>
        public string VoteCloseMessage { get; set; }

        /// <summary>
        /// Thankyou message
        /// </summary>
        public string ThankYouMessage { get; set; }

        /// <summary>
        /// Is poll creator
        /// </summary>
        public bool IsPollCreator { get; set; }

        /// <summary>
        /// After vote message
        /// </summary>
        public string AfterVoteMessage { get; set; }

        /// <summary>
        /// Poll result type
        /// </summary>
        public PollResultType PollResultType { get; set; }

        /// <summary>
        /// You voted message
        /// </summary>
        public string YouVotedMessage { get; set; }
    }
}
