/*
 * Drives the in-game skill meter and its use button for one character. Init wires the control to
 * the character's skill, to its animation controller and to the level-end event. It fills skillBar
 * from SkillScore against the level's charge threshold and places the button and the ready bubble.
 * When the bar fills, or a prepared skill cannot run, ShowSkillGathered plays the cover, bubble
 * and ray animations and makes the button clickable once they finish. A tap blocks input, hides
 * the display and waits on the ticker for the board darkening transition before the skill is
 * played or prepared; removal from the stage undoes the subscriptions.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Animation;
using Game.Characters;
using Ixtarex.Engine.UI.Flash.Display;
using Game;
using Game.Characters.Animators;
using Game.CharacterSkills;
using Game.Scripts.CharacterSkills;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Scripts;
using Game.LevelEnd;
using Game.Tracking;
using Ixtarex.Util;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Components;
using Game.DataTables;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine;
using UserInterface.Components;
using System.Runtime.CompilerServices;
using UserInterface.Screens;
using UserInterface.Utils;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    [FastAccessClass]
    public class SkillDisplayOriginal : Control
    {
        public MovieClip icon = null;

        public UIButton btnAdd = null;

        public SkillBarOriginal skillBar = null;

        public IngameSkillReady bubble = null;

        public IngameHUDSkillButtonOriginal btnSkill = null;

        private Character character;

        /// <summary>
        /// Raised only after the cover fade-out completes, when btnSkill has been made clickable
        /// again.
        /// </summary>
        public event Action OnBtnSkillEnabled;

        /// <summary>
        /// Raised at the start of every ShowSkillGathered call, before any animation starts.
        /// </summary>
        public event Action OnSkillGathered;

        /// <summary>
        /// Ticker elapsed time taken when the button is tapped; DelayedSkillActivation measures the
        /// wait from it.
        /// </summary>
        private long skillBarButtonPressedAt;

        /// <summary>
        /// Input block taken on tap; it is disposed when the skill is prepared, either in the
        /// no-animation branch of DelayedSkillActivation or in the prepare-skill animation handler.
        /// </summary>
        private Game.Components.InputBlockScope inputBlock = null;

        /// <summary>
        /// Cached once in the constructor so OnLevelEnding can be unsubscribed from the same
        /// instance on removal.
        /// </summary>
        private Game.Scripts.GameLogic gamelogic;

        public SkillDisplayOriginal()
        {
            // The constructor uses skillBar, icon and btnAdd directly, so these children must
            // already be assigned when its body runs.
            this.RemovedFromStage += new EventHandler(this.SkillDisplay_RemovedFromStage);
            this.skillBar.ValueChange += new ValueChangeDelegate(this.SkillBar_ValueChange);
            this.skillBar.OnFilled += new EventHandler(this.ShowSkillGathered);
            this.icon.Visible = (this.btnAdd.Visible = false);
            gamelogic = Root.GetGlobalComponent<Game.Scripts.GameLogic>();
        }

        /// <summary>
        /// Must be called after the control has an IngameHUD parent, since the x position is
        /// computed from that parent's bgRequirements.
        /// </summary>
        public void Init(Character character)
        {
            this.character = character;

            this.CreateCancellation();

            //Set skill meter.
            Root.Instance.Stage.World.Context.Post(t => 
            {
                // The first meter fill is posted to the world context with this control as state,
                // not run inline; later changes arrive through Skill_PropertyChanged.
                RefreshSkillButton(character.Skill);
            }, this);

            gamelogic.OnLevelEnding += new Action<LevelEndSequence>(OnLevelEnding);

            // The icon mesh is only rendered when something has made icon visible, since the
            // constructor and SkillBar_ValueChange both hide it.
            if (this.icon.Visible)
            {
                ItemData itemData;
                Root.GetGlobalComponent<ItemDataTable>().Items.TryGetValue(character.RequiredTag, out itemData);
                new BdaeToTexture(itemData.MeshTemplate, this.icon);
            }
            this.btnSkill.TouchTap += new TouchEventHandler(this.BtnSkill_TouchTap);

            if (character.AnimationController != null)
            {
                character.AnimationController.OnPrepareSkillEvent += new Action(this.CharacterAnimationController_OnPrepareSkillEvent);
            }

            character.Skill.PropertyChanged += new Ixtarex.Engine.Component.PropertyChangedDelegate(this.Skill_PropertyChanged);

            // The button and bubble start hidden; ShowSkillGathered is what reveals them.
            this.btnSkill.Visible = this.bubble.Visible = false;

            ResetPosition();

            //Reset x pos
            var parentScreenIngameHUD = Parent as IngameHUD;
            // Converts the parent's bgRequirements x, with y set to 0, into this control's local
            // space, so the button and bubble line up horizontally with that element.
            Vector2 parentOffset = FlashTools.LocalToOtherLocal(parentScreenIngameHUD, this, new Vector2(parentScreenIngameHUD.bgRequirements.X, 0.0f));
            this.btnSkill.X = this.bubble.X = parentOffset.X;

            //Set correct distance between btnSkill and popup bubble.
            this.bubble.Y = -bubble.bg.Height + 50f;
            // The button sits 96 below the bubble, which is lifted by its own height minus 50; for
            // a bubble height of 200 that gives bubble Y -150 and button Y -54.
            this.btnSkill.Y = this.bubble.Y + 96f;
        }

        /// <summary>
        /// Anchors the whole control at the screen position of the target node found by
        /// CharacterManager, then moves it 40 further down.
        /// </summary>
        private void ResetPosition()
        {
            GameObject goTarget = Root.GetGlobalComponent<Game.Characters.CharacterManager>().FindTargetNode();
            this.SetPositionFromWorldPos(goTarget.WorldPosition);

            this.Y += 40f;
        }

        private void CharacterAnimationController_OnPrepareSkillEvent()
        {
            // The input block from the tap is released as soon as the animation reaches the
            // prepare point, whichever branch follows.
            this.inputBlock?.Dispose();
            this.inputBlock = null;

            bool skillConditions = Root.Instance.GameLogic.IsLevelEnded;
            bool characterConditions = this.character.Skill.HasEnoughSkillPoints() && this.character.Skill.HasEffect();
            // The skill is prepared only while the level is still running and the character has
            // enough points and an effect; otherwise the ready state is shown again so the button
            // returns.
            if (!skillConditions && characterConditions)
            {
                PrepareCharacterSkill(this.character);
            }
            else
            {
                ShowSkillGathered(null, EventArgs.Empty);
            }
        }

        private void BtnSkill_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The tap is tracked even when it is then ignored because of the level state or skill
            // conditions.
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.GAMEPLAY_TAP_ON_USE_SKILL_BUTTON);

            GameLogic gameLogic = Root.Instance.GameLogic;

            if (!gameLogic.IsLevelEnded && this.character.Skill.CanActivate())
            {
                IEnumerable<CrabAnimationController> crabs = Root.Instance.Stage.World.EnumerateActiveComponents<CrabAnimationController>();
                // Activation is refused while any active crab controller reports IsFulfilled or
                // any flyer is still in progress, and the tap then does nothing.
                if (crabs.None(crab => crab.IsFulfilled) && gameLogic.InProgressFlyerCount == 0)
                {
                    this.inputBlock = Root.GetGlobalComponent<Game.Components.InputHandler>().BlockInput("SkillDisplay");

                    Root.GetGlobalComponent<EventManager>().OnSkillButtonPressed?.Invoke();
                    this.skillBarButtonPressedAt = Ticker.Instance.GetElapsedTime();
                    // Activation is deferred: DelayedSkillActivation is polled every tick until
                    // the darkening transition has had time to run.
                    Ticker.Instance.Tick += DelayedSkillActivation;

                    this.btnSkill.Visible = false;
                    // Detaching the per-frame handler stops it from setting the hidden button's
                    // alpha again.
                    this.btnSkill.EnterFrame -= new EventHandler(BtnSkill_EnterFrame);
                    this.bubble.Visible = false;

                    SetVisible(false);
                }
            }
        }

        public void SetVisible(bool isVisible)
        {
            this.Visible = isVisible;
        }

        /// <summary>
        /// Pops icon, skillBar and btnAdd from near-zero scale back to 1 with a bounce, raising
        /// Delay by 150 before each later call; skillBar only has its ScaleX shrunk first.
        /// </summary>
        public void FadeIn()
        {
            icon.ScaleY = icon.ScaleX = skillBar.ScaleX = btnAdd.ScaleY = btnAdd.ScaleX = 0.01f;
            var tweenProp = new TweenProperties(new { ScaleX = 1f, ScaleY = 1f });
            tweenProp.Ease = Easing.Bounce.EaseOut;
            TweenFactory.To(icon, 150, tweenProp);
            tweenProp.Delay += 150;
            TweenFactory.To(skillBar, 150, tweenProp);
            tweenProp.Delay += 150;
            TweenFactory.To(btnAdd, 150, tweenProp);
        }

        /// <summary>
        /// Any meter change restores the icon's scale, pulses it once over 400 and hides both icon
        /// and btnAdd.
        /// </summary>
        private void SkillBar_ValueChange(object sender, ValueChangeEventArgs e)
        {
            icon.ScaleX = icon.ScaleY = 1f;
            this.icon.AnimatePulse(400f, 1);
            this.icon.Visible = btnAdd.Visible = false;
        }

        /// <summary>
        /// Opens the BuySkill screen for the current character with a blur, without awaiting it,
        /// and only while the level has not ended.
        /// </summary>
        private void BtnAdd_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (!Root.Instance.GameLogic.IsLevelEnded)
            {
                BuySkill buySkill = new BuySkill(this.character);
                MoreAsync.FireAndForgetTask(FlashTools.PushScreenWithBlurAsync(buySkill));
            }
        }

        private void SkillDisplay_RemovedFromStage(object sender, EventArgs e)
        {
            // The handler removes itself so the teardown below runs once per subscription.
            this.RemovedFromStage -= new EventHandler(this.SkillDisplay_RemovedFromStage);

            if (this.gamelogic != null)
            {
                this.gamelogic.OnLevelEnding -= new Action<LevelEndSequence>(OnLevelEnding);
            }

            if (this.btnSkill != null)
            {
                this.btnSkill.EnterFrame -= new EventHandler(BtnSkill_EnterFrame);
                this.btnSkill.TouchTap -= new TouchEventHandler(this.BtnSkill_TouchTap);
            }

            if (this.character != null)
            {
                this.character.Skill.PropertyChanged -= new Ixtarex.Engine.Component.PropertyChangedDelegate(this.Skill_PropertyChanged);

                var charAnimCtrl = this.character.AnimationController;
                if (charAnimCtrl != null)
                {
                    charAnimCtrl.OnPrepareSkillEvent -= new Action(this.CharacterAnimationController_OnPrepareSkillEvent);
                }
            }

            if (this.skillBar != null)
            {
                this.skillBar.ValueChange -= new ValueChangeDelegate(this.SkillBar_ValueChange);
                this.skillBar.OnFilled -= new EventHandler(this.ShowSkillGathered);
            }
        }

        /// <summary>
        /// Only the alpha updates stop here; the button keeps whatever alpha and visibility it last
        /// had.
        /// </summary>
        private void OnLevelEnding(LevelEndSequence obj)
        {
            if (this.btnSkill != null)
            {
                this.btnSkill.EnterFrame -= new EventHandler(BtnSkill_EnterFrame);
            }

        }

        private void DelayedSkillActivation(object sender, EventArgs e)
        {
            // The transition length is scaled by 1000 before it is compared with the ticker's
            // elapsed time; a length of 0.5 means waiting until 500 has elapsed since the tap.
            if ((Ticker.Instance.GetElapsedTime() - skillBarButtonPressedAt) >= Root.GetGlobalComponent<Game.BoardEffects.BoardEffectManager>().SkillBoardDarkenInTransitionLength * 1000f)
            {
                // Unsubscribing first ensures the activation runs only once per tap.
                Ticker.Instance.Tick -= DelayedSkillActivation;
                // With an animation controller the skill is only played here, and the
                // prepare-skill event handler later releases input and prepares it; without one,
                // both happen directly.
                if (this.character.AnimationController != null)
                {
                    this.character.AnimationController.PlayUseSkill();
                }
                else
                {
                    this.inputBlock?.Dispose();
                    this.inputBlock = null;

                    PrepareCharacterSkill(this.character);
                }
            }
        }

        private void PrepareCharacterSkill(Character character)
        {
            character.Skill.Prepare();
        }

        #region EventHandling

        private void RefreshSkillButton(Game.Scripts.CharacterSkills.CharacterSkill skill)
        {
            // The meter value is the score divided by the level's charge threshold, with the float
            // casts making it a fractional division; 15 points with 30 tiles to charge gives 0.5.
            skillBar.Value = ((float)skill.SkillScore / (float)Root.Instance.Level.GetComponent<Game.CharacterSkills.SkillCharge>().NumTilesToChargeSkill);
        }

        private void ShowSkillGathered(object sender, EventArgs e) => ShowSkillGathered();

        private void ShowSkillGathered()
        {
            OnSkillGathered?.Invoke();

            // Timing in milliseconds: animTime is 500 and animDelay is 350.
            float animTime = 0.5f * 1000f;
            float animDelay = animTime - 150f;

            Sprite cover = FlashTools.CreateCover(this.Stage.LocalBounds, 128);
            // The cover spans the stage bounds and is shifted back by this control's own position
            // so that it lines up with the stage.
            cover.X = -X;
            cover.Y = -Y;
            // Inserting at the bubble's index keeps the cover behind the bubble and above the
            // children before it.
            this.AddChildAt(cover, this.GetChildIndex(bubble));
            // The cover fades in over 250. Then the bubble grows from 0.4 scale and zero alpha
            // while the cover fades out, both over 500 after a 350 delay.
            TweenFactory.From(cover, animTime / 2f, new TweenProperties(new { Alpha = 0f }) { OnComplete = (object param) =>
            {
                bubble.Visible = true;
                bubble.Alpha = 0f;
                bubble.ScaleX = bubble.ScaleY = 0.4f;
                TweenFactory.To(bubble, animTime, new TweenProperties(new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f }, animDelay, Easing.Cubic.EaseOut));

                TweenFactory.To(cover, animTime, new TweenProperties(new { Alpha = 0f }, animDelay) { OnComplete = (object p) =>
                {
                    // Only at the end of the fade-out is the cover removed, the button made
                    // clickable and OnBtnSkillEnabled raised.
                    cover.Parent.RemoveChild(cover); btnSkill.MouseEnabled = true; OnBtnSkillEnabled?.Invoke();
                } });
            } });

            btnSkill.Visible = true;
            btnSkill.EnterFrame -= new EventHandler(BtnSkill_EnterFrame);
            // The handler is removed before it is added, so repeated calls leave a single
            // EnterFrame subscription.
            btnSkill.EnterFrame += new EventHandler(BtnSkill_EnterFrame);
            // The button stays unclickable until the cover tween completes, which prevents taps
            // during the reveal.
            btnSkill.MouseEnabled = btnSkill.MouseChildren = false;

            AnimPopupRay effect = new AnimPopupRay();
            effect.X = btnSkill.X;
            effect.Y = btnSkill.Y;
            effect.ScaleX = effect.ScaleY = 0.2f;
            effect.Alpha = 0f;
            this.AddChildAt(effect, this.GetChildIndex(btnSkill));
            // The ray effect is inserted just below the button and grows to 1.4 scale at half
            // alpha, with Yoyo set. Afterward it shrinks to 0.1 after a 350 delay and is then
            // removed and disposed.
            TweenFactory.To(effect, 500f, new TweenProperties(new { Alpha = 0.5f, ScaleX = 1.4f, ScaleY = 1.4f }, 0, Easing.Cubic.EaseOut) { Yoyo = true, OnComplete = (object param) =>
            {
                TweenFactory.To(effect, 500f, new TweenProperties(new { ScaleX = 0.1f, ScaleY = 0.1f }, animDelay, Easing.Cubic.EaseOut) { OnComplete = (object p) =>
                {
                    this.RemoveChild(effect);
                    effect.Dispose();
                }});
            } });

            // The button pops in from 0.4 scale with an elastic ease.
            TweenFactory.From(btnSkill, 500f, new TweenProperties(new { ScaleX = 0.4f, ScaleY = 0.4f }, 0, Easing.Elastic.EaseOut));

            Root.Instance.AudioGlobalActor?.StartAction("sfx_skill_ready");
        }

        private void BtnSkill_EnterFrame(object sender, EventArgs e)
        {
            // The button is visible only when no active crab is fulfilled and a StagedLevel exists
            // and is not in transition; a missing StagedLevel makes the comparison false, so the
            // button is hidden.
            this.btnSkill.Alpha = (Root.Instance.Stage.World.EnumerateActiveComponents<CrabAnimationController>().None(crab => crab.IsFulfilled) && Root.GetGlobalComponent<Game.Scripts.Stages.StagedLevel>()?.IsInTransition == false) ? 1f : 0f;
        }

        private void Skill_PropertyChanged(Ixtarex.Engine.Component sender, string propertyName)
        {
            switch (propertyName)
            {
                // Only SkillScore changes refresh the meter; every other property name is ignored.
                case "SkillScore":
                    this.RefreshSkillButton(sender as Game.Scripts.CharacterSkills.CharacterSkill);
                    break;
            }
        }
        #endregion
    }
}
