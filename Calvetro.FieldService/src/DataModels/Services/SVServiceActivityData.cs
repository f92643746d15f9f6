/*
 * Service payload for a service activity. It holds the description, type and remarks, plus a
 * problem and a solution, each given as an optional ID, code, description and note, and an
 * address.
 */
using System;

namespace Calvetro.FieldService.DataModels.Services
{
    public class SVServiceActivityData
    {
        public Guid ID { get; set; }
        public string Description { get; set; }
        public string CompanyNr { get; set; }
        public string Remarks { get; set; }
        public string TypeDescription { get; set; }
        public Guid? ProblemID { get; set; }
        public string ProblemCode { get; set; }
        public string ProblemDescription { get; set; }
        public string ProblemNote { get; set; }
        public Guid? SolutionID { get; set; }
        public string SolutionCode { get; set; }
        public string SolutionDescription { get; set; }
        public string SolutionNote { get; set; }
        public SVAddressData Address { get; set; }
    }
}
