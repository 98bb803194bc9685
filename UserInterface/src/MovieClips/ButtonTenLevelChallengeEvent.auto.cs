/*
 * Gives ButtonTenLevelChallengeEvent token-based access to hitzone, bg, icon and iconDLC, all
 * typed as plain MovieClip. fno looks up a class-and-name key in __FastAccessMap and packs the
 * local index with the level shifted into bits 24 and up. Misses go to
 * SocialEventButton<TenLevelChallengeEvent>.fvr with the level raised by one. SetFastValue and
 * GetFastValue handle level 0 themselves and hand higher levels to the base class with one less.
 */
using System.Collections.Generic;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Collections;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using System.Reactive.Linq;
using Ixtarex.Engine;
using System.Runtime.CompilerServices;
using Game;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;

namespace UserInterface.MovieClips
{
	public partial class ButtonTenLevelChallengeEvent : IFastAccess 
	{
		private static Dictionary<FastTokenKey, int> __FastAccessMap = null;
		private static void __InitFastTokens()
		{
			// Indices 1 to 4 are local to this class; the saga-map button uses the same numbers
			// for other fields, such as bg at 3 there and 2 here. A token's meaning therefore
			// depends on the class its level points to.
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(4){{new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.ButtonTenLevelChallengeEvent", "hitzone"), 1},{new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.ButtonTenLevelChallengeEvent", "bg"), 2},{new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.ButtonTenLevelChallengeEvent", "icon"), 3},{new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.ButtonTenLevelChallengeEvent", "iconDLC"), 4}};
		}
		public Ixtarex.Engine.UI.Flash.Display.MovieClip  hitzone;
		public Ixtarex.Engine.UI.Flash.Display.MovieClip  bg;
		public Ixtarex.Engine.UI.Flash.Display.MovieClip  icon;
		public Ixtarex.Engine.UI.Flash.Display.MovieClip  iconDLC;
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// A nonzero level goes to the base class with one less. This matches the level + 1
			// that fno adds when a key misses the local map.
			if( level!=0 ) {base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value); return;}
			switch(token)
			{
				case 1:
					this.hitzone = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
					break;
				case 2:
					// Unlike the saga-map button, bg here is a plain MovieClip, so any MovieClip
					// bound to it passes the cast.
					this.bg = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
					break;
				case 3:
					this.icon = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
					break;
				case 4:
					this.iconDLC = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
					break;
				default:
					// An index this class does not own, at level 0, throws instead of being
					// ignored.
					throw new FastAccessException(token);
			}
		}
		object IFastAccess.GetFastValue(int token, int level)
		{
			if( level!=0 ) return base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
			object value;
			switch(token)
			{
				case 1:
					value = this.hitzone;
					break;
				case 2:
					value = this.bg;
					break;
				case 3:
					value = this.icon;
					break;
				case 4:
					value = this.iconDLC;
					break;
				default:
					throw new FastAccessException(token);
			}
			return value;
		}
		/// <summary>
		/// Synchronized locks on the type, so the lazy map creation and lookup cannot run on two
		/// threads at once.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
			protected new static int fno(FastTokenKey fastTokenKey, int level)
		{
			__InitFastTokens();
			int token;
			// For example, "iconDLC" at level 0 is token 4, while a key missing here, looked up at
			// level 0, is resolved by fvr at level 1.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = UserInterface.MovieClips.SocialEventButton<Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent.TenLevelChallengeEvent>.fvr(fastTokenKey, level + 1); else token |= level << 24;
			return token;
		}
	}
}
