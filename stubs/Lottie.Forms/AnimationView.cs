// Stand-in for Lottie.Forms.AnimationView: plays the frames of an animation in time. Nothing is
// drawn; the frames advance on the device's timer and the view reports progress and the end.
using System;
using System.Diagnostics;
using Xamarin.Forms;

namespace Lottie.Forms
{
    public class AnimationView : View
    {
        /// <summary>Frames per second at which a segment is played.</summary>
        const double FrameRate = 60;

        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(object), typeof(AnimationView));

        public static readonly BindableProperty RepeatCountProperty =
            BindableProperty.Create(nameof(RepeatCount), typeof(int), typeof(AnimationView), 0);

        int _playId;

        /// <summary>The animation to play, e.g. the name of its JSON file.</summary>
        public object Animation
        {
            get => GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        /// <summary>How often a segment plays again after its first run; a negative count repeats for ever.</summary>
        public int RepeatCount
        {
            get => (int)GetValue(RepeatCountProperty);
            set => SetValue(RepeatCountProperty, value);
        }

        /// <summary>The view was tapped.</summary>
        public event EventHandler Clicked;

        /// <summary>The segment has played to its end, repeats included.</summary>
        public event EventHandler OnFinishedAnimation;

        /// <summary>The progress through the playing segment, from 0 to 1.</summary>
        public event EventHandler<float> OnAnimationUpdate;

        /// <summary>
        /// Plays frames minFrame to maxFrame, replacing what plays now.
        /// </summary>
        public void PlayMinAndMaxFrame(int minFrame, int maxFrame)
        {
            var playId = ++_playId;
            var duration = TimeSpan.FromSeconds(Math.Abs(maxFrame - minFrame) / FrameRate);
            var repeatsLeft = RepeatCount;
            var clock = Stopwatch.StartNew();

            Device.StartTimer(TimeSpan.FromMilliseconds(1000 / FrameRate), () =>
            {
                if (playId != _playId)
                {
                    return false;
                }
                var progress = duration > TimeSpan.Zero ? Math.Min(1, clock.Elapsed.TotalMilliseconds / duration.TotalMilliseconds) : 1;
                OnAnimationUpdate?.Invoke(this, (float)progress);
                if (progress < 1)
                {
                    return true;
                }
                if (repeatsLeft != 0)
                {
                    repeatsLeft--;
                    clock.Restart();
                    return true;
                }
                OnFinishedAnimation?.Invoke(this, EventArgs.Empty);
                return false;
            });
        }

        /// <summary>A tap on the view (the device sends it).</summary>
        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }
}
