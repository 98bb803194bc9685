/*
 * Holds settings for the skill with UI type Bomb, including per-tile-type scores parsed from table
 * strings. Assigning the write-only TileTypeScores rebuilds TileTypeScoreValues from entries of
 * the form type:score, while a bare number sets DefaultTileScore.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables.Skills
{
    public class PopSkillData : SkillData
    {
        public List<string> TileTypeScores
        {
            set
            {
                var tileTypeScoreValues = new Dictionary<string, float>();
                foreach (var tileTypeScore in value)
                {
                    if (string.IsNullOrEmpty(tileTypeScore))
                    {
                        continue;
                    }
                    
                    // "Rock:2.5" maps Rock to 2.5, "0.5" sets the default to 0.5, and "a:1:2"
                    // keeps score 1; parsing uses the invariant culture and throws on a
                    // non-numeric score.
                    var split = tileTypeScore.Split(':');

                    if (split.Length == 1)
                    {
                        DefaultTileScore                = float.Parse(tileTypeScore, CultureInfo.InvariantCulture);
                        continue;
                    }

                    if (split.Length < 2)
                    {
                        continue;
                    }
                    
                    var tileType                        = split[0];
                    var score                           = float.Parse(split[1], CultureInfo.InvariantCulture);
                    
                    // A repeated tile type keeps its last score.
                    tileTypeScoreValues[tileType]       = score;
                }

                // The dictionary is replaced outright, so entries from an earlier assignment don't
                // survive.
                TileTypeScoreValues = tileTypeScoreValues;
            }
        }

        public bool GoalAreaObjectiveMultiplier     { get; set; } = true;

        public float ObjectiveTileScoreMultiplier   { get; set; } = 1f;

        public float DefaultTileScore               { get; private set; } = 1f;
        public Dictionary<string, float> TileTypeScoreValues  { get; private set; } = new Dictionary<string, float>();

        public override string UI_SkillType { get { return "Bomb"; } }
    }
}
