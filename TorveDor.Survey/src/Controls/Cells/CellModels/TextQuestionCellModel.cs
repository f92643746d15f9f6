/*
 * Backs a free-text question cell that holds its answer in one string field. Setting Text or
 * calling Refresh mirrors that string into the base AnswerText property, and ApplyChanges copies
 * it onto the stored question item.
 */
using System;
using Xamarin.Forms;
using TorveDor.Survey.Controls.Cells.CellViews;
using TorveDor.Survey.Models;
using CyveTix.App.Helpers;
using TorveDor.Survey.Repositories;

namespace TorveDor.Survey.Controls.Cells.CellModels
{
	public class TextQuestionCellModel : BaseSurveyCellModel<TextQuestionCell>
    {
        string _Answer;
        public TextQuestionCellModel(
				SurveyQuestion question,
				ISurveyRepository surveyRepository,
				INavigationService navigationService,
				string answer)
			: base(question, surveyRepository, navigationService)
		{                                               
			_Answer = question.AnswerText;
			Refresh();
		}

		public string Text
		{
			get => _Answer;
			set
			{
				// The ordinal compare skips change events when the same text is set again,
				// including null over null.
				if (string.Equals(_Answer, value, StringComparison.Ordinal))
					return;

				_Answer = value;
				OnPropertyChanged();
				AnswerText = value;
			}
		}

		public override bool IsAnswered => !string.IsNullOrEmpty(_surveyQAItem.AnswerText);

		public override void OnCellAppearing()
		{
			base.OnCellAppearing();
		}

		protected override string GetFocusFieldName()
		{
			return nameof(_surveyQAItem.AnswerText);
		}

		public override void Refresh()
		{
			AnswerText = _Answer;
		}

		public override void ApplyChanges()
		{
			_surveyQAItem.AnswerText = _Answer;
		}
	}
}
