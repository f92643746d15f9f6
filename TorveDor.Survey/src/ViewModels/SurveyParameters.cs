using System;
using TorveDor.Survey.Models;

namespace TorveDor.Survey.ViewModels
{
    /// <summary>
    /// Opens a survey's header: the request it is conducted for and its row in the survey list.
    /// </summary>
    public class SurveyHeaderParameter
    {
        public SurveyHeaderParameter(Guid id, SurveyListItem listItemData)
        {
            ID = id;
            ListItemData = listItemData;
        }

        public Guid ID { get; }
        public SurveyListItem ListItemData { get; }
    }

    /// <summary>
    /// Opens all questions and answers of a survey, with what signing it needs.
    /// </summary>
    public class AllQAParameter
    {
        public string HeaderID { get; set; }
        public bool IsReadOnly { get; set; }
        public Guid? AccountID { get; set; }
        public string AccountName { get; set; }
        public string ProjectNumber { get; set; }
        public bool SurveyTypeEnterHours { get; set; }
        public int RequestNumber { get; set; }
    }
}
