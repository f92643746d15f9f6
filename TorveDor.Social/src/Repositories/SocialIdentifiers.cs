/*
 * Holds an id string and a type string, storing both constructor arguments in publicly settable
 * properties as given.
 */
using System;

namespace TorveDor.Social.Repositories
{
  public  class SocialIdentifiers
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public SocialIdentifiers(string id, string type)
        {
            this.Id = id;
            this.Type = type;
        }
    }
}
