/*
 * Debounces typing: Idled is raised on a thread-pool thread once calls to TextChanged stop for
 * WaitingMilliSeconds.
 */
using System;
using System.Threading;
namespace CyveTix.App.Controls.ViewModels {
    public class TypeAssistant {
        #region attributes
        private readonly Timer waitingTimer;

        public event EventHandler Idled = delegate { };
        public int WaitingMilliSeconds { get; set; }
        #endregion

        #region c-tor
        public TypeAssistant(int waitingMilliSeconds = 600) {
            WaitingMilliSeconds = waitingMilliSeconds;
            waitingTimer = new Timer(objectTimer => { Idled(this, EventArgs.Empty); });
        }
        #endregion

        /// <summary>
        /// Each call restarts the one-shot timer, and a period of -1 means it never repeats, so
        /// Idled fires once, WaitingMilliSeconds after the last call.
        /// </summary>
        public void TextChanged() { waitingTimer.Change(WaitingMilliSeconds, -1); }
    }
}
