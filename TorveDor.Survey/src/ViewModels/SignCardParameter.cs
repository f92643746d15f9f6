/*
 * Plain data holder bundling lists of email addresses, names and job details with account,
 * contact, survey header, project and request values and an enter-hours flag; it has no logic of
 * its own.
 */
using System;
using System.Collections.Generic;
using CyveTix.App.Models;
using TorveDor.Survey.Controls.Cells.CellModels;
using TorveDor.Survey.Models;
using TorveDor.Survey.Views;
using Xamarin.Forms;

namespace TorveDor.Survey.ViewModels
{
    public class SignCardParameter
    {
        public List<string> EmailAddresses { get; set; }
        public List<string> Names { get; set; }
        public List<string> JobDetails { get; set; }
        public string AccountName { get; set; }
        public string AccountContactName { get; set; }
        public string SurveyHeaderID { get; set; }
        public bool SurveyTypeEnterHours { get; set; }
        public string ProjectNumber { get; set; }
        /// <summary>
        /// Nullable, so a missing account can be expressed as null.
        /// </summary>
        public Guid? AccountID { get; set; }
        public int RequestNumber { get; set; }
    }
}
