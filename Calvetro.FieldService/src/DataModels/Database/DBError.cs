/*
 * Plain row for one error message, with reason and classification as integers, tied to a job
 * detail and optionally to one line.
 */
using System;

namespace Calvetro.FieldService.DataModels.Database
{
    public class DBError
    {
        public DBError() { }

        public string Description { set; get; }
        public int ReasonType { set; get; }
        public int ClassificationType { set; get; }
        public Guid JobDetailID { set; get; }
        public Guid? JobLineIdentifier { set; get; }
        public int LineNumber { set; get; }
    }
}
