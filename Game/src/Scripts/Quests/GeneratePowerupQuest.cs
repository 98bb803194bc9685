/*
 * Uses the same buffered scheme as the combo quest, applied to reward tiles. RewardSpawned counts
 * spawned rewards whose tag equals the quest data's powerup types while the quest's character is
 * active. LevelFinished commits that count, clamped to TargetAmount, only when the level succeeds,
 * then clears it in every case. OnStart caches the EventManager and OnStop reuses it, so OnStop
 * must not run before OnStart.
 */
using Game.Components;
using Game.DataTables.Quests;
using Newtonsoft.Json;
using JetBrains.Annotations;
using Game.Scripts.Events;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.Quests
{
  [Component("Scripts/Quests/GeneratePowerupQuest", true)]
  [UsedImplicitly]
  public class GeneratePowerupQuest : Quest
  {
    private string targetTags;
    private EventManager eventManager;
    private int unaccountedPowerupsCreated = 0;

    public override string QuestType => "GeneratePowerup";

    public override int TargetAmount => ((GeneratePowerupQuestData) QuestData).Amount;

    public override int Progress => GeneratedPowerupCount;

    public override int PossibleProgress => GameMath.Min(GeneratedPowerupCount + unaccountedPowerupsCreated, TargetAmount);

    public string PowerupTypeLocId => "Items." + ((GeneratePowerupQuestData)QuestData).PowerupTypes;

    [JsonProperty("Progress")]
    public int GeneratedPowerupCount { get; set; }

    public GeneratePowerupQuest(string characterId, string questId) : base(characterId, questId)
    {
      targetTags = ((GeneratePowerupQuestData) QuestData).PowerupTypes;
    }

    public override void OnStart()
    {
      eventManager = World.GetGlobalComponent<EventManager>();
      eventManager.OnRewardSpawned += RewardSpawned;

      eventManager.OnLevelFinished += LevelFinished;
    }

    public override void OnStop()
    {
      eventManager.OnRewardSpawned -= RewardSpawned;
      eventManager.OnLevelFinished -= LevelFinished;
    }

    private void LevelFinished(object sender, LevelFinishedEventArgs args)
    {
      if (!IsCharacterActive()) return;

      if (args.Success)
      {
        // Progress is committed before CheckChange so that it compares the new value against the
        // last progress it saw, and DirtinessCounter is bumped because persisted progress changed.
        GeneratedPowerupCount = GameMath.Min(GeneratedPowerupCount + unaccountedPowerupsCreated, TargetAmount);
        World.GetGlobalComponent<PlayerSave>().SaveData.DirtinessCounter++;
        CheckChange();
      }
      // Runs on failure too, so rewards from a lost level never count.
      unaccountedPowerupsCreated = 0;
    }

    private void RewardSpawned(Tile rewardTile)
    {
      if (!IsCharacterActive() || targetTags != rewardTile.Tag) return;

      unaccountedPowerupsCreated++;
    }
  }
}
