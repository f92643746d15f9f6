/*
 * Service-side solution record with IDs as strings. A DBSolution can be turned back into one
 * through the copy constructor, which uses CopyFrom.
 */
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Database;

namespace Calvetro.FieldService.DataModels.Services
{
    public class SVSolution
    {
        public string SolutionID { get; set; }
        public string ProblemID { get; set; }
        public string SolutionCode { get; set; }
        public string SolutionDescription { get; set; }
        public string SolutionNote { get; set; }

        public SVSolution() { }
        public SVSolution(DBSolution data)
        {
            Extensions.CopyFrom(this, data);
        }
    }
}
