/*
 * Builds the catalogue of social push notification kinds, where each entry pairs a numeric id, a
 * short key and a description for the user. The constructor fills the list in one pass and getList
 * hands back that same list, so the descriptions are translated once, when the object is created,
 * and a later change of language needs a new instance. The ids are not in list order (7 comes
 * before 6, and 4 and 5 follow 9), so entries must be looked up by id or key rather than by
 * position.
 */
using System.Collections.Generic;
using CyveTix.App.Helpers;
using TorveDor.Social.Models;

namespace TorveDor.Social.Constants
{

    /// <summary>
    /// Each instance builds and owns its own list, so two instances share no state.
    /// </summary>
    public class SocialPushTypes
    {
        public List<SocialType> _list;

        public SocialPushTypes()
        {
            _list = new List<SocialType>();
            _list.Add(new SocialType(1, "post", Translator.Translate("43846" , "Someone shared a new post in a group you are a member of,  to everyone or with you directly")));
            _list.Add(new SocialType(2, "reply", Translator.Translate("43847" , "Someone replied on your post")));
            _list.Add(new SocialType(3, "like", Translator.Translate("43848" , "Someone liked your post")));
            _list.Add(new SocialType(7, "commentliked", Translator.Translate("43849" , "Someone liked your comment")));
            _list.Add(new SocialType(6, "commentreplied", Translator.Translate("43850" , "Someone replied on your comment")));
            _list.Add(new SocialType(8, "commentinconversation", Translator.Translate("43851" , "Someone shared a comment in a conversations you are in")));
            _list.Add(new SocialType(9, "commentingrouppost", Translator.Translate("43852" , "Someone shared a comment on a post in a group you are a member of")));
            _list.Add(new SocialType(4, "postwithattachment", Translator.Translate("43853" , "Someone shared an attachment with a group you are a member of")));
            _list.Add(new SocialType(5, "postwithdocument", Translator.Translate("43954" , "Someone shared a document with the group")));
            _list.Add(new SocialType(10, "news", Translator.Translate("43854" , "A News article is shared with you")));
            _list.Add(new SocialType(11, "poll", Translator.Translate("43855" , "A Poll is shared with you")));
            _list.Add(new SocialType(12, "postwithaccount", Translator.Translate("43856" , "Someone shared an account")));
            _list.Add(new SocialType(13, "postwithproject", Translator.Translate("43857" , "Someone shared a project")));
            _list.Add(new SocialType(14, "postwithemployee", Translator.Translate("43858" , "Someone shared an employee")));
            _list.Add(new SocialType(15, "postwithitem", Translator.Translate("43859" , "Someone shared an item")));
            _list.Add(new SocialType(16, "postwithrequest", Translator.Translate("43860" , "Someone shared a request")));
            _list.Add(new SocialType(17, "postwithopportunity", Translator.Translate("43861" , "Someone shared an opportunity")));
            _list.Add(new SocialType(18, "postwithworkspace", Translator.Translate("43862" , "Someone shared a workspace")));
        }

        /// <summary>
        /// Returns the field itself, not a copy, so anything a caller adds or removes is seen by
        /// every other user of this instance; _list is also public and can be replaced directly.
        /// </summary>
        public List<SocialType> getList()
        {
            return _list;
        }
    }
}
