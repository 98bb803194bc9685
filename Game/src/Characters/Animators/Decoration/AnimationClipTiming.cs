/*
 * Settings for one delayed clip: candidate clip names, delay and loop flag.
 */
using System.Collections.Generic;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
	public struct AnimationClipTiming
	{
		public List<string> AnimationClipNames { get; set; }
		public Time Time { get; set; }
		public bool Loop { get; set; }
	}
}
