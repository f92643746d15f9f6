/*
 * Registers the report feature with the container by binding the repository and pairing the
 * reports view model with its view, then registering a report entity whose card configuration ties
 * the card view model to its card view.
 */
using DryIoc;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.WebViewer;
using CyveTix.App.Views;
using TorveDor.Report.Repositories;
using TorveDor.Report.ViewModels;
using TorveDor.Report.Views;
using System.Collections.Generic;

namespace TorveDor.Report
{
    #region Module

    public static class ReportModule
    {
        #region Methods

        public static void Register(IDependencyRegistrator registrator, bool simple = false)
        {
            registrator.Register<IReportRepository, ReportRepository>();

            registrator.RegisterViewModel<IReportsViewModel, ReportsViewModel, ReportsView>();

            // The list is empty, so the card configuration is built with no monitor items.
            var monitorItems = new List<MonitorItem> { };
            var entity = new ReportEntity
            {
                CardConfiguration = new CardConfiguration<IReportCardViewModel, ReportCardViewModel, ReportCardView>(monitorItems),
            };
            registrator.RegisterEntity(entity);
        }

        #endregion
    }
}
#endregion
