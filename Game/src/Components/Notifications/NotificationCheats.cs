/*
 * Exposes a debug toggle, grouped under Debug, for triggering available notifications after ten
 * seconds.
 */
using Ixtarex.Engine.UI.Diagnostics;

namespace Game.Components.Notifications
{
    public class NotificationCheats
    {
        #region Debug

        [Debug("Debug")]
        public static bool TriggerAvailableNotificationsAfter10Sec { get; set; } = false;

        #endregion
    }
}
