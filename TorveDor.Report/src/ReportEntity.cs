/*
 * Supplies the report entity's settings by overriding base members: its name, the page it opens,
 * the query parameter named "ID" and that parameter's navigation type.
 */
using CyveTix.App.Models;
using CyveTix.App.ViewModels.WebViewer;
using System;

namespace TorveDor.Report
{
    public sealed class ReportEntity : CalvetroEntity
    {
        public override string EntityName => "Report";
        public override string Url => "SSRSReportBrowser.aspx";
        public override string UrlParameter => "ID";
        public override Type UrlParameterType => typeof(WebViewerNavigationParameter);
    }
}
