using System;
using System.Threading.Tasks;

namespace Game.Components.Notifications
{
    /// <summary>
    /// Bridge to the platform's notification service. With no platform service behind it, no
    /// device token arrives and local notifications are not shown.
    /// </summary>
    public class NativeNotificationSystem
    {
        public static NativeNotificationSystem Instance { get; } = new NativeNotificationSystem();

#pragma warning disable CS0067
        public event EventHandler<string> DeviceTokenReceived;
#pragma warning restore CS0067

        public Task RegisterAsync() => Task.CompletedTask;

        public void ScheduleLocalNotification(NotificationArgs args) { }

        public void CancelAllLocalNotifications() { }
    }
}
