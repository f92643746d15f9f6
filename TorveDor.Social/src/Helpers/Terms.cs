/*
 * Supplies English display text for social notification settings, keyed by string IDs; the first
 * entry is the text for the overall toggle and the rest describe individual events.
 */
using System.Collections.Generic;

namespace TorveDor.Social.Helpers
{
    public class Terms
    {
        /// <summary>
        /// Builds a new dictionary on each call, so a caller can change its copy without affecting
        /// others; a duplicated key here would throw ArgumentException on every call.
        /// </summary>
        public static Dictionary<string, string> GetSocialTerms()
        {
            return new Dictionary<string, string>
                {
                    {"43843", "Enable timeline notifications"},
                    {"43846","Someone shared a new post in a group you are a member of, to everyone or with you directly"},
                    {"43847","Someone replied to your post"},
                    {"43848","Someone liked your post"},
                    {"43849","Someone liked your comment"},
                    {"43850","Someone replied on your comment"},
                    {"43851","Someone shared a comment in a conversations you are in"},
                    {"43852","Someone shared a comment on a post in a group you are a member of"},
                    {"43853","Someone shared an attachment with a group you are a member of"},
                    {"43854","A News article is shared with you"},
                    {"43855","A Poll is shared with you"},
                    {"43856","Someone shared an account"},
                    {"43857","Someone shared a project"},
                    {"43858","Someone shared an employee"},
                    {"43859","Someone shared an item"},
                    {"43860","Someone shared a request"},
                    {"43861","Someone shared an opportunity"},
                    {"43862","Someone shared a workspace"}
                };
        }
    }
}
