/*
 * Identifies a social participant by key, numeric type and GUID, with no behaviour.
 */
using System;
using Newtonsoft.Json;

namespace TorveDor.Social.DataModels
{
    public class SocialIdentityData
    {
        public string IdentityKey { get; set; }
        public int IdentityType { get; set; }
        public Guid Id { get; set; }
    }
}
