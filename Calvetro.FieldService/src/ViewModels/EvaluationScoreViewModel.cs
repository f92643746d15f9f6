using System;
using System.IO;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using Calvetro.FieldService.Constants;
using Xamarin.Forms;

namespace Calvetro.FieldService.ViewModels
{
    /// <summary>
    /// The evaluation score view model class for handling the EvaluationScore cell model values
    /// </summary>
    public class EvaluationScoreViewModel : BasePopupViewModel, IEvaluationScoreViewModel
    {
        #region Private Variable

        /// <summary>
        /// Score value holding int variable
        /// </summary>
        private int _score;
        /// <summary>
        /// Instruction text holding variable
        /// </summary>
        private string _instructionText;
        /// <summary>
        /// Please note text holding variable
        /// </summary>
        private string _pleaseNoteText;
        /// <summary>
        /// Title text holding variable
        /// </summary>
        private string _titleText;
        /// <summary>
        /// Spinner visibility holding variable
        /// </summary>
        private bool _showSpinner;

        /// <summary>
        /// Stars visibility holding variable
        /// </summary>
        private bool _isStarsVisible;
        /// <summary>
        /// Smiley visibility holding variable
        /// </summary>
        private bool _isSmileyVisible;
        /// <summary>
        /// One Star selected color holding variable
        /// </summary>
        private Color _selectedOneStarColor;
        /// <summary>
        /// Two Star selected color holding variable
        /// </summary>
        private Color _selectedTwoStarColor;
        /// <summary>
        /// Three Star selected color holding variable
        /// </summary>
        private Color _selectedThreeStarColor;
        /// <summary>
        /// Four Star selected color holding variable
        /// </summary>
        private Color _selectedFourStarColor;
        /// <summary>
        /// Smiley sad selected color holding variable
        /// </summary>
        private Color _selectedSmileySadColor;
        /// <summary>
        /// Smiley neutral selected color holding variable
        /// </summary>
        private Color _selectedSmileyNeutralColor;
        /// <summary>
        /// Smiley happy selected color holding variable
        /// </summary>
        private Color _selectedSmileyHappyColor;
        /// <summary>
        /// Smiley sad background color holding variable
        /// </summary>
        private Color _backgroundSmileySadColor;
        /// <summary>
        /// Smiley neutral background color holding variable
        /// </summary>
        private Color _backgroundSmileyNeutralColor;
        /// <summary>
        /// Smiley happy background color holding variable
        /// </summary>
        private Color _backgroundSmileyHappyColor;
        /// <summary>
        /// /// Holding the smile sad command variable
        /// </summary>
        private ICommand _smileySadCommand;
        /// <summary>
        /// /// Holding the smile neutral command variable
        /// </summary>
        private ICommand _smileyNeutralCommand;
        /// <summary>
        /// /// Holding the smile happy command variable
        /// </summary>
        private ICommand _smileyHappyCommand;
        /// <summary>
        /// /// Holding the no answer command variable
        /// </summary>
        private ICommand _noAnswerCommand;
        /// <summary>
        /// /// Holding the continue command variable
        /// </summary>
        private ICommand _continueCommand;
        /// <summary>
        /// /// Holding the one star command variable
        /// </summary>
        private ICommand _oneStarCommand;
        /// <summary>
        /// /// Holding the two star command variable
        /// </summary>
        private ICommand _twoStarCommand;
        /// <summary>
        /// /// Holding the three star command variable
        /// </summary>
        private ICommand _threeStarCommand;
        /// <summary>
        /// /// Holding the four star command variable
        /// </summary>
        private ICommand _fourStarCommand;
        #endregion

        #region Public Events
        /// <summary>
        /// Event for Submit the rating to task list
        /// </summary>
        public event EventHandler SubmitRating;
        #endregion

