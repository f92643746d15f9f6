/*
 * Keeps per-document state in one process-wide dictionary keyed by document id, so code can store
 * a DocumentCacheData with SetDocument and read it back later with GetDocument. Entries are never
 * removed, and a later set with the same id replaces the earlier object.
 */
using System;
using System.Collections.Generic;
using CyveTix;
using Calvetro.FieldService.Models;

namespace Calvetro.FieldService.Helpers
{
    public class DocumentCacheData
    {
        /// <summary>
        /// New entries start as online and not contracts; MainCard and Document stay null until
        /// they are set.
        /// </summary>
        public DocumentCacheData(Guid documentId)
        {
            this.DocumentId = documentId;
            this.IsOnline = true;
            this.IsContracts = false;
        }
        public Guid DocumentId { get; }

        public MainCard MainCard { get; set; }

        public bool IsOnline { get; set; }

        public bool IsContracts { get; set; }

        public DocumentListItem Document { get; set; }
    }

    public sealed class DocumentCache
    {
        /// <summary>
        /// The single instance is created on first use of the class, and the private constructor
        /// stops other code from making another, so every caller shares one dictionary.
        /// </summary>
        private static readonly DocumentCache Instance = new DocumentCache();
        private readonly Dictionary<Guid, DocumentCacheData> _documents;
        
        private DocumentCache()
        {
            _documents = new Dictionary<Guid, DocumentCacheData>();
        }

        public static void SetDocument(DocumentCacheData document)
        {
            // A null argument is ignored rather than throwing.
            if (document != null)
            {
                if (Instance._documents.ContainsKey(document.DocumentId))
                {
                    Instance._documents[document.DocumentId] = document;
                }
                else
                {
                    Instance._documents.Add(document.DocumentId, document);
                }
            }
        }

        /// <summary>
        /// Returns null for an id that was never set, so callers must check the result before use.
        /// </summary>
        public static DocumentCacheData GetDocument(Guid documentId)
        {
            if (Instance._documents.ContainsKey(documentId))
            {
                return Instance._documents[documentId];
            }

            return null;
        }
    }
}
