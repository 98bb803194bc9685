/*
 * Shows a purchase reward screen by handing its work to three collaborators: an initializer bound
 * to this screen in Init, an asset loader that loads when the screen reaches the stage and is
 * disposed when it leaves the stack, and a reward shower that runs last. The back key maps to the
 * OK button.
 */
using System;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Logs;
using UserInterface.Components;

namespace UserInterface.Screens
{
    public class PurchaseSummary : RewardScreen {
        public Textfield textTitle;
        public Textfield textDesc;
        public Textfield textGoldAmount;
        public MovieClip iconGold;
        public MovieClip render;
        public MovieClip imageRender;
        public MovieClip ray;
        public UIButton btnOk;
        public MovieClip bundleItems;
        public TemplateBg bg; 
        public TemplateBg bgReward;

        public Screens.RewardSummaries.PurchaseSummaryInitializer Initializer { get; set; }
        public Screens.RewardSummaries.AssetLoader AssetLoader { get; set; }
        public Screens.RewardSummaries.RewardShower RewardShower { get; set; }

        protected override void Init()
        {
            // Initializer must be assigned before Init runs, because this binding happens here and
            // InitScreen is only called later, on stage entry.
            Initializer.Screen = this;
        }

		/// <summary>
		/// The event handler that is fired when the menu is added to the stage
		/// </summary>
		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			base.OnAddedToStage(sender, e);
            Initializer.InitScreen();
            AssetLoader.LoadAsset();
            // The base call already played AddToStageAudioActionLabel when one is set, so the
            // daily reward stinger is only a fallback when no label is configured, and at most one
            // of the two plays.
            if (string.IsNullOrEmpty(AddToStageAudioActionLabel))
            {
                PlayAudio("m_stinger_reward_daily");
            }
            RewardShower.ShowReward();
        }

		/// <summary>
		/// The screen is removed from the views stack
		/// </summary>
		/// <param name="actionArgs">The event args</param>
        public override void OnRemovedFromStack(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnRemovedFromStack(actionArgs);
            AssetLoader.Dispose();
        }


        public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnFocusIn(actionArgs);
            FlashTools.DisableUiInput(false, null);
        }
                
        public override InteractiveObject BackKeyHandler
        {
            get { return btnOk; }
        }
    }

}
