/*
 * Places this control in the token-based field access chain, and it has no fields of its own. The
 * static gab keeps an empty map, so each key is resolved by Control.__ne3d4c169e652bd281002979e at
 * level + 1. SetFastValue and GetFastValue pass any non-zero level down to the base with one level
 * removed. At level 0 a write has no effect and a read returns null.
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
	public class IntroCover : Ixtarex.Engine.UI.Controls.Control, Ixtarex.Aspects.IFastAccess
	{
		/// <summary>
		/// Filled lazily by gab and left empty, since this class owns no fast-access fields.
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
					
					// A level-0 write is a no-op here; no exception is raised for the token.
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
					// Level-0 reads return null because this class holds no fields to return.
					return default;
					
				}
				
			}
		}
		
		/// <summary>
		/// The static lock makes sure only one caller creates the map.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int gab(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if ((__FastAccessMap == null))
			{
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(0);
			}
			int fastAccessValue;
			if ((!__FastAccessMap.TryGetValue(fastTokenKey, out fastAccessValue)))
			{
				// Resolution goes to the engine Control class, and level + 1 marks the extra step
				// up.
				fastAccessValue = Ixtarex.Engine.UI.Controls.Control.__ne3d4c169e652bd281002979e(fastTokenKey, (level + 1));
				return fastAccessValue;
			}
			fastAccessValue |= (level << 24);
			return fastAccessValue;
		}
	}
}