        #region Initialization
        /// <summary>
        /// Initializes a new instance of the <see cref="EvaluationScoreViewModel" /> class
        /// </summary>
        public EvaluationScoreViewModel()
        {
            // The popup is drawn without a title bar; the question is shown through the title text
            // instead.
            IsTitlebarVisible = false;
            // Init commands
            SmileySadCommand = new Command(SmileySad);
            SmileyNeutralCommand = new Command(SmileyNeutral);
            SmileyHappyCommand = new Command(SmileyHappy);

            OneStarCommand = new Command(OneStar);
            TwoStarCommand = new Command(TwoStar);
            ThreeStarCommand = new Command(ThreeStar);
            FourStarCommand = new Command(FourStar);

            NoAnswerCommand = new Command(NoAnswer);
            ContinueCommand = new Command(Continue);

            // Init view
            DrawSmiley(0);
            // The view starts with a score of 0: no smiley is highlighted and all stars are
            // greyed. The second call is the one whose score remains.
            DrawStars(0);

            TitleText = Translator.Translate("43925", "Are you satisfied with the service?");
            // The instruction text starts empty so that a binding to it shows nothing, rather than
            // showing null.
            InstructionText = string.Empty;
            PleaseNoteText = Translator.Translate("43926", "Note: your rating will not be visible to the service engineer");
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets a value for instruction text
        /// </summary>
        public string InstructionText { get => _instructionText; set { if (string.Equals(_instructionText, value, StringComparison.Ordinal)) return; _instructionText = value; OnPropertyChanged(nameof(InstructionText)); } }
        /// <summary>
        /// Gets or sets a value for please note text
        /// </summary>
        public string PleaseNoteText { get => _pleaseNoteText; set { if (string.Equals(_pleaseNoteText, value, StringComparison.Ordinal)) return; _pleaseNoteText = value; OnPropertyChanged(nameof(PleaseNoteText)); } }
        /// <summary>
        /// Gets or sets a value for title text
        /// </summary>
        public string TitleText { get => _titleText; set { if (string.Equals(_titleText, value, StringComparison.Ordinal)) return; _titleText = value; OnPropertyChanged(nameof(TitleText)); } }
        /// <summary>
        /// Gets or sets a value for spinner visibility
        /// </summary>
        public bool ShowSpinner { get => _showSpinner; set { if (_showSpinner == value) return; _showSpinner = value; OnPropertyChanged(nameof(ShowSpinner)); } }
        /// <summary>
        /// Gets or sets a value for stars visibility
        /// </summary>
        public bool IsStarsVisible { get => _isStarsVisible; set { if (_isStarsVisible == value) return; _isStarsVisible = value; OnPropertyChanged(nameof(IsStarsVisible)); } }
        /// <summary>
        /// Gets or sets a value for smiley visibility
        /// </summary>
        public bool IsSmileyVisible { get => _isSmileyVisible; set { if (_isSmileyVisible == value) return; _isSmileyVisible = value; OnPropertyChanged(nameof(IsSmileyVisible)); } }
        /// <summary>
        /// Gets or sets a value for one star selected color
        /// </summary>
        public Color OneStarSelectedColor { get => _selectedOneStarColor; set { if (_selectedOneStarColor == value) return; _selectedOneStarColor = value; OnPropertyChanged(nameof(OneStarSelectedColor)); } }
        /// <summary>
        /// Gets or sets a value for two star selected color
        /// </summary>
        public Color TwoStarSelectedColor { get => _selectedTwoStarColor; set { if (_selectedTwoStarColor == value) return; _selectedTwoStarColor = value; OnPropertyChanged(nameof(TwoStarSelectedColor)); } }
        /// <summary>
        /// Gets or sets a value for three star selected color
        /// </summary>
        public Color ThreeStarSelectedColor { get => _selectedThreeStarColor; set { if (_selectedThreeStarColor == value) return; _selectedThreeStarColor = value; OnPropertyChanged(nameof(ThreeStarSelectedColor)); } }
        /// <summary>
        /// Gets or sets a value for four star selected color
        /// </summary>
        public Color FourStarSelectedColor { get => _selectedFourStarColor; set { if (_selectedFourStarColor == value) return; _selectedFourStarColor = value; OnPropertyChanged(nameof(FourStarSelectedColor)); } }
        /// <summary>
        /// Gets or sets a value for smiley sad selected color
        /// </summary>
        public Color SmileySadSelectedColor { get => _selectedSmileySadColor; set { if (_selectedSmileySadColor == value) return; _selectedSmileySadColor = value; OnPropertyChanged(nameof(SmileySadSelectedColor)); } }
        /// <summary>
        /// Gets or sets a value for smiley neutral selected color
        /// </summary>
        public Color SmileyNeutralSelectedColor { get => _selectedSmileyNeutralColor; set { if (_selectedSmileyNeutralColor == value) return; _selectedSmileyNeutralColor = value; OnPropertyChanged(nameof(SmileyNeutralSelectedColor)); } }
        /// <summary>
        /// Gets or sets a value for smiley happy selected color
        /// </summary>
        public Color SmileyHappySelectedColor { get => _selectedSmileyHappyColor; set { if (_selectedSmileyHappyColor == value) return; _selectedSmileyHappyColor = value; OnPropertyChanged(nameof(SmileyHappySelectedColor)); } }
        /// <summary>
        /// Gets or sets a value for smiley sad background color
        /// </summary>
        public Color SmileySadBackgroundColor { get => _backgroundSmileySadColor; set { if (_backgroundSmileySadColor == value) return; _backgroundSmileySadColor = value; OnPropertyChanged(nameof(SmileySadBackgroundColor)); } }
        /// <summary>
        /// Gets or sets a value for smiley neutral background color
        /// </summary>
        public Color SmileyNeutralBackgroundColor { get => _backgroundSmileyNeutralColor; set { if (_backgroundSmileyNeutralColor == value) return; _backgroundSmileyNeutralColor = value; OnPropertyChanged(nameof(SmileyNeutralBackgroundColor)); } }
        /// <summary>
        /// Gets or sets a value for smiley happy background color
        /// </summary>
        public Color SmileyHappyBackgroundColor { get => _backgroundSmileyHappyColor; set { if (_backgroundSmileyHappyColor == value) return; _backgroundSmileyHappyColor = value; OnPropertyChanged(nameof(SmileyHappyBackgroundColor)); } }

        /// <summary>
        /// /// Gets the sad icon stream for binding
        /// </summary>
        public Stream SadIcon => SvgIconLoader.GetStream(GetType(), FieldServiceIcons.RatingSad);
        /// <summary>
        /// /// Gets the mellow icon stream for binding
        /// </summary>
        public Stream MellowIcon => SvgIconLoader.GetStream(GetType(), FieldServiceIcons.RatingMellow);
        /// <summary>
        /// /// Gets the happy icon stream for binding
        /// </summary>
        public Stream HappyIcon => SvgIconLoader.GetStream(GetType(), FieldServiceIcons.RatingHappy);
        /// <summary>
        /// /// Gets the star icon stream for binding
        /// </summary>
        public Stream StarIcon => SvgIconLoader.GetStream(CoreIcons.Star);
        /// <summary>
        /// /// Gets the no thanks text stream for binding
        /// </summary>
        public string NoThanksText => Translator.Translate("44062", "No, thanks");

            /// <summary>
            /// Gets or sets a value for smile sad command
            /// </summary>
        public ICommand SmileySadCommand { get => _smileySadCommand; set { if (Equals(_smileySadCommand, value)) return; _smileySadCommand = value; OnPropertyChanged(nameof(SmileySadCommand)); } }
        /// <summary>
        /// Gets or sets a value for smile neutral command
        /// </summary>
        public ICommand SmileyNeutralCommand { get => _smileyNeutralCommand; set { if (Equals(_smileyNeutralCommand, value)) return; _smileyNeutralCommand = value; OnPropertyChanged(nameof(SmileyNeutralCommand)); } }
        /// <summary>
        /// Gets or sets a value for smile happy command
        /// </summary>
        public ICommand SmileyHappyCommand { get => _smileyHappyCommand; set { if (Equals(_smileyHappyCommand, value)) return; _smileyHappyCommand = value; OnPropertyChanged(nameof(SmileyHappyCommand)); } }

        /// <summary>
        /// Gets or sets a value for no answer command
        /// </summary>
        public ICommand NoAnswerCommand { get => _noAnswerCommand; set { if (Equals(_noAnswerCommand, value)) return; _noAnswerCommand = value; OnPropertyChanged(nameof(NoAnswerCommand)); } }
        /// <summary>
        /// Gets or sets a value for continue command
        /// </summary>
        public ICommand ContinueCommand { get => _continueCommand; set { if (Equals(_continueCommand, value)) return; _continueCommand = value; OnPropertyChanged(nameof(ContinueCommand)); } }

        /// <summary>
        /// Gets or sets a value for one star command
        /// </summary>
        public ICommand OneStarCommand { get => _oneStarCommand; set { if (Equals(_oneStarCommand, value)) return; _oneStarCommand = value; OnPropertyChanged(nameof(OneStarCommand)); } }
        /// <summary>
        /// Gets or sets a value for two star command
        /// </summary>
        public ICommand TwoStarCommand { get => _twoStarCommand; set { if (Equals(_twoStarCommand, value)) return; _twoStarCommand = value; OnPropertyChanged(nameof(TwoStarCommand)); } }
        /// <summary>
        /// Gets or sets a value for three star command
        /// </summary>
        public ICommand ThreeStarCommand { get => _threeStarCommand; set { if (Equals(_threeStarCommand, value)) return; _threeStarCommand = value; OnPropertyChanged(nameof(ThreeStarCommand)); } }
        /// <summary>
        /// Gets or sets a value for four star command
        /// </summary>
        public ICommand FourStarCommand { get => _fourStarCommand; set { if (Equals(_fourStarCommand, value)) return; _fourStarCommand = value; OnPropertyChanged(nameof(FourStarCommand)); } }

        #endregion

        #region Private Methods
        /// <summary>
        /// View updation for stars
        /// </summary>
        /// <param name="stars">total number of stars selected</param>
        private void DrawStars(int stars)
        {
            // Stars fill cumulatively: a rating of n colours the first n stars with the select
            // colour and leaves the rest in the unused colour, so 3 gives stars one to three
            // orange and star four neutral. Both colours are looked up in the application
            // resources on every call, so a missing key fails here.
            var selectColor = (Color)Application.Current.Resources["OrangeMedium"];
            var notUsedColor = (Color)Application.Current.Resources["NeutralMedium"];

            // The comparisons start at zero, so 0 greys out every star; any value above 4 fills
            // all four, and a negative value fills none.
            OneStarSelectedColor = stars > 0 ? selectColor : notUsedColor;
            TwoStarSelectedColor = stars > 1 ? selectColor : notUsedColor;
            ThreeStarSelectedColor = stars > 2 ? selectColor : notUsedColor;
            FourStarSelectedColor = stars > 3 ? selectColor : notUsedColor;

            // The stars and the smileys write the same score field, so whichever was tapped last
            // decides what is submitted. A star tap does not reset the smiley highlight, and a
            // smiley tap does not reset the stars.
            _score = stars;
        }

        /// <summary>
        /// View updation for smileys
        /// </summary>
        /// <param name="smiley">total number of smileys selected</param>
        private void DrawSmiley(int smiley)
        {
            // Unlike the stars, the smileys are exclusive: only the face whose number matches is
            // inverted. It gets a white foreground on its own colour, and the others keep their
            // colour on a transparent background.
            var red = (Color)Application.Current.Resources["RedMedium"];
            var orange = (Color)Application.Current.Resources["OrangeMedium"];
            var green = (Color)Application.Current.Resources["GreenMedium"];
            var white = (Color)Application.Current.Resources["ButtonForeground"];

            // Smiley values are 1 for sad, 2 for neutral and 3 for happy. 0, or any other value,
            // leaves all three unselected.
            SmileySadSelectedColor = smiley == 1 ? white : red;
            SmileyNeutralSelectedColor = smiley == 2 ? white : orange;
            SmileyHappySelectedColor = smiley == 3 ? white : green;

            SmileySadBackgroundColor = smiley == 1 ? red : Color.Transparent;
            SmileyNeutralBackgroundColor = smiley == 2 ? orange : Color.Transparent;
            SmileyHappyBackgroundColor = smiley == 3 ? green : Color.Transparent;

            // The smiley scale tops out at 3 and the star scale at 4, yet both go out as one bare
            // score. Whoever receives the rating event cannot tell the two scales apart from this
            // value alone.
            _score = smiley;
        }

        /// <summary>
        /// Submit the evaluation score
        /// </summary>
        private void SubmitEvaluationScore()
        {
            // The spinner stays on until Close is called. The popup is not closed here, so the
            // handler of the rating event is expected to call Close when it has finished.
            ShowSpinner = true;
            // The score is read at the moment of submitting. It is 0 if nothing was tapped, 1–3 or
            // 1–4 after a selection, and -1 after No answer.
            var args = new RatingEventArgs() { Score = _score };
            // If nothing has subscribed to the rating event, nothing receives the score and the
            // spinner stays visible.
            SubmitRating?.Invoke(this, args);
        }
        #endregion

        #region Command methods
        /// <summary>
        /// Handles the current workOrder, when sad smiley is selected
        /// </summary>
        public void SmileySad() => DrawSmiley(1);

        /// <summary>
        /// Handles the current workOrder, when neutral smiley is selected
        /// </summary>
        public void SmileyNeutral() => DrawSmiley(2);

        /// <summary>
        /// Handles the current workOrder, when happy smiley is selected
        /// </summary>
        public void SmileyHappy() => DrawSmiley(3);

        /// <summary>
        /// Handles the current workOrder, when one star is seleted
        /// </summary>
        public void OneStar() => DrawStars(1);

        /// <summary>
        /// Handles the current workOrder, when two star is seleted
        /// </summary>
        public void TwoStar() => DrawStars(2);

        /// <summary>
        /// Handles the current workOrder, when three star is seleted
        /// </summary>
        public void ThreeStar() => DrawStars(3);

        /// <summary>
        /// Handles the current workOrder, when four star is seleted
        /// </summary>
        public void FourStar() => DrawStars(4);

        /// <summary>
        /// Handles the current action, when the user selects "No answer"
        /// </summary>
        public void NoAnswer()
        {
            // -1 marks an explicit skip. It sits outside both rating scales and apart from 0,
            // which means nothing was selected.
            _score = -1;
            SubmitEvaluationScore();
        }

        /// <summary>
        /// Handles the current action, when the user clicks on continue
        /// </summary>
        public void Continue()
        {
            // Continue submits whatever was last selected, including 0 when the user tapped
            // nothing.
            SubmitEvaluationScore();
        }

        /// <summary>
        /// Hides the spinner and closes the popup
        /// </summary>
        public void Close()
        {
            // The spinner is reset before closing, so a reused instance does not open with it
            // still showing.
            ShowSpinner = false;
            base.Close(true);
        }


        #endregion
    }
}
