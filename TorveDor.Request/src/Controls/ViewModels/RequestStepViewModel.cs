/*
 * Builds the display state of one process-flow step from a Stage: its status, actor text,
 * subtitle, connector lines and colors. Everything is computed once in the constructor; only
 * IsSelected and Image can change afterwards. The tap command calls the single-person delegate
 * with that person's id, or the multiple-people delegate with the whole stage.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorveDor.Request.Controls.ViewModels
{
    /// <summary>
    /// One stage of a request's process flow: its name, who acts on it and where it stands in
    /// time. Tapping it opens the one person who acts on it, or the list of people when there are
    /// several or a role.
    /// </summary>
    public class RequestStepViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private static readonly Color PastColor = Color.FromHex("#4CAF50");
        private static readonly Color CurrentColor = Color.FromHex("#1E88E5");
        private static readonly Color FutureColor = Color.FromHex("#E0E0E0");
        private static readonly Color RejectedColor = Color.FromHex("#E53935");

        public RequestStepViewModel(int myId, Stage stage, RequestStageStatus pointInTime, EmployeeTappedCommand employeeTapped, MultiplePeopleTappedCommand multiplePeopleTapped, int stepNumber, bool isLast)
        {
            Stage = stage;
            // A stage with a RejectedBy actor is Rejected, whatever status the caller passed.
            PointInTime = stage.RejectedBy != null ? RequestStageStatus.Rejected : pointInTime;
            StepNumber = stepNumber;
            Column = stepNumber;
            StageName = stage.Caption ?? stage.Name;

            // Person actors without a caption are dropped before counting, and a null RoleActors
            // list counts as empty.
            var people = (stage.PersonActors ?? Enumerable.Empty<Actor>()).Where(a => !string.IsNullOrEmpty(a.Caption)).ToList();
            var roleActors = stage.RoleActors ?? Enumerable.Empty<Actor>().ToList();
            // A single person needs exactly one captioned person, no role actors and no role
            // caption; anything else goes to the list branch.
            var singlePerson = people.Count == 1 && roleActors.Count == 0 && string.IsNullOrEmpty(stage.RoleCaption) ? people[0] : null;

            if (singlePerson != null)
            {
                ActorName = singlePerson.PersonId == myId ? Translator.Translate("4926", "You") : singlePerson.Caption;
                RequestStageCommand = new Command(() => employeeTapped?.Invoke(singlePerson.PersonId));
            }
            else
            {
                // The role caption is shown only when there is no captioned person. Otherwise the
                // count is shown, e.g. two people plus one role actor gives "3 people", and no
                // actors at all gives empty text.
                ActorName = !string.IsNullOrEmpty(stage.RoleCaption) && people.Count == 0
                    ? stage.RoleCaption
                    : people.Count + roleActors.Count > 0 ? $"{people.Count + roleActors.Count} {Translator.Translate("2044", "people")}" : string.Empty;
                // The command can run only when there is some actor or a role caption; IsEnabled
                // reads this same check.
                RequestStageCommand = new Command(() => multiplePeopleTapped?.Invoke(stage), () => people.Count + roleActors.Count > 0 || !string.IsNullOrEmpty(stage.RoleCaption));
            }

            if (stage.RejectedBy != null)
            {
                // A rejection outranks remarks. Trim drops the trailing space when RejectedOn is
                // null, and the date uses the short "d" format of the current culture.
                SubTitle = $"{Translator.Translate("5207", "Rejected")}: {stage.RejectedBy.Caption} {stage.RejectedOn?.ToString("d")}".Trim();
            }
            else if (stage.RemarkedActors != null && stage.RemarkedActors.Count > 0)
            {
                SubTitle = $"{Translator.Translate("235", "Remarked")}: {string.Join(", ", stage.RemarkedActors.Select(a => a.Caption))}";
            }

            // Steps are numbered from 1, so step 1 has no left connector and the last step has no
            // right one.
            LeftConnectorIsVisible = stepNumber > 1;
            RightConnectorIsVisible = !isLast;
            LeftConnectorColor = PointInTime == RequestStageStatus.Future ? FutureColor : PointInTimeBackground;
            // The line into a step takes the step's own color unless the step is Future. The line
            // out of it is green only for Past, so it stays gray after Current, Completed and
            // Rejected steps.
            RightConnectorColor = PointInTime == RequestStageStatus.Past ? PastColor : FutureColor;
        }

        public Stage Stage { get; }
        public RequestStageStatus PointInTime { get; }
        public int StepNumber { get; }
        public int Column { get; }
        public string StageName { get; }
        public string ActorName { get; }
        public bool IsActorNameVisible => !string.IsNullOrEmpty(ActorName);
        public string SubTitle { get; }
        public bool IsSubTitleVisible => !string.IsNullOrEmpty(SubTitle);
        public ICommand RequestStageCommand { get; }
        public bool IsEnabled => RequestStageCommand.CanExecute(null);
        public bool IsSelected { get; set; }
        public ImageSource Image { get; set; }

        public bool TriangleVisible => PointInTime == RequestStageStatus.Current;
        public Stream TriangleRight => SvgIconLoader.GetStream(CoreIcons.TriangleRight);

        public bool LeftConnectorIsVisible { get; }
        public bool RightConnectorIsVisible { get; }
        public Color LeftConnectorColor { get; }
        public Color RightConnectorColor { get; }

        public Color PointInTimeBackground
        {
            get
            {
                switch (PointInTime)
                {
                    case RequestStageStatus.Past:
                    case RequestStageStatus.Completed:
                        return PastColor;
                    case RequestStageStatus.Current:
                        return CurrentColor;
                    case RequestStageStatus.Rejected:
                        return RejectedColor;
                    default:
                        return FutureColor;
                }
            }
        }

        /// <summary>
        /// Text is black only on the light Future background and white on the others.
        /// </summary>
        public Color PointInTimeForeground => PointInTime == RequestStageStatus.Future ? Color.Black : Color.White;
    }
}
