/*
 * Shows the gold balance and, when the top bar is shown, makes the slot visible only if the gold
 * feature is enabled. The add button and CanEnter both depend on IAPEntrance allowing entry from
 * the top bar. Tapping redirects the top menu to the IAP screen.
 */
using System;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Game.DataTables;
using Game.Tracking;
using UserInterface.Components;
using UserInterface.Screens;
using Game.Components;
using Game.Tutorials;

namespace UserInterface.MovieClips
{
	[HasFastAccess]
	public class TopbarSlotSC : TopbarSlot
	{
		/// <summary>
		/// Entry is blocked on the in-game HUD, on the level-completed screen and on the IAP screen
		/// itself.
		/// </summary>
		protected override bool CanEnter => buttonAdd.Visible && IAPEntrance.CanEnterFromTopBar() && !disabledOn.Contains(Root.Instance.MenuStack.Top.GetType());

		private readonly Type[] disabledOn = 
		{ 
			typeof(IngameHUD),
			typeof(LevelCompleted),
			typeof(Screens.IAP)
		};

		public UIButton buttonAdd;

		public TopbarSlotSC() : base(GameTrackingComponent.UiAction.IAP_BAR_GOLD_TAPPED)
		{ 
			// Starts hidden until Show checks IAPEntrance.
			buttonAdd.Visible = false;
		}

		public override void Show()
		{
			base.Show();

			Visible = Root.GetGlobalComponent<Features>().IsGoldEnabled;
			buttonAdd.Visible = IAPEntrance.CanEnterFromTopBar();
		}

		protected override void Economy_OnCurrencyChanged(CurrencyType currency, long amount)
		{
			if (currency == CurrencyType.Gold)
			{
				SetAmount(amount, false);
			}
		}

		protected override void InitValue(Economy economy, bool instant = true)
		{
			SetAmount(economy.GetBalance(CurrencyType.Gold), instant);
		}

		protected override void OnTouchTap(object sender, TouchEventArgs touchEvent)
		{
			(Root.Instance.MenuStack.Top as UIMenu)?.Redirect(new Screens.IAP.Redirection());
		}
	}
}
