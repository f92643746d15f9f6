// Stand-in for Rg.Plugins.Popup.Animations: how a popup comes in and goes out. Nothing draws here,
// so an animation only holds its settings.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation
    {
    }

    /// <summary>Where a popup comes from and goes to.</summary>
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }

    public class FadeAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; } = true;
    }

    public class MoveAnimation : FadeAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
    }

    public class ScaleAnimation : MoveAnimation
    {
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
    }
}
