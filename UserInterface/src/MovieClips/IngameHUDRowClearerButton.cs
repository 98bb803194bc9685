/*
 * Connects this row-clearing booster button to the token-based field access chain, and it declares
 * no fields of its own. The static fzz has an empty map, so it hands every key to
 * ButtonActivateBooster.fzv with the level raised by one. SetFastValue and GetFastValue send any
 * non-zero level to the base, one level lower. At level 0 the setter discards the value and the
 * getter returns null.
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
	public class IngameHUDRowClearerButton : ButtonActivateBooster, Ixtarex.Aspects.IFastAccess
	{
		/// <summary>
		/// Holds no keys once created, so it only marks that the lazy setup in fzz has run.
		/// </summary>
		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
		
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
					
					// The token has nothing to select at this level, so the write is skipped
					// without error.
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
					// With no fields to match, a level-0 read gives null.
					return default;
					
				}
				
			}
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int fzz(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if ((__FastAccessMap == null))
			{
				// An empty map sends every lookup down the fallback branch below.
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(0);
			}
			int fastAccessValue;
			if ((!__FastAccessMap.TryGetValue(fastTokenKey, out fastAccessValue)))
			{
				// The level goes up by one here, and GetFastValue and SetFastValue take one off
				// when they forward.
				fastAccessValue = ButtonActivateBooster.fzv(fastTokenKey, (level + 1));
				return fastAccessValue;
			}
			fastAccessValue |= (level << 24);
			return fastAccessValue;
		}
	}
}
