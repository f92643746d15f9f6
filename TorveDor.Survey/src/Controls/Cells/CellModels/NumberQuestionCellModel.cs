/*
 * Backs a numeric survey answer cell whose value lives in a nullable int, edited either through
 * typed text or through plus and minus commands. Each path updates the int and then rebuilds the
 * display text. Valid typed text also pushes the number into the base AnswerNumber property.
 * Nothing reaches the stored question item until ApplyChanges copies the int into it.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using TorveDor.Survey.Controls.Cells.CellViews;
using TorveDor.Survey.Models;
using CyveTix.App.Helpers;
using TorveDor.Survey.Repositories;

namespace TorveDor.Survey.Controls.Cells.CellModels
{
	public class NumberQuestionCellModel : BaseSurveyCellModel<NumberQuestionCell>
    {
		private int? _answer;
        private string _oldTextValue;

        public ICommand MinusCommand => new Command(HandleMinusCommand);

        private void HandleMinusCommand()
        {
            // Null and zero both fail this check, so minus never goes below 0 and does nothing on
            // an empty answer; 3 becomes 2.
            if (_answer >= 1)
            {
                _answer = (_answer - 1);
                SetDisplayValues();
            }
        }

        public ICommand PlusCommand => new Command(HandlePlusCommand);

        private void HandlePlusCommand()
        {
            // An empty answer counts from zero, so the first plus gives 1.
            _answer = (_answer ?? 0) + 1;
            SetDisplayValues();
        }

        public NumberQuestionCellModel( 
				SurveyQuestion question,
				ISurveyRepository surveyRepository,
				INavigationService navigationService,
				int? answer)
			: base(question, surveyRepository, navigationService)
		{                                               
			_answer = question.AnswerNumber;

			Caption = "";
			IsEnabled = true;

			SetDisplayValues();
		}

		protected override string GetFocusFieldName()
		{
			return nameof(_surveyQAItem.AnswerNumber);
		}

		string _text;
		public string Text
		{
			get { return _text; }
			set
			{
				if (string.Equals(_text, value, StringComparison.Ordinal))
					return;

				// Text that is not a whole number, including an empty string, is dropped and
				// leaves the text and both answer fields as they were.
				if (int.TryParse(value, out var num) && !value.Equals(_text))
				{
					_text = value;
					OnPropertyChanged();
					AnswerNumber = num;
					_answer = num;
				}
		    }
		}

		private void SetDisplayValues()
		{
			if (_answer != null)
				Text = _answer.ToString();
			else
				Text = string.Empty;
		}

		public override void Refresh()
		{
			SetDisplayValues();
		}

		public override bool IsAnswered => _surveyQAItem.AnswerNumber.HasValue;

		public override void ApplyChanges()
		{
            _surveyQAItem.AnswerNumber = _answer;
			// The same value is also stored as a float amount, so 5 becomes 5.0f and null stays
			// null.
			_surveyQAItem.AnswerAmount = (float?)_answer;
		}
	}
}
