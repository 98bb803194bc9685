/*
 * Event data for a finished level: which level, whether it succeeded, its rewards, remaining steps
 * and booster reminder data.
 */
using System.Collections.Generic;
using Game.Levels;
using Game.Rewards;

namespace Game.Scripts.Events
{
    public interface ILevelFinishedEventArgs
    {
        LevelInfo LevelInfo { get; }
        bool Success { get; }
        IReadOnlyList<QuantifiedReward> Rewards { get; }
        int RemainingSteps { get; }
        BoosterReminderEventArgs BoosterReminderEventArgs { get; }
    }
}
