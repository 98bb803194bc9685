/*
 * Base for reward screens that form a linked chain. Each screen plays an optional audio action
 * when it enters the stage. When it is removed from the stage, it pushes its successor onto the
 * root menu stack, so chained rewards appear one after another.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Util;
using UserInterface.Components;

namespace UserInterface.Screens
{
    public abstract class RewardScreen : UIMenu
    {
        public RewardScreen NextRewardScreen { get; set; }
        public string AddToStageAudioActionLabel { get; set; }

        /// <summary>
        /// Yields this screen and then each successor in turn. For A whose next screen is B, it
        /// yields A then B, and a null successor ends the sequence.
        /// </summary>
        public IEnumerable<RewardScreen> RewardScreenChain => 
            MoreLinq.Yield(this)
                .Concat(NextRewardScreen?.RewardScreenChain ?? Enumerable.Empty<RewardScreen>());
        
        public void PushNextRewardScreen()
        {
            Root.Instance.MenuStack.Push(NextRewardScreen);
        }

        protected override void OnAddedToStage(object sender, System.EventArgs e)
        {
            base.OnAddedToStage(sender, e);
            PlayAudio(AddToStageAudioActionLabel);
        }

        protected override void OnRemovedFromStage(object sender, System.EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            if (NextRewardScreen != null)
                PushNextRewardScreen();
        }

        protected void PlayAudio(string actionLabel)
        {
            // Null or empty labels are skipped, and nothing plays when the root has no audio
            // actor.
            if (string.IsNullOrEmpty(actionLabel))
                return;
            
            var rootAudioActor = Root.Instance.AudioGlobalActor;
            rootAudioActor?.StartAction(actionLabel);
        }
    }
}
