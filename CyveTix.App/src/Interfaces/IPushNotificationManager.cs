namespace CyveTix.App.Interfaces
{
    /// <summary>
    /// Clears every push notification already delivered on the device.
    /// </summary>
    public interface IPushNotificationManager
    {
        void ClearAllDeliveredNotifications();
    }
}
