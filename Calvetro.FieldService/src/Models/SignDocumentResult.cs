/*
 * Result of signing documents, held as four string lists: job detail ids, message ids, full names
 * and email addresses.
 */
using System.Collections.Generic;

namespace Calvetro.FieldService.Models
{
    public class SignDocumentResult
    {
        public SignDocumentResult()
        {
        }

        public List<string> JobDetailIDsOut { get; set; }

        public List<string> MessageIDs { get; set; }

        public List<string> FullNames { get; set; }

        public List<string> EmailAddresses { get; set; }
    }
}
