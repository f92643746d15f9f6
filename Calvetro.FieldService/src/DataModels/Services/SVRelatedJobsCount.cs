/*
 * Wraps a single integer count of related jobs, read as one result.
 */
namespace Calvetro.FieldService.DataModels.Services
{
    public class SVRelatedJobsCount
    {
        public SVRelatedJobsCount()
        { }

        public int RelatedJobsCount { get; set; }
    }
}
