/*
 * Registers the document module's services with a dependency registrator in one pass. Data
 * sources, repositories and the chat handler are mapped from interface to implementation. Each
 * view model interface is bound together with its implementation and view, either as a popup or as
 * a full view. The method only records these mappings, so it has to run before any of these
 * interfaces are resolved.
 */
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using TorveDor.Document.Controls.ViewModels;
using TorveDor.Document.Controls.Views;
using TorveDor.Document.DataSources;
using TorveDor.Document.Handlers;
using TorveDor.Document.Repositories;
using TorveDor.Document.ViewModels;
using TorveDor.Document.Views;

namespace TorveDor.Document
{
    public static class DocumentModule
    {
        public static void Register(IDependencyRegistrator registrator)
        {
            registrator.Register<IDocumentSettingsDataSource, DocumentSettingsDataSource>();

            registrator.Register<IDocumentRepository, DocumentRepository>();

            registrator.RegisterPopupViewModel<IDocumentSummaryListViewModel, DocumentSummaryListViewModel, DocumentSummaryListView>();
            registrator.RegisterPopupViewModel<IDocumentInfoViewModel, DocumentInfoViewModel, DocumentInfoView>();
            registrator.RegisterPopupViewModel<IDocumentAttachmentsViewModel, DocumentAttachmentsViewModel, DocumentAttachmentsView>();

            //Document List
            registrator.RegisterViewModel<IDocumentListViewModel, DocumentListViewModel, DocumentListView>();

            // The document handler is registered under the general chat handler interface, so code
            // that resolves that interface gets document handling.
            registrator.Register<IChatEntityHandler, DocumentChatHandler>();

            //Chat view
            registrator.RegisterPopupViewModel<IChatAddDocumentViewModel, ChatAddDocumentViewModel, ChatAddDocumentView>();

            registrator.RegisterPopupViewModel<IDocumentActionsPopupViewModel, DocumentActionsPopupViewModel, DocumentActionsPopupView>();

            registrator.Register<IDocumentDataSource, DocumentDataSource>();

            registrator.Register<IAttachmentRepository, AttachmentRepository>();

            registrator.Register<INotesRepository, NotesRepository>();
            registrator.RegisterViewModel<INotesListViewModel, NotesListViewModel, NotesListView>();
            registrator.RegisterViewModel<INoteEditViewModel, NoteEditViewModel, NoteEditView>();

            // Unlike the other view model registrations, this one supplies two views, the second
            // named for tablets.
            registrator.RegisterViewModel<IDocumentEditViewModel, DocumentEditViewModel, DocumentEditView, DocumentEditTabletView>();

            registrator.RegisterViewModel<IDocumentTypeListViewModel, DocumentTypeListViewModel, DocumentTypeListView>();
        }
    }
}
