/*
 * Plain data for one local notification: its key, message text, time offset and sound name.
 */
using System;

namespace Game.Components.Notifications
{
    public class NotificationArgs
    {
        public string Key { get; set; }
        public string Message { get; set; }
        public TimeSpan Offset { get; set; }
        public string SoundName { get; set; }
    }
}
