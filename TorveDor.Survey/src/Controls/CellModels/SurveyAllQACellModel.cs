/*
 * Builds a read-only summary row for one survey question: a numbered title, the answer shown as
 * text, mandatory flags and a colour that marks missing required input. The values are worked out
 * once in the constructor from the question; the setters only notify bindings, and nothing in the
 * class recomputes completeness or colour when another property changes.
 */
using System.IO;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Survey.Controls.CellViews;
using TorveDor.Survey.Models;
using Xamarin.Forms;

namespace TorveDor.Survey.Controls.CellModels
{
    public class SurveyAllQACellModel : BaseCellModel<SurveyAllQACell>
    {
        /// <summary>
        /// Exposed read-only exactly as passed to the constructor.
        /// </summary>
        public SurveyQuestion SurveyAllQAItem { get; }
        private bool _isMandatory;
        private string _analyticsRoleDescription;
        private string _questionDescription;
        private string _questionAnswer;
        private long _groupNumber;
        private string _additionalRemark;
        private bool _hasAdditionalRemark;
        private bool _mandatoryRemark;
        private bool _hasAttachment;
        private bool _mandatoryAttachment;
        private Color _questionColor;
        private bool _answerComplete;

        public SurveyAllQACellModel(SurveyQuestion surveyAllQAItem)
        {
            SurveyAllQAItem = surveyAllQAItem;
            // The title is prefixed with the group and question numbers, e.g. group 3, question 2
            // gives '3.2 ' before the description.
            QuestionDescription = $"{SurveyAllQAItem.SurveyGroupNr}.{SurveyAllQAItem.SurveyGroupQuestionNr} {surveyAllQAItem.QuestionDescription}";
            // Mandatory if any one of the answer, the attachment or the remark is required.
            IsMandatory = surveyAllQAItem.AnswerMandatory || surveyAllQAItem.AnswerMandatoryAttachment || surveyAllQAItem.AnswerMandatoryRemark;
            MandatoryAttachment = surveyAllQAItem.AnswerMandatoryAttachment;
            MandatoryRemark = surveyAllQAItem.AnswerMandatoryRemark;
            // A remark of only whitespace counts as none.
            HasAdditionalRemark = !string.IsNullOrWhiteSpace(SurveyAllQAItem.AnswerAdditionalRemark);
            AdditionalRemark = SurveyAllQAItem.AnswerAdditionalRemark;
            // Judged on the string form of the attachment ID, so any ID whose text is not empty or
            // whitespace counts as an attachment.
            HasAttachment = !string.IsNullOrWhiteSpace(SurveyAllQAItem.AnswerAttachmentsID.ToString());
            // Complete unless a required remark or a required attachment is missing; whether the
            // answer itself is given is judged through IsAnswered in the colour below.
            AnswerComplete = true;

            if ((MandatoryRemark && !HasAdditionalRemark) || (MandatoryAttachment && !HasAttachment))
            {
                AnswerComplete = false;
            }
            
            // Each answer type picks its own source field; any type not listed leaves
            // QuestionAnswer unset.
            switch (surveyAllQAItem.AnswerType) {
                case AnswerType.Text:
                    QuestionAnswer = surveyAllQAItem.AnswerText ?? string.Empty;
                    break;
                case AnswerType.Item:
                    QuestionAnswer = surveyAllQAItem.AnswerTextDescription ?? string.Empty;
                    break;
                case AnswerType.Number:
                    // A missing number shows '0' and a missing amount '0.00'; present values use
                    // the default current-culture ToString, so an amount of 12.5 shows without a
                    // trailing zero.
                    QuestionAnswer = surveyAllQAItem.AnswerNumber.HasValue ? surveyAllQAItem.AnswerNumber.Value.ToString() : "0";
                    break;
                case AnswerType.Amount:
                    QuestionAnswer = surveyAllQAItem.AnswerAmount.HasValue ? surveyAllQAItem.AnswerAmount.Value.ToString() : "0.00";
                    break;
                case AnswerType.CheckBox:
                    // Unlike the other description cases, a null description is passed through as
                    // null.
                    QuestionAnswer = surveyAllQAItem.AnswerTextDescription;
                    break;
                case AnswerType.SingleChoice:
                    QuestionAnswer = surveyAllQAItem.AnswerTextDescription ?? string.Empty;
                    break;
                case AnswerType.MultipleChoice:
                    QuestionAnswer = surveyAllQAItem.AnswerTextDescription ?? string.Empty;
                    break;
                default:
                    break;
            }

            // The same group number that prefixes the title.
            GroupNumber = surveyAllQAItem.SurveyGroupNr;

            // Red when a mandatory question is unanswered or a required remark or attachment is
            // missing, otherwise the accent colour; both colours are looked up in the application
            // resources by key.
            QuestionColor = (!surveyAllQAItem.IsAnswered && IsMandatory) || (!AnswerComplete) 
                ? (Color) Application.Current.Resources["RedMedium"] 
                : (Color) Application.Current.Resources["AccentColor"];
        }

