/*
 * Names the ContactPerson entity and overrides only EntityName.
 */
using CyveTix.App.Models;

namespace TorveDor.Account
{
    public sealed class ContactEntity : CalvetroEntity
    {
        public override string EntityName => "ContactPerson";
    }
}
