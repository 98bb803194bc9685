/*
 * Immutable description of one level: its data-table entry, path, level type and number. ToString
 * prints the data id, type and number, but not the path.
 */
using Game.DataTables;

namespace Game.Levels
{
  public class LevelInfo
  {
    public LevelData Data { get; }

    public string Path { get; }

    public LevelType Type { get; }

    public int Number { get; }

    public LevelInfo(LevelData data, string path, LevelType type, int number)
    {
      this.Data = data;
      this.Path = path;
      this.Type = type;
      this.Number = number;
    }

    public override string ToString() => string.Format("({0}: Data.Id={1} Type={2} Number={3})", nameof (LevelInfo), this.Data.Id, this.Type, this.Number);
  }
}
