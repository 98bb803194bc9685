/*
 * Event data naming the booster type picked for a reminder, if any.
 */
using Game.Boosters;

namespace Game.Scripts.Events
{
    public class BoosterReminderEventArgs
    {
        /// <summary>
        /// Nullable, so null can mean no booster type was picked.
        /// </summary>
        public BoosterType? SelectedBoosterType { get; set; }
    }
}
