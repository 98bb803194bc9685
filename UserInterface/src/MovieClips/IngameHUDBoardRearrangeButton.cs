/*
 * Hooks this booster button into the token-based field access chain without adding fields of its
 * own. The static fzy finds nothing in its empty map, so every key goes to
 * ButtonActivateBooster.fzv with level + 1. SetFastValue and GetFastValue pass any non-zero level
 * to the base with one level removed. At level 0 the setter does nothing and the getter returns
 * null.
 */
#pragma warning disable 108, 109, 114
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Game;
using Game.Ads;
using Game.Rewards;
using Game.Utils;
using UserInterface.Components;
using UserInterface.Utils;

namespace UserInterface.MovieClips
{
	public class IngameHUDBoardRearrangeButton : ButtonActivateBooster, Ixtarex.Aspects.IFastAccess
	{
		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
				return ;
			}
			switch (token)
			{
				default: 
				{
					
					// No field sits at this level, so an unknown token is dropped quietly rather
					// than thrown.
					int n = token;
					return ;
					
				}
				
			}
		}
		
		object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
			{
				return base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
			}
			switch (token)
			{
				default: 
				{
					
					int n = token;
					// Level-0 reads return null for any token.
					return default;
					
				}
				
			}
		}

		
		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int fzy(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if ((__FastAccessMap == null))
			{
				// As built here the map holds no entries, so each lookup falls through to fzv.
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(0);
			}
			int fastAccessValue;
			if ((!__FastAccessMap.TryGetValue(fastTokenKey, out fastAccessValue)))
			{
				fastAccessValue = ButtonActivateBooster.fzv(fastTokenKey, (level + 1));
				return fastAccessValue;
			}
			// Reached only if the map holds the key; the level would then go into bit 24 and up of
			// the token.
			fastAccessValue |= (level << 24);
			return fastAccessValue;
		}
	}
}
