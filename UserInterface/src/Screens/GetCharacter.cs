/*
 * Presents a newly claimed character on a full-screen reward menu and removes itself from the menu
 * stack once the player confirms. When the screen is added to the stage it lays out its text,
 * transparent render layers and claim button, then starts a timed sequence. That sequence loads
 * the effect templates and the character model, plays the audio cues and reveals the labels one
 * after another. Every tween and delayed call shares one cancellation token, which Close cancels.
 * A tap on the claim button either waits for a follow-up popup to return focus or closes the
 * screen at once.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using Game;
using Game.Utils;

namespace UserInterface.Screens
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class GetCharacter : RewardScreen
    {
        #region FlashElements
        public Textfield textCharacterName;
        public Textfield textSkillDesc;
        public Textfield textTitle;
        public Textfield textYourReward;
        public Components.UIButton btnClaim;
        public MovieClip render;
        public MovieClip renderFront;
        public MovieClip renderBack;
        public MovieClips.IPLogo logo;
        public MovieClip iconSkill;
        public Components.TemplateBg bg;
        public MovieClip ray;
        #endregion

        /// <summary>
        /// Offset and duration handed to FlashEffect in ShowCharacter for the character's colour
        /// fade, along with the rim texture path below.
        /// </summary>
        private readonly Time colorFadeOffset = Time.Zero;
        private readonly Time colorFadeDuration = Time.FromSeconds(1.8f);
        private const string rimTextureOverride = "Textures/Characters/rimlight_2.tga";

        Game.DataTables.CharacterData character;
        private readonly string titleId;
        GameObject backObject = null;
        GameObject frontObject = null;
        GameObject characterAnchor = null;
        GameObject characterObject = null;
        GameObject keychainObject = null;
        /// <summary>
        /// Shared by every tween and delayed call this screen starts, so that Close can cancel any
        /// still pending in one step.
        /// </summary>
        TweenCancellationToken tweenCancellationToken = new TweenCancellationToken();
        Game.Characters.Animators.CharacterAnimationController characterController = null;
        /// <summary>
        /// When true, the rate-game popup is skipped after claiming.
        /// </summary>
        bool transactionReward;


        public GetCharacter(Game.DataTables.CharacterData characterClaimed, string titleId = null, bool transactionReward = false)
        {
            // The screen below stays visible only until StartAcquisitionAnimation sets this back
            // to false, and the top bar is hidden as soon as the screen is built.
            IsKeepingBelowVisible = true;
            character = characterClaimed;
            UserInterface.MovieClips.Topbar.Instance.Hide(true);
            this.titleId = titleId;
            this.transactionReward = transactionReward;
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            bg.BgTemplateName = "Templates/BGRadial/BgAquisition.tx";

            FlashTools.CenterPivot(textCharacterName);
            FlashTools.CenterPivot(textSkillDesc);
            FlashTools.CenterPivot(textTitle);
            FlashTools.CenterPivot(textYourReward);

            // Half the viewport size, so the fully transparent rectangles span the whole viewport
            // around the layer origin: with a width of 1920 the rectangle runs from x = -960 to
            // 960.
            float widthDiv = Stage.LocalViewport.Width / 2;
            float heightDiv = Stage.LocalViewport.Height / 2;

            renderFront.RemoveAllChildren();
            renderFront.Graphics.BeginFill(new Color32(255, 255, 255, 0));
            renderFront.Graphics.DrawRect(-widthDiv, -heightDiv, Stage.LocalViewport.Width, Stage.LocalViewport.Height);

            renderBack.RemoveAllChildren();
            renderBack.Graphics.BeginFill(new Color32(255, 255, 255, 0));
            renderBack.Graphics.DrawRect(-widthDiv, -heightDiv, Stage.LocalViewport.Width, Stage.LocalViewport.Height);

            btnClaim.TouchTap += Claim_TouchTap;
            btnClaim.MouseEnabled = false;
            btnClaim.Visible = false;
            btnClaim.Anchor(Ixtarex.Engine.UI.Layout.VerticalAnchor.Bottom, 42f);
            btnClaim.Anchor(Ixtarex.Engine.UI.Layout.HorizontalAnchor.Center, 0);

            // Places the name label below the render area, with the icon and skill text stacked
            // under it. With a viewport height of 1080 and a render height of 400, heightYOffset
            // is 740, the icon sits 224 below the name and the skill text 58 below the icon.
            float heightYOffset = (Root.Instance.LocalViewport.Height + render.Height) / 2;
            float maxHeight = btnClaim.GetBounds(this).Top - heightYOffset;

            textCharacterName.Y = heightYOffset - textCharacterName.Height / 2;
            iconSkill.Y = textCharacterName.Y + 224;
            textSkillDesc.Y = iconSkill.Y + 58;

            textTitle.X = (this.Stage.LocalViewport.Width - textTitle.Width) / 2;
            textYourReward.X = (this.Stage.LocalViewport.Width - textYourReward.Width) / 2;
            logo.X = (this.Stage.LocalViewport.Width - textTitle.Width) / 2;
            textSkillDesc.X = (this.Stage.LocalViewport.Width - textSkillDesc.Width) / 2;
            textCharacterName.X = (this.Stage.LocalViewport.Width - textCharacterName.Width) / 2;
            // Every element in this chain takes btnClaim.X, which the horizontal centre anchor
            // above has already set.
            renderBack.X = renderFront.X = iconSkill.X = btnClaim.X = logo.X = render.X = bg.X = btnClaim.X;
            renderFront.Y = renderBack.Y = heightDiv;
            HAnchor = HorizontalAnchor.Center;

            SuspendLayout();
            // A title id shows the localized title and reward caption and hides the logo. Without
            // one, both texts are blank and the logo stays only when the language code is "en".
            if (titleId != null)
            {
                textTitle.HtmlText = Root.Instance.Localization.FormatString(titleId);
                textYourReward.HtmlText = Root.Instance.Localization.FormatString("UI.GetRewardYourReward");
                logo.Visible = false;
            }
            else
            {
                textTitle.HtmlText = textYourReward.HtmlText = string.Empty;
                if (Root.Instance.Localization.Language.LanguageCode != "en")
                {
                    logo.Visible = false;
                }
            }
            FlashTools.DisableUiInput(false);
            StartAcquisitionAnimation();
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            // Dropping the controller makes the pending idle and celebrate calls, which use ?., do
            // nothing once the screen has left the stage.
            characterController = null;
        }

        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);

            float stageHeight = Stage.LocalViewport.Height;
            // Keeps the render 100 above the vertical centre: a stage height of 1080 gives
            // render.Y = 440.
            render.Y = (stageHeight / 2) - 100f;
        }

        /// <summary>
        /// The back key is routed to the claim button.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnClaim;

        public void StartAcquisitionAnimation()
        {
            FlashTools.CenterPivot(textCharacterName);

            Game.Components.MaterialFade bgFade = bg.gameObject.GetOrAddComponent<Game.Components.MaterialFade>();

            IsKeepingBelowVisible = false;
            // The background material's weight is tweened from 0, while the delayed calls below
            // run in order: character load at 700, keychain erosion at 850, idle at 2500 and
            // celebrate at 3000. Erosion comes after the load because it needs the keychain object
            // that the load sets.
            Tween.From(bgFade, 500, new TweenProperties(new { weight = 0f }), tweenCancellationToken); 

            Tween.DelayedCall(700, param => ShowCharacter(), null, tweenCancellationToken);
            Tween.DelayedCall(850, param => ErodeKeychain(), null, tweenCancellationToken);
            Tween.DelayedCall(2500, param => characterController?.ResetToIdle(), null, tweenCancellationToken);
            Tween.DelayedCall(3000, param => characterController?.PlayCelebrate(false), null, tweenCancellationToken);

            // Each label scales up from half size and fades in, in a staggered order: title and
            // caption first, then name, logo, skill text and icon, and the claim button last.
            Tween.From(textTitle, 400, new TweenProperties(new { scaleX = 0.5f, scaleY = 0.5f, alpha = 0f }, 4500, Easing.Cubic.EaseOut), tweenCancellationToken);
            Tween.From(textYourReward, 400, new TweenProperties(new { scaleX = 0.5f, scaleY = 0.5f, alpha = 0f }, 4500, Easing.Cubic.EaseOut), tweenCancellationToken);
            Tween.From(textCharacterName, 400, new TweenProperties(new { scaleX = 0.5f, scaleY = 0.5f, alpha = 0f }, 5000, Easing.Cubic.EaseOut), tweenCancellationToken);
            Tween.From(logo, 400, new TweenProperties(new { scaleX = 0.5f, scaleY = 0.5f, alpha = 0f }, 5400, Easing.Cubic.EaseOut), tweenCancellationToken);
            Tween.From(textSkillDesc, 400, new TweenProperties(new { scaleX = 0.5f, scaleY = 0.5f, alpha = 0f }, 5600, Easing.Cubic.EaseOut), tweenCancellationToken);
            Tween.From(iconSkill, 400, new TweenProperties(new { scaleX = 0.5f, scaleY = 0.5f, alpha = 0f }, 5600, Easing.Cubic.EaseOut), tweenCancellationToken);
            TweenProperties claimProperties = new TweenProperties(new { scaleX = 0.5f, scaleY = 0.5f, alpha = 0f }, 6200, Easing.Elastic.EaseOut);
            // The button only accepts input after its entrance tween ends. At that point the
            // per-frame anchor tracking stops and the main menu map is hidden if one exists.
            claimProperties.OnComplete += param =>
            {
                btnClaim.MouseEnabled = true;
                render.EnterFrame -= UpdateCharacterRenderPosition;
                Root.GetGlobalComponent<Game.Scripts.MainMenuLogic>()?.Map?.Hide();
            };
            Tween.From(btnClaim, 400, claimProperties, tweenCancellationToken);
        }

        private void ShowCharacter()
        {
            backObject = FlashTools.LoadTemplate(renderBack, 
                "Templates/Meshes/FX/fx_character_acquisition_back.tx", 
                    1.5f, displayAlign: FlashTools.DisplayAlign.FIT);
            frontObject = FlashTools.LoadTemplate(renderFront,
                "Templates/Meshes/FX/fx_character_acquisition_front.tx", 
                    1.5f, displayAlign: FlashTools.DisplayAlign.FIT);
            // The character's parent is later moved to follow this named child of the front effect
            // every frame.
            characterAnchor = frontObject.GetChildByName("CharacterAndChain_move", false);

            characterObject = FlashTools.LoadCharacter(render, character);

            characterController = characterObject.GetComponent<Game.Characters.Animators.CharacterAnimationController>();
            keychainObject = characterObject.GetChildByName("keychain_bdae", true);

            Vector3 characterPos = characterAnchor.WorldPosition;

            // This subscription keeps the character on the animated anchor until the claim tween's
            // completion removes it.
            render.EnterFrame += UpdateCharacterRenderPosition;

            Root.Instance.AudioGlobalActor?.SetState("characters", character.IPId);
            Root.Instance.AudioGlobalActor?.StartAction("m_character_unlock");
            Root.Instance.AudioGlobalActor?.StartAction("sfx_character_anim_unlock");

            // Localization keys are built from data ids: for a character Id of "X", the name key
            // is "Characters.X_Uppercase", and the skill text uses "Skills.<SkillId>_desc".
            string charNameLocId = "Characters." + character.Id;
            textCharacterName.AntiSpillType = textSkillDesc.AntiSpillType = AntiSpillType.Center;
            textCharacterName.VAlign = textSkillDesc.VAlign = TextFormatVAlign.Center;

            textCharacterName.HtmlText = Root.Instance.Localization.FormatString(charNameLocId + "_Uppercase");
            textSkillDesc.HtmlText = Root.Instance.Localization.FormatString("Skills." + character.SkillId + "_desc");
            iconSkill.GotoAndStop(character.UI_SkillType);

            logo.ShowLogo(character.IPId);

            btnClaim.Visible = true;
            btnClaim.LabelID = "UI.Greet";

            characterObject.FlashEffect(colorFadeDuration, colorFadeOffset,
            Game.Colors.fromColor, Game.Colors.toColor, rimTextureOverride);
        }

        private void UpdateCharacterRenderPosition(object sender, EventArgs e)
        {
            // Moves the model's parent rather than the model, so a parent is required.
            if (characterObject.Parent != null)
            {
                characterObject.Parent.WorldPosition = characterAnchor.WorldPosition;
            }
        }

        private void ErodeKeychain()
        {
            // The keychain child may be absent from a character, and in that case no erosion clip
            // is played.
            if (keychainObject != null)
            {
                keychainObject.GetComponent<Ixtarex.Engine.EmbeddedAnimatorComponent>().CurrentClipName = "erosion";
                keychainObject.GetComponent<Ixtarex.Engine.EmbeddedAnimatorComponent>().Loop = false;
            }
        }

        void Claim_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Unsubscribing first means only the first tap runs this flow.
            btnClaim.TouchTap -= Claim_TouchTap;

            characterObject.Parent.WorldPosition = default(Vector3);

            // The follow-ups are tried in a fixed order: the unlock notification, then the
            // rate-game popup (only for non-transaction rewards), then the end-of-content menu,
            // otherwise an immediate close.
            bool isTriggered = NotificationTrigger.TriggerCharacterUnlock(character);

            if (isTriggered)
            {
                // Everything except the background is hidden while the notification shows, so only
                // the backdrop remains behind it.
                foreach (DisplayObject child in this.Children)
                {
                    if (child != bg)
                    {
                        child.Visible = false;
                    }
                }

                // The screen closes when it regains focus, which is after the popup on top of it
                // is gone.
                this.FocusIn += OnNotificationPop;
            }
            else if (RateGame.IsAllowedShowPopUpRateGame(character.UnlockLevel) && !transactionReward)
            {
                Root.Instance.MenuStack.Push(new RateGame(this, character));
                FocusIn += OnNotificationPop;
            }
            else if (ContentEnd.HasAllCharacters())
            {
                Root.Instance.MenuStack.Push(new ContentEnd());
                FocusIn += OnNotificationPop;
            }
            else
            {
                Close();
            }
        }

        void OnNotificationPop(object sender, EventArgs args)
        {
            // The handler removes itself first, so it fires only once.
            FocusIn -= OnNotificationPop;
            Close();
        }

        public override void OnRemovedFromStack(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnRemovedFromStack(actionArgs);
            // The menu audio action is started again when this screen leaves the menu stack.
            Root.Instance.AudioGlobalActor?.StartAction("m_menu");
        }

        void Close()
        {
            // Input is disabled and pending tweens are cancelled before removal, so no delayed
            // call runs against a screen that has already been removed.
            FlashTools.DisableUiInput(true);
            tweenCancellationToken.Invoke();
            Root.Instance.MenuStack.Remove(this);
        }
    }
}
