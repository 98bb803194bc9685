// Stand-in for the platform's notification service: no device token arrives; scheduled local notifications are kept
// (Scheduled) and written to LocalNotifications.json in the save folder, as the system would hold them, until cancelled.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Newtonsoft.Json;

namespace Game.Components.Notifications
{
    public class NativeNotificationSystem
    {
        public const string kFileName = "LocalNotifications.json";

        public static NativeNotificationSystem Instance { get; } = new NativeNotificationSystem();

        readonly List<NotificationArgs> scheduled = new List<NotificationArgs>();

        public IReadOnlyList<NotificationArgs> Scheduled => scheduled;

#pragma warning disable CS0067
        public event EventHandler<string> DeviceTokenReceived;
#pragma warning restore CS0067

        public Task RegisterAsync() => Task.CompletedTask;

        public void ScheduleLocalNotification(NotificationArgs args)
        {
            scheduled.Add(args);
            Write();
        }

        public void CancelAllLocalNotifications()
        {
            scheduled.Clear();
            Write();
        }

        void Write()
        {
            using (var stream = SaveStream.OpenWrite(kFileName))
                stream.Write(JsonConvert.SerializeObject(scheduled, Formatting.Indented));
        }
    }
}
