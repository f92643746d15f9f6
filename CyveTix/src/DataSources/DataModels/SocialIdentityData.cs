/*
 * Holds a string IdentityKey, an integer IdentityType and a Guid Id, and nothing more.
 */
using System;

namespace CyveTix.DataSources.DataModels;

public class SocialIdentityData
{
    public string IdentityKey { get; set; }

    public int IdentityType { get; set; }

    public Guid Id { get; set; }
}
