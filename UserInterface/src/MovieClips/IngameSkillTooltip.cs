/*
 * Character tooltip that fills itself in when added to the stage. iconSkill shows the selected
 * character's skill frame, and the description is localized text keyed by the character's id. The
 * base class's intro tween still runs.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using System;

namespace UserInterface.MovieClips
{
    public class IngameSkillTooltip : IngameCharacterTooltip
	{
        public MovieClip iconSkill;

        public IngameSkillTooltip()
        {
            AddedToStage += IngameSkillTooltip_AddedToStage;
        }

        private void IngameSkillTooltip_AddedToStage(object sender, EventArgs e)
        {
            var character = Root.GetGlobalComponent<Game.Characters.CharacterManager>().SelectedCharacter;
            iconSkill.GotoAndStop(character.UI_SkillType);
            // For example, a character id of 3 gives the key Characters.IngameTooltip3.
            textDesc.Label = Root.Instance.Localization.FormatString((LocId)("Characters.IngameTooltip" + character.Id));
        }
    }
}
