/*
 * Builds an app-side service activity from the service's activity data. It copies the description,
 * company number, remarks and type text, then the problem and solution, each as id, code,
 * description and note, and wraps the address in the app's Address model. All values are copied
 * once in the constructor, so later edits to this object do not touch the source data.
 */
using System;
using DataModels = Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.Models
{
    public class ServiceActivity
    {
        public ServiceActivity(DataModels.Services.SVServiceActivityData svServiceActivity)
        {
            // The address is converted first, so a null argument throws before any other property
            // is set.
            this.Address = new Address(svServiceActivity.Address);
            this.ID = svServiceActivity.ID;
            this.Description = svServiceActivity.Description;
            this.CompanyNr = svServiceActivity.CompanyNr;
            this.Remarks = svServiceActivity.Remarks;
            this.TypeDescription = svServiceActivity.TypeDescription;
            this.ProblemID = svServiceActivity.ProblemID;
            this.ProblemCode = svServiceActivity.ProblemCode;
            this.ProblemDescription = svServiceActivity.ProblemDescription;
            this.ProblemNote = svServiceActivity.ProblemNote;
            this.SolutionID = svServiceActivity.SolutionID;
            this.SolutionCode = svServiceActivity.SolutionCode;
            this.SolutionDescription = svServiceActivity.SolutionDescription;
            this.SolutionNote = svServiceActivity.SolutionNote;
        }
        public Guid ID { get; set; }
        public string Description { get; set; }
        public string CompanyNr { get; set; }
        public string Remarks { get; set; }
        public string TypeDescription { get; set; }
        /// <summary>
        /// Problem and solution ids are nullable, so an activity may have neither; their code,
        /// description and note texts are copied separately and are not checked against the id.
        /// </summary>
        public Guid? ProblemID { get; set; }
        public string ProblemCode { get; set; }
        public string ProblemDescription { get; set; }
        public string ProblemNote { get; set; }
        public Guid? SolutionID { get; set; }
        public string SolutionCode { get; set; }
        public string SolutionDescription { get; set; }
        public string SolutionNote { get; set; }
        public Address Address { get; set; }
    }
}
