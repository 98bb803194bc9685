/*
 * Counts skill activations made while the quest's character is active, holding them as pending
 * during a level and committing them only when the level finishes successfully. Committed progress
 * is capped at the target and persisted as Progress, while PossibleProgress shows what a win would
 * bring. A failed level drops the pending count. OnStart and OnStop must be paired so the handlers
 * are added to and removed from the shared EventManager.
 */
using System;
using System.Collections.Generic;
using Game.Scripts;
using Game.Components;
using Game.DataTables.Quests;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using System.Linq;
using Ixtarex.Util;
using Game.Scripts.TapLogic;
using Game.Scripts.Events;
using Newtonsoft.Json;
using Ixtarex.VSS;

namespace Game.Scripts.Quests
{
	[Component("Scripts/Quests/UseSkillQuest")]
	public class UseSkillQuest: Quest
	{
		/// <summary>
		/// Skill uses in the current level that are not yet credited; reset at every level end
		/// while the character is active.
		/// </summary>
		private int unaccountedAmount;

		public override string QuestType => "UseSkill";

		public override int TargetAmount => ((UseSkillQuestData)QuestData).Amount;

		public override int Progress => UsedAmount;

		/// <summary>
		/// Example: 3 used, 4 pending and a target of 5 give 5.
		/// </summary>
		public override int PossibleProgress => GameMath.Min(UsedAmount + unaccountedAmount, TargetAmount);

		[JsonProperty("Progress")]
		public int UsedAmount { get; set; }

		[Preserve]
		public UseSkillQuest(string characterId, string questId): base(characterId, questId) 
		{
		}

		public override void OnStart()
		{
			EventManager skillEventManager = World.GetGlobalComponent<EventManager>();
			skillEventManager.OnSkillActivated = (Action<Cluster>)Delegate.Combine(skillEventManager.OnSkillActivated, new Action<Cluster>(SkillActivated));
			EventManager levelEventManager = World.GetGlobalComponent<EventManager>();
			levelEventManager.OnLevelFinished = (EventHandler<LevelFinishedEventArgs>)Delegate.Combine(levelEventManager.OnLevelFinished, new EventHandler<LevelFinishedEventArgs>(LevelFinished));
		}

		public override void OnStop()
		{
			EventManager skillEventManager = World.GetGlobalComponent<EventManager>();
			// Removing a newly made delegate works because delegates compare equal by target and
			// method.
			skillEventManager.OnSkillActivated = (Action<Cluster>)Delegate.Remove(skillEventManager.OnSkillActivated, new Action<Cluster>(SkillActivated));
			EventManager levelEventManager = World.GetGlobalComponent<EventManager>();
			levelEventManager.OnLevelFinished = (EventHandler<LevelFinishedEventArgs>)Delegate.Remove(levelEventManager.OnLevelFinished, new EventHandler<LevelFinishedEventArgs>(LevelFinished));
		}

		private void SkillActivated(Cluster cluster)
		{
			if(IsCharacterActive())
			{
				unaccountedAmount++;
			}
		}

		private void LevelFinished(object sender, LevelFinishedEventArgs args)
		{
			if(IsCharacterActive())
			{
				if(args.Success)
				{
					UsedAmount = GameMath.Min(UsedAmount + unaccountedAmount, TargetAmount);
					World.GetGlobalComponent<PlayerSave>().SaveData.DirtinessCounter++;
					unaccountedAmount = 0;
					CheckChange();
				}
				else
				{
					unaccountedAmount = 0;
				}
			}
		}
	}
}
