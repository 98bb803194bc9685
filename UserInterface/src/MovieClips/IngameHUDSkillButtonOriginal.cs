/*
 * Skill-use button whose constructor captions its bg text field with the localized string for the
 * UI.IngameSkillButton key, written as HTML, with anti-spill turned on for that field.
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
    public class IngameHUDSkillButtonOriginal : UIButton
    {
        public IngameHUDSkillButtonOriginalAnim bg;

        public IngameHUDSkillButtonOriginal()
        {
            bg.tf.AntiSpillType = AntiSpillType.ON;
            // The bg child must already be assigned when the constructor body runs, because its
            // text field is used directly here.
            bg.tf.HtmlText = Root.Instance.Localization.FormatString("UI.IngameSkillButton");
        }
    }
}
