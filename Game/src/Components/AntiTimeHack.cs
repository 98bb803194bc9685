/*
 * Runs a background loop that waits a fixed step and compares it with the wall-clock time that
 * actually passed. When the gap exceeds a tolerance, it tracks a UI event and shows a localized
 * popup. The loop starts only when a config dispatch arrives with EnableTimeHack set. Each such
 * dispatch cancels the running loop, copies step, tolerance and the interrupt flag from the
 * config, and starts a new one. When StopWhenInterupted is set, minimizing the app cancels the
 * loop and resuming starts a fresh one. The dispatch subscription lives from OnCreate to
 * OnDestroy.
 */
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;
using Game.DataTables;
using System;
using Game.Scripts.Events;
using Game.Tracking;

namespace Game.Components
{
    [Component("Components/AntiTimeHack", false)]
    public class AntiTimeHack : Component
    {
        private CancellationTokenSource cts;
        Task NeverEndingTask;

        /// <summary>
        /// Each default is one second, and HestiaDispatched overwrites all three from the config
        /// before any loop can be started.
        /// </summary>
        public double TimeStepInMillis { get; set; } = 1000;
        public double TolleranceInMillis { get; set; } = 1000;
        public bool StopWhenInterupted { get; set; } = true;
        protected override void OnCreate()
        {
            GameApplication.Instance.GetSystem<CaptainPlanet>().OnHestiaDispatched += HestiaDispatched;
        }
        protected override void OnDestroy()
        {
            GameApplication.Instance.GetSystem<CaptainPlanet>().OnHestiaDispatched -= HestiaDispatched;
        }

        private void HestiaDispatched(JObject obj)
        {
            ConfigDataTable.ConfigData config = World.GetGlobalComponent<ConfigDataTable>()?.Config;
            if (config != null && config.EnableTimeHack)
            {
                //cancel any active anti time hack when new config comes
                cts?.Cancel();

                StopWhenInterupted = config.StopWhenInterupted;
                TolleranceInMillis = config.TolleranceInMillis;
                TimeStepInMillis = config.TimeStepInMillis;
                if (StopWhenInterupted)
                {
                    //unsubscribe event to not duplicate
                    GameApplication.Instance.AppResumed -= OnAppResumed;
                    GameApplication.Instance.AppMinimized -= OnAppMinimized;
                    GameApplication.Instance.AppResumed += OnAppResumed;
                    GameApplication.Instance.AppMinimized += OnAppMinimized;
                }

                ActiveAntiTimeHack();
            }
        }

        void ActiveAntiTimeHack()
        {
            // The new source is also kept in a local, so this loop keeps checking its own token
            // even after cts is replaced by a later start.
            var source = cts = new CancellationTokenSource();
            NeverEndingTask = new Task(async () => 
            {
                try
                {
                    while (!source.IsCancellationRequested)
                    {
                        var timBefore = DateTimeOffset.UtcNow;
                        // Cancellation during the delay throws OperationCanceledException, and the
                        // explicit check right after it catches a cancel that lands just as the
                        // delay ends; both leave the loop through the empty catch.
                        await Task.Delay((int)TimeStepInMillis, source.Token);
                        source.Token.ThrowIfCancellationRequested();
                        var timeAfter = DateTimeOffset.UtcNow;

                        var mismatchDetected = CheckTimeAndDetect(timBefore, timeAfter);
                        if (mismatchDetected)
                        {
                            GameTrackingComponent.UiAction uiAction = GameTrackingComponent.UiAction.TIME_CHEAT_POP_UP_DISPLAYED;
                            World.GetGlobalComponent<GameTrackingComponent>().UiEvent(uiAction);
                            // RunContinuationsAsynchronously keeps the popup's completion call
                            // from running the rest of this loop inline on the caller's stack.
                            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                            LocalizationComponent localization = World.GetGlobalComponent<LocalizationComponent>();
                            World.GetGlobalComponent<EventManager>().UI_ShowOKPopup?.Invoke(completion, localization.FormatString((LocId)"UI.TimeHack"), true, null);

                            // The loop waits for the popup answer before measuring again; only a
                            // true result pauses the system and exits the app.
                            var result = await completion.Task;
                            if (result)
                            {
                                GameApplication.Instance.GetSystem<CaptainPlanet>().OnPause();
                                PlatformInfo.Exit();
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }, cts.Token, TaskCreationOptions.LongRunning);

            NeverEndingTask.Start();
        }

        void OnAppMinimized()
        {
            // Cancelling on minimize stops the wait from spanning the time the app spends in the
            // background.
            cts?.Cancel();
        }

        void OnAppResumed()
        {
            ActiveAntiTimeHack();
        }

        bool CheckTimeAndDetect(DateTimeOffset timBefore, DateTimeOffset timeAfter)
        {
            var mismatchDetected = false;
            // Subtracts the requested step from the measured gap: with step 1000 and tolerance
            // 1000, an elapsed 2500 ms gives 1500 and is flagged, while 1800 ms gives 800 and is
            // not.
            var deltaTimeInMillis = (timeAfter - timBefore).TotalMilliseconds - TimeStepInMillis;
            mismatchDetected = deltaTimeInMillis > TolleranceInMillis;
            return mismatchDetected;
        }
    }
}
