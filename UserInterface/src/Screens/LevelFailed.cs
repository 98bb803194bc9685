/*
 * Shows the level-failed screen with a localized title and description, the selected character
 * playing a sad animation, a requirements bubble and a give-up button. Setup runs when the menu is
 * added to the stage and ends by playing the show animation. Tapping give-up plays the hide
 * animation, and only when that finishes does the screen pop itself and report the level as
 * failed.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Buttons;
using UserInterface.Components;
using UserInterface.MovieClips;
using Game.Characters;
using Game.Characters.Animators;
using Game.DataTables;
using Game.Utilities;
using Game.Rewards;
using Game.Scripts;
using Game.Scripts.Events;

namespace UserInterface.Screens
{
    public class LevelFailed : UIMenu
    {
        public Textfield textTitle;
        public Textfield textDesc;

        public ButtonGiveUp btnGiveUp;
        public TemplateBg bg;
        public OutOfMovesRequirements bubbleLarge;

        public MovieClip render;
        
        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            FlashTools.CenterPivot(textTitle);
            FlashTools.CenterPivot(textDesc);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Anchor(Ixtarex.Engine.UI.Layout.HorizontalAnchor.BothSides, 0);
            btnGiveUp.Anchor(Ixtarex.Engine.UI.Layout.VerticalAnchor.Bottom, 228);
            // The button is set up from the current level's life type.
            btnGiveUp.Init(Root.Instance.Level.Data.LifeType);

            textTitle.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.LevelFailedTitle");
            textDesc.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.LevelFailedDesc");

            CharacterManager manager = Root.GetGlobalComponent<CharacterManager>();
            Game.DataTables.CharacterData character = manager.SelectedCharacter;
            var loadedChar = FlashTools.LoadCharacter(render, character);
            // Loading may yield null, and the controller may be missing; the null-conditional
            // calls then skip the sad animation instead of throwing.
            var characterAnimationController = loadedChar?.GetComponent<CharacterAnimationController>();

            characterAnimationController?.ForceAnimation("sad", 0.0f, false, -1, true, false);

            bubbleLarge.SetRequirements();

            StartShowAnimation();
        }

        private void StartShowAnimation()
        {
            FlashTools.StartShowAnimation(new DisplayObject[] { textTitle, bubbleLarge }, new DisplayObject[] { textDesc, btnGiveUp });

            // The tap handler is attached only after the show animation has started.
            btnGiveUp.TouchTap += BtnClose_TouchTap;
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Detaching first means extra taps during the hide animation cannot start a second
            // hide or call Close twice.
            btnGiveUp.TouchTap -= BtnClose_TouchTap;

            // Close runs as the completion callback, so the menu stays on the stack until the hide
            // animation ends.
            FlashTools.StartHideAnimation(new DisplayObject[] { textTitle, bubbleLarge }, new DisplayObject[] { textDesc, btnGiveUp }, () => Close());
        }

        private void Close()
        {
            Root.Instance.MenuStack.Pop();
            // A failure reports an empty reward list.
            List<QuantifiedReward> collectedRewards = new List<QuantifiedReward>();

            GameLogic gameLogic = Root.GetGlobalComponent<GameLogic>();
            gameLogic.FinishLevel(GameLogic.LevelEndMode.Failure, collectedRewards, 0);
        }
    }
}
