/*
 * Drives the in-game skill meter and skill button for one character. Init feeds the character's
 * skill score into the skill bar. When the bar fills, ShowSkillGathered dims the screen with a
 * fading cover and plays a charge-start effect, and that effect's animator events reveal the
 * button. Tapping the enabled button blocks input and fades the button out, then waits on the
 * ticker until the board-darkening transition has run before the skill is prepared, either through
 * the animation controller or directly. The subscriptions made in the constructor and Init are
 * undone when the control leaves the stage, and the IFastAccess members read and write fields by
 * numeric token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.BoardEffects;
using Game.Characters;
using Game.Characters.Animators;
using Game.Components;
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Tracking;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Util;
using UserInterface.Screens;
using UserInterface.Utils;

namespace UserInterface.MovieClips
{
	/// <summary>
	/// Child clips and buttons are public fields that SetFastValue can assign by token, and the
	/// constructor dereferences them, so they must already be set when it runs.
	/// </summary>
	public class SkillDisplay : Ixtarex.Engine.UI.Controls.Control, IFastAccess
	{
		public event Action OnBtnSkillEnabled;
		public Ixtarex.Engine.UI.Flash.Display.MovieClip renderFront;

		public Ixtarex.Engine.UI.Flash.Display.MovieClip renderBack;
		public event Action OnSkillGathered;

		/// <summary>
		/// Gap between the end of one idle random effect and the start of the next.
		/// </summary>
		private const float SkillRandomEffectDelay = 10000f; // 10 seconds, in milliseconds

		public UserInterface.Components.UIButton btnAdd;
		public SkillBar skillBar;
		public IngameHUDSkillButton btnSkill;

		private Game.Characters.Character character;
		/// <summary>
		/// Ticker elapsed time in milliseconds captured on the tap; DelayedSkillActivation measures
		/// the darkening wait from this value.
		/// </summary>
		private long skillBarButtonPressedAt;
		/// <summary>
		/// Held from a successful tap until skill preparation; null whenever no block is active,
		/// which is why it is disposed with the null-conditional operator.
		/// </summary>
		private Game.Components.InputBlockScope inputBlock = null;
		/// <summary>
		/// Non-null only from the RevealButton event until the post-tap fade finishes;
		/// SkillChargeIdleRandomEffect checks for null to stop the idle effect loop.
		/// </summary>
		private Ixtarex.Engine.GameObject skillChargeIdleEffect;
		/// <summary>
		/// Replaced on each reveal, so the delayed tooltip hide scheduled by a reveal is tied to
		/// that reveal's own token.
		/// </summary>
		private Ixtarex.Engine.UI.Animation.TweenCancellationToken skillReadyTooltipHideCancellationToken;
		private Game.Scripts.GameLogic gamelogic;

		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		public SkillDisplay()
		{
			this.RemovedFromStage += this.SkillDisplay_RemovedFromStage;
			// A full skill bar is what starts the ready sequence.
			skillBar.OnFilled += ShowSkillGathered;
			// The effect layers ignore the mouse so the effects drawn over the button cannot
			// swallow its taps.
			renderFront.MouseEnabled = renderFront.MouseChildren = renderBack.MouseEnabled = renderBack.MouseChildren = false;
			btnAdd.Visible = false;
			gamelogic = Root.GetGlobalComponent<GameLogic>();
		}

		/// <summary>
		/// Must be called once before the control is used; it stores the character and subscribes
		/// to the skill, the tap, level ending and the animation controller.
		/// </summary>
		public void Init(Game.Characters.Character character)
		{
			this.character = character;
			this.CreateCancellation();

			skillBar.SetSkillIcon(character.Data.UI_SkillType);
			btnSkill.bg.iconSkill.GotoAndStop(character.Data.UI_SkillType);

			// The first bar refresh is deferred through the world context's Post, so it runs later
			// on that context rather than inside Init.
			Root.Instance.Stage.World.Context.Post((_) =>
			{
				RefreshSkillButton(character.Skill);
			}, this);

			gamelogic.OnLevelEnding += OnLevelEnding;
			btnSkill.TouchTap += this.BtnSkill_TouchTap;

			if (character.AnimationController != null)
			{
				character.AnimationController.OnPrepareSkillEvent += CharacterAnimationController_OnPrepareSkillEvent;
			}

			character.Skill.PropertyChanged += Skill_PropertyChanged;

			// Stays hidden until the charge-start animation raises its RevealButton event.
			btnSkill.Visible = false;

			ResetPosition();


			var ingameHUD = Parent as Screens.IngameHUD;
			var position = FlashTools.LocalToOtherLocal(ingameHUD, this, new Ixtarex.Engine.Vector2(ingameHUD.bgRequirements.X, 0));
		}

		/// <summary>
		/// Y comes from the character manager's target node and is then raised by 148; X ignores
		/// that node and sits 210 right of the viewport centre, e.g. width 1000 gives X = 710.
		/// </summary>
		public void ResetPosition()
		{
			GameObject pos = Root.GetGlobalComponent<Game.Characters.CharacterManager>().FindTargetNode();
			this.SetPositionFromWorldPos(pos.WorldPosition);
			X = Root.Instance.LocalViewport.Width / 2 + 210;
			this.Y -= 148;
		}

		/// <summary>
		/// The input block is released before branching, so input is unblocked on both paths; if
		/// the level has ended or the skill lacks points or an effect, the ready sequence is
		/// replayed instead of preparing.
		/// </summary>
		private void CharacterAnimationController_OnPrepareSkillEvent()
		{
			inputBlock?.Dispose();
			inputBlock = null;

			bool isLevelEnded = Root.Instance.GameLogic.IsLevelEnded;
			bool canPrepareCharacterSkill = character.Skill.HasEnoughSkillPoints() && character.Skill.HasEffect();
			if(!isLevelEnded && canPrepareCharacterSkill)
			{
				PrepareCharacterSkill(character);
			}
			else
			{
				ShowSkillGathered(null, EventArgs.Empty);
			}
		}
	
		private void BtnSkill_TouchTap(Object sender, TouchEventArgs touchEvent)
		{
		    // The tap is tracked even when the skill then does not activate.
		    Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.GAMEPLAY_TAP_ON_USE_SKILL_BUTTON);

			var gameLogic = Root.Instance.GameLogic;
			if(!gameLogic.IsLevelEnded && character.Skill.CanActivate())
			{
				var crabAnimationController = Root.Instance.Stage.World.EnumerateActiveComponents<CrabAnimationController>(default(Ixtarex.Engine.ComponentGroupOptions));
				// Activation also requires that no CrabAnimationController is fulfilled and that
				// no flyers are in progress; otherwise the tap does nothing after tracking.
				if(crabAnimationController.None(crab => crab.IsFulfilled) && gameLogic.InProgressFlyerCount == 0)
				{
					inputBlock = Root.GetGlobalComponent<Game.Components.InputHandler>().BlockInput("SkillDisplay");

					Root.GetGlobalComponent<EventManager>().OnSkillButtonPressed?.Invoke();

					skillBarButtonPressedAt = Ixtarex.Engine.UI.Animation.Ticker.Instance.GetElapsedTime();
					// Per-frame recolouring stops while the button fades out.
					btnSkill.EnterFrame -= BtnSkill_EnterFrame;
					PlayRandomEffect();
					// The material fade mirrors the button's alpha on every tween update, so the
					// idle effect and the button vanish together over 500 ms.
					var fade = skillChargeIdleEffect.GetOrAddComponent<MaterialFade>();
					Tween.To(btnSkill, 500f, new TweenProperties(new { Alpha = 0f }) {
						OnUpdate = new Action<object>((_) => fade.Fade = btnSkill.Alpha), 
						OnComplete = new Action<object>((_) =>
						{
							// Cleanup is posted to the world context. It clears
							// skillChargeIdleEffect, which ends the idle loop, and only then
							// starts polling DelayedSkillActivation on the ticker.
							Root.Instance.Stage.World.Context.Post((x) =>
							{
								skillChargeIdleEffect.Destroy();
								skillChargeIdleEffect = null;
								skillBar.fill.ClearColorTransform();
								btnSkill.Visible = false;
								SetVisible(false);
								Ixtarex.Engine.UI.Animation.Ticker.Instance.Tick += DelayedSkillActivation;
							}, this);
						})
					}, null);
				}
			}
		}

		public void SetVisible(bool isVisible)
		{
			this.Visible = isVisible;
		}

		/// <summary>
		/// The bar grows horizontally from 0.01 over 150 ms. Raising Delay on the same properties
		/// object by 150 makes btnAdd's 150 ms bounce start as the bar's tween ends.
		/// </summary>
		public void FadeIn()
		{
			this.skillBar.ScaleX       = 0.01f;
			this.btnAdd.ScaleX = this.btnAdd.ScaleY = 0.01f;

			TweenProperties tweenProperties = new TweenProperties(new { ScaleX = 1f, ScaleY = 1f });
			tweenProperties.Ease            = Bounce.EaseOut;

			TweenFactory.To(this.skillBar,  150f, tweenProperties);
			tweenProperties.Delay += 150;
			TweenFactory.To(this.btnAdd, 150f, tweenProperties);
		}

		/// <summary>
		/// Opens the BuySkill screen behind a blur without awaiting it; the tap is ignored once the
		/// level has ended.
		/// </summary>
		private void BtnAdd_TouchTap(Object sender, TouchEventArgs touchEvent)
		{
			if (!Root.Instance.GameLogic.IsLevelEnded)
			{
				var menu = new BuySkill(character);
				MoreAsync.FireAndForgetTask(FlashTools.PushScreenWithBlurAsync(menu));
			}
		}

		/// <summary>
		/// The handler unsubscribes itself and then every other handler this control attached, with
		/// null checks so a partly initialised control can still be removed.
		/// </summary>
		private void SkillDisplay_RemovedFromStage(Object sender, System.EventArgs e)
		{
			this.RemovedFromStage -= this.SkillDisplay_RemovedFromStage;

			if(gamelogic != null)
			{
				gamelogic.OnLevelEnding -= OnLevelEnding;
			}
			if(btnSkill != null)
			{
				btnSkill.EnterFrame -= BtnSkill_EnterFrame;
				btnSkill.TouchTap -= BtnSkill_TouchTap;
			}
			if(character != null)
			{
				character.Skill.PropertyChanged -= this.Skill_PropertyChanged;
				var animController = character.AnimationController;
				if(animController != null)
				{
					animController.OnPrepareSkillEvent -= CharacterAnimationController_OnPrepareSkillEvent;
				}
			}
			if(skillBar != null)
			{
				skillBar.OnFilled -= ShowSkillGathered;
			}	
		}

		/// <summary>
		/// Once the level starts ending, the button's colour stops being updated each frame.
		/// </summary>
		private void OnLevelEnding(Game.LevelEnd.LevelEndSequence obj)
		{
			if(btnSkill != null)
				btnSkill.EnterFrame -= BtnSkill_EnterFrame;
		}

		/// <summary>
		/// Runs on every ticker tick. The transition length is in seconds and is scaled to
		/// milliseconds, e.g. 0.8 fires once 800 ms have passed since the tap. The handler removes
		/// itself so activation happens once.
		/// </summary>
		private void DelayedSkillActivation(object sender, System.EventArgs e)
		{
			if(Ixtarex.Engine.UI.Animation.Ticker.Instance.GetElapsedTime() - skillBarButtonPressedAt >= Root.GetGlobalComponent<BoardEffectManager>().SkillBoardDarkenInTransitionLength * 1000f)
			{
				Ixtarex.Engine.UI.Animation.Ticker.Instance.Tick -= DelayedSkillActivation;

				if (character.AnimationController != null)
				{
					// The input block stays in place here until the controller's
					// OnPrepareSkillEvent handler releases it.
					character.AnimationController.PlayUseSkill();
				}
				else
				{
					inputBlock?.Dispose();
					inputBlock = null;
					PrepareCharacterSkill(character);

				}
			}

		}


		private void PrepareCharacterSkill(Game.Characters.Character character)
		{
			character.Skill.Prepare();
		}

		private void RefreshSkillButton(CharacterSkill skill)
		{
			// The float cast avoids integer division: a score of 15 with 30 tiles to charge gives
			// a value of 0.5.
			this.skillBar.Value = (float)skill.SkillScore / Root.Instance.Level.GetComponent<Game.CharacterSkills.SkillCharge>().NumTilesToChargeSkill;
		}

		/// <summary>
		/// Adapts the bar's OnFilled event signature to the parameterless overload.
		/// </summary>
		private void ShowSkillGathered(object sender, System.EventArgs e) => ShowSkillGathered();

		/// <summary>
		/// Shared empty filter array assigned to clear the button's desaturation.
		/// </summary>
		private static Ixtarex.Engine.UI.Flash.Filters.Filter[] noFilters = new Filter[0];

		/// <summary>
		/// The cover spans the stage bounds. It is offset by -X and -Y to line up with the stage
		/// origin and is inserted just below btnSkill, so the button stays visible above it. It
		/// fades in over 250 ms and, after a 350 ms delay, fades out over 500 ms. Only then is the
		/// cover removed and the button enabled for taps.
		/// </summary>
		private void ShowSkillGathered()
		{
			OnSkillGathered?.Invoke();

			var animTime = 500f;
			var animDelay = 350f;

			var cover = FlashTools.CreateCover(Stage.LocalBounds, 128);
			cover.X = -X;
			cover.Y = -Y;
			AddChildAt(cover, GetChildIndex(btnSkill));

			TweenFactory.From(cover, animTime / 2, new TweenProperties(new { Alpha = 0f })
				{
					OnComplete = (param) =>
					{
						TweenFactory.To(cover, animTime, new TweenProperties(new { Alpha = 0f }, animDelay)
							{
								OnComplete = (p) =>
								{
									cover.Parent.RemoveChild(cover);
									btnSkill.MouseEnabled = true;
									OnBtnSkillEnabled?.Invoke();
								}
							});
					}
				});

			// reset animation event handler
			btnSkill.EnterFrame -= BtnSkill_EnterFrame;
			// Removing before adding keeps at most one subscription when the ready sequence
			// repeats.
			btnSkill.EnterFrame += BtnSkill_EnterFrame;

			// prevent player from triggering skill while the button is charging
			btnSkill.MouseEnabled = btnSkill.MouseChildren = false;

			// The charge-start effect's animator events drive the button reveal and its own
			// removal.
			var fx_1 = FlashTools.LoadTemplate(renderFront, "Templates/FX/fx_SkillCharge_start.tx", 3f, false, 150f, 0f, FlashTools.DisplayAlign.FIT, true, false, false);
			fx_1.GetComponent<EmbeddedAnimatorComponent>().EventHandlers += SkillChargeStart_EventHandlers;

			// The button pops in from 40% scale with an elastic ease.
			TweenFactory.From(btnSkill, animTime, new TweenProperties(new { ScaleX = .4f, ScaleY = .4f }, 0f, Elastic.EaseOut));

			Root.Instance.AudioGlobalActor?.StartAction("sfx_skill_ready");
		}

		/// <summary>
		/// RevealButton fades the button in from half alpha over 100 ms, pops the tooltip in, loads
		/// the idle charge effect behind the button and schedules the tooltip to shrink away after
		/// 3000 ms. clipEnd destroys the start effect and schedules the first idle random effect.
		/// </summary>
		private void SkillChargeStart_EventHandlers(object sender, Ixtarex.Engine.AnimatorEventArgs e)
		{
			if (e.Name == "RevealButton")
			{
				btnSkill.Alpha = 0.5f;
				btnSkill.Visible = true;
				Tween.To(btnSkill, 100, new { Alpha = 1f });
				skillReadyTooltipHideCancellationToken?.Invoke(false);
				skillReadyTooltipHideCancellationToken = new Ixtarex.Engine.UI.Animation.TweenCancellationToken();
				Tween.To(btnSkill.skillReadyTooltip, 250f,
						new TweenProperties(null, 0f)
						{
							FromValues = new {Alpha = 0.7f, ScaleX = 0.5f, ScaleY = 0.5f },
							ToValues = new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f }
						}, null);
				skillChargeIdleEffect = FlashTools.LoadTemplate(renderBack, "Templates/FX/fx_SkillCharge_Idle.tx", 1.4f, false, 150f, 0f, FlashTools.DisplayAlign.FIT, true, false, true);
				Tween.DelayedCall(
					3000,
					(_) =>
					{
						Tween.To(btnSkill.skillReadyTooltip, 350f,
						new TweenProperties(new { Alpha = 0f, ScaleX = 0.5f, ScaleY = 0.5f }, 0f, Bounce.EaseInOut), null);

					},
					skillReadyTooltipHideCancellationToken);
			}
			if (e.Name == "clipEnd")
			{
				var gameObject = sender as GameObject;
				gameObject.Destroy();
				Tween.DelayedCall(SkillRandomEffectDelay, SkillChargeIdleRandomEffect);
			}
		}

		/// <summary>
		/// Each PlayRandomEffect schedules this method again when its clip ends, forming a loop
		/// that stops once skillChargeIdleEffect has been cleared after a tap.
		/// </summary>
		private void SkillChargeIdleRandomEffect(object p)
		{
			if(skillChargeIdleEffect != null)
			{
				FlashTools.AnimateBounce(btnSkill, 350f, 1f, 1.2f);
				PlayRandomEffect();
			}
		}

		/// <summary>
		/// Also called directly on a tap, outside the idle loop.
		/// </summary>
		private void PlayRandomEffect()
		{
			var idleRandom = FlashTools.LoadTemplate(renderFront, "Templates/FX/fx_SkillCharge_IdleRandom.tx", 2f, false, 150f, 0f, FlashTools.DisplayAlign.FIT, true, false, false);
			FlashTools.AnimateBounce(btnSkill, 250f, 1f, 1.2f);
			idleRandom.GetComponent<EmbeddedAnimatorComponent>().EventHandlers += (s, e) =>
			{
				if (e.Name == "clipEnd")
				{
					idleRandom.Destroy();
					Tween.DelayedCall(SkillRandomEffectDelay, SkillChargeIdleRandomEffect);
				}
			};

		}

		/// <summary>
		/// Runs every frame while charged. The button is coloured only when no
		/// CrabAnimationController is fulfilled and the staged level is not transitioning.
		/// </summary>
		private void BtnSkill_EnterFrame(Object sender, EventArgs e)
		{
			var crabManager = Root.Instance.Stage.World.EnumerateActiveComponents<CrabAnimationController>(default(Ixtarex.Engine.ComponentGroupOptions));

			var stagedLevel = Root.GetGlobalComponent<StagedLevel>();
			// A missing StagedLevel counts as in transition, because a null IsInTransition is not
			// equal to false.
			var isStagedLevelInStart = stagedLevel?.IsInTransition != false;
			bool shouldBtnSkillBeColored = crabManager.None(crab => crab.IsFulfilled) && !isStagedLevelInStart;
			if (shouldBtnSkillBeColored)
			{
				btnSkill.Filters = noFilters;
			}
			else
			{
				// Desaturation is applied only when the button has no filters, so it is not
				// reapplied on every frame.
				if(btnSkill.Filters.Length == 0)
				{
					btnSkill.Desaturate(0.15f, 0.5f, 0.018f);
				}
			}
		}

		private void Skill_PropertyChanged(Ixtarex.Engine.Component sender, string propertyName)
		{
			switch (propertyName)
			{
				// Only SkillScore changes refresh the bar; other skill properties are ignored.
				case nameof(Game.Scripts.CharacterSkills.CharacterSkill.SkillScore):
					RefreshSkillButton(sender as CharacterSkill);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// At level 0, tokens 1 to 13 address this class's fields and any other token throws.
		/// Higher levels go to the base class with the level reduced by one.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if(level != 0)
				base.SetInheritedFastValue(token, level - 1, value);
			else
				switch(token)
				{
					case 1: btnAdd = (UserInterface.Components.UIButton)value; break;
					case 2: skillBar = (SkillBar)value; break;
					case 3: btnSkill = (IngameHUDSkillButton)value; break;
					case 4: renderFront = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value; break;
					case 5: renderBack = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value; break;
					case 6: OnBtnSkillEnabled = (Action)value; break;
					case 7: OnSkillGathered = (Action)value; break;
					case 8: character = (Character)value; break;
					case 9: skillBarButtonPressedAt = (Int64)value; break;
					case 10: inputBlock = (InputBlockScope)value; break;
					case 11: skillChargeIdleEffect = (GameObject)value; break;
					case 12: skillReadyTooltipHideCancellationToken = (TweenCancellationToken)value; break;
					case 13: gamelogic = (GameLogic)value; break;
					default: throw new FastAccessException(token);
				}
		}

		/// <summary>
		/// Mirrors SetFastValue, with the same token numbers and the same throw for unknown tokens.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			return (level != 0) ? base.GetInheritedFastValue(token, level - 1) : (token) switch
			{
				1 => btnAdd,
				2 => skillBar,
				3 => btnSkill,
				4 => renderFront,
				5 => renderBack,
				6 => OnBtnSkillEnabled,
				7 => OnSkillGathered,
				8 => character,
				9 => skillBarButtonPressedAt,
				10 => inputBlock,
				11 => skillChargeIdleEffect,
				12 => skillReadyTooltipHideCancellationToken,
				13 => gamelogic,
				_ => throw new FastAccessException(token),
			};
		}

		/// <summary>
		/// Synchronized, so the lazily built map is created under a lock.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int GetSkillDisplayFastToken(FastTokenKey fastTokenKey, int level)
		{
			if(__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(13) {{ new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.SkillDisplay", "btnAdd"), 1 }, { new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.SkillDisplay", "skillBar"), 2 }, { new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.SkillDisplay", "btnSkill"), 3 }, { new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.SkillDisplay", "renderFront"), 4 }, { new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.SkillDisplay", "renderBack"), 5 }, { new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.SkillDisplay", "OnBtnSkillEnabled"), 6 }, { new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.SkillDisplay", "OnSkillGathered"), 7 }, { new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.SkillDisplay", "character"), 8 }, { new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.SkillDisplay", "skillBarButtonPressedAt"), 9 }, { new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.SkillDisplay", "inputBlock"), 10 }, { new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.SkillDisplay", "skillChargeIdleEffect"), 11 }, { new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.SkillDisplay", "skillReadyTooltipHideCancellationToken"), 12 }, { new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.SkillDisplay", "gamelogic"), 13 } };
			// A known name carries the level in bits 24 and up, e.g. skillBar at level 2 gives 2 |
			// (2 << 24) = 33554434. An unknown name is looked up in Control one level higher.
			if(!__FastAccessMap.TryGetValue(fastTokenKey, out var token)) token = Ixtarex.Engine.UI.Controls.Control.GetControlFastToken(fastTokenKey, level + 1); else token |= level << 24;
			return token;
		}
	}
}
