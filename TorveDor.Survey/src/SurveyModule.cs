/*
 * Wires the survey feature into the DryIoc container: a Guid-keyed entity loader, the survey and
 * signature repositories, the survey data sources, then view models bound to their views. Pages go
 * through RegisterViewModel, while the item browser, email browser and attachment editor go
 * through RegisterPopupViewModel.
 */
using CyveTix.App;
using CyveTix.App.Helpers;
using TorveDor.Survey.DataSources;
using TorveDor.Survey.Repositories;
using TorveDor.Survey.ViewModels;
using TorveDor.Survey.Views;
using DryIoc;
using TorveDor.Survey.Controls.ViewModels;
using TorveDor.Request.Controls.ViewModels;
using TorveDor.Request.Controls.Views;
using AttachmentEditorViewModel = TorveDor.Survey.Controls.ViewModels.AttachmentEditorViewModel;
using TorveDor.Request.Helpers;
using System;

namespace TorveDor.Survey
{
    public static class SurveyModule
    {
        public static void Register(IDependencyRegistrator registrator)
        {
           // Registered under a service key, so it does not occupy the unkeyed slot for
           // IEntityLoader<Guid> and other loaders can coexist under their own keys; the key
           // equals SurveyEntity's EntityName.
           registrator.Register<IEntityLoader<Guid>, BaseRequestLoader>(serviceKey: "Survey");

            // Repositories and data sources are registered without keys, so each is the plain
            // resolution for its interface when injected into the view models below.
            registrator
                .Register<ISurveyRepository, SurveyRepository>();
            registrator
                .Register<ISignRepository, SignRepository>();

            registrator
                .Register<ISurveyDataSource, SurveyDataSource>();
            registrator
                .Register<ISurveySettingsDataSource, SurveySettingsDataSource>();

            //ViewModels and Views
            registrator
                .RegisterViewModel<ISurveyListViewModel, SurveyListViewModel, SurveyListView>();

            registrator
                .RegisterViewModel<ISurveyHeaderViewModel, SurveyHeaderViewModel, SurveyHeaderView>();

            registrator
                .RegisterViewModel<ISurveyGroupViewModel, SurveyGroupViewModel, SurveyGroupView>();

            registrator
                .RegisterViewModel<ISurveyHourEntryViewModel, SurveyHourEntryViewModel, SurveyHourEntryView>();

            registrator
                .RegisterViewModel<ISurveyQAViewModel, SurveyQAViewModel, SurveyQAView>();

            registrator
                .RegisterViewModel<ISurveyAllQAViewModel, SurveyAllQAViewModel, SurveyAllQAView>();

            registrator
                .RegisterViewModel<ISignCardViewModel, SignCardViewModel, SignCardView>();

            registrator
                .RegisterViewModel<ISignFullScreenViewModel, SignFullScreenViewModel, SignFullScreenView>();

            // Popup registrations use a separate helper from the page view models above, keeping
            // these three dialogs apart from the regular view registrations.
            registrator
                .RegisterPopupViewModel<IItemBrowserViewModel, ItemBrowserViewModel, ItemBrowserView>();

            registrator
                .RegisterPopupViewModel<IEmailBrowserViewModel, EmailBrowserViewModel, EmailBrowserView>();

            registrator
                .RegisterPopupViewModel<IAttachmentEditorViewModel, AttachmentEditorViewModel, AttachmentEditorView>();
        }
    }
}
