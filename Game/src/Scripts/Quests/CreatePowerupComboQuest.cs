/*
 * Counts combo tiles spawned with the tag set in the quest data, but only commits them when the
 * active character wins a level. ComboSpawned buffers matching spawns in unaccountedCombosCreated.
 * LevelFinished then, on success, folds that buffer into the saved progress, marks the save dirty
 * and calls CheckChange; the buffer is cleared whether the level was won or lost. OnStart and
 * OnStop add and remove the same two handlers, so they must run in pairs.
 */
using System.Linq;
using Game.Components;
using Game.DataTables.Quests;
using Game.Scripts.Events;
using Ixtarex.Engine;
using Ixtarex.Util;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Game.Scripts.Quests
{
  [Component("Scripts/Quests/CreatePowerupComboQuest", true)]
  [UsedImplicitly]
  public class CreatePowerupComboQuest : Quest
  {
    private string targetTags;

    public override string QuestType => "CreatePowerupCombo";

    public override int TargetAmount => ((CreatePowerupComboQuestData) QuestData).Amount;

    public override int Progress => CreatedPowerupAmount;

    [JsonProperty("Progress")]
    public int CreatedPowerupAmount { get; set; }

    public string ComboTypeLocId => "Items." + ((CreatePowerupComboQuestData)QuestData).ComboTags;

    /// <summary>
    /// Holds combos from the level in progress and lives only until the next LevelFinished for the
    /// active character, which clears it.
    /// </summary>
    private int unaccountedCombosCreated = 0;

    /// <summary>
    /// Lets callers show committed plus in-level combos; for example, 3 saved and 4 buffered with a
    /// target of 5 gives 5.
    /// </summary>
    public override int PossibleProgress => GameMath.Min(CreatedPowerupAmount + unaccountedCombosCreated, TargetAmount);

    public CreatePowerupComboQuest(string characterId, string questId) : base(characterId, questId)
    {
      targetTags = ((CreatePowerupComboQuestData) QuestData).ComboTags;
    }

    protected override void OnCreate()
    {
      base.OnCreate();
    }

    public override void OnStart()
    {
      var eventManager = World.GetGlobalComponent<EventManager>();
      eventManager.OnComboSpawned += ComboSpawned;

      var levelEventManager = World.GetGlobalComponent<EventManager>();
      levelEventManager.OnLevelFinished += LevelFinished;
    }

    public override void OnStop()
    {
      var eventManager = World.GetGlobalComponent<EventManager>();
      eventManager.OnComboSpawned -= ComboSpawned;

      var levelEventManager = World.GetGlobalComponent<EventManager>();
      levelEventManager.OnLevelFinished -= LevelFinished;
    }

    private void ComboSpawned(Tile comboTile)
    {
      if (!IsCharacterActive()) return;
      if (targetTags != comboTile.Tag) return;

      unaccountedCombosCreated++;
    }

    private void LevelFinished(object sender, LevelFinishedEventArgs args)
    {
      if (!IsCharacterActive()) return;
      if (args.Success)
      {
        // Clamped to TargetAmount: with 3 saved, 4 buffered and a target of 5, progress becomes 5,
        // not 7, and CheckChange then sees the target reached.
        CreatedPowerupAmount = GameMath.Min(CreatedPowerupAmount + unaccountedCombosCreated, TargetAmount);
        World.GetGlobalComponent<PlayerSave>().SaveData.DirtinessCounter++;
        CheckChange();
      }
      unaccountedCombosCreated = 0;
    }
  }
}
