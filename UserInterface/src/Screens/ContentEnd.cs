/*
 * A screen that dims the background, hides the top bar, shows a localized title and description,
 * loads a fixed character model into the render clip and plays a show animation. Input is blocked
 * on arrival and unblocked only in the show animation's completion callback, which is also where
 * the close button gets its handler. Closing plays the hide animation and removes the menu from
 * the stack. Leaving the stage cancels any character load still running and invokes the tween
 * token.
 */
using Game.Characters.Animators;
using Game.Components;
using Game.DataTables;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UserInterface.Components;
using UserInterface.MainMenuCommands;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    public class ContentEnd : UIMenu
    {
        public TemplateBg bg;
        public Textfield textTitle;
        public Textfield textDesc;
        public MovieClip render;
        public UIButton btnClose;

        CancellationTokenSource cts;
        TweenCancellationToken tcts;
        DisplayObject[] topObjects;
        DisplayObject[] bottomObjects;
        DisplayObject[] buttonObjects;
        List<object> fadeObjects;

        /// <summary>
        /// True when no locked character is left for the player's progress. A save whose
        /// completed-levels list is empty counts as 0 levels passed; otherwise the save's
        /// LevelsCompleted value goes to the lookup.
        /// </summary>
        public static bool HasAllCharacters()
        {
            int levelsPassed = Root.GetGlobalComponent<PlayerSave>().SaveData.LevelsCompleted.Count < 1 ? 0 : Root.GetGlobalComponent<PlayerSave>().LevelsCompleted;
            CharacterData nextCharacter = HandleNewCharacters.GetNextLockedCharacter(levelsPassed);

            return (nextCharacter == null);
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            // New tokens on each stage entry. The CancellationTokenSource is cancelled in
            // OnRemovedFromStage, so a character load still in flight stops once the screen
            // leaves.
            cts = new CancellationTokenSource();
            tcts = new TweenCancellationToken();

            // Input stays blocked until the show animation completes, so the close button cannot
            // be tapped mid-animation.
            FlashTools.DisableUiInput(true, Name);

            this.bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Topbar.Instance.Hide(true);

            //INIT LAYOUT
            Anchor(Ixtarex.Engine.UI.Layout.HorizontalAnchor.Center, 0);

            //INIT OBJECTS
            topObjects = new DisplayObject[] { textTitle };
            bottomObjects = new DisplayObject[] { textDesc, render };
            buttonObjects = new DisplayObject[] { btnClose };

            // Created before LoadCharacter starts so the loaded model can be appended to it. The
            // same list is passed to both the show and hide animations.
            fadeObjects = new List<object>();
            // Not awaited: the text, layout and show animation below run while the model is still
            // loading.
            MoreAsync.FireAndForgetTask(LoadCharacter());

            //INIT TEXT
            textTitle.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.ContendEndTitle");
            textDesc.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.ContendEndDesc");
            textDesc.VAlign = TextFormatVAlign.MIDDLE;

            //INIT LAYOUT           
            FlashTools.VerticalCenterDisplayObjects(new DisplayObject[] { render, textDesc }, textTitle, btnClose, 48);

            //START ANIMATION
            FlashTools.StartShowAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, 
                () =>
                {
                    Root.GetGlobalComponent<Game.Tracking.GameTrackingComponent>().UiEvent(Game.Tracking.GameTrackingComponent.UiAction.CHARACTER_CONTENT_END_SCREEN_DISPLAYED);
                    FlashTools.DisableUiInput(false, Name);

                    // Subscribed only after the show animation ends, together with unblocking
                    // input.
                    btnClose.TouchTap += BtnClose_TouchTap;
                }, 
                null);
        }

        void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Unsubscribed first, so a second tap cannot start the hide animation again.
            btnClose.TouchTap -= BtnClose_TouchTap;

            FlashTools.StartHideAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () =>
            {              
                // Runs only once the hide animation has finished.
                Root.Instance.MenuStack.Remove(this);
            }, null);         
        }

        async Task LoadCharacter()
        {
            var characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
            // Always loads this one fixed character key, whatever the player has unlocked.
            var characterData = characterDataTable.Characters["C_MinnieVacation"];

            var go = await FlashTools.LoadCharacterAsync(render, characterData, false, null, cts.Token);

            // A null result leaves the render clip empty and fadeObjects unchanged. Otherwise the
            // model joins the faded objects and is forced into its "pose_show" animation.
            if (go != null)
            {
                fadeObjects.Add(go);               
                go.GetComponent<CharacterAnimationController>().ForceAnimation("pose_show", 0, true, 0, true, false);               
            }
           
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            // Null-conditional because both tokens are only created in OnAddedToStage.
            cts?.Cancel();

            tcts?.Invoke(false);
        }
    }
}
