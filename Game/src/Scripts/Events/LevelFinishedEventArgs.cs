/*
 * Result data for a finished level: its info, the success flag, the rewards, the moves left and
 * any booster reminder data.
 */
using System;
using System.Collections.Generic;
using Game.Levels;
using Game.Rewards;

namespace Game.Scripts.Events
{
    public class LevelFinishedEventArgs : EventArgs, ILevelFinishedEventArgs
    {
        public LevelInfo LevelInfo { get; set; }

        public bool Success { get; set; }

        public IReadOnlyList<QuantifiedReward> Rewards { get; set; }

        public int RemainingSteps { get; set; }

        public BoosterReminderEventArgs BoosterReminderEventArgs { get; set; }
    }
}
