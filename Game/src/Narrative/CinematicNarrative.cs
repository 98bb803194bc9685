/*
 * Manages a cinematic scene spawned for a narrative step. HandleCinematicTransition fades out,
 * loads the cinematic template for the point of interest matching the current narrative, places
 * it, hides map characters and switches the main camera to the cinematic's camera. HandleCinematic
 * and PlayCinematic then play the step's clip and call back when it finishes, either through a
 * fade timed against the clip length or through the cinematic's stop event. CinematicEnd reverses
 * this setup. CinematicObject is the shared state, and most methods dereference it, so they need a
 * loaded cinematic.
 */
using System;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Game.Components;
using Game.Utils;
using Game.DataTables;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Components.CampaignMap;
using Game.Components.CampaignMap.Locations;
using Game.Scripts.Narrative;

namespace Game.Narrative
{
    public class CinematicNarrative : Component
    {
        /// <summary>
        /// Backing value in milliseconds; assigning through FlashEffectTimeMS also keeps
        /// FlashEffectTime in step, while assigning this field directly does not.
        /// </summary>
        private float flashEffectTimeMS = 1500.0f;

        public float FlashEffectTimeMS
        {
            get { return flashEffectTimeMS; }
            set
            {
                flashEffectTimeMS = value;
                FlashEffectTime = Time.FromMilliseconds(flashEffectTimeMS);
            }
        }

        public Time FlashEffectTime { get; set; }
        /// <summary>
        /// Used as both the fade-in and fade-out duration of every Transition created here, and
        /// subtracted in seconds from the clip length in PlayCinematic.
        /// </summary>
        public float FadeInTime { get; set; } = 0.8f;

        public GameObject CinematicObject { get; set; } = null;

        /// <summary>
        /// Maps progress x in [0,1] to an intensity that falls linearly from 0.7 to 0; for example,
        /// x = 0.5 gives 0.35.
        /// </summary>
        public static Func<float, float> FlashEffectFunc =
            (x) => {
                const float maxValue = 0.7f;
                return (1.0f - x) * maxValue;
            };

        /// <summary>
        /// Re-runs the property setter so that FlashEffectTime is derived from the millisecond
        /// value, including any value assigned before start.
        /// </summary>
        public override void OnStart()
        {
            FlashEffectTimeMS = flashEffectTimeMS;
            FlashEffectTime = Time.FromMilliseconds(FlashEffectTimeMS);
        }

        NarrativeMode narrativeMode => World.GetGlobalComponent<NarrativeMode>();

        /// <summary>
        /// Gathers the actor GameObjects bound to each CinematicComponent inside the cinematic,
        /// keeps only those outside the cinematic hierarchy, and enables them, restoring scene
        /// objects before the cinematic is torn down.
        /// </summary>
        public void UnHideNonCinematicGameObjects()
        {
            var activeGOs =
                        CinematicObject.AllChildren.Where(x => x.GetComponent<Ixtarex.Engine.CinematicComponent>() != null)
                            .Select(x => x.GetComponent<Ixtarex.Engine.CinematicComponent>().Cinematic.ActorGroups)
                            .SelectMany(x => x.Select(y => y.GameObject))
                            .Where(x => !CinematicObject.AllChildren.Contains(x))
                            .ToList();

            activeGOs?.ForEach(x => x.Enabled = true);
        }

        public bool IsCinematicActive()
        {
            return CinematicObject != null;
        }

        /// <summary>
        /// Order matters: actors are re-enabled while CinematicObject can still be enumerated, then
        /// it is detached and disposed on the render thread, and the reference is cleared so
        /// IsCinematicActive reports false.
        /// </summary>
        public void DisposeOfCinematicGameobject()
        {
            if (CinematicObject != null)
            {
                UnHideNonCinematicGameObjects();
                CinematicObject.Parent = null;
                IDisposableExtension.DisposeOnRenderThread(CinematicObject);
                CinematicObject = null;
            }
        }

