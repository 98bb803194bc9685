/*
 * Builds a store pack card from an IapStoreItem when it is added to the stage. It sets the
 * uppercase localized name as the header, a limited-purchase label, gold as the main amount, other
 * items in numbered slots, the price, an optional badge, and a buy handler. The protected
 * InitItems and SetItem do the slot work. IAPCharacterPack calls this OnAddedToStage first and
 * then overwrites the header. The seven child fields are bound through fast access as tokens 1 to
 * 7.
 */
#pragma warning disable 108,114

using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Components;
using Game.DataTables;
using Game.Rewards;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	public class IAPPack : IAPControl, IFastAccess
	{
		/// <summary>
		/// Number of numbered slot pairs (textAmount_N and icon_N) inside items that InitItems
		/// clears when there are fewer items.
		/// </summary>
		protected const int NumberOfIcons = 6;

		public UITextField header;

		public UITextField limited;

		public Ixtarex.Engine.UI.Flash.Text.Textfield textMainAmount;

		public Ixtarex.Engine.UI.Flash.Display.MovieClip iconMain;

		public UIButtonBuy btnBuy;

		public IAPBadge badge;

		public Ixtarex.Engine.UI.Flash.Display.MovieClip items;

		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		public IAPPack(IapStoreItem item)
			: base(item)
		{
		}

		public override void OnAddedToStage(object sender, EventArgs e)
		{
			base.OnAddedToStage(sender, e);
			header.Label = FlashTools.ToUppercase(Root.Instance.Localization.FormatString((LocId)StoreItem.GetName()));
			int? remainingPurchaseCount = StoreItem.RemainingPurchaseCount;
			int valueOrDefault = default(int);
			// A null RemainingPurchaseCount becomes 0, so the label stays hidden; a count of 3
			// with IsLimitationVisible shows the label with 3.
			int? num = remainingPurchaseCount ?? valueOrDefault;
			int num2 = 0;
			if (num > num2 && num != null && StoreItem.IsLimitationVisible)
			{
				limited.Visible = true;
				limited.Label = Root.Instance.Localization.FormatString((LocId)"UI.LimitedTimePurchase", new object[1]
				{
					StoreItem.RemainingPurchaseCount
				});
			}
			else
			{
				limited.Visible = false;
			}
			InitItems();
			if (StoreItem.HasPricePromotion)
			{
				btnBuy.SetIsoPrice(StoreItem.PriceISO, StoreItem.RegularPrice);
			}
			else
			{
				btnBuy.SetIsoPrice(StoreItem.PriceISO);
			}
			// The badge is hidden when the FORBID_PROMO_TAGS restriction is present or the item
			// has no badge text. A shown badge also sets the header text field's width to 640 and
			// its X to -300.
			if (GameApplication.Instance.GetSystem<CaptainPlanet>().IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.FORBID_PROMO_TAGS) || StoreItem.Badge == null || StoreItem.Badge == string.Empty)
			{
				badge.Visible = false;
			}
			else
			{
				badge.Visible = true;
				badge.Label = Root.Instance.Localization.FormatString((LocId)StoreItem.Badge);
				header.tf.Width = 640f;
				header.tf.X = -300f;
			}
			// The handler is removed before it is added, so entering the stage again keeps a
			// single copy and each tap fires once.
			btnBuy.TouchTap -= BtnBuy_TouchTap;
			btnBuy.TouchTap += BtnBuy_TouchTap;
		}

		protected void InitItems()
		{
			// Gold is matched by an item id equal to the Gold currency name and goes only to the
			// main amount and icon.
			BundleItem goldItem = StoreItem.BundleItems.FirstOrDefault((BundleItem b) => b.Item == CurrencyType.Gold.ToString());
			if (goldItem != null)
			{
				textMainAmount.HtmlText = Root.Instance.Localization.FormatNumber((long)goldItem.Quantity);
				FlashTools.ShowReward(goldItem.Item, iconMain);
			}
			else
			{
				textMainAmount.Visible = (iconMain.Visible = false);
			}
			// Slots get every item except gold and "C_" items, which IAPCharacterPack shows in its
			// own render. The query is lazy, so it runs once for Count and again for the loop.
			IEnumerable<BundleItem> slotItems = from b in StoreItem.BundleItems
				where b != goldItem && !b.Item.StartsWith("C_")
				select b;
			// More than four slot items switch items to frame 1, otherwise frame 0; for example, 5
			// items pick frame 1 and 4 pick frame 0.
			items.GotoAndStop((slotItems.Count() > 4) ? 1 : 0);
			int slotIndex = 0;
			foreach (BundleItem item in slotItems)
			{
				SetItem(slotIndex, item);
				slotIndex++;
			}
			// For example, 2 items fill slots 0 and 1, and this loop hides slots 2 to 5.
			while (slotIndex < NumberOfIcons)
			{
				SetItem(slotIndex, null);
				slotIndex++;
			}
		}

		private void BtnBuy_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			BuyIapItem(Game.Tracking.GameTrackingComponent.Screen.IAP_STORE);
		}

		protected void SetItem(int slotIndex, BundleItem bundleItem)
		{
			// Slot parts are found by name with the index as a suffix; the as casts give null for
			// a wrong type, and a null part is skipped below.
			Textfield amountText = items.GetChildByName("textAmount_" + slotIndex) as Textfield;
			MovieClip icon = items.GetChildByName("icon_" + slotIndex) as MovieClip;
			if (bundleItem != null)
			{
				if (amountText != null)
				{
					amountText.AntiSpillType = AntiSpillType.Align;
					amountText.VAlign = TextFormatVAlign.Middle;
					Game.Components.LifeManager.InfiniteLivesItemTimeData itemTimeData;
					// If LifeManager is not a global component, or the id does not parse as
					// infinite lives, the quantity text is used instead.
					if ((itemTimeData = (Root.GetGlobalComponent<LifeManager>()?.Parse(bundleItem.Item) as Game.Components.LifeManager.InfiniteLivesItemTimeData)) != null)
					{
						Ixtarex.Engine.Time duration = Ixtarex.Engine.Time.FromMinutes(itemTimeData.Minutes);
						amountText.HtmlText = Root.Instance.Localization.FormatDuration(duration, 2);
					}
					else
					{
						amountText.HtmlText = Root.Instance.Localization.FormatString((LocId)"common.MultiplyAmount", new object[1]
						{
							bundleItem.Quantity
						});
					}
				}
				if (icon != null)
				{
					// The icon is drawn from the reward that RewardFacade parses, with a maxHeight
					// of 1.6.
					float? maxHeight = 1.6f;
					IReward reward = Root.GetGlobalComponent<RewardFacade>().Parse(bundleItem.Item);
					FlashTools.ShowReward(reward, icon, maxHeight);
				}
			}
			else
			{
				if (amountText != null)
				{
					amountText.Visible = false;
				}
				if (icon != null)
				{
					icon.Visible = false;
				}
			}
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
			// These tokens match GetFastToken's map, from 1 header to 7 items; a value of the
			// wrong type makes the cast throw.
			switch (token)
			{
			case 1:
				header = (UITextField)value;
				break;
			case 2:
				limited = (UITextField)value;
				break;
			case 3:
				textMainAmount = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
				break;
			case 4:
				iconMain = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
				break;
			case 5:
				btnBuy = (UIButtonBuy)value;
				break;
			case 6:
				badge = (IAPBadge)value;
				break;
			case 7:
				items = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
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
				return header;
			case 2:
				return limited;
			case 3:
				return textMainAmount;
			case 4:
				return iconMain;
			case 5:
				return btnBuy;
			case 6:
				return badge;
			case 7:
				return items;
			default:
				throw new FastAccessException(token);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int GetFastToken(FastTokenKey fastTokenKey, int level)
		{
			// Synchronized on a static method locks on the type, so the map is built only once.
			// Misses go to IAPControl.fql with the level plus one, which is how IAPCharacterPack
			// reaches these fields at level 1.
			if (__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>(7)
				{
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.IAPPack", "header"),
						1
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.IAPPack", "limited"),
						2
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.IAPPack", "textMainAmount"),
						3
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.IAPPack", "iconMain"),
						4
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.IAPPack", "btnBuy"),
						5
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.IAPPack", "badge"),
						6
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.IAPPack", "items"),
						7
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
				num |= (level << 24);
			}
			return num;
		}
	}
}
