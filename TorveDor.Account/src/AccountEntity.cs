/*
 * Describes the Account entity's link: page CRMAccountCard.aspx, with a parameter named ID whose
 * value is a Guid.
 */
using CyveTix.App.Models;
using System;

namespace TorveDor.Account
{
    public sealed class AccountEntity : CalvetroEntity
    {
        public override string EntityName => "Account";

        public override string Url => "CRMAccountCard.aspx";

        public override string UrlParameter => "ID";

        public override Type UrlParameterType => typeof(Guid);
    }
}
