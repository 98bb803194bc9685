/*
 * Holds settings for the skill with UI type TargetSeeker: how many targets to pick and a priority
 * list of target chances. Assigning SeekerPriority parses each string into a TargetChance of the
 * form Target+SubTarget:Chance and replaces SeekerPriorityValues, which stays null until the first
 * assignment.
 */
using System;
using System.Collections.Generic;

using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.DataTables.Skills
{
    public class SeekerSkillData : SkillData
    {
        public enum Target
        {
            GoalAreaObjective = 0,
            ObjectiveTile,
            Group,
            ObjectiveTileGroup,
            Random,
        }

        public int TargetCount { get; set; } = 3;

        public List<string> SeekerPriority
        {
            set
            {
                var targetChances = new List<TargetChance>();
                
                foreach (var targetChanceText in value)
                {
                    var targetChance = new TargetChance(targetChanceText);
                    targetChances.Add(targetChance);
                }

                SeekerPriorityValues = targetChances;
            }
        }

        public List<TargetChance> SeekerPriorityValues { get; private set; }

        public override string UI_SkillType { get { return "TargetSeeker"; } }

        public struct TargetChance
        {
            public string Target { get; set; }
            public string SubTarget { get; set; }
            public int Chance { get; set; }

            public TargetChance(string text)
                : this()
            {
                InitTargetChance(text);
            }

            public TargetChance InitTargetChance(string text = null)
            {
                // Called with no argument, the method parses the current Target again, so a stored
                // "A+B" is split back into its parts.
                text = text ?? Target;
                
                // Splitting into at most two parts keeps later separators in the tail:
                // "Group+Red:150" gives Target Group, SubTarget Red and, after clamping, Chance
                // 100.
                var splat       = text.Split(new[] { ':' }, 2);
                var targetSplat = splat[0].Split(new[] { '+' }, 2);

                Target          = targetSplat[0];
                SubTarget       = targetSplat.Length > 1 ? targetSplat[1] : null;

                // A missing chance part means 100, so "Random" gives Chance 100.
                Chance          = 100;

                if (splat.Length < 2)
                {
                    return this;
                }
                
                // int.Parse throws when the chance text isn't an integer.
                Chance          = int.Parse(splat[1]);
                Chance          = GameMath.Clamp(Chance, 0, 100);

                // Because TargetChance is a struct, returning this hands back a copy.
                return this;
            }
        }
    }
}
