/*
 * Runs the piggy bank screen: it shows the saved amount against the minimum and maximum
 * thresholds, a countdown, and a buy button that either spends an owned PiggyBankItem or starts an
 * in-app purchase. On being added to the stage, InitUI fills in the texts and bar and hides every
 * child except bg. After that, an async check either fades the screen in or closes it. A repeating
 * timer closes the screen once time runs out, and Close pops anything above it before the fade-out
 * pops the screen itself. The IFastAccess region maps member names to numeric tokens and reads or
 * writes fields by token, passing other levels to the base class.
 */
namespace UserInterface.Screens
{
	using Game;
	using Game.Components;
	using Game.Components.PiggyBank;
	using Game.Items;
	using Game.Online;
	using Game.Rewards;
	using Game.Scripts.Events;
	using Game.Tracking;
	using Ixtarex.Aspects;
	using Ixtarex.Engine;
	using Ixtarex.Engine.UI;
	using Ixtarex.Engine.UI.Animation;
	using Ixtarex.Engine.UI.Controls;
	using Ixtarex.Engine.UI.Diagnostics;
	using Ixtarex.Engine.UI.Flash;
	using Ixtarex.Engine.UI.Flash.Display;
	using Ixtarex.Engine.UI.Flash.Text;
	using Ixtarex.Engine.UI.Layout;
	using Ixtarex.Util;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Threading;
	using UserInterface.Components;
	using UserInterface.MovieClips;
	using UserInterface.Redirections;
	using UserInterface.Screens.RewardSummaries;

	public class PiggyBank : UIMenu, IFastAccess
	{
		public TemplateBg bg;

		public Textfield textTitle;
		public Textfield textDesc;
		public Textfield textMin;
		public Textfield textMax;
		public Textfield textProgress;
		public Textfield textFull;
		public Textfield textShopDesc;
		public UITimer timer;

		public UIProgressBar progressBar;
		public UIButton btnBuy;
		public UIButton btnInfo;
		public UIButton btnClose;

		public MovieClip render;

		public MovieClip renderStars;
		public MovieClip goldPackMin;
		public MovieClip goldPackMax;
		public MovieClip iconTickMin;
		public MovieClip iconTickMax;
		public MovieClip bubble;

		/// <summary>
		/// Taken from the global PiggyBankManager in InitUI; all thresholds, progress, time left
		/// and the IAP item come from it.
		/// </summary>
		PiggyBankManager piggy;

		/// <summary>
		/// Created only in StartShowAnimation, so it is still null if the screen closes before the
		/// fade-in; the null checks in Close and OnRemovedFromStage depend on that.
		/// </summary>
		global::Ixtarex.Engine.UI.Flash.Display.Timer myTimer;
		PiggyBankControl piggyBankControl;
		GameObject piggyObject;
		EmbeddedAnimatorComponent animator;

		/// <summary>
		/// Created on each add to stage and cancelled on removal, so the pending connectivity check
		/// in HandleNoInternet stops with the screen.
		/// </summary>
		private CancellationTokenSource cancellationSource;

		/// <summary>
		/// Built lazily by dtf on first call; it maps each member name of this class to its token.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			base.OnAddedToStage(sender, e);
			this.Anchor(HorizontalAnchor.LEFT, 0);
			InitUI();
			SetRedirections();
			// Must be created before HandleNoInternet, which reads its Token.
			cancellationSource = new CancellationTokenSource();
			HandleNoInternet();
		}

		protected override void OnRemovedFromStage(object sender, EventArgs e)
		{
			base.OnRemovedFromStage(sender, e);
			
		    // Unsubscribing here covers a purchase still pending when the screen leaves the stage,
		    // since OnTransactionFinishedWithResult would otherwise only unsubscribe once a result
		    // arrived.
		    cancellationSource.Cancel();

		    if( myTimer != null )
		    {
		        myTimer.Stop();
		        myTimer.Tick -= MyTimer_Tick;
		    }

		    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
		    eventManager.OnTransactionFinishedWithResult -= OnTransactionFinishedWithResult;
		}

		private void HandleNoInternet() {
			// The task is not awaited. The first callback starts the fade-in and timer, and the
			// second closes the screen. Until one of them runs, the children stay at alpha 0 from
			// InitUI.
			MoreAsync.FireAndForgetTask(NoInternetHandler.HandleNoInternet
			(() =>
			{
				StartShowAnimation();
			},()=>
			{
				Close();
			}, cancellationToken: cancellationSource.Token));
		}

