using CyveTix.DataSources.Interfaces;

namespace CyveTix.App.Helpers
{
    /// <summary>
    /// Tip balloons: where the balloon's arrow points, and which tips the user has already read.
    /// </summary>
    public static class TipHelper
    {
        public enum TipDirection
        {
            None,
            Up,
            Down,
            Left,
            Right,
            Top,
            Bottom,
            BottomRight,
            Center,
            Custom
        }

        /// <summary>
        /// Records the tip as read, so it is not shown again.
        /// </summary>
        public static void StoreReadSetting(string identifier, ICoreSettings settings)
        {
            if (settings == null || string.IsNullOrEmpty(identifier))
            {
                return;
            }

            var tipsRead = settings.TipsRead;
            if (!tipsRead.Contains(identifier))
            {
                tipsRead.Add(identifier);
                settings.TipsRead = tipsRead;
            }
        }
    }
}
