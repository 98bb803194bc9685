/*
 * Shows the ActionPoint balance. The slot accepts taps only when the main menu is on top, since it
 * uses an allow-list rather than the deny-lists of the other slots. A tap redirects to one of
 * three screens depending on the progression state.
 */
using System;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Game.Components;
using Game.DataTables;
using Game.Tracking;
using Game.Tutorials;
using UserInterface.Components;
using UserInterface.Screens;

namespace UserInterface.MovieClips
{
	[HasFastAccess]
	public class TopbarSlotStar : TopbarSlot
	{
		protected override bool CanEnter => enabledOn.Contains(Root.Instance.MenuStack.Top.GetType());
		
		private readonly Type[] enabledOn = { typeof(Screens.MainMenu) };

		public TopbarSlotStar() : base(GameTrackingComponent.UiAction.IAP_BAR_STAR_TAPPED)
		{ }

		protected override void Economy_OnCurrencyChanged(CurrencyType currency, long amount)
		{
			if (currency == CurrencyType.ActionPoint)
			{
				SetAmount(amount, false);
			}
		}

		protected override void InitValue(Economy economy, bool instant = true)
		{
			SetAmount(economy.GetBalance(CurrencyType.ActionPoint), instant);
		}

		protected override void OnTouchTap(object sender, TouchEventArgs touchEvent)
		{
			var progression = Root.GetGlobalComponent<Progression>();
			// The dynamic void section is checked before the static one, so dynamic wins if both
			// report true. The boolean passed to those redirections is always true here. Outside
			// both sections, the out-of-action-points screen opens.
			if (progression.IsInDynamicVoidSection())
			{
				(Root.Instance.MenuStack.Top as UIMenu)?.Redirect(new Screens.AvailableActionPointReachedDynamic.Redirection(true));
			}
			else if (progression.IsInStaticVoidSection())
			{
				(Root.Instance.MenuStack.Top as UIMenu)?.Redirect(new Screens.AvailableActionPointReached.Redirection(true));
			}
			else
			{
				(Root.Instance.MenuStack.Top as UIMenu)?.Redirect(new Screens.OutOfActionPoints.Redirection());
			}
		}
	}
}
