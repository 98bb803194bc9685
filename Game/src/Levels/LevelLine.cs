/*
 * Tracks progress along the levels of one type. The completed count lives in the player save data,
 * keyed by that type, and each new count is pushed to subscribers. A successful finish of a level
 * of this type sets the count to that level's number, so the next level index equals the count and
 * the last finished index is one less.
 */
using Game.DataTables;
using Game.SaveData;
using Game.Scripts.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;

namespace Game.Levels
{
  public class LevelLine
  {
    private readonly PlayerSaveData saveData;
    private readonly Subject<int> levelsCompletedChanged = new Subject<int>();

    public LevelType LevelType { get; }

    public IReadOnlyList<LevelData> Levels { get; }

    public int LevelsCompleted
    {
      get
      {
        Pint pint;
        // A missing save entry reads as zero. The setter publishes the value only after writing
        // it.
        return this.saveData.LevelsCompleted.TryGetValue(this.LevelType, out pint) ? (int) pint : 0;
      }
      set
      {
        this.saveData.LevelsCompleted[this.LevelType] = (Pint) value;
        this.levelsCompletedChanged.OnNext(value);
      }
    }

    public int NextLevelIndex => this.LevelsCompleted;

    public int LastLevelIndex => this.LevelsCompleted - 1;

    public IObservable<int> LevelsCompletedChanged => this.levelsCompletedChanged;

    public LevelLine(
      LevelType levelType,
      IEnumerable<LevelData> levels,
      PlayerSaveData saveData)
    {
      this.LevelType = levelType;
      this.Levels = levels.ToList<LevelData>();
      this.saveData = saveData;
    }

    public void LevelFinished(LevelFinishedEventArgs args)
    {
      if (args.LevelInfo.Type != this.LevelType || !args.Success)
        return;
      this.LevelsCompleted = args.LevelInfo.Number;
    }

    public LevelData GetNextLevelData() => this.Levels.ElementAtOrDefault<LevelData>(this.NextLevelIndex);

    /// <summary>
    /// With zero completed the index is -1, and ElementAtOrDefault returns null rather than
    /// throwing; an index past the end of the list also gives null.
    /// </summary>
    public LevelData GetLastLevelData() => this.Levels.ElementAtOrDefault<LevelData>(this.LastLevelIndex);
  }
}
