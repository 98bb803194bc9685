using System.Collections;
using Game;
using Game.Scripts.Events;
using UserInterface.Screens;
using Game.Scripts;
using Game.Components.CampaignMap;
using Game.DataTables;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Game.Utils;
using Ixtarex.Logs;
using Game.Scripts.Stages;
using Game.Tutorials;
using Game.Tracking;
using Game.Tracking.DataClasses;

namespace UserInterface.Tutorials
{
    /// <summary>
    /// Plays the first story scene after the campaign camera is ready, flying the camera across the
    /// map while a cover is shown and the continue icon is hidden.
    /// </summary>
    public sealed class NarrativeIntroTutorial : TutorialBase<NarrativeIntroTutorial.Step>
    {
        public enum Step
        {
            EnterMainMenu,
            WaitForCamera,
            WaitForNarrative,
            Finished,
        }

        private const string kTutorialPOI = "Loc1_Building1";

        public override string ID { get => "NarrativeIntroTutorial"; }

        private CampaignCamera campaignCamera;
        private Screens.Narrative narrative;
        /// <summary>
        /// Stored but not read anywhere in this class.
        /// </summary>
        private TutorialABTestVersion abTestVersion;

        public NarrativeIntroTutorial(TutorialABTestVersion abTestVersion = TutorialABTestVersion.control)
        {
            this.ShowCharacterTokenReward = false;
            this.ShouldBlockCamera = true;
            this.abTestVersion = abTestVersion;
        }