        /// <summary>
        /// Loops the step's clip on the cinematic named by the step. It restarts only if a
        /// different clip is set, or resumes a stopped one, so repeated calls do not reset a loop
        /// that is already playing.
        /// </summary>
        public void PlayIdleClip()
        {
            var buildingGO = CinematicObject.FindObject(narrativeMode.CurrentStep.Cinematic);

            if (buildingGO == null)
                return;

            var cinematicComponent = buildingGO.GetComponent<CinematicComponent>();

            cinematicComponent.Loop = true;

            if (cinematicComponent.CurrentClip != narrativeMode.CurrentStep.Clip)
            {
                cinematicComponent.Stop(false);
                cinematicComponent.Play(narrativeMode.CurrentStep.Clip);
            }
            else if (!cinematicComponent.IsPlaying)
                cinematicComponent.Play(narrativeMode.CurrentStep.Clip);
        }

        /// <summary>
        /// Takes the first direct child that has a CameraComponent (First throws if there is none),
        /// sets its far plane to 2000, copies the campaign camera's aspect ratio so the framing
        /// matches, and makes it the main camera.
        /// </summary>
        public void SwitchCamera()
        {
            var cameraSpline = CinematicObject.Children;

            GameObject cam = cameraSpline.First(x => x.GetComponent<Ixtarex.Engine.CameraComponent>() != null);
            Ixtarex.Engine.CameraComponent camComponent = cam.GetComponent<Ixtarex.Engine.CameraComponent>();
            camComponent.Far = 2000;
            camComponent.TargetAspectRatio = World.GetGlobalComponent<MainMenuLogic>().CampaignCamera
                .GetComponent<Ixtarex.Engine.CameraComponent>().TargetAspectRatio;

            World.MainCamera = camComponent;
        }

        /// <summary>
        /// Returns the text before the first underscore. For example, "loc12_intro" gives "loc12",
        /// while an id without an underscore, or one starting with an underscore, gives an empty
        /// string.
        /// </summary>
        public string GetLocationIDFromNarrativeID(string narrativeId)
        {
            int index = narrativeId.IndexOf("_");

            if (index < 0)
            {
                return string.Empty;
            }

            return narrativeId.Substring(0, index);
        }

        Game.Components.CampaignMap.Map map => World.GetGlobalComponent<MainMenuLogic>().Map;

        /// <summary>
        /// With an active cinematic, teardown runs either after a fade-in that hides the swap or
        /// immediately. With no cinematic, onEnd and the speech-bubble hide event are posted to the
        /// world context instead of running inline.
        /// </summary>
        public void CinematicEnd(Action onEnd = null, bool withTransition = true)
        {
            if (IsCinematicActive())
            {
                if (withTransition)
                {
                    var transition = GameObject.AddComponent<Transition>(FadeInTime, FadeInTime);
                    transition.OnFadeInComplete = () => DeactivateTransition();
                    transition.StartTransition();
                }
                else
                    DeactivateTransition();
            }
            else
                World.Context.Post(t => {
                    onEnd?.Invoke();
                    World.GetGlobalComponent<EventManager>().OnHideNarrativeSpeechBubble?.Invoke();
                }, this);

            // Restores map characters, disposes the cinematic and hands the main camera back to
            // the camera brain's possessed camera before invoking onEnd.
            void DeactivateTransition()
            {
                CameraBrain cameraBrain = World.GetGlobalComponent<MainMenuLogic>().CameraBrain;

                map.ToggleAllCharactersOnMap(true);
                DisposeOfCinematicGameobject();
                World.MainCamera = cameraBrain.PossessedCamera.Camera;

                onEnd?.Invoke();
            }
        }

        /// <summary>
        /// If the step's cinematic is not found, nothing happens and onEnd is never called. With a
        /// start transition, the cinematic stays disabled until the fade covers the screen, then it
        /// is enabled and played.
        /// </summary>
        public void HandleCinematic(Action onEnd = null)
        {
            var currentCinematic = CinematicObject.FindObject(narrativeMode.CurrentStep.Cinematic);

            if (currentCinematic == null)
                return;

            var cinematicAction = currentCinematic.GetComponent<CinematicComponent>();

            if (narrativeMode.CurrentStep.StartTransition)
            {
                currentCinematic.Enabled = false;

                var transition = GameObject.AddComponent<Transition>(FadeInTime, FadeInTime);
                transition.OnFadeInComplete = () => {
                    currentCinematic.Enabled = true;
                    PlayCinematic(cinematicAction, onEnd);
                };
                transition.StartTransition();
            }
            else
            {
                PlayCinematic(cinematicAction, onEnd);
            }
        }

