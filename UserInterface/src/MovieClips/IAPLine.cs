/*
 * Fills one store line for an IapStoreItem when it enters the stage. It shows the amount, an old
 * amount with its promo line when an amount promotion runs, and the price with or without the
 * regular price. It also hooks a buy handler that calls BuyIapItem with the IAP store screen.
 * SetEnable only toggles the buy button. The four display fields are bound through fast access as
 * tokens 1 to 4 at level 0, and other keys and deeper levels go to IAPControl.
 */
#pragma warning disable 108,114

using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	public class IAPLine : IAPControl, IFastAccess
	{
		public Ixtarex.Engine.UI.Flash.Text.Textfield textAmount;

		public Ixtarex.Engine.UI.Flash.Text.Textfield textOldAmount;

		public UIButtonBuy btnBuy;

		public Ixtarex.Engine.UI.Flash.Display.MovieClip amountPromoLine;

		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		public IAPLine(IapStoreItem item)
			: base(item)
		{
		}

		public override void OnAddedToStage(object sender, EventArgs e)
		{
			base.OnAddedToStage(sender, e);
			// The amount is cast to long and passed through the localization's number format.
			textAmount.HtmlText = Root.Instance.Localization.FormatNumber((long)StoreItem.Amount);
			if (StoreItem.HasAmountPromotion)
			{
				// The old amount and its promo line share one visibility flag, so they always
				// appear or hide together.
				textOldAmount.Visible = amountPromoLine.Visible = true;
				textOldAmount.HtmlText = Root.Instance.Localization.FormatNumber(StoreItem.ReplacedAmount);
			}
			else
			{
				textOldAmount.Visible = amountPromoLine.Visible = false;
			}
			if (StoreItem.HasPricePromotion)
			{
				// With a price promotion, both the current and the regular price go to the button;
				// otherwise only the current price does.
				btnBuy.SetIsoPrice(StoreItem.PriceISO, StoreItem.RegularPrice);
			}
			else
			{
				btnBuy.SetIsoPrice(StoreItem.PriceISO);
			}
			// The handler is added each time the line enters the stage. Any earlier copy is
			// removed first, so each tap fires once.
			btnBuy.TouchTap -= BtnBuy_TouchTap;
			btnBuy.TouchTap += BtnBuy_TouchTap;
		}

		private void BtnBuy_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			// Each tap buys through the base IAPControl, tagged with the IAP_STORE tracking
			// screen.
			BuyIapItem(Game.Tracking.GameTrackingComponent.Screen.IAP_STORE);
		}

		public override void SetEnable(bool enable)
		{
			btnBuy.Enabled = enable;
		}

		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
				return;
			}
			// These token numbers must match the ones GetFastToken hands out: 1 textAmount, 2
			// textOldAmount, 3 btnBuy, 4 amountPromoLine.
			switch (token)
			{
			case 1:
				textAmount = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
				break;
			case 2:
				textOldAmount = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
				break;
			case 3:
				btnBuy = (UIButtonBuy)value;
				break;
			case 4:
				amountPromoLine = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
				break;
			default:
				throw new FastAccessException(token);
			}
		}

		object IFastAccess.GetFastValue(int token, int level)
		{
			object result;
			if (level != 0)
			{
				result = base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
				return result;
			}
			switch (token)
			{
			case 1:
				return textAmount;
			case 2:
				return textOldAmount;
			case 3:
				return btnBuy;
			case 4:
				return amountPromoLine;
			default:
				throw new FastAccessException(token);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected new static int GetFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>(4)
				{
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.IAPLine", "textAmount"),
						1
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.IAPLine", "textOldAmount"),
						2
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.IAPLine", "btnBuy"),
						3
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.IAPLine", "amountPromoLine"),
						4
					}
				};
			}
			int num;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out num))
			{
				num = IAPControl.fql(fastTokenKey, level + 1);
			}
			else
			{
				// A found token gets the level in bits 24 and up; for example, btnBuy asked at
				// level 2 gives 3 | (2 << 24) = 33554435.
				num |= (level << 24);
			}
			return num;
		}
	}
}
