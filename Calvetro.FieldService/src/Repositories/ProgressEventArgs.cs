/*
 * Carries one progress report: its update kind, the phase of work, a percentage, a line index and
 * two texts. No member checks or links the values. A new instance has Type LineUpdate, Phase Idle,
 * Percentage 0, Index 0 and null texts.
 */
using System;

namespace Calvetro.FieldService.Repositories
{
    public class ProgressEventArgs
    {
        public enum UpdateType
        {
            LineUpdate,

            LineStart,

            LineDone,

            StepStart,

            JustMessage,

            MessageWithPercentage,

            /// <summary>
            /// A message for one line of the list, shown on that line.
            /// </summary>
            MessageProgress,
        }

        public enum ProgressPhase
        {
            Idle,

            UpdateWork,

            DownloadWork,

            MasterData,
        }

        public ProgressEventArgs()
        {
        }

        public ProgressEventArgs.UpdateType Type { get; set; }

        public ProgressEventArgs.ProgressPhase Phase { get; set; }

        public double Percentage { get; set; }

        public int Index { get; set; }

        public string ProgressMainText { get; set; }

        public string ProgressSubText { get; set; }
    }
}
