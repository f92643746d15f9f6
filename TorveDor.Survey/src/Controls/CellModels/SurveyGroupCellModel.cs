/*
 * Summarises one survey group for a list cell: its code, description and number, plus how many
 * questions it has, how many are answered and the answered share as a percentage. The counts and
 * the percentage are taken once in the constructor from the group's questions, and nothing in the
 * class recomputes them when answers change later.
 */
using System;
using System.Linq;
using CyveTix.App.Controls;
using TorveDor.Survey.Controls.CellViews;
using TorveDor.Survey.Models;

namespace TorveDor.Survey.Controls.CellModels
{
    public class SurveyGroupCellModel : BaseCellModel<SurveyGroupCell>
    {
        /// <summary>
        /// The source group, kept as passed in; the cell values below are copied from it.
        /// </summary>
        public readonly SurveyGroup SurveyGroupItem;
        private int _numberOfQuestions;
        /// <summary>
        /// Held as a double so the percentage is computed in floating point rather than by integer
        /// division.
        /// </summary>
        private double _questionsAnswered;
        private double _percentage;
        private string _analyticsRoleDescription;
        private string _groupDescription;
        private string _groupCode;
        private long _groupNumber;
        
        public SurveyGroupCellModel(SurveyGroup surveyGroupItem)
        {
            SurveyGroupItem = surveyGroupItem;
            
            GroupCode = surveyGroupItem.GroupCode;
            GroupDescription = surveyGroupItem.GroupDescription;
            GroupNumber = surveyGroupItem.GroupNumber;
            // Questions is enumerated twice, once for the total and once for the answered count.
            NumberOfQuestions = surveyGroupItem.Questions.Count(); 
            QuestionsAnswered = surveyGroupItem.Questions.Count(q => q.IsAnswered); 
            // E.g. 3 of 4 answered gives 3.0 / 4 * 100 = 75; a group with no questions gives 0.0 /
            // 0, which in double arithmetic is NaN.
            Percentage = QuestionsAnswered / NumberOfQuestions * 100;
        }

        /// <summary>
        /// This and each property below raise PropertyChanged only when the value really changes,
        /// with strings compared ordinally.
        /// </summary>
        public int NumberOfQuestions {
            get
            {
                return _numberOfQuestions;
            }
            set
            {
                if (_numberOfQuestions == value)
                {
                    return;
                }
                _numberOfQuestions = value;
                RaisePropertyChanged();
            }
        }

        public double QuestionsAnswered
        {
            get
            {
                return _questionsAnswered;
            }
            set
            {
                if (_questionsAnswered == value)
                {
                    return;
                }
                _questionsAnswered = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Between 0 and 100 whenever the group has at least one question.
        /// </summary>
        public double Percentage {
            get
            {
                return _percentage;
            }
            set
            {
                if (_percentage == value)
                {
                    return;
                }
                _percentage = value;
                RaisePropertyChanged();
            }
        }

        public string AnalyticsRoleDescription {
            get
            {
                return _analyticsRoleDescription;
            }
            set
            {
                if (string.Equals(_analyticsRoleDescription, value, StringComparison.Ordinal))
                {
                    return;
                }
                _analyticsRoleDescription = value;
                RaisePropertyChanged();
            }
        }

        public string GroupDescription
        {
            get
            {
                return _groupDescription;
            }
            set
            {
                if (string.Equals(_groupDescription, value, StringComparison.Ordinal))
                {
                    return;
                }
                _groupDescription = value;
                RaisePropertyChanged();
            }
        }

        public string GroupCode
        {
            get
            {
                return _groupCode;
            }
            set
            {
                if (string.Equals(_groupCode, value, StringComparison.Ordinal))
                {
                    return;
                }
                _groupCode = value;
                RaisePropertyChanged();
            }
        }

        public long GroupNumber
        {
            get { return _groupNumber; }
            set
            {
                if (_groupNumber == value)
                {
                    return;
                }
                _groupNumber = value;
                RaisePropertyChanged();
            }
        }
    }
}
