/*
 * Accumulates wall-clock play time into save data. An unsaved interval starts on creation and
 * restarts on app resume, so paused time is skipped. Each pre-serialize hook adds the whole
 * seconds elapsed since then and starts a new interval.
 */
using System;
using Game.Online;
using Game.SaveData;
using Ixtarex.Engine;
using static Game.Scripts.MainMenuLogic;

namespace Game.Components
{
    [Component("Components/PlayTime", false)]
    public class PlayTime : PermanentComponent<PlayTimeSaveData>
    {
        DateTimeOffset unsavedPlayTimeStart;
        
        protected override void OnCreate()
        {
            base.OnCreate();

            var application = GameApplication.Instance;
            application.AppResumed += OnAppResumed;
            
            unsavedPlayTimeStart = DateTimeOffset.Now;
        }

        public override void OnBeforeSerialize()
        {
            // Fractional seconds are floored and lost when the interval restarts; for example,
            // 12.9 s adds 12.
            int unsavedTimeSeconds = GameMath.FloorInt((float)(DateTimeOffset.Now - unsavedPlayTimeStart).TotalSeconds);
            SaveData.PlayTimeSeconds += unsavedTimeSeconds;
            unsavedPlayTimeStart = DateTimeOffset.Now;
        }

        private void OnAppResumed()
        {
            unsavedPlayTimeStart = DateTimeOffset.Now;
        }
    }
}