		void SetRedirections() {
			RedirectionHandler.SetUnhandled( UnhandledRedirection.Popping );
		}

		/// <summary>
		/// Inits all UI of the screen from the piggy bank state.
		/// </summary>
		void InitUI()
		{
			Topbar.Instance.Hide( true );

			piggy = Root.GetGlobalComponent<PiggyBankManager>();
			Game.Inventories.Inventory inventory = Root.GetGlobalComponent<Game.Inventories.Inventory>();
			
			// One chained assignment gives all three texts multiline spill handling.
			textTitle.AntiSpillType = textDesc.AntiSpillType = textShopDesc.AntiSpillType = AntiSpillType.MULTILINE;

			textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.PiggyBankTitle");
			textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.PiggyBankDesc",piggy.MinimumTreshold);
			textShopDesc.HtmlText = Root.Instance.Localization.FormatString("UI.IAP_Desc");

			btnInfo.Anchor(HorizontalAnchor.RIGHT, 16f);

			// Owning a PiggyBankItem makes the button read as free, and BtnBuy_TouchTap then
			// spends that item instead of buying.
			if (inventory.HasItem(PiggyBankItem.Instance))
			{
				btnBuy.Label = Root.Instance.Localization.FormatString( "UI.Free" );
			}
			else
			{
				// A null IAP item falls back to the string "-1" rather than throwing.
				btnBuy.Label = Root.Instance.Localization.FormatNumber(piggy.PiggyBankIapItem?.PriceISO ?? "-1");
			}

			btnBuy.Anchor(VerticalAnchor.BOTTOM, 228);

			// Puts the bottom of the shop text half the button's height above btnBuy.Y. For
			// example, Y 900, height 100 and text height 60 give 790.
			textShopDesc.Y = btnBuy.Y - btnBuy.Height/2f - textShopDesc.Height;

			btnInfo.TouchTap += BtnInfo_TouchTap;
			btnClose.TouchTap += BtnClose_TouchTap;

			// The returned object holds the animator that both the idle and the full-state clips
			// play on.
			piggyObject = FlashTools.LoadTemplate(render, "Templates/PiggyBank.tx");
			animator = piggyObject.GetChildByName("event_piggy_bank").GetComponent<EmbeddedAnimatorComponent>();

			animator.CurrentClipName = "piggy_idle";

			// The ratio is computed in float, for example 300 / 1000 = 0.3. A zero maximum gives
			// infinity or NaN rather than an exception.
			progressBar.SetInitValue(piggy.CurrentProgress/(float)piggy.MaximumTreshold);

			textMin.HtmlText = Root.Instance.Localization.FormatNumber(piggy.MinimumTreshold);
			textMax.HtmlText = Root.Instance.Localization.FormatNumber(piggy.MaximumTreshold);
			textProgress.HtmlText = Root.Instance.Localization.FormatNumber(piggy.CurrentProgress);
			textFull.HtmlText = Root.Instance.Localization.FormatString("UI.PiggyBankFull");


			// The minimum tick and the buy button both follow CanOpenPiggyBank, while the full
			// text and the maximum tick follow IsPiggyBankFull.
			iconTickMin.Visible = btnBuy.Enabled = piggy.CanOpenPiggyBank;
			textFull.Visible = iconTickMax.Visible = piggy.IsPiggyBankFull;

			if (piggy.IsPiggyBankFull)
			{
				animator.CurrentClipName = "piggy_shake";
				FlashTools.LoadTemplate( renderStars, "Templates/UIParticles/ItemStars.tx" );
			}

			// Places the minimum gold pack along the bar. The offset is measured across the fill's
			// width but subtracted from its bottom edge, so it moves the icon upward. For example,
			// a minimum of 200 and a maximum of 1000 give 0.2, and on a fill 500 wide that puts
			// the icon 100 above the fill's bottom.
			float relativePosition 		= piggy.MinimumTreshold / (float)piggy.MaximumTreshold;
			float valuesOffset			= progressBar.fill.Width * relativePosition;

			float iconPos 				= progressBar.fill.GetBounds(this).Bottom - valuesOffset;
			float tickPosY      		= goldPackMin.Y;
			goldPackMin.Y    	 		= iconPos;
			// This shift is the distance goldPackMin moved. For example, going from 400 to 350
			// gives -50, and textMin and iconTickMin move by the same amount so they stay beside
			// it.
			float posYOffset			= goldPackMin.Y - tickPosY;

			textMin.Y 			+= posYOffset;
			iconTickMin.Y       += posYOffset;

			piggyBankControl = new PiggyBankControl( piggy.PiggyBankIapItem );

			// The tap handler is attached only when the bank can be opened, matching
			// btnBuy.Enabled above. Close removes it again.
			if (piggy.CanOpenPiggyBank)
			{
				btnBuy.TouchTap += BtnBuy_TouchTap;
			}

			bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

			// Everything but the background starts invisible so that StartShowAnimation can fade
			// it in.
			foreach (DisplayObject child in this.Children)
			{
				if (child != bg)
					child.Alpha = 0;
			}
		}


