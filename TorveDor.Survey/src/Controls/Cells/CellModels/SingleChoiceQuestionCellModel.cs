/*
 * Backs a single-choice question cell whose options come from an XML string on the answer. The
 * constructor builds one tappable SingleChoiceAnswer for each active XML child and checks the one
 * whose value matches the saved choice. A tap clears every option, checks the tapped one and
 * records its id in AnswerChoice. ApplyChanges then copies that choice into the stored item along
 * with a response-id,choice pair.
 */
using System;
using Xamarin.Forms;
using TorveDor.Survey.Controls.Cells.CellViews;
using TorveDor.Survey.Models;
using System.Collections.ObjectModel;
using CyveTix.App.Helpers;
using TorveDor.Survey.Repositories;
using Xamarin.Forms.Internals;
using System.Xml;

namespace TorveDor.Survey.Controls.Cells.CellModels
{
	public class SingleChoiceQuestionCellModel : BaseSurveyCellModel<SingleChoiceQuestionCell>
    {
        bool _Answer;
        string _AnswerChoice;
        public event EventHandler<Action<SingleChoiceAnswer>> AnswerTapped;

        public SingleChoiceQuestionCellModel(SurveyQuestion question,
                ISurveyRepository surveyRepository,
                INavigationService navigationService,
                SurveyQuestion answer)
            : base(question, surveyRepository, navigationService)
        {
            _AnswerChoice = answer.AnswerChoice;
            // Defaulting to "0" keeps the int.Parse below from failing on a missing choice; a
            // choice that is not an integer still throws.
            if (string.IsNullOrEmpty(_AnswerChoice))
                _AnswerChoice = "0";

            IsEnabled = true;

            AnswerOptions = new ObservableCollection<SingleChoiceAnswer>();

            XmlDocument optionsXML = new XmlDocument();
            // A null resolver keeps the parser from fetching external DTDs or entities.
            optionsXML.XmlResolver = null;
            optionsXML.LoadXml(answer.AnswerOptions);

            foreach (XmlNode opt in optionsXML.DocumentElement.ChildNodes)
            {
                // Attributes are read by position: the fifth is the caption and the first is the
                // value, so attribute order in the XML matters.
                string caption = opt.Attributes[4].Value;
                string value = opt.Attributes[0].Value;

                var isActive = true;
                // A sixth attribute, when present, is an active flag; only "1" keeps the option,
                // so inactive options never enter the list.
                if (opt.Attributes.Count >= 6)
                    isActive = opt.Attributes[5].Value == "1";

                // Values compare as integers, so a saved choice "07" checks an option with value
                // "7".
                var isChecked = (int.Parse(_AnswerChoice) - int.Parse(value) == 0);
                if (isActive)
                {
                    AnswerOptions.Add(new SingleChoiceAnswer(HandleAnswerItemTapped) { Caption = caption, AnswerId = value, IsChecked = isChecked });
                }
            }
            // This uses the raw saved choice, not the "0" default, so an empty saved choice stays
            // empty here.
            AnswerChoice = answer.AnswerChoice;
            Refresh();
        }

        ObservableCollection<SingleChoiceAnswer> _AnswerOptions;
		public ObservableCollection<SingleChoiceAnswer> AnswerOptions
		{
			get => _AnswerOptions;
			set
			{
				if (Equals(_AnswerOptions, value))
					return;

				_AnswerOptions = value;
				OnPropertyChanged();
			}
		}

		void HandleAnswerItemTapped(SingleChoiceAnswer answer)
		{
            // Clearing first leaves exactly one option checked after the tap.
            AnswerOptions.ForEach(v => v.IsChecked = false);
            _AnswerChoice = answer.AnswerId;
			
            foreach (var item in AnswerOptions)
            {
                if (_AnswerChoice == item.AnswerId)
                {
                    answer.IsChecked = true;
                    AnswerChoice = item.AnswerId;
                    _Answer = true;
                    Refresh();
                }
            }
        }

		bool _value;
		public bool Value
		{
			get => _value;
			set
			{
				if (_value == value)
					return;

				_value = value;
				OnPropertyChanged(nameof(YesVisible));
				OnPropertyChanged(nameof(NoVisible));
				OnPropertyChanged();
			}
		}

		public bool YesVisible => Value;

		public bool NoVisible => !Value;

		public bool IsDisabled => !IsEnabled;

		bool _isViewMode;
		public bool IsViewMode
		{
			get => _isViewMode;
			set
			{
				if (_isViewMode == value)
					return;

				_isViewMode = value;
				OnPropertyChanged();
			}
		}

        bool _isChecked = false;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged();

                if (_isChecked == true)
                {
                    AnswerChoice = _AnswerChoice;
                }
                else
                {
                    AnswerChoice = _AnswerChoice;
                }
            }
        }

        /// <summary>
        /// This reads the stored item's choice, not the local _AnswerChoice field.
        /// </summary>
        public override bool IsAnswered => !string.IsNullOrEmpty(_surveyQAItem.AnswerChoice);

		public override void Refresh()
		{
		}

		public override void ApplyChanges()
		{
			_surveyQAItem.AnswerChoice = AnswerChoice;

			// AnswerValues takes the form "responseId,choice;". For example, response 12 with
			// choice 3 gives "12,3;", and a missing response id gives "0,3;".
			if (_surveyQAItem.SurveyResponseID != null)
				_surveyQAItem.AnswerValues = String.Format("{0},{1};", _surveyQAItem.SurveyResponseID, AnswerChoice);
			else
				_surveyQAItem.AnswerValues = String.Format("{0},{1};", 0, AnswerChoice);

			_surveyQAItem.AnswerText = string.Empty;
		}
	}
}
