// Stands in for Plugin.DeviceOrientation: the screen orientation that a page locks, unlocks and
// listens to. The device keeps the orientation; a lock turns the screen at once, and the Android
// activity reports the turns that the phone makes.
using System;
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Undefined,
        Landscape,
        Portrait,
        LandscapeFlipped,
        PortraitFlipped
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public DeviceOrientations Orientation { get; set; }
    }

    public interface IDeviceOrientation
    {
        event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        void LockOrientation(DeviceOrientations orientation);

        void UnlockOrientation();
    }
}

namespace Plugin.DeviceOrientation
{
    public static class CrossDeviceOrientation
    {
        public static IDeviceOrientation Current => DeviceOrientationImplementation.Instance;
    }

    public class DeviceOrientationImplementation : IDeviceOrientation
    {
        internal static readonly DeviceOrientationImplementation Instance = new DeviceOrientationImplementation();

        private readonly object _lock = new object();
        private DeviceOrientations? _locked;

        private DeviceOrientations _current = DeviceOrientations.Portrait;

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        public void LockOrientation(DeviceOrientations orientation)
        {
            lock (_lock)
            {
                _locked = orientation;
            }
            Turn(orientation, false);
        }

        public void UnlockOrientation()
        {
            lock (_lock)
            {
                _locked = null;
            }
        }

        /// <summary>
        /// The activity's new configuration: an Android orientation value (Portrait, Landscape),
        /// read by name. A locked screen stays as it is locked; <paramref name="force"/> reports the
        /// orientation even when it has not changed.
        /// </summary>
        public static void NotifyOrientationChange(Enum orientation, bool force)
        {
            var name = orientation?.ToString();
            var reported = name == "Landscape" ? DeviceOrientations.Landscape
                : name == "Portrait" ? DeviceOrientations.Portrait
                : DeviceOrientations.Undefined;
            DeviceOrientations? locked;
            lock (Instance._lock)
            {
                locked = Instance._locked;
            }
            Instance.Turn(locked ?? reported, force);
        }

        private void Turn(DeviceOrientations orientation, bool force)
        {
            lock (_lock)
            {
                if (orientation == _current && !force)
                    return;
                _current = orientation;
            }
            OrientationChanged?.Invoke(this, new OrientationChangedEventArgs { Orientation = orientation });
        }
    }
}
