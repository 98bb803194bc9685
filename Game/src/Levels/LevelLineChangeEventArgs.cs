/*
 * Event arguments pairing a level type with its level line, both set once in the constructor.
 */
using System;

namespace Game.Levels
{
  public class LevelLineChangeEventArgs : EventArgs
  {
    public LevelType LevelType { get; }

    public LevelLine LevelLine { get; }

    public LevelLineChangeEventArgs(LevelType levelType, LevelLine levelLine)
    {
      this.LevelType = levelType;
      this.LevelLine = levelLine;
    }
  }
}
