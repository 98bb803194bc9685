/*
 * Gives ButtonSagaMapMilestoneEvent token-based access to its four display fields. fni turns a
 * class-and-name key into a token: a key in __FastAccessMap gives its local index 1 to 4 with the
 * level added from bit 24 up. Unknown keys go to SocialEventButton<CollectionSagaMapEvent>.fvr
 * with the level raised by one. SetFastValue and GetFastValue pass nonzero levels to the base
 * class with one less, and at level 0 assign or return the matching field.
 */
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

using Ixtarex.Engine.UI.Animation;
using Ixtarex.Collections;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;

using Ixtarex.Engine;

using Game;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;

using UserInterface.Utils;
using static UserInterface.FlashTools;
using UserInterface.MovieClips;

namespace UserInterface.MovieClips
{
	public partial class ButtonSagaMapMilestoneEvent : IFastAccess 
	{
		private static Dictionary<FastTokenKey, int> __FastAccessMap = null;
		private static void __InitFastTokens()
		{
			// The map is built on the first fni call and is then shared by every instance of the
			// class.
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(4){{new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.ButtonSagaMapMilestoneEvent", "hitzone"), 1},{new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.ButtonSagaMapMilestoneEvent", "iconDLC"), 2},{new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.ButtonSagaMapMilestoneEvent", "bg"), 3},{new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.ButtonSagaMapMilestoneEvent", "iconContainer"), 4}};
		}
		public Ixtarex.Engine.UI.Flash.Display.MovieClip  hitzone;
		public Ixtarex.Engine.UI.Flash.Display.MovieClip  iconDLC;
		public BgButtonProgressEvent  bg;
		public Ixtarex.Engine.UI.Flash.Display.MovieClip  iconContainer;
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if( level!=0 ) {base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value); return;}
			switch(token)
			{
				case 1:
					this.hitzone = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
					break;
				case 2:
					this.iconDLC = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
					break;
				case 3:
					// The value bound to bg must be a BgButtonProgressEvent, or this cast throws
					// InvalidCastException.
					this.bg = (BgButtonProgressEvent)value;
					break;
				case 4:
					this.iconContainer = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
					break;
				default:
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
					value = this.iconDLC;
					break;
				case 3:
					value = this.bg;
					break;
				case 4:
					value = this.iconContainer;
					break;
				default:
					// At level 0, a token with no local field throws rather than returning null.
					throw new FastAccessException(token);
			}
			return value;
		}
		/// <summary>
		/// Synchronized locks on the type for this static method, so first-call map creation cannot
		/// run on two threads at once.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
			protected static new int fni(FastTokenKey fastTokenKey, int level)
		{
			__InitFastTokens();
			int token;
			// For example, "iconContainer" at level 1 yields 4 | (1 << 24) = 16777220.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = UserInterface.MovieClips.SocialEventButton<Game.SocialEvents.ConcreteEvents.CollectionSagaMapEvent>.fvr(fastTokenKey, level + 1); else token |= level << 24;
			return token;
		}
	}
}
