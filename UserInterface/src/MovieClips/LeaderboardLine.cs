/*
 * Fills one leaderboard row from a user's data in its constructor: the score with its indicator
 * icon, the avatar photo, the display name, the rank label, and chest and place frames chosen from
 * the rank group. Tapping the chest asks the open Leaderboard menu, if there is one, to show that
 * user's reward tooltip just above the chest, and plays a tap sound.
 */
using System.Collections.Generic;
using Game.DataTables;
using Game.Firebase;
using Game.Leaderboard;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Screens;

namespace UserInterface.MovieClips
{
	public class LeaderboardLine : Ixtarex.Engine.UI.Controls.Control
	{
		public MovieClip hitzone;
		public MovieClip bg;
		public LeaderboardLineScore score;
		public Textfield textName;
		public LeaderboardLinePlace place;
		public LeaderboardLineChest chest;
		public IconProfile iconProfile;
		
		public LeaderboardLine(UserData userData, int rankGroup, bool isPlayer, IEnumerable<AvatarData> avatarDatas, string scoreIndicatorTag)
		{
			// The indicator is loaded into the score icon at scale 1.66, and the stencil test is
			// set only when the load returns an object.
			GameObject loadedScoreIndicator = FlashTools.LoadItem(this.score.icon, scoreIndicatorTag, 1.66f);
			if (loadedScoreIndicator != null)
				loadedScoreIndicator.UseStencilTest(1);
			
			this.score.Label = userData.Score.ToString();
			// Background frame 1 marks the player's own row; every other row uses frame 0.
			this.bg.GotoAndStop(isPlayer ? 1 : 0);
			
			string avatarFilePath = userData.GetAvatarFilePath(avatarDatas);
			FlashTools.LoadPhoto(avatarFilePath, this.iconProfile.render);
			
			this.textName.VAlign = TextFormatVAlign.Middle;
			textName.AntiSpillType = AntiSpillType.Spill;
			this.textName.HtmlText = userData.DisplayName;
			
			// If the rank group is 0 means the player is not in a chest reward slot.
			if (rankGroup == 0)
			{
				this.chest.Visible = false;
				this.place.GotoAndStop(0);
			}
			else
			{
				// Chest frames are zero-based and place frames follow the group number, so group 3
				// shows chest frame 2 and place frame 3; place frame 0 is kept for rows outside
				// any group.
				this.chest.GotoAndStop(rankGroup - 1);
				this.place.GotoAndStop(rankGroup);
			}
			
			this.place.tf.AntiSpillType = AntiSpillType.Spill;
			this.place.tf.VAlign = TextFormatVAlign.Middle;
			this.place.Label = Root.Instance.Localization.FormatString("common.Order", userData.Rank);
			
			FlashTools.LoadPhoto(avatarFilePath, this.iconProfile.render);
			
			// Tap on chest to display rewards for that group of players.
			this.chest.TouchTap += (sender, touchEvent) =>
			{
				var leaderboard = Root.Instance.MenuStack.GetMenuByType<Leaderboard>();
				if (leaderboard != null)
				{
					// An offset of 0.6 chest heights upward is converted from chest-local to
					// leaderboard-local space, so the tooltip appears above the tapped chest.
					leaderboard?.ShowRewardTooltip(userData,
					                     FlashTools.LocalToOtherLocal(this.chest, leaderboard,
					                                                  new Vector2(0, -this.chest.Height * 0.6f)));
					
					Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_tapping_chest_icon");
				}
			};
		}
	}
}
