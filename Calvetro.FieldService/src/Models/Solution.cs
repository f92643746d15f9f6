/*
 * Solution entry tied to a problem by ProblemID, with id, code, description and note. It can be
 * created empty or filled from a database solution with CopyFrom.
 */
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Database;

namespace Calvetro.FieldService.Models
{
    public class Solution
    {
        public Solution()
        {
        }

        public Solution(DBSolution data)
        {
            this.CopyFrom(data);
        }

        public string SolutionID { get; set; }

        public string ProblemID { get; set; }

        public string SolutionCode { get; set; }

        public string SolutionDescription { get; set; }

        public string SolutionNote { get; set; }
    }
}
