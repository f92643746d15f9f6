/*
 * Declares three sealed entity descriptors that each override the entity name; only the
 * appointment one also gives a page, a parameter name and its type, Guid.
 */
using CyveTix.App.Models;
using System;

namespace TorveDor.Request
{
    public sealed class AppointmentEntity : CalvetroEntity
    {
        public override string EntityName => "Appointment";


        public override string Url => "WflRequest.aspx";

        public override string UrlParameter => "ID";

        public override Type UrlParameterType => typeof(Guid);
    }

    public sealed class EditRequestEntity : CalvetroEntity
    {
        public override string EntityName => "EditRequest";

    }
    public sealed class RequestEntity : CalvetroEntity
    {
        public override string EntityName => "Request";
    }
}