        /// <summary>
        /// A stream is fetched from SvgIconLoader on every read.
        /// </summary>
        public Stream MandatoryIcon => SvgIconLoader.GetStream(CoreIcons.CircleAsterisk);

        /// <summary>
        /// This and each property below raise PropertyChanged only when the value really changes,
        /// with strings compared ordinally.
        /// </summary>
        public bool IsMandatory
        {
            get { return _isMandatory; }
            set
            {
                if (_isMandatory == value)
                {
                    return;
                }
                _isMandatory = value;
                RaisePropertyChanged();
            }
        }

        public string AnalyticsRoleDescription
        {
            get { return _analyticsRoleDescription; }
            set
            {
                if (string.Equals(_analyticsRoleDescription, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _analyticsRoleDescription = value;
                RaisePropertyChanged();
            }
        }

        public string QuestionDescription
        {
            get { return _questionDescription; }
            set
            {
                if (string.Equals(_questionDescription, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _questionDescription = value;
                RaisePropertyChanged();
            }
        }

        public string QuestionAnswer
        {
            get { return _questionAnswer; }
            set
            {
                if (string.Equals(_questionAnswer, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _questionAnswer = value;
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

        public string AdditionalRemark
        {
            get
            {
                return _additionalRemark;
            }
            set
            {
                if (string.Equals(_additionalRemark, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _additionalRemark = value;
                RaisePropertyChanged();
            }
        }

        public bool HasAdditionalRemark
        {
            get
            {
                return _hasAdditionalRemark;
            }
            set
            {
                if (_hasAdditionalRemark == value)
                {
                    return;
                }
                _hasAdditionalRemark = value;
                RaisePropertyChanged();
            }
        }

        public bool MandatoryRemark
        {
            get
            {
                return _mandatoryRemark;
            }
            set
            {
                if (_mandatoryRemark == value)
                {
                    return;
                }
                _mandatoryRemark = value;
                RaisePropertyChanged();
            }
        }

        public bool HasAttachment
        {
            get
            {
                return _hasAttachment;
            }
            set
            {
                if (_hasAttachment == value)
                {
                    return;
                }
                _hasAttachment = value;
                RaisePropertyChanged();
            }
        }

        public bool MandatoryAttachment
        {
            get
            {
                return _mandatoryAttachment;
            }
            set
            {
                if (_mandatoryAttachment == value)
                {
                    return;
                }
                _mandatoryAttachment = value;
                RaisePropertyChanged();
            }
        }

        public Color QuestionColor {
            get {
                return _questionColor;
            }
            set {
                if (_questionColor == value)
                {
                    return;
                }
                _questionColor = value;
                RaisePropertyChanged();
            }
        }
        
        public bool AnswerComplete {
            get {
                return _answerComplete;
            }
            set {
                if (_answerComplete == value)
                {
                    return;
                }
                _answerComplete = value;
                RaisePropertyChanged();
            }
        }
    }
}