		/// <summary>
		/// Both parameters default to null so StartShowAnimation can call this directly for an
		/// immediate first update. Once TimeLeft reaches zero or less the screen closes; otherwise
		/// the label shows the remaining time.
		/// </summary>
		void MyTimer_Tick( Object sender = null, EventArgs e = null )
		{
			TimeSpan time = piggy.TimeLeft;
			if( time.TotalSeconds <= 0 )
			{
				Close();
			}
			else
			{
				timer.Label = Root.Instance.Localization.FormatDuration( piggy.TimeLeft, 2 );
			}
		}

		void StartShowAnimation()
		{
			myTimer = new global::Ixtarex.Engine.UI.Flash.Display.Timer( 500 );
			myTimer.Tick+= MyTimer_Tick;

			myTimer.Start();
			// Calling the handler right away fills the label without waiting for the first tick.
			MyTimer_Tick();

			TweenSequence tween = new TweenSequence();
			float duration = 250;
			TweenProperties showProps = new TweenProperties( new {
				Alpha = 1f
			} );

			foreach( DisplayObject child in this.Children )
			{
				if( child == bg )
					continue;

				// The same TweenProperties object is passed to every tween, and its Delay grows by
				// 15 after each Add, so the first child gets delay 0, the second 15, the third 30.
				tween.Add( new Tween( child, duration, showProps ) );
				showProps.Delay += 15;
			}
			// Input is switched back on for this screen's name only after every fade has finished.
			tween.OnComplete = (_) => { FlashTools.DisableUiInput( false, this.Name ); };

			tween.Play();

		}

		void BtnBuy_TouchTap( object sender, TouchEventArgs touchEvent )
		{
			
			
			// If an item is owned, it is spent and the reward is claimed at once. The entry id is
			// read before ClaimReward, and the stack is cleared down to MainMenu before the
			// summary screen is pushed.
			if ( PiggyBankItem.Instance.HasItem( 1 ) )
			{
				bool boolean = PiggyBankItem.Instance.Use();
				if (boolean)
				{
					string entryId = Root.GetGlobalComponent< PiggyBankManager >().PiggyBankIapItem.EntryId;

					IReadOnlyList<QuantifiedReward> rewards = Root.GetGlobalComponent<PiggyBankManager>().ClaimReward();
					
					Root.Instance.MenuStack.PopAllAbove(typeof(MainMenu));

					Root.Instance.MenuStack.Push(RewardScreenFactory.CreateFromData(new Data
					{
						EntryId = entryId,
						Rewards = rewards,
						TitleId = "UI.PurchaseSummaryTitle"
					}));
				}
			}
			else
			{
				// The button stays disabled while a purchase is pending, and
				// OnTransactionFinishedWithResult enables it again only when the purchase fails.
				btnBuy.Enabled = false;

				EventManager eventManager = Root.GetGlobalComponent<EventManager>();
			    // The subscription is made just before the purchase so the handler sees its
			    // result; the handler unsubscribes itself after one call.
			    eventManager.OnTransactionFinishedWithResult += OnTransactionFinishedWithResult;
				piggyBankControl.BuyIapItem( GameTrackingComponent.Screen.PIGGY_BANK );
			}
		}

		private void OnTransactionFinishedWithResult(SyncTransactionResult transactionResult, TransactionHandler.TransactionType arg2, string arg3, int arg4, string arg5)
		{
			EventManager eventManager = Root.GetGlobalComponent<EventManager>();
			eventManager.OnTransactionFinishedWithResult -= OnTransactionFinishedWithResult;
			
			// A null result counts as failure, which re-enables the button.
			bool isSuccessful = transactionResult?.IsSuccessful ?? false;
			if (isSuccessful == false)
			{
				btnBuy.Enabled = true;
			}
		}

