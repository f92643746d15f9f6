using System;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// How far an animation has played (0 to 1); a handler sets IsCanceled to stop hearing of it.
    /// </summary>
    public class CustomAnimationViewProgressEventArgs : EventArgs
    {
        public float Progress { get; set; }

        public bool IsCanceled { get; set; }
    }
}
