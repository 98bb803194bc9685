/*
 * Resolves field-access keys and reads or writes fields by integer token for ButtonEventLife,
 * whose own key map is created empty. Because of that, a lookup through fnp always misses and is
 * passed to UITextField.gff with the level raised by one. In SetFastValue and GetFastValue, a
 * nonzero level steps down to the base class with one less.
 */
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;
using Game.SocialEvents;
using UserInterface;

namespace UserInterface.MovieClips
{
	public partial class ButtonEventLife : IFastAccess 
	{
		private static Dictionary<FastTokenKey, int> __FastAccessMap = null;
		private static void __InitFastTokens()
		{
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(0);
		}
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// At level 0 the empty switch means a set does nothing and the matching get returns
			// null.
			if( level!=0 ) {base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value); return;}
			switch(token)
			{
			}
		}
		object IFastAccess.GetFastValue(int token, int level)
		{
			if( level!=0 ) return base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
			object value = null;
			switch(token)
			{
			}
			return value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
			protected new static int fnp(FastTokenKey fastTokenKey, int level)
		{
			__InitFastTokens();
			int token;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = UserInterface.Components.UITextField.gff(fastTokenKey, level + 1); else token |= level << 24;
			return token;
		}
	}
}
