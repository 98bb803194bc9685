/*
 * Ends a tooltip step of the soft tutorial by hiding the speech bubble and hand, restoring tile
 * highlights and the character, lifting the tap restriction, then removing and disposing the hole
 * sprite. It finishes by reporting a go-to-next tracking interaction for the step. Hole must
 * already hold a sprite that is attached to a parent, such as the one StartShowTooltipStep
 * creates. Step and TutorialType pick the tracking progress value.
 */
using Game;
using Game.Scripts;
using Game.Scripts.TapLogic;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Screens;
using UserInterface.Utils;

namespace UserInterface.Tutorials
{
    public class FinishShowTooltipStep
    {
        public SoftTutorialType TutorialType { get; set; }
        public Sprite Hole { get; set; }
        public int Step { get; set; }
        /// <summary>
        /// Both components are looked up on Root each time they are read; no reference is kept.
        /// </summary>
        private FreeBlastTapLogic TapLogic => Root.GetGlobalComponent<FreeBlastTapLogic>();
        private GameTrackingComponent Tracking => Root.GetGlobalComponent<GameTrackingComponent>();
        public void Invoke()
        {
            // Tap limiting and highlights are undone before the hole is removed.
            HideStep();
            DestroyHole();

            Track();
        }

        private void HideStep()
        {
            Tutorial.HideTutorialSpeechBubble();
            Tutorial.HideTutorialHand();
            Tutorial.RestoreHighlight();
            Tutorial.RestoreCharacter();
            // Null removes the tap restriction entirely, while an empty set would block every tap.
            TapLogic.LimitTapToTiles = null;
        }

        private void DestroyHole()
        {
            // Throws if Hole is null or has no parent, such as when no tile was found when the
            // step started.
            Hole.Parent.RemoveChild(Hole);
            Hole.Dispose();
            // Cleared so this object keeps no reference to the disposed sprite.
            Hole = null;
        }

        private void Track()
        {
            var trackingArgs = new TutorialInteractionArgs
            {
                tutorialAction = GetTutorialAction(),
                tutorialProgress = GetTutorialProgress()
            };
            Tracking.TutorialInteraction(trackingArgs);
        }

        private GameTrackingComponent.TutorialAction GetTutorialAction()
            => GameTrackingComponent.TutorialAction.TUTORIAL_ACTION_GOTO_NEXT;

        private GameTrackingComponent.TutorialProgress GetTutorialProgress()
        {
            // Uses the same lookup as the start step, so the open and go-next events report the
            // same progress.
            var tutorialProgress = UITutorialUtils.GetTrackingTutorialProgressByType(TutorialType, Step);
            return tutorialProgress;
        }
    }
}
