/*
 * Describes the document entity to its base type: the display name, the page that shows it, and
 * the query parameter that carries its Guid identifier.
 */
using System;
using CyveTix.App.Models;

namespace TorveDor.Document
{
    public sealed class DocumentEntity : CalvetroEntity
    {
        public override string EntityName => "Document";
        public override string Url => "DocView.aspx";
        public override string UrlParameter => "DocumentID";
        public override Type UrlParameterType => typeof(Guid);
    }
}