		void BtnInfo_TouchTap( object sender, TouchEventArgs touchEvent )
		{
			// Input for this screen is disabled while the info screen is on top; the next fade-in
			// re-enables it.
			FlashTools.DisableUiInput( true, this.Name );
			Root.Instance.MenuStack.Push( new PiggyBankInfo() );
		}

		void BtnClose_TouchTap( object sender, TouchEventArgs touchEvent )
		{
			Close();
		}

		/// <summary>
		/// Stops the countdown and the buy handler first, so neither can fire during the fade-out.
		/// PopAllAbove removes screens above this one, and the pop of this screen waits until
		/// StartHideAnimation's tweens have completed.
		/// </summary>
		void Close()
		{
			btnBuy.TouchTap -= BtnBuy_TouchTap;
			if( myTimer != null )
			{
				myTimer.Stop();
				myTimer.Tick -= MyTimer_Tick;
			}

			Root.Instance.MenuStack.PopAllAbove( this );


			StartHideAnimation();
		}

		void StartHideAnimation()
		{
			// Input stays disabled through the fade so that no button can trigger a second close.
			FlashTools.DisableUiInput( true, this.Name );

			TweenSequence tween = new TweenSequence();
			float duration = 250;
			TweenProperties showProps = new TweenProperties( new {
				Alpha = 0f
			} );

			foreach( DisplayObject child in this.Children )
			{
				if( child == bg )
					continue;

				tween.Add( new Tween( child, duration, showProps ) );
				showProps.Delay += 15;
			}
			// The pop happens only after the whole staggered fade, so this screen is still on top
			// when Pop runs.
			tween.OnComplete = (_) => { Root.Instance.MenuStack.Pop(); };

			tween.Play();
		}



		/// <summary>
		/// Pushes a reward summary for 100 gold under the "PiggyBank" entry id, without touching
		/// the piggy bank state.
		/// </summary>
		[Debug( "UI" )]
		public static void ShowPiggyBankPurchase()
		{
			QuantifiedReward reward = new QuantifiedReward( new Currency( Game.DataTables.CurrencyType.Gold ), 100 );

			RewardScreen rewScreen = RewardScreenFactory.CreateFromData(new Data
			{
				EntryId = "PiggyBank",
				Rewards = new List<QuantifiedReward> { reward },
				TitleId = "UI.RefundSuccessfulTitle"
			});

			Root.Instance.MenuStack.Push( rewScreen );
		}

		/// <summary>
		/// Makes the back key act on the close button, which leads to Close.
		/// </summary>
		public override InteractiveObject BackKeyHandler => btnClose;


		public class Redirection : Redirections.Redirection
		{
		}


		#region IFastAccess implementation
		/// <summary>
		/// At level 0 the token selects the field to assign, and an unknown token throws
		/// FastAccessException. Higher levels are passed to the base with the level reduced by one.
		/// </summary>
		void IFastAccess.SetFastValue( int token, int level, object value )
		{
			if( level == 0 )
			{
				switch( token )
				{
					// BackKeyHandler is a get-only property, so a write to token 27 is accepted
					// and ignored.
					case 27:/*BackKeyHandler*/
						break;
					case 1:/*bg*/
						bg = (UserInterface.Components.TemplateBg)value;
						break;
					case 2:/*textTitle*/
						textTitle = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
						break;
					case 3:/*textDesc*/
						textDesc = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
						break;
					case 4:/*textMin*/
						textMin = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
						break;
					case 5:/*textMax*/
						textMax = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
						break;
					case 6:/*textProgress*/
						textProgress = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
						break;
					case 7:/*textFull*/
						textFull = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
						break;
					case 8:/*textShopDesc*/
						textShopDesc = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
						break;
					case 9:/*timer*/
						timer = (UserInterface.MovieClips.UITimer)value;
						break;
					case 10:/*progressBar*/
						progressBar = (UserInterface.Components.UIProgressBar)value;
						break;
					case 11:/*btnBuy*/
						btnBuy = (UserInterface.Components.UIButton)value;
						break;
					case 12:/*btnInfo*/
						btnInfo = (UserInterface.Components.UIButton)value;
						break;
					case 13:/*btnClose*/
						btnClose = (UserInterface.Components.UIButton)value;
						break;
					case 14:/*render*/
						render = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
						break;
					case 15:/*renderStars*/
						renderStars = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
						break;
					case 16:/*goldPackMin*/
						goldPackMin = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
						break;
					case 17:/*goldPackMax*/
						goldPackMax = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
						break;
					case 18:/*iconTickMin*/
						iconTickMin = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
						break;
					case 19:/*iconTickMax*/
						iconTickMax = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
						break;
					case 20:/*bubble*/
						bubble = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
						break;
					case 21:/*piggy*/
						piggy = (Game.Components.PiggyBank.PiggyBankManager)value;
						break;
					case 22:/*myTimer*/
						myTimer = (Ixtarex.Engine.UI.Flash.Display.Timer)value;
						break;
					case 23:/*piggyBankControl*/
						piggyBankControl = (UserInterface.MovieClips.PiggyBankControl)value;
						break;
					case 24:/*piggyObject*/
						piggyObject = (Ixtarex.Engine.GameObject)value;
						break;
					case 25:/*animator*/
						animator = (Ixtarex.Engine.EmbeddedAnimatorComponent)value;
						break;
					case 26:/*cancellationSource*/
						cancellationSource = (System.Threading.CancellationTokenSource)value;
						break;

					default:
						throw new FastAccessException(token);
				}
			}
			else    base.__n93c51a8a61f0a7dde6eca4fe(token, level-1, value);
		}

