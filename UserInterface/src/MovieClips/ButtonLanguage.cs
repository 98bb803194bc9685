/*
 * Gives token-based read and write access to the button's two clip fields, iconLanguage and
 * iconDLC. The static gae turns a FastTokenKey into an int: keys for this class map to tokens 1
 * and 2, and the level is packed into bit 24 and up. Any other key goes to UIButton.gec with level
 * + 1. SetFastValue and GetFastValue take a token and level back. A non-zero level goes to the
 * base class with one step removed, and level 0 picks a field by token.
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
	public class ButtonLanguage : UserInterface.Components.UIButton, Ixtarex.Aspects.IFastAccess
	{
		public Ixtarex.Engine.UI.Flash.Display.MovieClip iconLanguage;
		
		public Ixtarex.Engine.UI.Flash.Display.MovieClip iconDLC;
		
		/// <summary>
		/// Starts null and is filled on the first gae call; it is then reused by every later
		/// lookup.
		/// </summary>
		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
		
		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				// The level counts how many classes up the chain the field lives, so each hop to
				// the base removes one.
				base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
				return ;
			}
			switch (token)
			{
				case 1: 
				{
					this.iconLanguage = ((Ixtarex.Engine.UI.Flash.Display.MovieClip)(value));
					break;
				}
				
				case 2: 
				{
					this.iconDLC = ((Ixtarex.Engine.UI.Flash.Display.MovieClip)(value));
					break;
				}
				
				default: 
				{
					// At level 0 only tokens 1 and 2 name a field here; any other token throws
					// instead of being ignored.
					throw new Ixtarex.Aspects.FastAccessException(token);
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
				case 1: 
				{
					return this.iconLanguage;
				}
				
				case 2: 
				{
					return this.iconDLC;
				}
				
				default: 
				{
					throw new Ixtarex.Aspects.FastAccessException(token);
				}
				
			}
		}
		
		/// <summary>
		/// Synchronized on a static method locks on the type, so two first callers cannot both
		/// build the map.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int gae(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if ((__FastAccessMap == null))
			{
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(2) {
					{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.ButtonLanguage", "iconLanguage"), 1},
					{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.ButtonLanguage", "iconDLC"), 2}
				};
			}
			int fastAccessValue;
			if ((!__FastAccessMap.TryGetValue(fastTokenKey, out fastAccessValue)))
			{
				// The base lookup gets level + 1, matching the level - 1 that SetFastValue and
				// GetFastValue apply when they forward.
				fastAccessValue = UserInterface.Components.UIButton.gec(fastTokenKey, (level + 1));
				return fastAccessValue;
			}
			// Example: iconDLC looked up at level 1 gives 2 | (1 << 24) = 16777218; at level 0 it
			// gives plain 2.
			fastAccessValue |= (level << 24);
			return fastAccessValue;
		}
	}
}
