/*
 * Names a list of posts; it adds nothing to List<SocialPostData>.
 */
using System.Collections.Generic;

namespace TorveDor.Social.DataModels
{
    public class SocialPostListData : List<SocialPostData>
    {

    }
}
