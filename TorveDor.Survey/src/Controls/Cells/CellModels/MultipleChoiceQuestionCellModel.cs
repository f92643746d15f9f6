/*
 * Builds the model for a multiple-choice survey question whose options come from an XML string on
 * the answer record. The saved AnswerChoice is a comma-separated list of ids. It is split into
 * AnswerChoiceArray and used to pre-check the matching options. Each MultipleChoiceAnswer calls
 * HandleAnswerItemTapped, which toggles it and rebuilds AnswerChoiceArray from the checked
 * options. ApplyChanges turns the non-empty array entries into the AnswerChoice and AnswerValues
 * strings of the stored question item.
 */
#region Using Directives

using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using TorveDor.Survey.Controls.Cells.CellViews;
using TorveDor.Survey.Helpers;
using TorveDor.Survey.Models;
using TorveDor.Survey.Repositories;
using TorveDor.Survey.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using Xamarin.Forms;
using System.Collections.Generic;

#endregion

namespace TorveDor.Survey.Controls.Cells.CellModels
{
    public class MultipleChoiceQuestionCellModel : BaseSurveyCellModel<MultipleChoiceQuestionCell>
    {
        public event EventHandler<Action<MultipleChoiceAnswer>> AnswerTapped;

        string[] _answerChoiceArray;
        ObservableCollection<MultipleChoiceAnswer> _answerOptions;

        public MultipleChoiceQuestionCellModel(SurveyQuestion question, ISurveyRepository surveyRepository, INavigationService navigationService, SurveyQuestion answer)
            : base(question, surveyRepository, navigationService)
        {
            this.AnswerChoice = answer.AnswerChoice;
            IsEnabled = true;

            Refresh();

            AnswerOptions = new ObservableCollection<MultipleChoiceAnswer>();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(answer.AnswerOptions);
            // An array of nulls, one per option, used when there is no saved choice. Otherwise the
            // split below replaces it.
            AnswerChoiceArray = new string[xmlDoc.DocumentElement.ChildNodes.Count];
            if (!string.IsNullOrEmpty(this.AnswerChoice))
            {
                // A value written by ApplyChanges ends in a comma, so "2,5," splits into "2", "5"
                // and an empty entry, which the matching loop skips.
                AnswerChoiceArray = this.AnswerChoice.Split(',');
            }

            foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
            {
                // Attributes are read by position: index 0 is the option id, index 4 is the
                // caption, and an optional index 5 is "1" when the option is visible.
                string text = node.Attributes[4].Value;
                string id = node.Attributes[0].Value;

                var isVisible = true;

                if (node.Attributes.Count >= 6)
                {
                    isVisible = node.Attributes[5].Value == "1";
                }

                var equals = false;
                // Entries are trimmed and compared as integers, so a saved "2, 5" checks the
                // options with ids 2 and 5. A non-numeric entry or id makes int.Parse throw.
                for (int i = 0; i < AnswerChoiceArray.Length; i++)
                {
                    if (!string.IsNullOrEmpty(AnswerChoiceArray[i]))
                    {
                        equals = (int.Parse(AnswerChoiceArray[i].Trim()) - int.Parse(id) == 0);
                        if (equals) break;
                    }
                }

                // A hidden option is still listed when it is among the saved choices.
                if (isVisible || equals)
                {
                    AnswerOptions.Add(new MultipleChoiceAnswer(HandleAnswerItemTapped)
                    {
                        Caption = text,
                        AnswerId = id,
                        IsChecked = equals
                    });
                }
              
            }

            Refresh();
        }

        public string[] AnswerChoiceArray
        {
            get => _answerChoiceArray;
            set
            {
                // Arrays are compared by reference only, so equal contents in a new array still
                // count as a change.
                if (Equals(_answerChoiceArray, value))
                {
                    return;
                }
                _answerChoiceArray = value;
                OnPropertyChanged(nameof(AnswerChoiceArray));
            }
        }

        public ObservableCollection<MultipleChoiceAnswer> AnswerOptions
        {
            get => _answerOptions;
            set
            {
                if (Equals(_answerOptions, value))
                {
                    return;
                }
                _answerOptions = value;
                OnPropertyChanged(nameof(AnswerOptions));
            }
        }

        /// <summary>
        /// Toggles the tapped option when the scan reaches its id. Each checked option's id is
        /// recorded at that option's own position in a new array, and unchecked positions stay
        /// null. For example, options 1, 2 and 3 with 1 and 3 checked give ["1", null, "3"]. The
        /// new array is always a different reference, so assigning it always raises the change
        /// notice.
        /// </summary>
        void HandleAnswerItemTapped(MultipleChoiceAnswer answer)
        {
            var answerId = answer.AnswerId;
            string[] _answerChoiceArray = new string[this.AnswerOptions.Count];
            var index = 0;

            foreach (var a in AnswerOptions)
            {
                if (answerId == a.AnswerId)
                {
                    answer.IsChecked = !answer.IsChecked; 
                    Refresh();
                }

                if (a.IsChecked)
                {
                    _answerChoiceArray[index] = a.AnswerId;
                }
                index++;
            };
            AnswerChoiceArray = _answerChoiceArray;

        }

        #region Properties

        bool _value;
        bool _isViewMode;

        public bool Value
        {
            get => _value;
            set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public bool IsDisabled => !IsEnabled;

        public bool IsViewMode
        {
            get => _isViewMode;
            set
            {
                if (_isViewMode == value)
                {
                    return;
                }

                _isViewMode = value;
                OnPropertyChanged(nameof(IsViewMode));
            }
        }

        public override bool IsAnswered => !string.IsNullOrEmpty(_surveyQAItem.AnswerChoice);
        #endregion

        /// <summary>
        /// Empty, so the Refresh calls in the constructor and in the tap handler change nothing.
        /// </summary>
        public override void Refresh()
        {
            
        }

        protected override string GetFocusFieldName()
        {
            return "";
        }

        /// <summary>
        /// Only non-empty entries are written. For example, SurveyResponseID 7 and the array ["1",
        /// null, "3"] give AnswerValues "7,1;7,3;" and AnswerChoice "1,3,". Without an id, each
        /// pair starts with 0. Entries are written exactly as stored, so an untouched saved entry
        /// such as " 5" keeps its space.
        /// </summary>
        public override void ApplyChanges()
        {
            string _answerValues = string.Empty;
            string _answerChoice = string.Empty;

            List<String> _answers = new List<string>(AnswerChoiceArray);

            foreach (var answer in _answers.Where((string a) => !string.IsNullOrEmpty(a)))
            {
                if (_surveyQAItem.SurveyResponseID.HasValue)
                {
                    _answerValues = $"{_answerValues}{_surveyQAItem.SurveyResponseID},{answer};";
                }
                else
                {
                    _answerValues = _answerValues + "0," + answer + ";";
                }

                _answerChoice += answer + ",";
            }

            _surveyQAItem.AnswerChoice = _answerChoice;
            _surveyQAItem.AnswerValues = _answerValues;
        }

    }
}