        protected override void StartStep(Step step)
        {
            // Switches on CurrentStep rather than the step argument, so it relies on the two being
            // equal when called.
            switch (CurrentStep)
            {
                case Step.EnterMainMenu:
                    this.NarrativeCloseEnabled = false;

                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    eventManager.OnEnterMainMenu += this.GoToNextStep;
                    break;
                case Step.WaitForCamera:
                    this.campaignCamera = Root.GetGlobalComponent<MainMenuLogic>().CampaignCamera;
                    // If the camera is already ready no OnReady will fire, so it advances
                    // immediately.
                    if (this.campaignCamera.IsReady)
                    {
                        this.GoToNextStep();
                    }
                    else
                    {
                        this.campaignCamera.OnReady += this.GoToNextStep;
                    }
                    break;
                case Step.WaitForNarrative:
                    EventManager narrativeEventManager = Root.GetGlobalComponent<EventManager>();
                    narrativeEventManager.OnNarrativeCompleted += this.GoToNextStep;

                    EventManager narrativeStepEventManager = Root.GetGlobalComponent<EventManager>();
                    narrativeStepEventManager.OnNarrativeStep += OnNarrativeStep;

                    var campaignDataTable = Root.GetGlobalComponent<CampaignDataTable>();
                    var poiData = campaignDataTable.POIs[kTutorialPOI];
                    var mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();

                    string tutorialNarrative = Root.Instance.TutorialManager.kNarrativeIntroTutorialNarrativeID;
                    mainMenu.StartNarrativeOnPOI(new POIAndCustomization(poiData, 0, false), tutorialNarrative);

                    // The narrative screen may not be on the stack yet right after starting it; if
                    // missing, the stack is watched until it appears so the continue icon can be
                    // hidden.
                    this.narrative = Root.Instance.MenuStack.GetMenuByType<Screens.Narrative>();
                    if (this.narrative != null)
                    {
                        this.narrative.HideContinueIcon();
                    }
                    else
                    {
                        Root.Instance.MenuStack.StackChanged += this.OnMenuStackChanged;
                    }

                    // The fly-over runs as a coroutine alongside the narrative, which finishes the
                    // step on completion independently of the animation.
                    Root.Instance.UIComponents.AddComponent<Game.Scripts.Coroutine>(AnimateCamera());
                    this.Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.Show,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.NarrativeIntro
                    });
                    break;
            }
        }

        private void OnNarrativeStep(Game.DataTables.NarrativeStep narrativeStep)
        {
            if (narrativeStep.Type == Game.DataTables.NarrativeStepType.ActionPrompt)
            {
                this.Tracking.TutorialInteraction(new TutorialInteractionArgs
                {
                    tutorialAction = GameTrackingComponent.TutorialAction.Show,
                    tutorialProgress = GameTrackingComponent.TutorialProgress.NarrativeIntroFirstButton
                });
            }

            if (narrativeStep.Type == Game.DataTables.NarrativeStepType.CloseButton)
            {
                this.Tracking.TutorialInteraction(new TutorialInteractionArgs
                {
                    tutorialAction = GameTrackingComponent.TutorialAction.Interact,
                    tutorialProgress = GameTrackingComponent.TutorialProgress.NarrativeIntroFirstButton
                });
            }
        }

        protected override void EndStep(Step step)
        {
            switch (CurrentStep)
            {
                case Step.EnterMainMenu:
                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    eventManager.OnEnterMainMenu -= this.GoToNextStep;
                    break;
                case Step.WaitForCamera:
                    // Unsubscribing is harmless when the camera was already ready and no handler
                    // was added.
                    this.campaignCamera.OnReady -= this.GoToNextStep;
                    break;
                case Step.WaitForNarrative:
                    EventManager narrativeEventManager = Root.GetGlobalComponent<EventManager>();
                    narrativeEventManager.OnNarrativeCompleted -= this.GoToNextStep;

                    EventManager narrativeStepEventManager = Root.GetGlobalComponent<EventManager>();
                    narrativeStepEventManager.OnNarrativeStep -= OnNarrativeStep;

                    // Re-enabled here so later narratives can be closed normally.
                    this.NarrativeCloseEnabled = true;
                    this.Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.Interact,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.NarrativeIntro
                    });
                    break;
            }
        }

        /// <summary>
        /// Four-second fly-over: the position goes from the origin to (150, 0, 25) at half time and
        /// (-150, 0, 50) at the end, while the field of view starts at double its value and eases
        /// back to the original by half time.
        /// </summary>
        private IEnumerator AnimateCamera()
        {
            Tutorial.ShowCover();
            // Starts from the origin so the first frame matches the first key of the position
            // curve.
            this.campaignCamera.MoveCameraTo(Vector3.Zero);
            var camera = this.campaignCamera.GetComponent<CameraComponent>();
            // Saved before animating because the FOV curve is built relative to it; e.g. 40
            // degrees starts the zoom at 80 degrees.
            Angle originalFOV = camera.FOV;

            // Move and zoom the camera to go through the campaign map
            var positionCurve = new Vector3Curve();
            positionCurve.Add(0.0f, new Vector3(0f, 0f, 0f), CurveInterpolation.Cosine);
            positionCurve.Add(0.5f, new Vector3(150f, 0f, 25f), CurveInterpolation.Cosine);
            positionCurve.Add(1.0f, new Vector3(-150f, 0f, 50f), CurveInterpolation.Cosine);

            var fovCurve = new Curve();
            fovCurve.Add(new Vector2(0.0f, originalFOV.Degrees * 2.0f), CurveInterpolation.Cosine);
            fovCurve.Add(new Vector2(0.5f, originalFOV.Degrees), CurveInterpolation.Cosine);

            // Do the animation
            var elapsedTime = Time.Zero;
            var duration = Time.FromSeconds(4.0f);
            while (elapsedTime < duration)
            {
                // Time is advanced before evaluating, so the last frame can have a ratio slightly
                // above 1.
                elapsedTime += GameApplication.Instance.World.DeltaTime;

                var ratio = elapsedTime / duration;
                var position = positionCurve.Evaluate(ratio);
                this.campaignCamera.MoveCameraTo(position);
                camera.FOV = Angle.FromDegrees(fovCurve.Evaluate(ratio));

                yield return null;
            }
            Tutorial.HideCover();
            // Assumes the narrative screen was found by now, either at step start or through
            // OnMenuStackChanged.
            this.narrative.ShowContinueIcon();
        }

        private void OnMenuStackChanged(object sender, MenuEventArgs args)
        {
            this.narrative = Root.Instance.MenuStack.GetMenuByType<Screens.Narrative>();
            if (this.narrative != null)
            {
                this.narrative.HideContinueIcon();
                // Unsubscribes only once the narrative screen is found, so it keeps listening
                // until then.
                Root.Instance.MenuStack.StackChanged -= this.OnMenuStackChanged;
            }
        }
    }
}
