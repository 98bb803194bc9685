/*
 * Gives ButtonProgressEvent token-based field access. fna turns a class-and-name key into an
 * integer token, and SetFastValue uses that token to assign one of the display fields or
 * lastScore. Keys missing from the local map are resolved by SocialEventButton<ProgressEvent>.fvr
 * with the level raised by one. Nonzero levels passed to SetFastValue go to the base class with
 * one less, so the level counts the steps between this class and the key's owner.
 */
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Game;
using Game.SocialEvents.ConcreteEvents;

using Ixtarex.Engine.UI.Animation;
using Ixtarex.Collections;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;

using Ixtarex.Engine;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	public partial class ButtonProgressEvent : IFastAccess 
	{
		private static Dictionary<FastTokenKey, int> __FastAccessMap = null;
		private static void __InitFastTokens()
		{
			// Indices 1 to 6 are local to this class. fna packs the level above them, starting at
			// bit 24.
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(6){{new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.ButtonProgressEvent", "hitzone"), 1},{new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.ButtonProgressEvent", "icon"), 2},{new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.ButtonProgressEvent", "bg"), 3},{new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.ButtonProgressEvent", "suitcase"), 4},{new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.ButtonProgressEvent", "lastScore"), 5},{new FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.ButtonProgressEvent", "UserInterface.IScoreChangeAnimation.IsScoreChanged"), 6}};
		}
		public Ixtarex.Engine.UI.Flash.Display.MovieClip  hitzone;
		public Ixtarex.Engine.UI.Flash.Display.MovieClip  icon;
		public BgButtonProgressEvent  bg;
		public Ixtarex.Engine.UI.Flash.Display.MovieClip  suitcase;
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if( level!=0 ) {base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value); return;}
			switch(token)
			{
				// Token 6 names the IsScoreChanged property, which has no setter, so a write to it
				// is accepted and dropped.
				case 6:
					break;
				case 1:
					this.hitzone = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
					break;
				case 2:
					this.icon = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
					break;
				case 3:
					this.bg = (BgButtonProgressEvent)value;
					break;
				case 4:
					this.suitcase = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value;
					break;
				case 5:
					// This unboxes the value, so anything but a boxed int throws
					// InvalidCastException here.
					this.lastScore = (int)value;
					break;
				default:
					throw new FastAccessException(token);
			}
		}
		/// <summary>
		/// Synchronized makes this static method lock on the type, so two threads cannot create the
		/// map or look it up at the same time.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
			protected static new int fna(FastTokenKey fastTokenKey, int level)
		{
			__InitFastTokens();
			int token;
			// For the key "bg" at level 0 the token is 3. At level 2 it becomes 3 | (2 << 24) =
			// 33554435.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = UserInterface.MovieClips.SocialEventButton<Game.SocialEvents.ConcreteEvents.ProgressEvent>.fvr(fastTokenKey, level + 1); else token |= level << 24;
			return token;
		}
	}
}
