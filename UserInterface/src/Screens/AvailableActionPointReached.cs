/*
 * Shows a screen about the next locked character, with a mirrored character render, localized
 * texts and either a lone OK button or a Play and close pair. The constructor picks the button
 * mode once and wires the tap handlers. OnAddedToStage then lays out the screen, loads the
 * character and fills the texts each time the menu appears. OK and close pop the menu stack, while
 * Play redirects to the level intro.
 */
using Game.Components;
using Game.DataTables;
using Game.Levels;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using System;
using UserInterface.Components;
using UserInterface.MainMenuCommands;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    [FastAccess]
    public class AvailableActionPointReached : UIMenu
    {
        public class Redirection : UserInterface.Redirections.Redirection
        {
            public readonly bool ShowPlayButton;
            public Redirection(bool showPlayButton)
            {
                ShowPlayButton = showPlayButton;
            }
        }

        public TemplateBg bg;
        public Textfield textTitle;
        public Textfield textLeft;
        public Textfield textRight;
        public CharacterUnlockToken token;
        public MovieClip iconArrow;
        public MovieClip iconStar;
        public MovieClip iconLock;
        public UIButton btnOk;
        public UIButton btnClose;

        public AvailableActionPointReached(bool showPlayButton)
        {
            // Play mode needs both the caller's request and a playable level. A missing
            // LevelManager counts as no playable level, so the screen falls back to OK mode.
            var canPlay = showPlayButton
                && (Root.GetGlobalComponent<LevelManager>()?.HasPlayableLevel() ?? false);

            if (canPlay)
            {
                btnOk.LabelID = "UI.Play";
                btnOk.TouchTap += BtnPlay_TouchTap;
                btnClose.TouchTap += BtnClose_TouchTap;
            }
            else
            {
                btnOk.LabelID = "UI.OK";
                btnOk.TouchTap += BtnOk_TouchTap;
                // In OK mode the close button is hidden, so btnOk is the only way out.
                btnClose.Visible = false;
            }
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Anchor(Ixtarex.Engine.UI.Layout.HorizontalAnchor.CENTER);

            Topbar.Instance.Hide(true);

            // With a top notch, every child except the background and the close button moves down
            // by the notch height, so bg still fills the screen.
            if (Root.topNotchSize > 0)
            {
                var objectsWithoutBackground = new System.Collections.Generic.List<DisplayObject>(Children);
                objectsWithoutBackground.Remove(bg);
                objectsWithoutBackground.Remove(btnClose);

                foreach (var obj in objectsWithoutBackground)
                {
                    obj.Y = obj.Y + Root.topNotchSize;
                }
            }

            btnOk.Anchor(Ixtarex.Engine.UI.Layout.VerticalAnchor.BOTTOM, 228);

            var lastPlayedLevel = Root.GetGlobalComponent<PlayerSave>().LevelsCompleted;
            // The count of completed levels selects the next locked character, which may be null;
            // the load and texts below both allow for that.
            var nextUnlockedCharacter = HandleNewCharacters.GetNextLockedCharacter(lastPlayedLevel);

            var tokenRender = token.render;
            // Mirrors the token render horizontally whether or not a character is loaded into it.
            tokenRender.ScaleX = tokenRender.ScaleX * -1;

            if (nextUnlockedCharacter != null)
            {
                var render = token.render;
                var character = nextUnlockedCharacter;
                var propellerOrientation = false;
                float? miscSFXVolume = null;
                // Once the character object loads, its animator is pinned to the neutral pose.
                Action<Ixtarex.Engine.GameObject, bool> onLoad = (characterObject, b) => {
                    var animator = characterObject.GetComponent<Game.Characters.Animators.CharacterAnimationController>();
                    animator.DisableAnimatorWithClip("pose_neutral", 0f);
                };

                FlashTools.LoadCharacterAsyncAndContinueWith(render, character, propellerOrientation, miscSFXVolume, onLoad);
            }

            var nextCharacterName = Root.Instance.Localization.FormatString(nextUnlockedCharacter?.NameLocId ?? (LocId)"");
            textTitle.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.AvailableActionPointReachedTitle");
            // With no next character, the unlock level argument is null.
            textLeft.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.AvailableActionPointReachedLeft", nextCharacterName, nextUnlockedCharacter?.UnlockLevel);
            textRight.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.AvailableActionPointReachedRight");

            // Re-enables UI input once setup ends.
            FlashTools.DisableUiInput(false);
        }

        private void BtnOk_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            StartHideAnimation();
        }

        private void BtnPlay_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Redirect(new UserInterface.Screens.LevelIntro.Redirection());
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            StartHideAnimation();
        }

        /// <summary>
        /// Pops the menu stack at once, with no animation, for both OK and close.
        /// </summary>
        private void StartHideAnimation()
        {
            MenuStack.Pop();
        }

        /// <summary>
        /// Back-key handling targets btnOk, which carries the Play or OK handler chosen in the
        /// constructor.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnOk;
    }
}
