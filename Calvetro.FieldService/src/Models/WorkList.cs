/*
 * Maps service job data into app models. Job wraps one job with its header and service item ids,
 * configuration, request, service activity and job detail list. Address copies a service address
 * field by field. GetJobDetailID picks the header entry from a job's details.
 */
using System;
using System.Collections.Generic;
using Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.Models
{
    public class WorkList
    {
        public WorkList(List<SVJobData> svjobs)
        { 
            var jobs = new List<Job>();
            foreach (SVJobData svjob in svjobs)
            {
                var job = new Job(svjob);
                jobs.Add(job);
            }
        }
    }

    public class Address
    {
        /// <summary>
        /// Copies each of the seven address fields from the service data directly, with no trimming
        /// or null handling.
        /// </summary>
        public Address(SVAddressData address)
        {
            AddressLine1 = address.AddressLine1;
            AddressLine2 = address.AddressLine2;
            PostalCode = address.PostalCode;
            City = address.City;
            County = address.County;
            Country = address.Country;
            State = address.State;
        }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
    }
    public class Job
    {
        /// <summary>
        /// svJob.JobDetails and its results must not be null, because they are iterated directly.
        /// An empty results list gives an empty JobDetails, and the details keep their order from
        /// the service.
        /// </summary>
        public Job(SVJobData svJob) {
            JobHeaderID = svJob.JobHeaderID;
            ServiceItem = svJob.ServiceItem;
            this.Configuration = new Configuration(svJob.Configuration);
            this.Request = new Request(svJob.Request);
            this.ServiceActivity = new ServiceActivity(svJob.ServiceActivity);
            JobDetails = new List<JobDetailData>();
            foreach (SVJobDetailData svJobDetail in svJob.JobDetails.results)
            {
                var jobDetail = new JobDetailData(svJobDetail);
                JobDetails.Add(jobDetail);
            }
        }

        public Guid JobHeaderID { get; set; }

        public Guid ServiceItem { get; set; }

        public List<JobDetailData> JobDetails { get; set; }

        public Configuration Configuration { get; set; }

        public Request Request { get; set; }

        public ServiceActivity ServiceActivity { get; set; }

        /// <summary>
        /// Returns the JobDetailID of the first detail whose EntryType equals "H" exactly, using
        /// case-sensitive ordinal comparison. It returns null when JobDetails is null, empty, or
        /// has no such entry. For example, entry types D, H, H give the first H's id.
        /// </summary>
        public Guid? GetJobDetailID()
        {
            if (JobDetails != null && JobDetails.Count > 0)
            {
                //First we search for the header for this job. Then we use this as the DetailLine.
                foreach (var job in JobDetails)
                {
                    if (job.EntryType == "H")
                    {
                        return job.JobDetailID;
                    }
                }
            }

            return null;
        }
    }
}
