/*
 * Builds the model for a single-choice survey question whose options come from an XML string on
 * the answer record. The constructor keeps a numeric saved choice and turns each XML child into a
 * CheckAnswer that carries SetChecked as its tap callback. The option whose id matches the saved
 * choice starts checked. A tap goes through SetChecked, which leaves only the tapped option
 * checked and updates AnswerChoice and the Yes/No state through Refresh. ApplyChanges later copies
 * AnswerChoice into the stored question item together with an AnswerValues string.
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
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Collections.ObjectModel;
using System.Xml;
using System.IO;

#endregion

namespace TorveDor.Survey.Controls.Cells.CellModels
{
    public class CheckQuestionCellModel : BaseSurveyCellModel<CheckQuestionCell>
    {
		#region Fields
		/// <summary>
		/// Becomes true on the first tap in SetChecked and is never reset in this class. Refresh
		/// mirrors it into Value and IsChecked.
		/// </summary>
		private bool _Answer;
        /// <summary>
        /// Working copy of the chosen option id. It is "0" when the saved choice is not numeric, so
        /// the int.Parse comparison in the constructor always gets a number.
        /// </summary>
        private string _AnswerChoice;
		ObservableCollection<CheckAnswer> _answerOptions;
		bool _checkboxesVisible;
		#endregion

		public CheckQuestionCellModel(SurveyQuestion question, ISurveyRepository surveyRepository, INavigationService navigationService, SurveyQuestion answer)
			: base(question, surveyRepository, navigationService)
        {
            int v_ans;
            // Only a value that parses as an int is kept. Null, empty or text such as "abc" leave
            // _AnswerChoice null until the fallback below.
            if (int.TryParse(answer.AnswerChoice, out v_ans))
            {
                _AnswerChoice = answer.AnswerChoice;
            }

            if (_AnswerChoice == null)
            {
                _AnswerChoice = "0";
            }

            IsEnabled = true;

            Refresh();

            AnswerOptions = new ObservableCollection<CheckAnswer>();
			XmlDocument xmlDoc = new XmlDocument();
			// Attributes are read by position: index 0 is the option id, index 4 is the caption,
			// and an optional index 5 is "1" when the option is visible. Ids must be integers,
			// because int.Parse below throws otherwise.
			xmlDoc.LoadXml(answer.AnswerOptions);
			foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
			{
				string text = node.Attributes[4].Value;
				string id = node.Attributes[0].Value;

				var isVisible = true;

				if (node.Attributes.Count >= 6)
				{
					isVisible = node.Attributes[5].Value == "1";
				}

				// The comparison is numeric, so saved choice "3" matches id "03" as well as "3". A
				// hidden option is still listed when it is the saved answer.
				var equals = int.Parse(_AnswerChoice) - int.Parse(id) == 0;
				if (isVisible || equals)
				{

					AnswerOptions.Add(new CheckAnswer(SetChecked)
					{
                        Caption = text,
                        AnswerId = id,
                        IsChecked = equals
                    });
				}
			}
            // The "0" fallback never reaches AnswerChoice. A non-numeric saved choice becomes an
            // empty string.
            AnswerChoice = int.TryParse(answer.AnswerChoice, out v_ans) ? _AnswerChoice : string.Empty;
            CheckboxesVisible = true;

            Refresh();
		}
        public Stream YesIcon => SvgIconLoader.GetStream(CoreIcons.OK);
        public Stream NoIcon => SvgIconLoader.GetStream(CoreIcons.Cancel);

        public ObservableCollection<CheckAnswer> AnswerOptions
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

        public bool CheckboxesVisible
        {
			get => _checkboxesVisible;
			private set
			{
				if (_checkboxesVisible == value)
				{
					return;
				}
				_checkboxesVisible = value;
				OnPropertyChanged(nameof(CheckboxesVisible));
			}
		}


		/// <summary>
		/// Runs for whichever option was tapped. After every option is unchecked, the scan matches
		/// the tapped option's own id because that option is in AnswerOptions. The tapped option
		/// therefore ends up as the only checked one, AnswerChoice takes its id, and Refresh turns
		/// Value and IsChecked on.
		/// </summary>
		void SetChecked(CheckAnswer checkAnswer)
        {
			AnswerOptions.ForEach(v =>
			{
				v.IsChecked = false;
			});

			_AnswerChoice = checkAnswer.AnswerId;

			foreach(CheckAnswer checkAnswerItem in AnswerOptions)
			{
				if(_AnswerChoice == checkAnswerItem.AnswerId)
				{
					checkAnswer.IsChecked = true;
                    checkAnswer.AnswerId = checkAnswerItem.AnswerId;
					AnswerChoice = checkAnswerItem.AnswerId;
					_Answer = true;
					Refresh();
				}
			}

			
        }

        #region Properties

        bool _isViewMode;
        bool _value;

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
                // YesVisible and NoVisible are computed from Value, so their change notices go out
                // together with Value's.
                OnPropertyChanged(nameof(YesVisible));
                OnPropertyChanged(nameof(NoVisible));
                OnPropertyChanged(nameof(Value));
            }
        }

        public bool YesVisible => Value;
        public bool NoVisible => !Value;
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
        #endregion

        #region SetChecked
        bool _isChecked = false;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                {
                    return;
                }
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
                // Either way the latest _AnswerChoice is copied into AnswerChoice.
                if (_isChecked) 
                { 
                    AnswerChoice = _AnswerChoice;
                } 
                else 
                {
                    AnswerChoice = _AnswerChoice;
                }
            }
        }
        #endregion

        public override void Refresh()
        {
            // Value and IsChecked both stay false until the first tap sets _Answer.
            Value = _Answer;

            IsChecked = _Answer;
        }

        /// <summary>
        /// Reads the stored question item, which ApplyChanges writes, and not the live
        /// AnswerChoice.
        /// </summary>
        public override bool IsAnswered => !string.IsNullOrEmpty(_surveyQAItem.AnswerChoice);

        /// <summary>
        /// An unset choice is stored as an empty string. For example, SurveyResponseID 12 with
        /// choice "3" gives AnswerValues "12,3;". Without an id the same choice gives "0,3;".
        /// </summary>
        public override void ApplyChanges()
        {
            if (string.IsNullOrEmpty(AnswerChoice))
            {
                AnswerChoice = string.Empty;
            }

			if (_surveyQAItem.SurveyResponseID.HasValue)
			{
				_surveyQAItem.AnswerValues = $"{_surveyQAItem.SurveyResponseID},{AnswerChoice};";
			}
			else
			{
				_surveyQAItem.AnswerValues = $"{0},{AnswerChoice};";
			}
			_surveyQAItem.AnswerChoice = AnswerChoice;
        }

    }
}
