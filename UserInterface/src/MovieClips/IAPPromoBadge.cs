/*
 * Shows a promotion badge in one of three looks. Each Show method makes the control visible, jumps
 * to the frame named "price", "amount" or "combo", and fills textPromo with the matching localized
 * text and the given percent. textPromo is bound through fast access as token 1 at level 0, and
 * other keys go to Control.
 */
#pragma warning disable 108,114

using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.MovieClips
{
	public class IAPPromoBadge : Control, IFastAccess
	{
		public IAPPromoBadgeText textPromo;
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		public void ShowPricePromo(int percent)
		{
			Visible = true;
			GotoAndStop("price");
			// For example, ShowPricePromo(20) formats "UI.IAPBadgePrice" with 20 as its single
			// argument.
			textPromo.Label = Root.Instance.Localization.FormatString((LocId)"UI.IAPBadgePrice", new object[1]
			{
				percent
			});
		}

		public void ShowAmountPromo(int percent)
		{
			Visible = true;
			GotoAndStop("amount");
			textPromo.Label = Root.Instance.Localization.FormatString((LocId)"UI.IAPBadgeAmount", new object[1]
			{
				percent
			});
		}

		public void ShowComboPromo(int percent)
		{
			Visible = true;
			GotoAndStop("combo");
			textPromo.Label = Root.Instance.Localization.FormatString((LocId)"UI.IAPBadgeCombo", new object[1]
			{
				percent
			});
		}

		public IAPPromoBadge()
		{
		}

		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
				return;
			}
			switch (token)
			{
			case 1:
				textPromo = (IAPPromoBadgeText)value;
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
				return textPromo;
			default:
				throw new FastAccessException(token);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected new static int GetFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>(1)
				{
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.IAPPromoBadge", "textPromo"),
						1
					}
				};
			}
			int num;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out num))
			{
				// A key this class does not own goes to Control with the level plus one; a hit is
				// tagged with the level in bits 24 and up.
				num = Control.__ne3d4c169e652bd281002979e(fastTokenKey, level + 1);
			}
			else
			{
				num |= (level << 24);
			}
			return num;
		}
	}
}