		/// <summary>
		/// Mirrors SetFastValue: at level 0 it returns the field for the token, and token 27
		/// returns BackKeyHandler, that is, btnClose.
		/// </summary>
		object IFastAccess.GetFastValue( int token, int level )
		{
			if( level == 0 )
			{
				switch( token )
				{
					case 1:/*bg*/
						return bg;
					case 2:/*textTitle*/
						return textTitle;
					case 3:/*textDesc*/
						return textDesc;
					case 4:/*textMin*/
						return textMin;
					case 5:/*textMax*/
						return textMax;
					case 6:/*textProgress*/
						return textProgress;
					case 7:/*textFull*/
						return textFull;
					case 8:/*textShopDesc*/
						return textShopDesc;
					case 9:/*timer*/
						return timer;
					case 10:/*progressBar*/
						return progressBar;
					case 11:/*btnBuy*/
						return btnBuy;
					case 12:/*btnInfo*/
						return btnInfo;
					case 13:/*btnClose*/
						return btnClose;
					case 14:/*render*/
						return render;
					case 15:/*renderStars*/
						return renderStars;
					case 16:/*goldPackMin*/
						return goldPackMin;
					case 17:/*goldPackMax*/
						return goldPackMax;
					case 18:/*iconTickMin*/
						return iconTickMin;
					case 19:/*iconTickMax*/
						return iconTickMax;
					case 20:/*bubble*/
						return bubble;
					case 21:/*piggy*/
						return piggy;
					case 22:/*myTimer*/
						return myTimer;
					case 23:/*piggyBankControl*/
						return piggyBankControl;
					case 24:/*piggyObject*/
						return piggyObject;
					case 25:/*animator*/
						return animator;
					case 26:/*cancellationSource*/
						return cancellationSource;
					case 27:/*BackKeyHandler*/
						return BackKeyHandler;

					default:
						throw new FastAccessException(token);
				}
			}
			else    return base.__n7e112281d370f3d69a0cd4d1(token, level-1);
		}

		/// <summary>
		/// Synchronized on a static method makes callers take a lock on the type, so only one
		/// thread can build the map or look it up at a time.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int dtf(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)    __FastAccessMap = new Dictionary<FastTokenKey, int>(27)
			{
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "bg"), 1},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "textTitle"), 2},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "textDesc"), 3},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "textMin"), 4},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "textMax"), 5},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "textProgress"), 6},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "textFull"), 7},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "textShopDesc"), 8},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "timer"), 9},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "progressBar"), 10},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "btnBuy"), 11},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "btnInfo"), 12},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "btnClose"), 13},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "render"), 14},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "renderStars"), 15},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "goldPackMin"), 16},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "goldPackMax"), 17},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "iconTickMin"), 18},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "iconTickMax"), 19},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "bubble"), 20},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "piggy"), 21},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "myTimer"), 22},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "piggyBankControl"), 23},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "piggyObject"), 24},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "animator"), 25},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "cancellationSource"), 26},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Screens.PiggyBank", "BackKeyHandler"), 27}
			};
			// A name found here gets the level packed above bit 24. For example, btnBuy at level 1
			// gives 11 | (1 << 24) = 16777227. A name not found goes to UIMenu.geh with level + 1.
			if (__FastAccessMap.TryGetValue(fastTokenKey, out int ret))   ret |= level << 24;
			else        ret = UIMenu.geh(fastTokenKey, level + 1);
			return ret;
		}
		#endregion
	}
}
