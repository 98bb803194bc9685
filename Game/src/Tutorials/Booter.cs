/*
 * Describes one tutorial: an ID, a factory that is given this Booter and builds the ITutorial, and
 * an optional condition that is null by default.
 */
using System;
using Game.Boosters;
using Game.Components;
using Game.Scripts;
using Game.Scripts.Conditions;
using Ixtarex.Engine;
using Ixtarex.Logs;

namespace Game.Tutorials
{
    public class Booter
    {
        public string TutorialID { get; set; }

        public Func<Booter, ITutorial> Constructor { get; set; }

        public ITutorialCondition Condition { get; set; } = null;
    }
}
