/*
 * An object tutorial that waits a set delay, 1000 by default, before showing its tooltip and
 * highlighting tiles, and hands its tag and tap flags to the base constructor.
 */
namespace UserInterface.Tutorials
{
    public class DelayedObjectTutorial : ObjectTutorial
    {
        private readonly float delay;

        public DelayedObjectTutorial(SoftTutorialType tutorialType, float delay = 1000, bool getOnlyConnectedTags = false, bool noTap = false) : base(tutorialType, getOnlyConnectedTags, noTap)
        {
            this.delay = delay;

            GetOnlyConnectedTags = getOnlyConnectedTags;
            NoTap = noTap;
        }

        protected override void ShowTooltipAndHighlightTiles()
        {
            // The base method runs only once the tween's delayed call fires.
            Ixtarex.Engine.UI.Animation.Tween.DelayedCall(delay, _ => base.ShowTooltipAndHighlightTiles());
        }
    }
}