        /// <summary>
        /// Plays the step's clip once. With Transition set, the fade is scheduled FadeInTime before
        /// the clip ends; for example, a clip from 0 to 5 with FadeInTime 0.8 schedules it at 4200
        /// ms. Otherwise onEnd waits for CinematicStop.
        /// </summary>
        public void PlayCinematic(CinematicComponent cinematicAction, Action onEnd = null)
        {
            cinematicAction.Loop = false;
            cinematicAction.Play(narrativeMode.CurrentStep.Clip);

            var clip = cinematicAction.Cinematic.Clips
                            .Find(c => c.Name == narrativeMode.CurrentStep.Clip);

            void OnComplete(object a)
            {
                var transition = GameObject.AddComponent<Transition>(FadeInTime, FadeInTime);
                transition.OnFadeInComplete = OnEnd;
                transition.StartTransition();

                void OnEnd()
                {
                    onEnd?.Invoke();
                }
            }

            if (narrativeMode.CurrentStep.Transition)
                Tween.DelayedCall((clip.TimeEnd - clip.TimeBegin - FadeInTime) * 1000, OnComplete, null);
            else
                cinematicAction.CinematicStop += OnCinematicStop;


            void OnCinematicStop(object sender, EventArgs e)
            {
                // Unsubscribing first makes the handler fire once for this play, instead of
                // staying attached for later clips.
                cinematicAction.CinematicStop -= OnCinematicStop;

                cinematicAction.Loop = false;

                onEnd?.Invoke();
            }
        }

        public Transition CreateTransition()
        {
            var transition = GameObject.AddComponent<Transition>(FadeInTime, FadeInTime);
            return transition;
        }

        /// <summary>
        /// The load, placement and camera swap all run in the fade-in callback, so they happen
        /// while the screen is covered; onEnd runs only after the fade-out.
        /// </summary>
        public void HandleCinematicTransition( Action<Poi> applyStep = null, Action onEnd = null)
        {
            var transition = GameObject.AddComponent<Transition>(FadeInTime, FadeInTime);
            transition.OnFadeInComplete = () =>
            {
                Poi poi = map.FindPoiByNarrative(narrativeMode.NarrativeId);
                var cinematicTemplate = poi.GetTemplateWithPathForCinematic(narrativeMode.NarrativeId);
                CinematicObject = World.Root.AddGameObjectFromFile(cinematicTemplate);

                if (narrativeMode.IsDefaultPOIHidden())
                    poi.CurrentPoiMeshObject.Enabled = false;

                // This check follows the template load, so setup stops if no object was created,
                // although the poi mesh may already be hidden.
                if (!IsCinematicActive()) return;

                string locId = GetLocationIDFromNarrativeID(narrativeMode.NarrativeId);

                var locationPos = map.CurrentLocation.GameObject.WorldPosition;
                // The cinematic root is placed at the current map location's world position, not
                // at the poi's position.
                CinematicObject.LocalPosition = locationPos;

                map.ToggleAllCharactersOnMap(false);

                SwitchCamera();

                // Non-cinematic steps get the looping idle clip, while cinematic steps are left
                // for HandleCinematic to play; applyStep then receives the poi for step-specific
                // setup.
                if (narrativeMode.CurrentStep.Type != NarrativeStepType.CinematicStep)
                    PlayIdleClip();
                applyStep?.Invoke(poi);
            };

            transition.OnFadeOutComplete = () => { onEnd?.Invoke(); };
            transition.StartTransition();
        }

        /// <summary>
        /// Returns the first direct child whose name contains this substring, or null if none does.
        /// </summary>
        public GameObject GetCinematicBuildingObject()
        {
            string buildingGoName = "uilding";
            return CinematicObject.Children
           .Where(c => c.Name.Contains(buildingGoName))
           .FirstOrDefault();
        }
    }
}
