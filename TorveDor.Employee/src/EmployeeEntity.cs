/*
 * Overrides the CalvetroEntity members to name the entity "Resource" and tie it to a card page
 * that takes an integer "ID" parameter.
 */
using CyveTix.App.Models;
using System;

namespace TorveDor.Employee
{
    public sealed class EmployeeEntity : CalvetroEntity
    {
        public override string EntityName => "Resource";

        public override string Url => "HRMResourceCard.aspx";

        public override string UrlParameter => "ID";

        public override Type UrlParameterType => typeof( int );
    }
}
