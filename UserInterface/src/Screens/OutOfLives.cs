/*
 * Shows an out-of-lives screen for either regular lives or side-event lives, offering a paid
 * refill or a wait with a live countdown to the next life. When it is added to the stage it picks
 * a store item by life type, lays out its text and buttons, loads a character render and starts a
 * per-tick timer update. A successful purchase blocks input, animates the heart into a count-up
 * and refills lives, and the screen closes when the character's forced animation ends. Closing can
 * come from the close button, the back key, or a positive life balance seen on a tick. Close
 * unhooks handlers and either pops the menu right away or waits for a notification to return focus
 * first.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Game;
using Game.Characters;
using Game.Characters.Animators;
using Game.Components;
using Game.DataTables;
using Game.Levels;
using Game.Online;
using Game.Scripts;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using Game.SocialEvents.Rewarding;
using Game.Store;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Collections;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Redirections;

namespace UserInterface.Screens
{
	[FastAccessProvider]
	public class OutOfLives : UIMenu
	{
		public Textfield textOutOfLives = null;
		public Textfield textNextLife = null;
		public Textfield textNextLifeTime = null;
		public Textfield textContinue = null;
		public Textfield textZero = null;

		public UISwitch		switchNotification = null;

		public UIButtonBuy 	btnRefill = null;
		public UIButton		btnClose = null;

		public TemplateBg	bg = null;

		public MovieClip render = null,
		bubble = null;
		public OutOfLivesExtraLivesPanel extraLivesPanel = null;
		public OutOfLivesHeartRefill heartRefill = null;
		public MovieClip iconHeart = null;
		
		public TopbarSlotSC topbarSC = null;
		
		public UIButton btnCloseOFT = null;
		public UIButtonBuy btnRefillOFT = null;
		
		/// <summary>
		/// Refill product chosen in OnAddedToStage from lifeType. It supplies the price shown on
		/// the button and the Buy call.
		/// </summary>
		private StoreItem storeItem;
		private CharacterAnimationController animationController = null;
		/// <summary>
		/// Result of the last purchase attempt. Close reads it to skip the out-of-lives
		/// notification after a successful refill.
		/// </summary>
		private bool bought = false;
		
		private CurrencyType lifeType;
		/// <summary>
		/// Drives tracking values: LevelIntro maps to the post-intro screen and income source, and
		/// any other value maps to the main-menu ones.
		/// </summary>
		private OpenLocation openLocation;
		/// <summary>
		/// Centres the pivots of the text fields, so the count-up scale tweens on textZero scale it
		/// around its middle.
		/// </summary>
		public OutOfLives(OpenLocation location, CurrencyType lifeType)
		{
			this.lifeType = lifeType;
			this.openLocation = location;
			FlashTools.CenterPivot(this.textOutOfLives);
			FlashTools.CenterPivot(this.textContinue);
			FlashTools.CenterPivot(this.textNextLife);
			FlashTools.CenterPivot(this.textNextLifeTime);
			FlashTools.CenterPivot(this.textZero);
		}

		public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
		{
			base.OnFocusIn(actionArgs);
			// The global topbar is hidden while this screen has focus, because the screen shows
			// its own topbarSC slot.
			MovieClips.Topbar.Instance.Hide(true);
		}

		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			// Only Life and SideProgressEventLife are supported. Any other type throws before
			// layout, tick subscription or button wiring happens.
			switch (lifeType)
			{
				case CurrencyType.Life:
					storeItem = Root.Instance.StoreManager.GetStoreItem("RefillLives");
					heartRefill.GotoAndStop((int)OutOfLivesHeartRefill.EHeartRefill.Life);
					break;

				case CurrencyType.SideProgressEventLife:
					storeItem = Root.Instance.StoreManager.GetStoreItem("TLERefillLives");
					heartRefill.GotoAndStop((int)OutOfLivesHeartRefill.EHeartRefill.TLELife);
					break;


				default:
					throw new System.NotImplementedException();
			}

			Root.GetGlobalComponent<Economy>().TryGetData(lifeType, out CurrencyData lifeCurrency);
			// Writes the currency's maximum into the first Textfield child of the heart graphic.
			// For example, a limit of 5 is passed to "UI.AmountX" as 5.
			heartRefill.Children.OfType<Textfield>().First().HtmlText = Root.Instance.Localization.FormatString("UI.AmountX", lifeCurrency.AbsoluteMaxLimit);
			this.textOutOfLives.AntiSpillType = this.textContinue.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.Left | Ixtarex.Engine.UI.Flash.Text.AntiSpillType.Top;
			this.textOutOfLives.HtmlText = Root.Instance.Localization.FormatString("UI.OutOfLives");
			this.textNextLife.HtmlText = Root.Instance.Localization.FormatString("UI.OutOfLivesTimerTitle");
			this.textContinue.HtmlText = Root.Instance.Localization.FormatString("UI.OutOfLivesDesc");

			// Places the heart and both refill buttons one refill-button height plus 16 above the
			// close button. For example, close at Y 900 with button height 100 gives 784.
			heartRefill.Y = btnRefillOFT.Y = btnRefill.Y = btnClose.Y - btnRefill.Height - 16;
			textContinue.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.BOTTOM;
			// Bottom-aligned description sits above the refill button. With refill at 784, height
			// 100 and text height 60, Y = 784 - 50 - 60 - 16 = 658.
			textContinue.Y = btnRefill.Y - btnRefill.Height / 2 - textContinue.Height - 16;

			CharacterData characterData;
			Root.GetGlobalComponent<CharacterDataTable>().Characters.TryGetValue("C_Abu", out characterData);
			Ixtarex.Engine.GameObject character = FlashTools.LoadCharacter(this.render, characterData);
			animationController = character.GetComponent<CharacterAnimationController>();
			// The forced sequence is later advanced by BtnRefill_TouchTap, and its
			// OnForceAnimationDisabled event is what closes the screen after a purchase.
			animationController.ForceAnimationSequence("ostart", "oidle", "oend");

			Ixtarex.Engine.GameObject heart = character.GetChildByName("heart_ctrl");
			// Only the heart child matching the life type stays enabled on the character.
			heart.GetChildByName("heart_red").Enabled = lifeType == CurrencyType.Life;
			heart.GetChildByName("heart_yellow").Enabled = lifeType == CurrencyType.SideProgressEventLife;

			// update
			Ticker.Instance.Tick += UpdateValues;
			// Called once right away so the timer text is filled before the first tick. Because
			// UpdateValues can call Close, a screen opened with a positive balance starts closing
			// here.
			UpdateValues(this, null);

			bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

			this.Anchor(HorizontalAnchor.CENTER, 0);

			topbarSC.Anchor(HorizontalAnchor.CENTER, 0);
			topbarSC.Y = 32f + Root.topNotchSize;

			topbarSC.Show();

			// When the in-app purchase restriction is present, the alternate buttons replace the
			// standard ones.
			bool OFT = Ixtarex.Engine.GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().IsRestrictionPresent(Ixtarex.CaptainPlanet.CaptainPlanet.CompliancyRestriction.InAppPurchase);
			if (OFT)
			{
				// Move button
				btnRefill.Visible = false;

				btnRefillOFT.SetPrice(storeItem.Price, Root.Instance.Localization.FormatString("UI.Refill"));
				btnRefillOFT.TouchTap += BtnRefill_TouchTap;
				btnRefillOFT.Y = btnRefill.Y;

				btnClose.Visible = false;

				btnCloseOFT.LabelID = "UI.Wait";
				btnCloseOFT.Y = btnClose.Y;

				//Center
				float halfWDiff = (btnRefill.Width - btnRefillOFT.Width) / 2;
				// Shifts the heart by half the width difference between the two refill buttons.
				// For example, widths 300 and 240 move it 30 to the right.
				this.heartRefill.X += halfWDiff;

				// change buttons
				this.btnRefill =  this.btnRefillOFT;

				this.btnClose = this.btnCloseOFT;
			}
			else
			{
				btnRefillOFT.Visible = false;
				btnRefill.SetPrice(storeItem.Price, Root.Instance.Localization.FormatString("UI.Refill"), (int?)storeItem.OldPrice?.Amount);
				btnRefill.TouchTap += BtnRefill_TouchTap;
				btnCloseOFT.Visible = false;
			}

			InitExtraLivesPanel();

			// Subscribed after the possible reassignment, so it attaches to whichever close button
			// is active.
			this.btnClose.TouchTap += BtnClose_TouchTap;

			this.StartShowAnimation();
			
			RedirectionHandler.SetComplete<IAP.Redirection>(HandleIAPRedirection);
		}

		private void InitExtraLivesPanel()
		{
			// The extra-lives panel shows only while a battle pass rewarding is running, not
			// purchased, and grants a positive passive life reward. Otherwise it is hidden.
			BattlePassRewarding battlePassRewarding = Root.GetGlobalComponent<SEMComponent>().RunningRewarding<Game.SocialEvents.Rewarding.BattlePassRewarding>();
			if (battlePassRewarding != null && !battlePassRewarding.IsPurchased && battlePassRewarding.PassiveLifeReward > 0)
			{
				string battlePassTheme = string.Empty;
				
				if (battlePassRewarding.SocialEvent is BattlePassProgressEvent battlePassProgressEvent)
				{
					battlePassTheme = Root.Instance.Localization.FormatString((string)battlePassProgressEvent.BattlePassTheme);
				}

				// Displays the reward plus 5. A passive reward of 3 shows "8".
				this.extraLivesPanel.textNewLifeAmount.HtmlText = (battlePassRewarding.PassiveLifeReward + 5).ToString();
				this.extraLivesPanel.textTitle.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.Left | Ixtarex.Engine.UI.Flash.Text.AntiSpillType.Top;
				this.extraLivesPanel.textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.OutOfLivesExtraLives", battlePassTheme, battlePassRewarding.PassiveLifeReward);
				this.extraLivesPanel.GetChildByName("arrow").RotationX = 180;
				this.extraLivesPanel.btnBattlePass.tier.Visible = false;
				this.extraLivesPanel.btnBattlePass.render.X += 20;
				// Moves the character render and textZero left by half the render width to make
				// room for the panel.
				this.textZero.X -= this.render.Width / 2f;
				this.render.X -= this.render.Width / 2f;
			}
			else
			{
				this.extraLivesPanel.Visible = false;
			}
		}

		private void StartShowAnimation()
		{
			// Upper elements tween in from half a viewport above, lower ones from half a viewport
			// below, all over 350 ms. textZero only fades in, since it keeps its place for the
			// count-up.
			float tweenOffScreen = Root.Instance.LocalViewport.Height / 2f;
			Tween.From(this.topbarSC, 350, new TweenProperties(new { Y = this.topbarSC.Y - tweenOffScreen, Alpha = 0f }, 0, Easing.Cubic.EaseOut));
			Tween.From(this.textOutOfLives, 350, new TweenProperties(new { Y = this.textOutOfLives.Y - tweenOffScreen, Alpha = 0f }, 0, Easing.Cubic.EaseOut));
			Tween.From(this.bubble, 350, new TweenProperties(new { Y = this.bubble.Y - tweenOffScreen, Alpha = 0f }, 0, Easing.Cubic.EaseOut));
			Tween.From(this.textNextLife, 350, new TweenProperties(new { Y = this.textNextLife.Y - tweenOffScreen, Alpha = 0f }, 0, Easing.Cubic.EaseOut));
			Tween.From(this.textNextLifeTime, 350, new TweenProperties(new { Y = this.textNextLifeTime.Y - tweenOffScreen, Alpha = 0f }, 0, Easing.Cubic.EaseOut));
			Tween.From(this.textZero, 350, new TweenProperties(new { Alpha = 0f }, 0, Easing.Cubic.EaseOut));
			
			Tween.From(this.textContinue, 350, new TweenProperties(new { Y = this.textContinue.Y + tweenOffScreen, Alpha = 0f }, 0, Easing.Cubic.EaseOut));
			Tween.From(this.heartRefill, 350, new TweenProperties(new { Y = this.heartRefill.Y + tweenOffScreen, Alpha = 0f }, 0, Easing.Cubic.EaseOut));
			Tween.From(this.btnRefill, 350, new TweenProperties(new { Y = this.btnRefill.Y + tweenOffScreen, Alpha = 0f }, 0, Easing.Cubic.EaseOut));
			Tween.From(this.btnClose, 350, new TweenProperties(new { Y = this.btnClose.Y + tweenOffScreen, Alpha = 0f }, 0, Easing.Cubic.EaseOut));
		}
		
		private async void HandleIAPRedirection(IAP.Redirection redirection)
		{
			// An IAP redirection replaces this screen with the IAP screen using a blurred
			// transition.
			await FlashTools.SwitchScreenWithBlurAsync(new IAP());
		}
		
		private async void BtnRefill_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			// The tracking callback takes the level id from the running Level when in game.
			// Otherwise it uses the next main level, or the last main level if there is no next
			// one.
			bought = await this.storeItem.Buy(delegate (CurrencySpentArgs trackingArgs)
			{
				int levelPlayed;
				Level level = Root.GetGlobalComponent<Level>();
				if (level != null) //Pressed from InGame
				{
					levelPlayed = level.Data.TrackingID;
				}
				else //Pressed from Intro or MainMenu
				{
					LevelManager levelManager = Root.GetGlobalComponent<LevelManager>();
					LevelData levelData = levelManager.GetNextLevelData(LevelType.Main) ?? levelManager.GetLastLevelData(LevelType.Main);
					levelPlayed = levelData.TrackingID;
				}

				trackingArgs.item_name = this.lifeType == CurrencyType.SideProgressEventLife ? GameTrackingComponent.ItemName.TLEREFILLLIVES : GameTrackingComponent.ItemName.REFILLLIVES;
				trackingArgs.item_number = this.storeItem.Quantity;
				trackingArgs.level_id = levelPlayed;
				trackingArgs.price = (int)this.storeItem.Price.Amount;
				trackingArgs.purchase_location = this.openLocation == OpenLocation.LevelIntro ? GameTrackingComponent.Screen.OutOfLivesScreenAfterIntroScreen : GameTrackingComponent.Screen.NoLivesScreen;

				trackingArgs.spend_action = GameTrackingComponent.SpendAction.REFILL;
			});

			if (this.bought)
			{
				// Disables input and detaches both tap handlers, so further taps cannot buy again
				// or close mid-animation.
				this.MouseChildren = false;
				this.btnRefill.TouchTap -= this.BtnRefill_TouchTap;
				this.btnClose.TouchTap -= this.BtnClose_TouchTap;

				// Closing is deferred until the forced animation sequence reports it is disabled.
				this.animationController.OnForceAnimationDisabled += OnAnimationSequenceEnd;
				this.animationController.ForceAnimationSequenceNext();
				this.AddChild(this.textZero);
				
				//BUTTONS
				TweenProperties tpAlpha = new TweenProperties(new { Alpha = 0f }, 0, Easing.Cubic.EaseOut);
				Tween.To(this.btnRefill, 300, tpAlpha);
				Tween.To(this.btnClose, 300, tpAlpha);

				//HEART REFILL
				float textZeroCenterX = this.textZero.X + this.textZero.Width / 2f;
				float textZeroCenterY = this.textZero.Y + this.textZero.Height / 2f;
				TweenProperties tpHeart = new TweenProperties(new { Alpha = 0f, X = textZeroCenterX, Y = textZeroCenterY, ScaleX = 2.5f, ScaleY = 2.8f, Rotation = 0.5f },
					0, Easing.Cubic.EaseOut)
				{
					OnComplete = delegate (object x)
					{
						Tween.To(this.heartRefill, 50, tpAlpha);
						this.RemoveChild(this.heartRefill);
						this.AnimateHeartNumber();
					}
				};
				Tween.To(this.heartRefill, 500, tpHeart);
				LifeManager lifeManager = Root.GetGlobalComponent<LifeManager>();
				// Lives are refilled only when a LifeManager exists. Its tracking callback also
				// serializes all player save data.
				if (lifeManager != null)
				{
					lifeManager.RefillLives(this.lifeType, delegate (CurrencyItemIncomeArgs trackingArgs)
					{
						trackingArgs.income_source = this.openLocation == OpenLocation.LevelIntro ? GameTrackingComponent.IncomeSource.OutOfLivesPostIntro : GameTrackingComponent.IncomeSource.HEARTS_REFILL_MAIN_MENU;
						trackingArgs.income_criteria = GameTrackingComponent.IncomeCriteria.HEARTS_REFILL;

						Root.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
					});

					TypedNetworkMessage<string>.Send(ENetworkMessageType.CryPartnerExtraLife, lifeType.ToString(), 0u);
				}
				// The buy sound plays on every successful purchase, even when no LifeManager is
				// found.
				Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_buy");
			}
		}

		private void AnimateHeartNumber()
		{
			// Chains one 66.6 ms scale pop, from 1.5 down to 1, for each life from 1 to the
			// currency maximum. Each pop writes its own number when it completes, so a limit of 5
			// counts 1 to 5 in about 333 ms.
			TweenSequence sequence = new TweenSequence(null);
			Root.GetGlobalComponent<Economy>().TryGetData(lifeType, out CurrencyData lifeCurrency);
			for (int i = 1; i <= lifeCurrency.AbsoluteMaxLimit; i++)
			{
				sequence.Chain(new Tween(null, 0)
				{
					Target = this.textZero,
					Duration = 66.6f,
					ToValues = new { ScaleX = 1f, ScaleY = 1f },
					FromValues = new { ScaleX = 1.5f, ScaleY = 1.5f },
					Ease = Easing.Cubic.EaseIn,
					OnCompleteParam = i.ToString(),
					OnComplete = delegate (object param)
					{
						this.textZero.HtmlText = (string)param;
					}
				});
			}

			Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_life_refill");
			sequence.Play();
		}

		private void OnAnimationSequenceEnd()
		{
			Close();
		}

		private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			Close();
		}

		private void Close()
		{
			// Removes the animation, close and tick handlers. btnClose is the alternate button if
			// OnAddedToStage swapped it.
			this.animationController.OnForceAnimationDisabled -= OnAnimationSequenceEnd;
			this.btnClose.TouchTap -= BtnClose_TouchTap;
			Ticker.Instance.Tick -= UpdateValues;

			// The && short-circuits, so TriggerOutOfLives is not called after a successful
			// purchase.
			bool triggeredOutOfLivesNotication = !bought && NotificationTrigger.TriggerOutOfLives();

			if (triggeredOutOfLivesNotication)
			{
				// When a notification is triggered, this menu hides and pops itself only when it
				// next gains focus.
				Visible = false;
				FocusIn += OnNotificationPop;
			}
			else
			{
				Root.Instance.MenuStack.Pop();
			}
		}

		private void OnNotificationPop(object sender, EventArgs args)
		{
			// Unsubscribes first, so later focus gains do not pop the menu stack again.
			FocusIn -= OnNotificationPop;
			Root.Instance.MenuStack.Pop();
		}

		private void UpdateValues(object sender, EventArgs e)
		{
			LifeManager lifeManager = Root.GetGlobalComponent<LifeManager>();
			Economy economy = Root.GetGlobalComponent<Economy>();

			// A positive balance means a life arrived while the screen was open, so it closes.
			if (economy != null && economy.GetBalance(this.lifeType) > 0)
			{
				//That means it got the extra life and this screen is obsolete.
				Close();
			}
			
			if (lifeManager != null)
			{
				// Remaining time is truncated to whole seconds before being formatted into the
				// countdown text.
				int secondsToTree = (int) lifeManager.GetRemainingTimeUntilLifeGeneration(this.lifeType).TotalSeconds;
				Ixtarex.Engine.Time nextHeart = Ixtarex.Engine.Time.FromSeconds(secondsToTree);
				this.textNextLifeTime.HtmlText = Root.Instance.Localization.FormatDuration(nextHeart, 2);
			}
		}

		public override void OnRemovedFromStack(ViewsStackActionArgs<Menu> actionArgs)
		{
			base.OnRemovedFromStack(actionArgs);
			// The tick handler is removed here and in Close, so UpdateValues stops once the menu
			// closes or leaves the stack.
			Ticker.Instance.Tick -= UpdateValues;
		}

		public override InteractiveObject BackKeyHandler
		{
			get
			{
				// The back key acts as the active close button, which is the alternate one under
				// the purchase restriction.
				return this.btnClose;
			}
		}

		public enum OpenLocation
		{
			MainMenu,
			LevelIntro
		}

		/// <summary>
		/// Carries the life type for a redirection aimed at this screen.
		/// </summary>
		public class Redirection : UserInterface.Redirections.Redirection
		{
			public readonly CurrencyType LifeType;
		
			public Redirection(CurrencyType lifeType)
			{
				LifeType = lifeType;
			}
		}
	}
}
