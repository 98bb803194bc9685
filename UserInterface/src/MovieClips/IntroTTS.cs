/*
 * Registers this text field subclass in the token-based field access chain, and it declares no
 * fields of its own. The static gad has an empty map, so every key goes to UITextField.gff with
 * level + 1. SetFastValue and GetFastValue send any non-zero level to the base with one level
 * less. At level 0 the setter ignores the value and the getter returns null.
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
	public class IntroTTS : UserInterface.Components.UITextField, Ixtarex.Aspects.IFastAccess
	{
		/// <summary>
		/// Created on the first gad call and left without entries.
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
					
					// There is no level-0 field here, so the value is discarded and the call
					// returns normally.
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
					// A level-0 read has no field to match and gives null.
					return default;
					
				}
				
			}
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int gad(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if ((__FastAccessMap == null))
			{
				// Zero capacity and no entries, so the TryGetValue below always misses as this
				// class builds it.
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(0);
			}
			int fastAccessValue;
			if ((!__FastAccessMap.TryGetValue(fastTokenKey, out fastAccessValue)))
			{
				// The level goes up by one when the key is resolved in UITextField.
				fastAccessValue = UserInterface.Components.UITextField.gff(fastTokenKey, (level + 1));
				return fastAccessValue;
			}
			fastAccessValue |= (level << 24);
			return fastAccessValue;
		}
	}
}
