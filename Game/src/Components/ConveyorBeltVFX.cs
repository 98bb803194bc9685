/*
 * Plays a particle effect that travels along the conveyor belt lines on the current stage, one
 * priority group at a time. When a stage transition finishes, the lines touching the stage are
 * grouped by Priority, and the lowest group is sent first. SendNextEffect spawns one effect per
 * line and counts them in currentlyPlaying. Each effect moves along its path, plays its clip and
 * then its end clip, and is destroyed. After a delay the count drops, so the next group starts
 * only when every effect of the current group has finished.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Components
{
    [Component("Components/ConveyorBeltVFX")]
    internal class ConveyorBeltVFX : Component
    {
        /// <summary>
        /// Lines on the current stage, keyed by priority; null until a transition finds at least
        /// one line.
        /// </summary>
        private Dictionary<int, List<SvgComponent>> svgPrios;
        private int currentPriority, maxPriority;
        /// <summary>
        /// Effects from the last group that have not yet finished their end clip and delay; new
        /// effects are sent only at zero.
        /// </summary>
        private int currentlyPlaying = 0;

        public float EffectWaitSeconds
        {
            get; set;
        } = 1.5f;

        public float MovementSpeed
        {
            get; set;
        } = 50.0f;

        public float RotationSpeed
        {
            get; set;
        } = 15.0f;

        public bool RotationEnabled
        {
            get; set;
        } = true;

        public string VfxTemplateName { get; set; } = "Templates/UIParticles/ConveyorBeltVFX.tx";

        public override void OnStart()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            // Removed again in OnStop, so effects only cycle while the component runs.
            eventManager.OnStageTransitionFinished += OnStageTransitionFinished;
        }

        private void CollectConveyorBeltLinesOnStage()
        {
            var stagedLevel = World.GetGlobalComponent<StagedLevel>();
            var currentStage = stagedLevel.CurrentStage;

            var svgLinesOnStage = World.EnumerateActiveComponents<ConveyorBeltLine>().
                Where(x =>
                {
                    SvgComponent svg = x.GetComponent<SvgComponent>();
                    // A line counts if any path point, offset by its object's world position, lies
                    // on the current stage.
                    return svg.pathPoints.Any(point => currentStage.IsPointOnStage(point + svg.GameObject.WorldPosition.ToVector2()));
                }).Select(y => y.GetComponent<SvgComponent>()).ToList();

            // With no lines found, returns without touching svgPrios or the priority counters.
            if (svgLinesOnStage == null || svgLinesOnStage.Count == 0)
                return;

            svgPrios = new Dictionary<int, List<SvgComponent>>();
            currentPriority = 0;

            foreach (var svg in svgLinesOnStage)
            {
                var prio = svg.GetComponent<ConveyorBeltLine>().Priority;
                if (svgPrios.TryGetValue(prio, out List<SvgComponent> value))
                {
                    value.Add(svg);
                }
                else
                {
                    svgPrios.Add(prio, new List<SvgComponent>());
                    svgPrios[prio].Add(svg);
                }
            }

            // Highest priority key; priority counting wraps back to the lowest key after passing it.
            maxPriority = svgPrios.Keys.Max();
            currentPriority = svgPrios.Keys.Min();
        }

        public override void OnStop()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnStageTransitionFinished -= OnStageTransitionFinished;
        }

        private void OnStageTransitionFinished(Stage obj)
        {
            CollectConveyorBeltLinesOnStage();
            // SendNextEffect returns at once while effects are still in flight, so a running cycle
            // simply continues.
            if (svgPrios != null && svgPrios.Count != 0)
                SendNextEffect();
        }

        private async void DelayedNextEffect()
        {
            var waitTime = (int)(EffectWaitSeconds * 1000.0f);
            try
            {
                // Cancelling the component's token throws OperationCanceledException, caught
                // below, so the counter is left as it is.
                await System.Threading.Tasks.Task.Delay(waitTime, CancellationToken).ConfigureAwait(true);
                if (!CancellationToken.IsCancellationRequested)
                {
                    // Only the last effect of a group brings the count to zero and lets
                    // SendNextEffect spawn the next group.
                    --currentlyPlaying;
                    SendNextEffect();
                }
            }
            catch (System.OperationCanceledException)
            {
                // Don't need to do nothing here
            }
        }

        private void SendNextEffect()
        {
            if (currentlyPlaying != 0)
                return;

            var newLines = GetNextLines();
            foreach (var line in newLines)
            {
                // Lines without a parent, or whose template fails to load, are skipped and not
                // counted; if all are skipped, the count stays zero and nothing schedules another
                // group.
                var vfx = line.GameObject.Parent?.AddGameObjectFromFile(VfxTemplateName);
                if(vfx == null)
                    continue;
                
                var animator = vfx.GetComponent<EmbeddedAnimatorComponent>();
                // done this way to force by-ref so inner lambda can access the reference since it's not yet assigned by the time the lambda is invoked
                Coroutine coroutine = null;

                // The first end-of-clip event switches to the end clip; the second detaches,
                // schedules the next group and removes the effect.
                void onClipFinished(object sender, AnimatorEventArgs e)
                {
                    // switch to the end part of the vfx
                    if (animator.CurrentClipName == "clip")
                    {
                        animator.CurrentClipName = "end";
                    }
                    else if (animator.CurrentClipName == "end")
                    {
                        animator.EventHandlers -= onClipFinished;
                        DelayedNextEffect();
                        coroutine?.Cancel();
                        vfx.Destroy();
                    }
                }
                // The coroutine runs on this component's object; the animator handler is attached
                // only once the path movement completes.
                coroutine = GameObject.AddComponent<Coroutine>(line.MoveOnPath(vfx, RotationEnabled, MovementSpeed, RotationSpeed
                    , onComplete: () =>
                    {
                        animator.EventHandlers += onClipFinished;
                    }));
                ++currentlyPlaying;
            }
        }

        /// <summary>
        /// Loops past keys with no lines. With keys 1 and 3 (max 3), the counter visits 1, 2, 3, 4,
        /// then wraps to 1, so calls return the groups 1, 3, 1. The loop ends because svgPrios is
        /// non-empty whenever this runs.
        /// </summary>
        private List<SvgComponent> GetNextLines()
        {
            List<SvgComponent> line;
            do
            {
                svgPrios.TryGetValue(currentPriority, out line);
                currentPriority = GetNextPriority();
            } while (line is null || line.Count == 0);

            return line;
        }

        private int GetNextPriority()
        {
            // Priorities run from the lowest key to maxPriority + 1 before wrapping to the lowest key.
            if (currentPriority > maxPriority)
                return svgPrios.Keys.Min();
            return currentPriority + 1;
        }
    }
}
