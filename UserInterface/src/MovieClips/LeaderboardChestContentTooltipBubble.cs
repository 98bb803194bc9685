/*
 * Builds a tooltip bubble from a list of quantified rewards and an optional position, and adds it
 * to the token-based field access chain. The constructor passes the rewards and X and Y, which
 * default to 0, straight to ChestContentTooltipBubble. The static gaf has an empty map, so every
 * key goes to ChestContentTooltipBubble.fou with level + 1. SetFastValue and GetFastValue pass
 * non-zero levels to the base with one level removed. At level 0 they ignore the write or return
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
	public class LeaderboardChestContentTooltipBubble : ChestContentTooltipBubble, Ixtarex.Aspects.IFastAccess
	{
		/// <summary>
		/// Created by gaf on first use and left empty, since this class adds no fields.
		/// </summary>
		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
		
		/// <summary>
		/// Leaving out X and Y places the bubble at (0, 0).
		/// </summary>
		public LeaderboardChestContentTooltipBubble(System.Collections.Generic.List<Game.Rewards.QuantifiedReward> quantifiedRewards, float X = 0f, float Y = 0f)
			: base(quantifiedRewards, X, Y)
		{
		}
		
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
					
					// Nothing lives at level 0 here, so the write is dropped without an exception.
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
					// A level-0 read has no field and returns null.
					return default;
					
				}
				
			}
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int gaf(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if ((__FastAccessMap == null))
			{
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(0);
			}
			int fastAccessValue;
			if ((!__FastAccessMap.TryGetValue(fastTokenKey, out fastAccessValue)))
			{
				// The key is resolved in the parent bubble class, one level up.
				fastAccessValue = ChestContentTooltipBubble.fou(fastTokenKey, (level + 1));
				return fastAccessValue;
			}
			fastAccessValue |= (level << 24);
			return fastAccessValue;
		}
	}
}
