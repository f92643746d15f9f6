/*
 * Reads, changes and pages documents on a remote server and turns the server's data shapes into
 * the app's document, list, attachment and browse models. Most calls build an entity REST endpoint
 * with an EndpointBuilder or post a named document action through the data source. The server
 * version picks the branch for create, delete, detail, browse, search and attachment filtering.
 * Every list and search call stores the data source's skip token in one shared field, so the
 * matching "next" call depends on which list ran last. Detail conversion first builds typed
 * properties from server metadata and then links browse properties to the leading fields they
 * depend on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.App.DataModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Repositories;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Interfaces;
using TorveDor.Document.Constants;
using TorveDor.Document.DataModels;
using TorveDor.Document.Models;
using CyveTix.Helpers;
using CyveTix.DataSources.Interfaces;
using TorveDor.Document.DataSources;

namespace TorveDor.Document.Repositories
{
	/// <summary>
	/// Repository for document lists, search, detail, workflow actions, attachments and lookup
	/// browsing. Newer servers are reached through the document post actions, older ones through
	/// the entity REST service, chosen by ServerInfo.ServerVersion. One shared skip token drives
	/// paging for every list and search method.
	/// </summary>
	public class DocumentRepository : BaseRepository, IDocumentRepository
	{
        /// <summary>
        /// Carries all server traffic. After each list request its SkipToken property is read back
        /// into _skipToken.
        /// </summary>
        private readonly IDocumentDataSource _dataSource;
        /// <summary>
        /// Continuation token from the most recent paged request. A null or empty value makes the
        /// guarded "next" methods return an empty list without calling the server.
        /// </summary>
        private string _skipToken;
        /// <summary>
        /// Supplies the server version that chooses between the action and entity routes, and the
        /// user's resource id for the "my documents" search.
        /// </summary>
        private readonly IApplicationInfo _applicationInfo;
        /// <summary>
        /// Its Url is the base of the viewer link built by GetDocumentUrl.
        /// </summary>
        private readonly ISynergyConnection _synergyConnection;

        /// <summary>
        /// Only stores the dependencies. No request is made here, and _skipToken starts as null
        /// until a first page has been loaded.
        /// </summary>
        public DocumentRepository(IDocumentDataSource dataSource, IApplicationInfo applicationInfo, ISynergyConnection synergyConnection)
        {
            _applicationInfo = applicationInfo;
            _dataSource = dataSource;
            _synergyConnection = synergyConnection;
        }

        /// <summary>
        /// A null response gives an empty list.
        /// </summary>
        public async Task<List<DocumentType>> GetDocumentTypeList()
        {
            // Reads the whole list of document types in one request, with no paging or filter. The
            // shared skip token is not touched here.
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/DocumentTypeList");
            var data = await _dataSource.GetListAsync<DocumentTypeData>(endpointBuilder.Build(), CancellationTokenSource.Token);
            var result = new List<DocumentType>();
            if (data != null)
            {
                foreach (var d in data)
                {
                    // Each server row becomes one DocumentType carrying the type number, its
                    // description and the description of its category.
                    result.Add(new DocumentType()
                    {
                        Type = d.DocumentType,
                         TypeDescription = d.DocumentTypeDescription,
                         CategoryDescription = d.DocumentCategoryDescription
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Runs a named workflow action on the server and returns the document as the server sends
        /// it back. Only the listed action names show a notification. A null response shows nothing
        /// and yields null.
        /// </summary>
        public async Task<Models.Document> DoAction(Guid documentID, Int32 documentType, string name, IEnumerable<IDocumentProperty> properties)
        {
            // The action name, document id, type and current properties go into one DocumentPost,
            // which is serialized with Newtonsoft's default settings before it is posted.
            var objectPost = new DocumentPost(name, documentID, documentType, properties);
            var strPost = Newtonsoft.Json.JsonConvert.SerializeObject(objectPost);
            // Every action, including Save and Delete, goes through the same "Action" post. Only
            // the name inside the body tells them apart.
            var documentData = await _dataSource.DocumentPostAsync<DocumentData>("Action", strPost, CancellationTokenSource.Token);
            if (documentData != null)
            {
                // string.Equals is an ordinal, case-sensitive comparison, so a name that differs
                // only in case is still posted but shows no notification.
                if ("Archive".Equals(name))
                {
                    NotificationService.ShowNotificationBarOnly(Translator.TranslateToDo("Document archived"), "", 0);
                }
                if ("Restore".Equals(name))
                {
                    NotificationService.ShowNotificationBarOnly(Translator.TranslateToDo("Document restored from archive"), "", 0);
                }
                if ("CheckOut".Equals(name))
                {
                    NotificationService.ShowNotificationBarOnly(Translator.TranslateToDo("Document checked out"), "", 0);
                }
                if ("CheckIn".Equals(name))
                {
                    NotificationService.ShowNotificationBarOnly(Translator.TranslateToDo("Document checked in"), "", 0);
                }
                if ("Draft".Equals(name))
                {
                    NotificationService.ShowNotificationBarOnly(Translator.TranslateToDo("Document saved as Draft"), "", 0);
                }
                if ("Approve".Equals(name))
                {
                    NotificationService.ShowNotificationBarOnly(Translator.TranslateToDo("Document approved"), "", 0);
                }
                if ("Reject".Equals(name))
                {
                    NotificationService.ShowNotificationBarOnly(Translator.TranslateToDo("Document rejected"), "", 0);
                }
        
            }
            // The returned document is built from the server's response, not from the properties
            // that were sent, so it carries whatever status, actions and values the server reports
            // after the action.
            return ConvertToDocumentFromDocumentData(documentData);
        }

        public async Task<Models.Document> SaveDocument(Models.Document document)
        {
            // Saving is the "Save" action posted with the current property values.
            var objectPost = new DocumentPost("Save", document.Id, document.Type, document.Properties);
            var strPost = Newtonsoft.Json.JsonConvert.SerializeObject(objectPost);
            // Unlike DoAction, a save shows no notification. A null response gives a null document
            // through the converter.
            var documentData = await _dataSource.DocumentPostAsync<DocumentData>("Action", strPost, CancellationTokenSource.Token);
            return ConvertToDocumentFromDocumentData(documentData);
        }

        public async Task<bool> DeleteDocument(Guid documentId)
        {
            // Servers at 266.3 or later delete through the "Delete" action, and true is returned
            // once the post completes. Older servers use an entity DELETE whose own result is
            // returned.
            if (_applicationInfo.ServerInfo.ServerVersion>= DocumentConstants.DocumentFlowMinimalVersion)
            {
                // Only the id identifies the document being deleted, so the type and properties
                // are sent as null.
                var objectPost = new DocumentPost("Delete", documentId, null, null);
                var strPost = Newtonsoft.Json.JsonConvert.SerializeObject(objectPost);
                // The response body is discarded. An exception thrown by the data source
                // propagates to the caller; otherwise the method reports true.
                await _dataSource.DocumentPostAsync<DocumentData>("Action", strPost, CancellationTokenSource.Token);  
                return true;
            }

            // The tripled braces produce literal braces around the GUID, for example
            // Document(guid'{1234…}').
            var endpointBuilder = new EndpointBuilder($"/services/calvetro.entity.rest.svc/Document(guid'{{{documentId}}}')");
            // The result of the HTTP delete is passed straight back as the method's result.
            return await _dataSource.DeleteAsync(endpointBuilder.Build(), CancellationTokenSource.Token);
        }

        public async Task<Models.Document> OpenNewDocument(Int32 documentType)
        {
            if (_applicationInfo.ServerInfo.ServerVersion>= DocumentConstants.DocumentFlowMinimalVersion)
            {
                // Doubled braces are JSON braces, and the single braces interpolate the type
                // number as a string.
                var strPost = $"{{\"InputMessage\":{{\"DocumentType\":\"{documentType}\"}}}}";
                // The "OpenNew" reply has the same shape as a retrieved document, so it goes
                // through the same converter and gets its properties, actions and header from the
                // server.
                var documentData = await _dataSource.DocumentPostAsync<DocumentData>("OpenNew", strPost, CancellationTokenSource.Token);
                return ConvertToDocumentFromDocumentData(documentData);
            }

            // Creating new documents needs a server at 266.3 or later.
            throw new NotSupportedException("Open new not supported yet in this version");
        }

        public async Task<Models.Document> GetDocumentAsync(Guid documentId)
        {
            if (_applicationInfo.ServerInfo.ServerVersion>= DocumentConstants.DocumentFlowMinimalVersion)
            {
                // Interpolating the Guid uses its default hyphenated format with no braces, unlike
                // the entity URLs elsewhere in this class, which wrap the id in literal braces.
                var strPost = $"{{\"InputMessage\":{{\"DocumentID\":\"{documentId}\"}}}}";
                // "RetrieveAll" returns the header, property metadata, actions and possibly
                // attachments in one payload.
                var documentData = await _dataSource.DocumentPostAsync<DocumentData>("RetrieveAll", strPost, CancellationTokenSource.Token);
                if (documentData != null)
                {
                    // The converter copies payload attachments only when the header's
                    // UseAttachments is set. The check below reads the raw payload, not
                    // doc.Attachments.
                    var doc = ConvertToDocumentFromDocumentData(documentData);  
                    // Fetches attachments separately when the header counts some but the payload
                    // carries none. Otherwise the attachments from the payload, already converted,
                    // are kept.
                    if (documentData.DocumentHeader.DocumentAttachmentCount>0) {               
                        if (documentData.Attachments==null || documentData.Attachments.results.Count==0)  {                      
                            var att = await GetAttachments(documentId);
                            // Replaces the list the converter created, so only the separately
                            // fetched attachments remain on the document.
                            doc.Attachments = new List<AttachmentListItem>();
                            foreach (var attachment in att)
                            {
                                doc.Attachments.Add(ConvertToAttachmentListItemFromData(attachment));
                            }
                        }
                    }
                    return doc;                
                }
                return null;
            }
            
            // Older servers are asked for the Document entity filtered to this one ID.
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Document")
            {
                Filters = new List<IFilter> { new GuidFilter("ID", documentId) }
            };
            // Older servers return a flat entity, and its attachments come from a separate
            // request.
            DocumentDataOld result = await _dataSource.GetEntityAsync<DocumentDataOld>(endpointBuilder.Build(), CancellationTokenSource.Token);
            
            // The attachment list is requested even if the entity request returned nothing. The
            // converter then ignores it and returns null.
            var att2 = await GetAttachmentList(documentId);
            // The converter copies each attachment into a new item rather than keeping the list
            // passed in.
            return ConvertToDocumentFromData(result, att2);
        }

        public Task<byte[]> GetAttachmentAsync(Guid documentId, Guid attachmentId, string fileName)
        {
            // Download=1 asks the blob page for the file itself. The file name is not part of the
            // URL and is passed separately to the data source.
            var url = $"/docs/DocBinBlob.aspx?ID={documentId}&AttID={attachmentId}&Download=1";

            return _dataSource.GetFileAsync(url, fileName, CancellationTokenSource.Token);
        }

        public async Task<List<DocumentListItem>> GetRecentDocuments()
        {
            // A first page: GetDocuments(false) sends no skip token and then stores the new one,
            // which restarts recent-document paging.
            return await GetDocuments(false);
        }

        public async Task<List<DocumentListItem>> GetNextRecentDocuments()
        {
            // An empty token means either the last page has been read or no first page was loaded,
            // so no request is sent.
            if (string.IsNullOrEmpty(_skipToken))
            {
                return new List<DocumentListItem>();
            }
            return await GetDocuments(true);
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it, and an exception from the log
        /// call does not reach them through a task.
        /// </summary>
        public async void RegisterDocumentOpened(string documentId)
        {
            // Logs the opened document to the server as an entity/value pair. The call is not
            // awaited by callers.
            var strPost = "{ \"InputMessage\": { \"Entity\":\"Document\", \"Value\":\"" + documentId + "\"} }";
            // Uses its own data source method rather than the document action post.
            await _dataSource.SendBacoAppLogAsync(strPost);
        
        }

        public async Task<List<AttachmentListItem>> GetAttachmentList(Guid documentId)
        {
            // The raw attachment rows are converted one by one. A null response gives an empty
            // list.
            List<AttachmentListItemData> data = await GetAttachments(documentId);
            return ConvertToAttachmentListFromData(data);
        }

        public async Task<List<DocumentListItem>> GetDocumentsAsync(SortingOption sortingOption, IFilter entityFilter, Int32? documentTypeId)
        {
            // First page of the entity-filtered list. The private overload sends an empty skip
            // token for a first page.
            return await GetDocumentsAsync(sortingOption, entityFilter, documentTypeId, false);
        }

        public async Task<List<DocumentListItem>> GetNextDocumentsAsync(SortingOption sortingOption, IFilter entityFilter, int? documentTypeId)
        {
            // Passes the stored token without checking whether it is empty, unlike the guarded
            // "next" methods below.
            return await GetDocumentsAsync(sortingOption, entityFilter, documentTypeId, true);
        }

        public Task<List<DocumentListItem>> GetDocumentsAsync(SortingOption sortingOption, bool isDescending, List<IFilter> filters)
        {
            // First page with caller-chosen sort direction and filter list.
            return GetDocumentsAsync(sortingOption, isDescending, filters, false);
        }

        public Task<List<DocumentListItem>> GetNextDocumentsAsync(SortingOption sortingOption, bool isDescending, List<IFilter> filters)
        {
            // Stops before any request when the previous page left no token.
            if (string.IsNullOrEmpty(_skipToken))
            {
                return Task.FromResult(new List<DocumentListItem>());
            }
            return GetDocumentsAsync(sortingOption, isDescending, filters, true);
        }

        public Task<List<DocumentListItem>> SearchDocumentsAsync(string query, SortingOption sortingOption, bool isDescending, List<IFilter> filters)
        {
            // First page of a subject search with caller-chosen sort and filters.
            return SearchDocumentsAsync(query, sortingOption, isDescending, filters, false);
        }

        public Task<List<DocumentListItem>> SearchNextDocumentsAsync(string query, SortingOption sortingOption, bool isDescending, List<IFilter> filters)
        {
            // On servers that use the search action, the private overload returns an empty list
            // for a next call in any case. This guard also avoids an empty-token request on older
            // servers.
            if (string.IsNullOrEmpty(_skipToken))
            {
                return Task.FromResult(new List<DocumentListItem>());
            }
            return SearchDocumentsAsync(query, sortingOption, isDescending, filters, true);
        }

        /// <summary>
        /// Built on the connection's base Url rather than through the data source, so it yields a
        /// full address that can be handed to a viewer.
        /// </summary>
        public string GetDocumentUrl(Guid documentId)
        {
            // The tick count makes every URL distinct, so the viewer does not reuse cached
            // content.
            return $"{_synergyConnection.Url}/docs/DocView.aspx?Action=Content&DocumentID={documentId}&t={DateTime.Now.Ticks}";
        }

        public Task<List<DocumentListItem>> SearchDocumentsAsync(string query, bool useMy, IFilter entityFilter)
        {
            // First page of a search with the optional "my documents" restriction.
            return SearchDocumentsAsync(query, useMy, entityFilter, false);
        }

        public Task<List<DocumentListItem>> SearchNextDocumentsAsync(string query, bool useMy, IFilter entityFilter)
        {
            // Same empty-token guard as the other guarded next methods.
            if (string.IsNullOrEmpty(_skipToken))
            {
                return Task.FromResult(new List<DocumentListItem>());
            }
            return SearchDocumentsAsync(query, useMy, entityFilter, true);
        }

        public async Task<List<DocumentSummaryListItem>> GetSummaryList(string entityName = null, string entityValue = null)
        {
            // With no entity, an empty input message asks for the summary across all documents.
            var strPost = "{'InputMessage':{}}";
            if (entityName != null)
            {
                // Single-quoted JSON-like text. The entity name and value are concatenated in as
                // given.
                strPost = "{ 'InputMessage': { 'Entity':'" + entityName + "', 'Value':'" + entityValue + "'} }";
            }

            // Posted to the summary process endpoint. Each returned row becomes a summary item
            // holding the type id, type name, count for that type and type group.
            var result = await _dataSource.ActionPostListAsync<DocumentSummaryListItemData>("/services/calvetro.action.rest.svc/GetDocumentSummary_Process", strPost, CancellationTokenSource.Token);
            return result
                .Select(item => new DocumentSummaryListItem(item.DocumentTypeID, item.DocumentType, item.CountPerType, item.DocumentTypeGroup))
                .ToList();
        }

        public async Task<AttachmentListItem> GetFirstAttachmentListItemAsync(Guid documentId)
        {
            // GetAttachments may filter to active versions, so "first" means the first row the
            // server returns under that filter.
            var attachments = await GetAttachments(documentId);
            // Requires at least one attachment, because the first entry is read directly.
            return ConvertToAttachmentListItemFromData(attachments[0]);
        }


        public async Task<GenericBrowserResult> GetBrowserData(IEntityProperty prop, object type, object id, string search)
        {
            // A session id of 0 starts a new browse session.
            return await GetNextBrowserData(prop, type, id, 0, search);
        }

		/// <summary>
		/// The session id from a previous result lets the server continue the same browse. The
		/// search text narrows the rows.
		/// </summary>
		public async Task<GenericBrowserResult> GetNextBrowserData(IEntityProperty prop, object type, object id, int sessionId, string search)
        {
			// Browsing on document properties exists only on the document-flow route. Older
			// servers get an exception.
			if (_applicationInfo.ServerInfo.ServerVersion>= DocumentConstants.DocumentFlowMinimalVersion)
            {
                // The type and id arrive as objects of unknown runtime type, so both are read
                // through their string form.
                var typeResult = 0;
                // A type that does not parse stays 0, and an id that does not parse stays
                // Guid.Empty, so the post is always built.
                if (type != null && type.ToString() != null)
                    int.TryParse(type.ToString(), out typeResult);

                Guid idGuid = Guid.Empty;
                if (id != null && !String.IsNullOrEmpty(id.ToString()))
                    Guid.TryParse(id.ToString(), out idGuid);

				// The post carries the property being browsed along with the parsed type, document
				// id, session and search text.
				var strPost = Newtonsoft.Json.JsonConvert.SerializeObject(new DocumentBrowserPost(prop, typeResult, idGuid, sessionId, search));
			
                // The "Browse" action returns column metadata and rows, which the converter below
                // turns into a browser result.
                var data = await _dataSource.DocumentPostAsync<BrowserResultData>("Browse", strPost, CancellationTokenSource.Token);
                return ConvertToBrowserResultFromData(prop, data);
            }

            // Thrown for servers below the document-flow minimal version.
            throw new NotSupportedException("Browse on document properties not supported yet in this version");
        }

        public async Task<bool> LinkAttachment(Guid documentId, Guid messageId, string fileName, string extension)
        {
            Newtonsoft.Json.Linq.JObject o = new Newtonsoft.Json.Linq.JObject();
            // The file linked here has already been uploaded under the message id. Any non-null
            // response counts as success.
            o.Add("MessageID", messageId);
            o.Add("DocumentID", documentId);
            o.Add("AttachmentFileName", fileName);
            o.Add("AttachmentFileExtension", extension);
            // JObject.ToString writes indented JSON. The Guid values are written as JSON strings.
            return await _dataSource.PostAsync<object>("/services/calvetro.entity.rest.svc/DocumentAttachment", o.ToString(), CancellationTokenSource.Token) != null;
        }

        public Task<bool> UnlinkAttachment(Guid attachmentId)
        {
            // Same literal brace form as the document delete URL.
            var url = $"/services/calvetro.entity.rest.svc/DocumentAttachment(guid'{{{attachmentId}}}')";
            // The data source's delete result is returned as it is.
            return _dataSource.DeleteAsync(url, CancellationTokenSource.Token);
        }

        public async Task<List<DocumentListItem>> GetOpportunityDocumentsAsync(int opportunityId)
        {
            // First page of one opportunity's documents. The private method sends an empty skip
            // token.
            return await GetOpportunityDocuments(opportunityId, false);
        }

        public async Task<List<DocumentListItem>> GetNextOpportunityDocumentsAsync(int opportunityId)
        {
            // Sends the stored token without checking for an empty one.
            return await GetOpportunityDocuments(opportunityId, true);
        }

        public async Task<List<DocumentListItem>> SearchOpportunityDocumentsAsync(string query, int opportunityId)
        {
            // First page of a subject search within one opportunity.
            return await SearchOpportunityDocumentsAsync(query, opportunityId, false);
        }

        public async Task<List<DocumentListItem>> SearchNextOpportunityDocumentsAsync(string query, int opportunityId)
        {
            // Continues with whatever token the most recent list or search stored.
            return await SearchOpportunityDocumentsAsync(query, opportunityId, true);
        }

		/// <summary>
		/// Turns a browse reply into columns and rows. It picks which columns supply each row's
		/// stored value, display value and description from the property's ResultColumns, falling
		/// back to the column metadata. A null reply gives an empty result with the default session
		/// id.
		/// </summary>
		private GenericBrowserResult ConvertToBrowserResultFromData(IEntityProperty prop, BrowserResultData data)
        {
			var browserResult = new GenericBrowserResult();

			if (data != null)
            {
				string displayDescriptionColumn = string.Empty;

				var columnInfo = data.ColumnInfo;
				var rows = data.Rows;
				string valueColumn = string.Empty;
				string displayValueColumn = string.Empty;
				// The session id returned here is passed back to GetNextBrowserData to fetch the
				// next page of the same browse.
				browserResult.SessionId = data.SessionID;

				// ResultColumns is filled from the server's ResultCol text in
				// FillDocumentPropertiesData, split on commas with surrounding spaces removed.
				var resultColumns = prop.ResultColumns;
				// Result column rule. With one entry it is both the stored value and the displayed
				// value. With two, the second is the description. With three or more, the first is
				// the value, the second the display value and the third the description. With
				// none, the first visible and searchable column is the value, and the next
				// different one is the description.
				if (resultColumns.Count >= 1)
				{
					// Example with ["ID"]: both value and display use "ID", and the description
					// comes from the first visible, searchable column whose base name is not "ID".
					valueColumn = resultColumns[0];
					displayValueColumn = resultColumns[0];
				}
                else
                {
                    // When no column is both visible and searchable this is null, and no column
                    // name equals null, so no row value is filled.
                    valueColumn = data.ColumnInfo.results.FirstOrDefault(c => c.IsVisible && c.IsSearchable)?.BaseName;
                    displayValueColumn = valueColumn;
                }
				if (resultColumns.Count > 1)
				{
					displayDescriptionColumn = resultColumns[1];
				}
				else
				{
                    // Skips the column already chosen for display, so with no result columns the
                    // value and description come from two different columns.
                    displayDescriptionColumn = data.ColumnInfo.results.FirstOrDefault(c => (c.BaseName != displayValueColumn) && c.IsVisible && c.IsSearchable)?.BaseName;
				}
				// Runs after the two-column branch, so with three or more entries it overrides the
				// display and description chosen there.
				if (resultColumns.Count > 2)
				{
                    displayValueColumn = resultColumns[1];
					// Example with ["Code","Name","City"]: Value comes from Code, DisplayValue
					// from Name and DisplayDescription from City.
					displayDescriptionColumn = resultColumns[2];
                }

                // The indexes default to 0 but are read only when their found flag is set, so an
                // unmatched column leaves that row field unset rather than taking column 0.
                int valueColumnIndex = 0;
                bool valueColumnFound = false;
                int displayValueColumnIndex = 0;
                bool displayValueColumnFound = false;
                int displayDescriptionColumnIndex = 0;
                bool displayDescriptionColumnFound = false;
                // With no column metadata the result keeps empty column and record lists, and the
                // rows are not read.
                if (columnInfo?.results != null)
                {
                    foreach (var column in columnInfo.results)
                    {
                        var newColumn = new BrowserColumn();
						var baseName = column.BaseName;
                        // The value column needs an exact match, ignoring case. Unlike the display
                        // and description columns, a qualified name does not match it.
                        if (baseName.Equals(valueColumn, StringComparison.OrdinalIgnoreCase))
                        {
                            // IndexOf gives this column's position in the metadata list, which is
                            // the position of its value in each row's split string.
                            valueColumnIndex = columnInfo.results.IndexOf(column);
                            valueColumnFound = true;
                        }
						// Also matches a qualified name whose last part is the wanted column, for
						// example "Account.Name" for "Name", compared case-insensitively. The last
						// matching column wins.
						if (baseName.Equals(displayValueColumn, StringComparison.OrdinalIgnoreCase) || baseName.ToLowerInvariant().Contains("." + displayValueColumn?.ToLowerInvariant()))
                        {
							displayValueColumnIndex = columnInfo.results.IndexOf(column);
                            displayValueColumnFound = true;
                        }
                        // When the description column is null, the search text is just ".", so any
                        // qualified base name counts as a match and the last such column becomes
                        // the description.
                        if (baseName.Equals(displayDescriptionColumn, StringComparison.OrdinalIgnoreCase) || baseName.ToLowerInvariant().Contains("." + displayDescriptionColumn?.ToLowerInvariant()))
                        {
                            displayDescriptionColumnIndex = columnInfo.results.IndexOf(column);
                            displayDescriptionColumnFound = true;
                        }
                        // Every column's metadata is copied in server order, whether or not it was
                        // chosen for a row field.
                        newColumn.BaseName = column.BaseName;
                        newColumn.DataType = column.DataType;
                        newColumn.Name = column.Name;
                        newColumn.SelectionValues = column.SelectionValues;
                        newColumn.IsQuickSearch = column.IsQuickSearch;
                        newColumn.IsSearchable = column.IsSearchable;
                        newColumn.IsVisible = column.IsVisible;

						browserResult.ColumnInfo.Add(newColumn);
                    }

					// Runs only inside the metadata check, so rows are read only when column
					// metadata exists.
					foreach (var row in rows.results)
                    {
						var newRow = new BrowserRow();
						// Values holds the whole row as one string, and the split below needs it
						// to be at least four characters long.
						var values = row.Values;

						// Row values arrive as one escaped string. Two characters are cut from
						// each end and the rest is split on the escaped quote-comma-quote
						// separator, giving one value per column in ColumnInfo order. The column
						// indexes found above point into this array, so both must keep the same
						// order.
						string[] propValues = values.Substring(2, values.Length - 4).Split(new string[] { "\\\",\\\"" }, StringSplitOptions.None);
						if (valueColumnFound)
						{
                            newRow.Value = propValues[valueColumnIndex];
						}
						if (displayValueColumnFound)
						{
							newRow.DisplayValue = propValues[displayValueColumnIndex];
						}
						if (displayDescriptionColumnFound)
						{
							newRow.DisplayDescription = propValues[displayDescriptionColumnIndex];
						}

						// A row is added even when none of the three columns was found, and then
						// its fields are left unset.
						browserResult.Records.Add(newRow);
					}
				}
			}
			return browserResult;
        }

        /// <summary>
        /// Builds typed document properties from the server's metadata rows and then links browse
        /// dependencies. It is static and works only on its two arguments.
        /// </summary>
        private static void FillDocumentPropertiesData(DocumentData documentData, Models.Document document)
        {
            // Without a property section the document keeps the empty property list the converter
            // created.
            if (documentData.Document != null)
            {
                // Properties are built here first so every one exists before dependencies are
                // resolved. They are added to the document only in the second pass.
                var properties = new List<IDocumentProperty>();

                document.Properties = new List<IDocumentProperty>();
                foreach (var item in documentData.Document.results)
                {
                    IDocumentProperty property = null;
                    // The server's data type text picks which generic property type is created.
                    // Unrecognised text maps to Unknown.
                    var dataType = DataTypeFromString(item.DataType);
                    switch (dataType)
                    {
                        case DataType.Int32:
                            // Parsed with the current culture. "12" gives 12, while "abc" or a
                            // missing value gives null.
                            property = new DocumentProperty<int?>();
                            if (item.Value != null)
                            {
                                if (int.TryParse(item.Value.ToString(), out var valint))
                                    ((DocumentProperty<int?>)property).SetInitialValue(valint);
                                else
                                    ((DocumentProperty<int?>)property).SetInitialValue(null);
                            }
                            else
                            {
                                ((DocumentProperty<int?>)property).SetInitialValue(null);
                            }
                            break;
                        case DataType.String:
                            // A missing value becomes an empty string, not null, so string
                            // properties start with text.
                            property = new DocumentProperty<string>();
                            if (item.Value != null)
                                ((DocumentProperty<string>)property).SetInitialValue(item.Value.ToString());
                            else
                                ((DocumentProperty<string>)property).SetInitialValue(string.Empty);
                            break;
                        case DataType.Double:
                            property = new DocumentProperty<double?>();
                            if (item.Value != null)
                            {
                                // Parsed with '.' as the decimal separator whatever the device
                                // culture, so "12.5" reads as 12.5. Unparsable text gives null.
                                if (double.TryParse(item.Value.ToString(), System.Globalization.NumberStyles.Any, new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = "." }, out var valdou))
                                    ((DocumentProperty<double?>)property).SetInitialValue(valdou);
                                else
                                    ((DocumentProperty<double?>)property).SetInitialValue(null);
                            }
                            else
                            {
                                ((DocumentProperty<double?>)property).SetInitialValue(null);
                            }
                            break;
                        case DataType.Boolean:
                            // Null or empty gives false. Otherwise Convert.ToBoolean reads the
                            // value, so a boolean or the text "True" or "False" works.
                            property = new DocumentProperty<bool>();
                            ((DocumentProperty<bool>)property).SetInitialValue(item.Value != null && !string.IsNullOrEmpty(item.Value.ToString()) && Convert.ToBoolean(item.Value));
                            break;
                        case DataType.DateTime:
                            property = new DocumentProperty<DateTime?>();
                            // An empty or unreadable date leaves the property without an initial
                            // value.
                            if (item.Value != null && !string.IsNullOrEmpty(item.Value.ToString()))
                            {
                                var dateValue = ReadDate(item);
                                if (dateValue.HasValue)
                                {
                                    ((DocumentProperty<DateTime?>)property).SetInitialValue(dateValue);
                                }
                            }
                            break;
                        case DataType.Time:
                            // Uses DateTime.Parse with the current culture and has no
                            // fixed-pattern fallback like the DateTime case. Empty gives null.
                            property = new DocumentProperty<DateTime?>();
                            ((DocumentProperty<DateTime?>)property).SetInitialValue(item.Value != null && !string.IsNullOrEmpty(item.Value.ToString()) ? DateTime.Parse(item.Value.ToString()) : (DateTime?)null);
                            break;
                        case DataType.Guid:
                            // new Guid accepts the standard text forms, with or without braces and
                            // hyphens. Empty gives null.
                            property = new DocumentProperty<Guid?>();
                            ((DocumentProperty<Guid?>)property).SetInitialValue(item.Value != null && !string.IsNullOrEmpty(item.Value.ToString()) ? new Guid(item.Value.ToString()) : (Guid?)null);
                            break;
                        // Unknown types build no property, so the field is dropped from the
                        // document.
                        case DataType.Unknown:
                            break;
                        default:
                            // DataTypeFromString returns only the eight values handled above, so
                            // this branch is not reached from it.
                            throw new ArgumentOutOfRangeException();
                    }
                    if (property != null)
                    {
                        // Name, caption, both forms of the data type and the lookup entity are
                        // copied for every property type.
                        property.Name = item.Name;
                        property.Caption = item.Caption;
                        property.DataType = dataType;
                        property.DataTypeString = item.DataType;
                        property.Entity = item.Entity;
                        // These two fields get a fixed lookup entity whatever the server sends.
                        if (property.Name.Equals("AssociateID"))
                            property.Entity = "Account";
                        if (property.Name.Equals("AccountContactID"))
                            property.Entity = "ContactPerson";
                        property.IsMandatory = item.IsMandatory;
                        property.HasNoRights = item.IsNoRights;
                        property.IsReadOnly = item.IsReadOnly;
                        // Plain comma splits keep any spaces around each name. The regex splits
                        // further down replace these when the text is not blank.
                        property.ResultColumns = string.IsNullOrEmpty(item.ResultCol) ? new List<string>() : new List<string>(item.ResultCol.Split(','));
                        property.LeadingFields = string.IsNullOrEmpty(item.LeadingFields) ? new List<string>() : new List<string>(item.LeadingFields.Split(','));
                        property.IsBrowseable = item.IsBrowseable;
                        // Browseable properties start with the server's display value and
                        // description, so a lookup shows readable text before any browse is run.
                        if (property.IsBrowseable)                      
                            ((EntityProperty)property).SetInitialBrowserValue(item.DisplayValue, item.DisplayDescription);
                        
						// Replaces the plain comma splits above with a regex split that trims
						// spaces, so "A , B" gives ["A","B"] instead of ["A ", " B"]. A value that
						// is only whitespace keeps the earlier result.
						if (!string.IsNullOrWhiteSpace(item.LeadingFields))
						{
							property.LeadingFields = System.Text.RegularExpressions.Regex.Split(item.LeadingFields, "\\s*,\\s*").ToList();
						}
						if (!string.IsNullOrWhiteSpace(item.ResultCol))
						{
							property.ResultColumns = System.Text.RegularExpressions.Regex.Split(item.ResultCol, "\\s*,\\s*").ToList();
						}
						if (!string.IsNullOrWhiteSpace(item.SelectionValues))
						{
							// Options are separated by ';' and fields by ','. The fields are
							// value, description, term id and an extra description. Example:
							// "1,Open,42,Draft" gives Value "1", Description "Open Draft" and
							// TermId "42". A lone "2" gives Description "2", because the blank
							// description falls back to the value.
							var options = System.Text.RegularExpressions.Regex.Split(item.SelectionValues, "\\s*;\\s*").ToList();
							foreach (var option in options)
							{
								var selectionValue = new SelectionValue();
								var values = System.Text.RegularExpressions.Regex.Split(option, "\\s*,\\s*").ToList();
								// Example with three fields: "5,Closed,7" gives Value "5",
								// Description "Closed" after the trailing space is trimmed, and
								// TermId "7".
								selectionValue.Value = values[0];
								var valDescription = (values.Count > 1 ? values[1] : "") + " " + (values.Count(_ => true) > 3 ? values[3] : "");
								selectionValue.Description = string.IsNullOrWhiteSpace(valDescription) ? selectionValue.Value : valDescription.Trim();
								selectionValue.TermId = values.Count(_ => true) > 2 ? values[2] : "";
								property.SelectionValues.Add(selectionValue);
							}
						}
                        // Only properties that were built are kept, so Unknown fields appear in
                        // neither pass.
                        properties.Add(property);
                    }
                }
                // Properties are linked only after all of them are built, so a leading field may
                // name a property that appears later. A link is made only when exactly one
                // property has that name, ignoring case. Names that match nothing, or match more
                // than one property, are skipped.
                foreach (var prop in properties)
                {
                    if (prop.IsBrowseable)
                    {
                        if (prop.LeadingFields?.Count > 0)
                        {
                            foreach (var leadingField in prop.LeadingFields)
                            {
                                // Example: a property whose LeadingFields is ["AssociateID"] gets
                                // the AssociateID property as a parent, and that property gets it
                                // as a child.
                                var parents = properties.Where(x => x.Name.Equals(leadingField, StringComparison.OrdinalIgnoreCase)).ToList();
                                if (parents.Count() == 1)
                                {
                                    var parent = parents[0];
                                    prop.DependencyParents.Add(parent);
                                    parent.DependencyChildren.Add(prop);
                                }
                            }
                        }
                    }
                    // Every built property is added in server order, browseable or not, after its
                    // links are set.
                    document.Properties.Add(prop);
                }
            }
        }

        /// <summary>
        /// Case-insensitive match on the server's type name. Null or any other text gives Unknown.
        /// </summary>
        private static DataType DataTypeFromString(string type)
        {
            if ("Int32".Equals(type, StringComparison.OrdinalIgnoreCase))
            {
                return DataType.Int32;
            }

                if ("String".Equals(type, StringComparison.OrdinalIgnoreCase))
                {
                    return DataType.String;
                }
                 
                if ("Boolean".Equals(type, StringComparison.OrdinalIgnoreCase))
                {
                    return DataType.Boolean;
                }
                    
                if ("Double".Equals(type, StringComparison.OrdinalIgnoreCase))
                {
                    return DataType.Double;
                }
                   
                if ("DateTime".Equals(type, StringComparison.OrdinalIgnoreCase))
                {
                    return DataType.DateTime;
                }
                    
                if ("Time".Equals(type, StringComparison.OrdinalIgnoreCase))
                {
                    return DataType.Time;
                }
                    
                if ("Guid".Equals(type, StringComparison.OrdinalIgnoreCase))
                {
                    return DataType.Guid;
                    
                }
                return DataType.Unknown;
        }

        private static DateTime? ParseNullableDate(string date)
        {
            // Returns null when the text cannot be parsed, so a missing checked-out date stays
            // empty.
            return DateTime.TryParse(date, out var dateresult) ? dateresult : (DateTime?)null;
        }

        private static DateTime ParseDate(string date)
        {
            // An unreadable date becomes the current time rather than null. The checked-out date
            // uses the nullable variant instead.
            return DateTime.TryParse(date, out var dateresult) ? dateresult : DateTime.Now;
        }

        ///<summary>
        /// Handles both yyyy-MM-ddThh:mm:ss.mmmzzz and yyyy-M-d HH:mm:ss as returned versions
        ///</summary>
        private static DateTime? ReadDate(DocumentPropertyData item)
        {
            // Tries the current culture first. If that fails, it falls back to the invariant fixed
            // pattern.
            if (DateTime.TryParse(item.Value.ToString(), out var dateresult)) return dateresult;
            // The exact pattern has a literal T, 24-hour hours and one or two second digits. It
            // takes no fraction or offset and is read with the invariant culture.
            if (DateTime.TryParseExact(item.Value.ToString(), "yyyy-MM-ddTHH:mm:s",
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var dateresultInvariant))
                return dateresultInvariant;
            return null;
        }

        /// <summary>
        /// A null response gives null. Properties are filled before actions and attachments.
        /// </summary>
        private Models.Document ConvertToDocumentFromDocumentData(DocumentData result)
        {
            // Returning null here lets every caller pass a missing server response straight
            // through.
            if (result == null)
            {
                return null;
            }

            // The header supplies the metadata. Created and modified dates fall back to the
            // current time when unreadable, while the checked-out date stays null.
            var document = new Models.Document
            {
                Id = result.DocumentHeader.DocumentID,
                ModifiedDate = ParseDate(result.DocumentHeader.Modified),
                CreatedDate = ParseDate(result.DocumentHeader.Created),
                ModifierId = result.DocumentHeader.Modifier,
                ModifierName = result.DocumentHeader.ModifierName,
                CreatorName = result.DocumentHeader.CreatorName,
                AttachmentCount = result.DocumentHeader.DocumentAttachmentCount,
                TypeName = result.DocumentHeader.DocumentTypeDescription,
                Status = result.DocumentHeader.Status,
                StatusDescription = result.DocumentHeader.StatusDescription,
                UseApproval = result.DocumentHeader.UseApproval,
                UseAttachments = result.DocumentHeader.UseAttachments,
                UseCheckOut = result.DocumentHeader.UseCheckOut,
                CheckedOutDate = ParseNullableDate(result.DocumentHeader.CheckedOut),
                CheckedOutBy = result.DocumentHeader.CheckedOutBy,
                CheckedOutByName = result.DocumentHeader.CheckedOutByName,
                Type = result.DocumentHeader.DocumentType,
                VersionType = result.DocumentHeader.VersionType,
                Properties = new List<IDocumentProperty>(),
                Actions = new List<DocumentAction>(),
                Attachments = new List<AttachmentListItem>()
            };
            // Must run before the method returns, because the properties carry the editable values
            // and the dependency links.
            FillDocumentPropertiesData(result, document);

            // Each server action becomes a caption and name pair. The name is what DoAction later
            // posts back.
            foreach (var action in result.Actions.results)
            {
                document.Actions.Add(new DocumentAction()
                {
                    Caption = action.Caption,
                    Name = action.Name
                });
            }

            // Payload attachments are copied only when the document type uses attachments.
            if (result.DocumentHeader.UseAttachments && result.Attachments != null && result.Attachments.results.Count > 0)
            {
                foreach (var attachment in result.Attachments.results)
                {
                    // Each payload attachment goes through the same item converter as separately
                    // fetched ones.
                    document.Attachments.Add(ConvertToAttachmentListItemFromData(attachment));
                }
            }

            return document;
        }

        /// <summary>
        /// Always sorts by a fixed direction for each option, and adds a type filter joined with
        /// "and" when a type is given.
        /// </summary>
        private async Task<List<DocumentListItem>> GetDocumentsAsync(SortingOption sortingOption, IFilter entityFilter, int? documentTypeId, bool isNext)
        {
            // Pages of 20 rows, asking only for the seven fields the list converter reads.
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Document")
            {
                Top = 20,
                SkipToken = isNext ? _skipToken : string.Empty,
                Select = new List<string>
                {
                    "ID", "Subject", "ModifiedDate", "TypeName", "AttachmentCount", "IsEmail", "CreatedDate"
                },
                Filters = new List<IFilter>
                {
                    entityFilter
                }
            };

            if (documentTypeId.HasValue)
            {
                endpointBuilder.Filters.Add(new IntegerFilter("and", "Type", documentTypeId.Value));
            }

            // Only three sort options are handled here. Any other, including DateCreatedDate,
            // throws.
            switch (sortingOption)
            {
                case SortingOption.LatestEdit:
                    endpointBuilder.OrderBy = "ModifiedDate desc";
                    break;
                case SortingOption.DateStartDescending:
                    endpointBuilder.OrderBy = "StartDate asc";
                    break;
                case SortingOption.DateEndDescending:
                    endpointBuilder.OrderBy = "EndDate asc";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sortingOption), sortingOption, null);
            }

            // The converter maps only the seven selected fields. DocumentType stays unset on these
            // items.
            var data = await _dataSource.GetListAsync<DocumentListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);
            // The shared token is overwritten by every list call. A "next" call therefore
            // continues the most recent list or search, whichever it was, so a first-page call
            // must come before its matching next calls.
            _skipToken = _dataSource.SkipToken;

            return ConvertToDocumentListFromData(data);
        }

        /// <summary>
        /// Same paging and field selection as the overload above, but the caller gives the sort
        /// direction and the whole filter list.
        /// </summary>
        private async Task<List<DocumentListItem>> GetDocumentsAsync(SortingOption sortingOption, bool isDescending, List<IFilter> filters, bool isNext)
        {
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Document")
            {
                Top = 20,
                SkipToken = isNext ? _skipToken : string.Empty,
                Select = new List<string>
                {
					"ID", "Subject", "ModifiedDate", "TypeName", "AttachmentCount", "IsEmail", "CreatedDate"
                },
                Filters = filters
            };

            // One direction flag applies to whichever sort field is chosen.
            var sortType = isDescending ? "desc" : "asc";

            // Four sort options are handled here, DateCreatedDate included. Any other throws.
            switch (sortingOption)
            {
                case SortingOption.LatestEdit:
                    endpointBuilder.OrderBy = "ModifiedDate " + sortType;
                    break;
                case SortingOption.DateStartDescending:
                    endpointBuilder.OrderBy = "StartDate " + sortType;
                    break;
                case SortingOption.DateEndDescending:
                    endpointBuilder.OrderBy = "EndDate " + sortType;
                    break;
                case SortingOption.DateCreatedDate:
                    endpointBuilder.OrderBy = "CreatedDate " + sortType;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(sortingOption), sortingOption, null);
            }

            var data = await _dataSource.GetListAsync<DocumentListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);
            // Stored for the matching next call, as in every paged method in this class.
            _skipToken = _dataSource.SkipToken;

            return ConvertToDocumentListFromData(data);
        }

        private async Task<List<DocumentListItem>> SearchDocumentsAsync(string query, SortingOption sortingOption, bool isDescending, List<IFilter> filters, bool isNext)
        {
			// Servers at 502 or later search through the "Search" action, which returns a single
			// page. A next call returns an empty list, and dots are removed from the query first.
			if (_applicationInfo?.ServerInfo.ServerVersion >= 502)
			{
				// Example: "a.b" is searched as "ab".
				query = query.Replace(".", string.Empty);
				var result = new List<DocumentListItem>();

				// The search action returns one page of at most 20 rows, so there is nothing to
				// continue.
				if (isNext)
					return result;

				string filterSection = string.Empty;
				// Only the first filter is sent to the search action.
				filterSection = SetFilters(filters?.FirstOrDefault(), filterSection);

				// JsonConvert.ToString with a single-quote delimiter wraps the query in single
				// quotes and escapes any single quote inside it, so O'Neil becomes 'O\'Neil'.
				var strPost = $"{{'InputMessage':{{'SearchValue':{Newtonsoft.Json.JsonConvert.ToString(query, '\'')}, 'Top': {20} {filterSection}}} }}";
				var dataPost = await _dataSource.DocumentPostAsync<DocumentSearchData>("Search", strPost, CancellationTokenSource.Token);
				// Search action rows are mapped directly and, unlike the entity list converter,
				// include the document type.
				foreach (var item in dataPost.Documents.results)
				{
					result.Add(new DocumentListItem()
					{
						AttachmentCount = item.AttachmentCount,
						CreatedDate = item.Created,
						ModifiedDate = item.Modified,
						Id = item.ID,
						IsEmail = item.IsEmail,
						DocumentType = item.DocumentType,
						TypeName = item.DocumentTypeName,
						Subject = item.Subject
					});
				}
				return result;
			}
			// A null filter list is replaced so the subject filter can be added below.
			if (filters == null)
			{
				filters = new List<IFilter>();
			}

			// Example: "O'Neil" becomes "O''Neil" for the OData literal and then "O%27%27Neil"
			// after URL escaping.
			query = Uri.EscapeDataString(query.Replace("'", "''"));
			// The first filter gets no "and" connector. Later ones are joined with "and".
			filters.Add(filters.Any()
			   ? new BoolFilter("and", "substringof('" + query + "', Subject)", true)
			   : new BoolFilter("substringof('" + query + "', Subject)", true));

			var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Document")
			{
				Top = 20,
				SkipToken = isNext ? _skipToken : string.Empty,
				Select = new List<string>
				{
					"ID", "Subject", "ModifiedDate", "TypeName", "AttachmentCount", "IsEmail", "CreatedDate"
				},
				Filters = filters
			};

			// The sort options and directions match the filtered list overload.
			var sortType = isDescending ? "desc" : "asc";

			switch (sortingOption)
			{
				case SortingOption.LatestEdit:
					endpointBuilder.OrderBy = "ModifiedDate " + sortType;
					break;
				case SortingOption.DateStartDescending:
					endpointBuilder.OrderBy = "StartDate " + sortType;
					break;
				case SortingOption.DateEndDescending:
					endpointBuilder.OrderBy = "EndDate " + sortType;
					break;
				case SortingOption.DateCreatedDate:
					endpointBuilder.OrderBy = "CreatedDate " + sortType;
					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(sortingOption), sortingOption, null);
			}

			// The shared token is replaced here too, so a search's next call continues the search
			// rather than an earlier list.
			var data = await _dataSource.GetListAsync<DocumentListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);
			_skipToken = _dataSource.SkipToken;

			return ConvertToDocumentListFromData(data); ;

		}

		/// <summary>
		/// Maps a filter name to the entity name the search action expects. Unlisted names pass
		/// through unchanged. A null filter leaves the section empty.
		/// </summary>
		private static string SetFilters(IFilter filter, string filterSection) {
			if (filter == null) return filterSection;

			string filterEntity;
			// Names without a case here are sent under their own name.
			switch (filter.Name)
			{
				case "AssociateID":
					filterEntity = "Account";
					break;
				case "ProjectNumber":
					filterEntity = "Project";
					break;
				case "Modifier":
					filterEntity = "Modifier";
					break;
				case "Creator":
					filterEntity = "Creator";
					break;
				case "AccountContactID":
					filterEntity = "Contact";
					break;
				case "ItemCode":
					filterEntity = "Item";
					break;
				case "PersonID":
					filterEntity = "Resource";
					break;
				default:
					filterEntity = filter.Name;
					break;
			}

			// The entity is empty only when the filter name itself is null or empty, and then the
			// section passed in is returned.
			if (!string.IsNullOrEmpty(filterEntity))
			{
				// Starts with a comma so it can be appended straight after the Top entry.
				filterSection = $",'FilterEntity': '{filterEntity}', 'FilterValue': '{filter.StringValue}'";
			}

			return filterSection;
		}

		private async Task<List<DocumentListItem>> GetDocuments(bool isNext)
        {
            // The recent list has its own endpoint and item shape. The token is sent only for next
            // pages.
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/RecentDocumentList")
            {
                Top = 20
            };

            if (isNext)
            {
                // A first page leaves SkipToken unset on the builder instead of setting an empty
                // string.
                endpointBuilder.SkipToken = _skipToken;
            }

            var data = await _dataSource.GetListAsync<RecentDocumentListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);
            // Shares the token with every other list, so recent-document paging continues only
            // while no other list or search runs in between.
            _skipToken = _dataSource.SkipToken;
            return ConvertToDocumentListFromData(data);
        }

        /// <summary>
        /// Returns raw attachment rows for one document. No paging is requested, and the shared
        /// skip token is not changed.
        /// </summary>
        private async Task<List<AttachmentListItemData>> GetAttachments(Guid documentId)
        {
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/DocumentAttachment")
            {
                Filters = new List<IFilter> { new GuidFilter("DocumentID", documentId) }
            };
            // Servers at 253 or later are asked for active attachment versions only.
            if (_applicationInfo?.ServerInfo.ServerVersion >= 253)
            {
                endpointBuilder.Filters.Add(new BoolFilter("and", "ShowActiveVersions", true));
            }

            // The raw list is returned unconverted. Callers turn it into items themselves.
            return await _dataSource.GetListAsync<AttachmentListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);
        }

        /// <summary>
        /// A null list gives an empty result, and the same holds for the other list converters.
        /// </summary>
        private List<DocumentListItem> ConvertToDocumentListFromData(List<DocumentListItemData> data)
        {
            // Maps the seven fields selected in the entity queries. DocumentType is not part of
            // that selection and stays unset.
            var result = new List<DocumentListItem>();

            if (data != null)
            {
                foreach (var d in data)
                {
                    var item = new DocumentListItem();
                    item.Id = d.ID;
                    item.IsEmail = d.IsEmail;
                    item.ModifiedDate = d.ModifiedDate;
                    item.CreatedDate = d.CreatedDate;
                    item.AttachmentCount = d.AttachmentCount;
                    item.Subject = d.Subject;
                    item.TypeName = d.TypeName;

                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// The recent-document endpoint uses its own field names, so it has its own overload that
        /// converts each row through RecentItemFromData.
        /// </summary>
        private List<DocumentListItem> ConvertToDocumentListFromData(List<RecentDocumentListItemData> data)
        {
            var result = new List<DocumentListItem>();
            if (data != null)
            {
                foreach (var d in data)
                {
                    var item = RecentItemFromData(d);
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Renames the recent-list fields to the common list item, for example Description to
        /// Subject and IsMail to IsEmail, and also fills DocumentType.
        /// </summary>
        private static DocumentListItem RecentItemFromData(RecentDocumentListItemData item)
        {
            return new DocumentListItem
            {
                Id = item.DocumentID,
                Subject = item.Description,
                TypeName = item.DocumentTypeDescription,
                CreatedDate = item.CreatedDate,
                ModifiedDate = item.ModifiedDate,
                IsEmail = item.IsMail,
                AttachmentCount = item.AttachmentsCount,
                DocumentType = item.DocumentType
            };
           
        }

        /// <summary>
        /// A null row in the input becomes a null entry in the result, because the item converter
        /// returns null for it.
        /// </summary>
        private List<AttachmentListItem> ConvertToAttachmentListFromData(List<AttachmentListItemData> data)
        {
            var result = new List<AttachmentListItem>();
            if (data != null)
            {
                foreach (var d in data)
                {
                    result.Add(ConvertToAttachmentListItemFromData(d));
                }
            }

            return result;
        }

        /// <summary>
        /// Builds an attachment item and fills in its type and extension. A null input gives null.
        /// </summary>
        private AttachmentListItem ConvertToAttachmentListItemFromData(AttachmentListItemData data)
        {
            if (data != null)
            {
                var item = new AttachmentListItem
                {
                    Id = data.ID,
                    DocumentId = data.DocumentID,
                    AttachmentFileName = data.AttachmentFileName,
                    AttachmentURL = data.AttachmentURL
                };
                // The server's type arrives as a nullable value. A missing one is treated as
                // Local, the same as a cast that fails.
                if (data.AttachmentType != null)
                {
                    try
                    {
                        // Falls back to Local when the cast fails or the type is missing.
                        item.AttachmentType = (AttachmentType)data.AttachmentType;
                    }
                    catch (Exception)
                    {
                        item.AttachmentType = AttachmentType.Local;
                    }
                }
                else
                {
                    item.AttachmentType = AttachmentType.Local;
                }
                if (!string.IsNullOrEmpty(data.AttachmentFileExtension))
                {
                    // Leading and trailing dots are removed, so ".pdf" gives "pdf".
                    item.AttachmentFileExtension = data.AttachmentFileExtension.Trim(new[] { '.' });
                }
                else
                {
                    // Without an extension, the part after the last dot of the file name is used.
                    // "report.v2.pdf" gives "pdf", and a name without a dot gives "".
                    var tempString = data.AttachmentFileName.Split('.');
                    // Example: "notes" has no dot, so the split gives one part and the extension
                    // is "".
                    item.AttachmentFileExtension = tempString.Length > 1 ? tempString[tempString.Length - 1] : "";
                }
                return item;
            }

            return null;
        }

        /// <summary>
        /// Older servers have no property metadata, so a fixed property set is built from the
        /// entity fields and attachments are always enabled.
        /// </summary>
        private Models.Document ConvertToDocumentFromData(DocumentDataOld data, List<AttachmentListItem> att)
        {
            // A null entity gives null, whatever attachment list was passed in.
            if (data != null)
            {
                var document = new Models.Document
                {
                    ContactId = data.AccountContactID,
                    ContactName = data.AccountContactName,
                    AccountId = data.AssociateID,
                    AccountName = data.AssociateName,
                    AttachmentCount = data.AttachmentCount,
                    Id = data.ID,
                    ModifiedDate = data.ModifiedDate,
                    ModifierId = data.Modifier,
                    ModifierName = data.ModifierName,
                    CreatedDate = data.CreatedDate,
                    CreatorName = data.CreatorName,
                    CreatorId = data.Creator,
                    SecurityLevel = data.SecurityLevel,
                    TypeName = data.TypeName,
                    UseAttachments = true,
                    IsEmail = data.IsEmail,
                    Properties = new List<IDocumentProperty>
                    {
                        new DocumentProperty<string>
                        {
                            // Captions come from Translator. The fixed set has thirteen
                            // properties, whose Value is set directly rather than through
                            // SetInitialValue, with no entity, browse or selection settings.
                            Name = "ProjectNumber", DataType = DataType.String, Value=data.ProjectNumber , Caption=Translator.Translate("8657", "Project")
                        },
                        new DocumentProperty<Guid?>
                        {
                            Name = "AccountContactID", DataType = DataType.Guid, Value=data.AccountContactID, Caption=Translator.Translate("19654", "Contact")
                        },
                        new DocumentProperty<string>
                        {
                            Name = "AccountContactName", DataType = DataType.String, Value=data.AccountContactName, Caption=Translator.Translate("19654", "Contact")
                        },
                        new DocumentProperty<Guid?>
                         {
                            Name = "AssociateID", DataType = DataType.Guid, Value=data.AssociateID, Caption=Translator.Translate("8", "Account")
                         },
                         new DocumentProperty<string>
                         {
                            Name = "AssociateName", DataType = DataType.String, Value=data.AssociateName, Caption=Translator.Translate("206", "AccountName")
                         },
                         new DocumentProperty<int>
                         {
                            Name = "SecurityLevel", DataType = DataType.Int32, Value=data.SecurityLevel, Caption=Translator.TranslateToDo("SecurityLevel")
                         },
                         new DocumentProperty<string>
                         {
                            Name = "Body", DataType = DataType.String, Value=data.Body, Caption=Translator.Translate("39284", "Body")
                         },
                         new DocumentProperty<string>
                         {
                            Name = "Subject", DataType = DataType.String, Value=data.Subject, Caption=Translator.Translate("213", "Subject")
                         },
                         new DocumentProperty<int?>
                         {
                            Name = "HID", DataType = DataType.Int32, Value=data.HID, Caption=Translator.TranslateToDo("HID")
                         },
                         new DocumentProperty<int>
                         {
                            Name = "Status", DataType = DataType.Int32, Value=data.Status, Caption=Translator.TranslateToDo("Status")
                         },
                         new DocumentProperty<string>
                         {
                            Name = "StatusDescription", DataType = DataType.String, Value=data.StatusText, Caption=Translator.TranslateToDo("Status Description")
                         },
                         new DocumentProperty<int?>
                         {
                            Name = "PersonID", DataType = DataType.Int32, Value=data.PersonID, Caption=Translator.TranslateToDo("Person")
                         },
                         new DocumentProperty<string>
                         {
                            Name = "PersonName", DataType = DataType.String, Value=data.PersonName, Caption=Translator.TranslateToDo("Person")
                         },
                    }
                };
                
                // Attachments are copied into new items, so the document does not share the list
                // passed in.
                document.Attachments = new List<AttachmentListItem>();
                // A null or empty list leaves the document with an empty attachment list.
                if (att != null && att.Count > 0)
                {
                        foreach (var attachment in att)
                        {
                            document.Attachments.Add(new AttachmentListItem(){
                                AttachmentFileExtension=attachment.AttachmentFileExtension,
                                AttachmentFileName=attachment.AttachmentFileName,
                                AttachmentType=attachment.AttachmentType,
                                AttachmentURL=attachment.AttachmentURL,
                                DocumentId=attachment.DocumentId,
                                Id=attachment.Id
                            });
                        }
                }
                return document;
            }

            return null;
        }

        private async Task<List<DocumentListItem>> SearchDocumentsAsync(string query, bool useMy, IFilter entityFilter, bool isNext)
        {
			// Same search-action route as the filtered search above, but the single entity filter
			// is sent, if present.
			if (_applicationInfo?.ServerInfo.ServerVersion >= 502)
			{
				query = query.Replace(".", string.Empty);
				var result = new List<DocumentListItem>();

				if (isNext)
					return result;

				string filterSection = string.Empty;
				filterSection = SetFilters(entityFilter, filterSection);

				// Unlike the other search route, there is no space before the filter section. Both
				// forms are placed after the Top value.
				var strPost = $"{{'InputMessage':{{'SearchValue':{Newtonsoft.Json.JsonConvert.ToString(query, '\'')}, 'Top': {20}{filterSection}}} }}";
				var dataPost = await _dataSource.DocumentPostAsync<DocumentSearchData>("Search", strPost, CancellationTokenSource.Token);
				foreach (var item in dataPost.Documents.results)
				{
					result.Add(new DocumentListItem()
					{
						AttachmentCount = item.AttachmentCount,
						CreatedDate = item.Created,
						ModifiedDate = item.Modified,
						Id = item.ID,
						IsEmail = item.IsEmail,
						DocumentType = item.DocumentType,
						TypeName = item.DocumentTypeName,
						Subject = item.Subject
					});
				}
				return result;
			}

			// Single quotes are doubled for the OData string literal, then the whole query is
			// URL-escaped. Example: "O'Neil" becomes "O''Neil", then "O%27%27Neil".
			query = Uri.EscapeDataString(query.Replace("'", "''"));
            // Results on this route are sorted by modification date, newest first, whatever the
            // caller wants.
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Document")
            {
                Top = 20,
                OrderBy = "ModifiedDate desc",
                SkipToken = isNext ? _skipToken : string.Empty,
                Select = new List<string>
                {
                    "ID", "Subject", "ModifiedDate", "TypeName", "AttachmentCount", "IsEmail", "CreatedDate"
                },
                Filters = entityFilter == null ? new List<IFilter>
                {
                    new BoolFilter("substringof('" + query + "', Subject)", true)
                } : new List<IFilter>
                {
                    entityFilter,
                    new BoolFilter("and", "substringof('" + query + "', Subject)", true)
                }
            };

            if (useMy)
            {
                // Restricts the results to documents created by the current user's resource.
                var id = _applicationInfo.UserInfo.ResourceId;
                // Joined with "and" after the filters above, with the resource id compared as
                // text.
                endpointBuilder.Filters.Add(new StringFilter("and", "Creator", id.ToString()));
            }

            var data = await _dataSource.GetListAsync<DocumentListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);
            _skipToken = _dataSource.SkipToken;
            return ConvertToDocumentListFromData(data);
        }

        /// <summary>
        /// Lists one opportunity's documents, newest created first. showFirstOnly cuts the page to
        /// a single row, and it is false unless a caller sets it.
        /// </summary>
        private async Task<List<DocumentListItem>> GetOpportunityDocuments(int opportunityId, bool getNext, bool showFirstOnly = false)
        {
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Document")
            {
                Filters = new List<IFilter>
                    {
                        new IntegerFilter(string.Empty, "ne", "Status", 100),
                        new IntegerFilter("and", "OpportunityID", opportunityId)
                    },
                Top = showFirstOnly ? 1 : 20,
                Select = new List<string>
                {
                    "ID", "Subject", "ModifiedDate", "TypeName", "AttachmentCount", "IsEmail", "CreatedDate"
                },
                OrderBy = "CreatedDate desc",
                SkipToken = getNext ? _skipToken : string.Empty
            };

            var data = await _dataSource.GetListAsync<DocumentListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);
            // Overwrites the shared token, so GetNextOpportunityDocumentsAsync continues this list
            // only if no other list ran since.
            _skipToken = _dataSource.SkipToken;
            return ConvertToDocumentListFromData(data);
        }

        /// <summary>
        /// Adds a subject substring filter to the opportunity's document filters. No OrderBy is
        /// set, so the rows come in the server's default order.
        /// </summary>
        private async Task<List<DocumentListItem>> SearchOpportunityDocumentsAsync(string query, int opportunityId, bool getNext)
        {
            // Same quoting and escaping as the general subject search.
            query = Uri.EscapeDataString(query.Replace("'", "''"));
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Document")
            {
                Top = 20,
                Select = new List<string>
                {
                    "ID", "Subject", "ModifiedDate", "TypeName", "AttachmentCount", "IsEmail", "CreatedDate"
                },
                Filters = new List<IFilter>
                    {
                        new IntegerFilter(string.Empty, "ne", "Status", 100),
                        new IntegerFilter("and", "OpportunityID", opportunityId),
                        new BoolFilter("and", "substringof('" + query + "', Subject)", true)
                    },
                SkipToken = getNext ? _skipToken : string.Empty
            };

            var data = await _dataSource.GetListAsync<DocumentListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);
            // Replaces the shared token like every paged query in this class.
            _skipToken = _dataSource.SkipToken;
            return ConvertToDocumentListFromData(data);
        }

    }
}
