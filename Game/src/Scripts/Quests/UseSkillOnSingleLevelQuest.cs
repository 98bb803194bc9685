/*
 * Requires the target number of skill activations within one successful level, not summed across
 * levels. SkillActivated counts every activation by the active character. LevelFinished replaces
 * the saved amount with that level's count and calls CheckChange only if the count reaches the
 * target; otherwise it bumps RetryCounter and tracks a progress reset. LevelClosed clears the
 * buffer and drops any short saved amount unless the quest is already fulfilled.
 */
using Game.Components;
using Game.DataTables.Quests;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Util;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Game.Scripts.Quests
{
  [Component("Scripts/Quests/UseSkillOnSingleLevelQuest", true)]
  [UsedImplicitly]
  public class UseSkillOnSingleLevelQuest : Quest
  {
    private EventManager eventManager;

    private int unaccountedAmount;

    [JsonProperty("Progress")]
    private int accountedAmount;

    [JsonProperty]
    public int RetryCounter { get; protected set; } = 0;

    public override string QuestType => "UseSkillOnSingleLevel";

    public override int TargetAmount => ((UseSkillOnSingleLevelQuestData) QuestData).Amount;

    public override int Progress => accountedAmount;

    public override int PossibleProgress => GameMath.Min(accountedAmount + unaccountedAmount, TargetAmount);

    [Preserve]
    public UseSkillOnSingleLevelQuest(string characterId, string questId) : base(characterId, questId)
    {
      accountedAmount = 0;
      unaccountedAmount = 0;
    }

    public override void OnStart()
    {
      eventManager = World.GetGlobalComponent<EventManager>();
      eventManager.OnSkillActivated += SkillActivated;

      eventManager.OnLevelFinished += LevelFinished;
      eventManager.OnLevelClosed += LevelClosed;
    }

    public override void OnStop()
    {
      eventManager.OnSkillActivated -= SkillActivated;
      eventManager.OnLevelFinished -= LevelFinished;
      eventManager.OnLevelClosed -= LevelClosed;
    }

    private void LevelClosed()
    {
      if(Fulfilled) return;

      // LevelFinished leaves the buffer as it is, so this reset is what keeps counts from carrying
      // into the next level.
      unaccountedAmount = 0;
      if (accountedAmount < TargetAmount)
      {
        accountedAmount = 0;
      }
    }

    private void LevelFinished(object sender, LevelFinishedEventArgs args)
    {
      if (!IsCharacterActive()) return;

      // The save is marked dirty on every finish, win or loss, since either progress or
      // RetryCounter changes.
      World.GetGlobalComponent<PlayerSave>().SaveData.DirtinessCounter++;

      if (args.Success)
      {
        // This is an assignment, not an addition: with a target of 5, 3 activations give 3, the
        // retry path runs and LevelClosed later zeroes it; 6 activations give 5 and fulfil the
        // quest.
        accountedAmount = GameMath.Min(unaccountedAmount, TargetAmount);
        if (unaccountedAmount >= TargetAmount)
        {
          CheckChange(RetryCounter);
          return;
        }
      }

      // Reached on a failed level and on a win below the target.
      RetryCounter++;
      TrackQuest(progressReset: true, numberOfTries: RetryCounter);
    }

    private void SkillActivated(Cluster skillCluster)
    {
      if (!IsCharacterActive()) return;

      unaccountedAmount += 1;
    }
  }
}
