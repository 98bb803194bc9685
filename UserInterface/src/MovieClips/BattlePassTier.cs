/*
 * One battle pass tier row: a paid and a free reward slot, the tier icon, a separator and an
 * effect clip.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.MovieClips
{
	[FastAccess]
	public class BattlePassTier : Control
	{
		public BattlePassReward rewardPass;
		public BattlePassReward rewardFree;
		public IconEventTier tier;
		public MovieClip separator;
		public MovieClip effect;
	}
}
