/*
 * Problem code entry with id, code, description, note, last update time and division. It can be
 * created empty or filled from a database problem with CopyFrom.
 */
using System;
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Database;

namespace Calvetro.FieldService.Models
{
    public class Problem
    {
        public Problem()
        {
        }

        public Problem(DBProblem problem)
        {
            this.CopyFrom(problem);
        }

        public string ProblemId { get; set; }

        public string ProblemCode { get; set; }

        public string ProblemDescription { get; set; }

        public string ProblemNote { get; set; }

        public DateTime? LastUpdated { get; set; }

        public string Division { get; set; }
    }
}
