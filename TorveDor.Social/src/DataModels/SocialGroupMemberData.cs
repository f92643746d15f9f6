/*
 * Declares an empty class with no properties, so an instance carries no data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TorveDor.Social.DataModels
{
    public class SocialGroupMemberData
    {
    }
}
