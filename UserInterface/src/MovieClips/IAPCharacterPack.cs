/*
 * Turns an IAPPack card into a character offer. After the base card is filled, it finds the first
 * bundle item whose id starts with "C_", shows that character in characterRender, and replaces the
 * header with the localized "UI.CharacterShopCard" text built from the character's name.
 * characterRender is bound through fast access as token 1 at level 0, and other keys fall through
 * to IAPPack.
 */
#pragma warning disable 108,114

using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;

namespace UserInterface.MovieClips
{
	public class IAPCharacterPack : IAPPack, IFastAccess
	{
		public Ixtarex.Engine.UI.Flash.Display.MovieClip characterRender;

		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		public IAPCharacterPack(IapStoreItem item)
			: base(item)
		{
		}

		public override void OnAddedToStage(object sender, EventArgs e)
		{
			// This must run first, because the base fills the header and this method then
			// overwrites it.
			base.OnAddedToStage(sender, e);
			BundleItem bundleItem = StoreItem.BundleItems.Where((BundleItem b) => b.Item.StartsWith("C_")).FirstOrDefault();
			// With no "C_" item there is no character to show, so the card keeps the bundle name.
			if (bundleItem == null)
			{
				return;
			}
			FlashTools.ShowReward(bundleItem.Item, characterRender);
			// The name key is "Characters." plus the item id; for example, an item "C_x" gives
			// "Characters.C_x".
			string text = Root.Instance.Localization.FormatString((LocId)("Characters." + bundleItem?.Item));
			header.Label = Root.Instance.Localization.FormatString((LocId)"UI.CharacterShopCard", new object[1]
			{
				text
			});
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
				characterRender = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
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
				return characterRender;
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
						new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.IAPCharacterPack", "characterRender"),
						1
					}
				};
			}
			int num;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out num))
			{
				num = IAPPack.GetFastToken(fastTokenKey, level + 1);
			}
			else
			{
				// A hit is tagged with the caller's depth in bits 24 and up, so characterRender
				// asked at level 0 stays 1.
				num |= (level << 24);
			}
			return num;
		}
	}
}
