/*
 * Hardware scanner contract: it can be enabled, configured, started and stopped, and it reports
 * scans through OnScanDataCollected.
 */
using System;

namespace CyveTix.App.Scanner
{
    public interface IScanner
    {
        event EventHandler<StatusEventArgs> OnScanDataCollected;

        void ScanStart();

        void ScanStop();

        void Enable();

        void Disable();

        void SetConfig(IScannerConfig config);
    }
}
