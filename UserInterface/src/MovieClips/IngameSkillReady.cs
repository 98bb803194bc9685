/*
 * A control that pairs a background clip with a text label for the skill-ready string, shown and
 * tweened by SkillDisplayOriginal as its popup bubble.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Animation;
using Game.Characters;
using Ixtarex.Engine.UI.Flash.Display;
using Game;
using Game.Characters.Animators;
using Game.CharacterSkills;
using Game.Scripts.CharacterSkills;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Scripts;
using Game.LevelEnd;
using Game.Tracking;
using Ixtarex.Util;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Components;
using Game.DataTables;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine;
using UserInterface.Components;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    [FastAccessClass]
    public class IngameSkillReady : Control
    {
        /// <summary>
        /// SkillDisplayOriginal reads this clip's Height to place the bubble above the skill
        /// button, so its size sets that spacing.
        /// </summary>
        public MovieClip bg = null;

        public IngameSkillReadyText textSkill = null;

        public IngameSkillReady()
        {
            // This sets a localization key, not display text. The text control resolves the key
            // itself.
            this.textSkill.LabelID = "UI.IngameSkillReady";
        }
    }
}
