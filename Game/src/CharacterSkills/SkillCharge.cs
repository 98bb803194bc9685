/*
 * Charges the current character's skill from tile actions. OnStart caches the skill data, the
 * character manager and the game logic. While the level runs, OnTileAction adds one point for a
 * ball tile that is not already being collected by a skill, and it calls the completion callback
 * either way. The charge threshold scales with the character's skill charge speed unless
 * IgnoreSpeed is set. Two static level-script entry points fill or overcharge the skill by that
 * threshold.
 */
using System;
using Game.Characters;
using Game.Components;
using Game.DataTables;
using Game.Scripts;
using Game.Scripts.Events;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Logs;
using Ixtarex.Sequences;

namespace Game.CharacterSkills
{
	public class SkillCharge : Component, IFastAccess
	{
		public struct PowerupValue
		{
			public string Tag { get; set; }
			public int Value { get; set; }
		}

		public int NumTilesToChargeSkillAnyBall { get; set; } = 20;
		/// <summary>
		/// Truncated after multiplying: 20 tiles with a 1.5 multiplier need 30, and with 1.25 they
		/// need 25.
		/// </summary>
		public int NumTilesToChargeSkill => (int)(IgnoreSpeed ? NumTilesToChargeSkillAnyBall : NumTilesToChargeSkillAnyBall * GetTargetScoreMultiplier());
		public bool IgnoreSpeed { get; set; } = false;

		private SkillChargeData skillChargeData;
		private CharacterManager characterManager;
		private GameLogic gameLogic;

		public override void OnStart()
		{
			skillChargeData = World.GetGlobalComponent<CharacterDataTable>().SkillChargeData;
			characterManager = World.GetGlobalComponent<CharacterManager>();
			gameLogic = World.GetGlobalComponent<GameLogic>();
		}

		public void OnTileAction(Tile tile, Action onComplete)
		{
			// onComplete runs whether or not the tile scored, so the caller continues in both
			// cases.
			if (CanCharge(tile))
			{
				Score(tile);
				onComplete?.Invoke();
			}
			else
			{
				onComplete?.Invoke();
			}
		}

		#region Score
		private void Score(Tile tile)
		{
			// When there is no current character, no score is added.
			characterManager.Character?.Skill.AddScore(1);
		}
		#endregion

		private float GetTargetScoreMultiplier()
		{
			// Needs a current character, whose SkillChargeSpeed selects the entry in
			// PopBallsSkillChargeSpeeds.
			return skillChargeData.PopBallsSkillChargeSpeeds[characterManager.Character.Data.SkillChargeSpeed].TargetScoreMultiplier;
		}
		
		private bool CanCharge(Tile tile)
		{
			if (gameLogic.IsLevelEnded)
			{
				return false;
			}

			return tile.IsBall
				&& !tile.IsBeingCollectedBySkill;
		}

		#region Level Script
		[Debug("Level")]
		public static void ChargeSkill()
		{
			Character character = GameApplication.Instance.World.GetGlobalComponent<CharacterManager>().Character;
			var component = GameApplication.Instance.World.GetGlobalComponent<SkillCharge>();
			// Adds a full threshold of points in one call.
			character?.Skill?.AddScore(component.NumTilesToChargeSkill);
		}
		#endregion

		#region Level Script
		public static void OverChargeSkill()
		{
			var character = GameApplication.Instance.World.GetGlobalComponent<CharacterManager>().Character;

			var component = GameApplication.Instance.World.GetGlobalComponent<SkillCharge>();
			// Passes the same threshold that ChargeSkill uses to the skill's OverCharge.
			character.Skill.OverCharge(component.NumTilesToChargeSkill);
		}
		#endregion
	}
}
