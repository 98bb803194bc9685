/*
 * Counts levels won while the quest's character is active, persists the count as Progress and
 * bumps the save's dirtiness counter on each win. Handlers are added in OnStart and removed in
 * OnStop, so the two calls must stay paired.
 */
using System;
using System.Collections.Generic;
using Game.Scripts;
using Game.Components;
using Game.DataTables.Quests;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Scripts.Events;
using Newtonsoft.Json;

namespace Game.Scripts.Quests
{
	[Component("Scripts/Quests/WinLevelsUsingCharacterQuest")]
	public class WinLevelsUsingCharacterQuest: Quest
	{
		public override string QuestType => "WinLevelsUsingCharacter";

		public override int TargetAmount => ((WinLevelsUsingCharacterQuestData)QuestData).Amount;

		public override int Progress => WinAmount;

		/// <summary>
		/// Serialized under the name Progress, the same key UseSkillQuest uses for its count.
		/// </summary>
		[JsonProperty("Progress")]
		public int WinAmount { get; set; }

		[Preserve]
		public WinLevelsUsingCharacterQuest(string characterId, string questId): base(characterId, questId) 
		{
		}

		public override void OnStart()
		{
			EventManager eventManager = World.GetGlobalComponent<EventManager>();
			eventManager.OnLevelFinished = (EventHandler<LevelFinishedEventArgs>)Delegate.Combine(eventManager.OnLevelFinished, new EventHandler<LevelFinishedEventArgs>(LevelFinished));
		}

		public override void OnStop()
		{
			EventManager eventManager = World.GetGlobalComponent<EventManager>();
			eventManager.OnLevelFinished = (EventHandler<LevelFinishedEventArgs>)Delegate.Remove(eventManager.OnLevelFinished, new EventHandler<LevelFinishedEventArgs>(LevelFinished));
		}

		private void LevelFinished(object sender, LevelFinishedEventArgs args)
		{
			if(IsCharacterActive())
			{
				if(args.Success)
				{
					// Not capped at TargetAmount, unlike UseSkillQuest; failed levels, and wins
					// while another character is active, leave the count unchanged.
					WinAmount++;
					World.GetGlobalComponent<PlayerSave>().SaveData.DirtinessCounter++;
					CheckChange();
				}
			}
		}
	}
}
