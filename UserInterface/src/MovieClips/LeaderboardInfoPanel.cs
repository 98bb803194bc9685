/*
 * Gives token-based read and write access to the panel's six child fields: four text fields and
 * two clips. The static gag maps each field's key to a token from 1 to 6 and packs the level into
 * bit 24 and up. Keys not found here go to MovieClip.__ne3d4c169e652bd281002979e with the level
 * raised by one. SetFastValue and GetFastValue take the token and level back. They forward any
 * non-zero level to the base with one level removed, and at level 0 they read or write the field
 * for that token.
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
	public class LeaderboardInfoPanel : Ixtarex.Engine.UI.Flash.Display.MovieClip, Ixtarex.Aspects.IFastAccess
	{
		public Ixtarex.Engine.UI.Flash.Text.Textfield textOne;
		
		public Ixtarex.Engine.UI.Flash.Text.Textfield textTwo;
		
		public Ixtarex.Engine.UI.Flash.Text.Textfield textThree;
		
		public Ixtarex.Engine.UI.Flash.Text.Textfield textFirstTry;
		
		public Ixtarex.Engine.UI.Flash.Display.MovieClip iconDouble;
		
		public Ixtarex.Engine.UI.Flash.Display.MovieClip render;
		
		/// <summary>
		/// Built once by gag; its six entries must match the case labels in SetFastValue and
		/// GetFastValue.
		/// </summary>
		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
		
		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				// A non-zero level means the field belongs to a class further up, so the call
				// moves one level up the chain.
				base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
				return ;
			}
			switch (token)
			{
				// Each case casts the value to the field's type; a value of another type makes the
				// cast throw.
				case 1: 
				{
					this.textOne = ((Ixtarex.Engine.UI.Flash.Text.Textfield)(value));
					break;
				}
				
				case 2: 
				{
					this.textTwo = ((Ixtarex.Engine.UI.Flash.Text.Textfield)(value));
					break;
				}
				
				case 3: 
				{
					this.textThree = ((Ixtarex.Engine.UI.Flash.Text.Textfield)(value));
					break;
				}
				
				case 4: 
				{
					this.textFirstTry = ((Ixtarex.Engine.UI.Flash.Text.Textfield)(value));
					break;
				}
				
				case 5: 
				{
					this.iconDouble = ((Ixtarex.Engine.UI.Flash.Display.MovieClip)(value));
					break;
				}
				
				case 6: 
				{
					this.render = ((Ixtarex.Engine.UI.Flash.Display.MovieClip)(value));
					break;
				}
				
				default: 
				{
					// At level 0 only tokens 1 to 6 name a field; any other token throws.
					throw new Ixtarex.Aspects.FastAccessException(token);
				}
				
			}
		}
		
		object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
			{
				// Reads take the same route up the chain as writes, one level per class.
				return base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
			}
			switch (token)
			{
				case 1: 
				{
					return this.textOne;
				}
				
				case 2: 
				{
					return this.textTwo;
				}
				
				case 3: 
				{
					return this.textThree;
				}
				
				case 4: 
				{
					return this.textFirstTry;
				}
				
				case 5: 
				{
					return this.iconDouble;
				}
				
				case 6: 
				{
					return this.render;
				}
				
				default: 
				{
					// An unknown level-0 token throws on read as well as on write.
					throw new Ixtarex.Aspects.FastAccessException(token);
				}
				
			}
		}
		
		/// <summary>
		/// Synchronized on a static method locks the type, so only the first caller builds the
		/// six-entry map.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int gag(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if ((__FastAccessMap == null))
			{
				// Tokens run from 1 to 6 in field order, and the switches in the setter and getter
				// use the same numbering.
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(6) {
					{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.LeaderboardInfoPanel", "textOne"), 1},
					{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.LeaderboardInfoPanel", "textTwo"), 2},
					{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.LeaderboardInfoPanel", "textThree"), 3},
					{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.LeaderboardInfoPanel", "textFirstTry"), 4},
					{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.LeaderboardInfoPanel", "iconDouble"), 5},
					{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.LeaderboardInfoPanel", "render"), 6}
				};
			}
			int fastAccessValue;
			if ((!__FastAccessMap.TryGetValue(fastTokenKey, out fastAccessValue)))
			{
				// A miss is resolved by the engine MovieClip class, with level + 1 marking one
				// step up the chain.
				fastAccessValue = Ixtarex.Engine.UI.Flash.Display.MovieClip.__ne3d4c169e652bd281002979e(fastTokenKey, (level + 1));
				return fastAccessValue;
			}
			// Example: render at level 0 gives 6; textFirstTry at level 2 gives 4 | (2 << 24) =
			// 33554436.
			fastAccessValue |= (level << 24);
			return fastAccessValue;
		}
	}
}
