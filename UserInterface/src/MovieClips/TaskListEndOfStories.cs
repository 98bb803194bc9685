/*
 * Fills the control with localized title and description text once it is on stage. It then loads
 * one fixed entry from the character data table into the render clip and forces that character
 * into a pose animation.
 */
using Game;
using Game.Characters.Animators;
using Game.DataTables;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using System;

namespace UserInterface.MovieClips
{
    [RuntimeFastControl_dynamic]
    public class TaskListEndOfStories : Control
    {
        public Textfield textTitle;
        public Textfield textDesc;
        public MovieClip render;

        public TaskListEndOfStories()
        {
            // Setup runs in the AddedToStage handler, so each time the control is added the text
            // is set again and another character is loaded into render.
            AddedToStage += TaskListEndOfStories_AddedToStage;
        }

        private void TaskListEndOfStories_AddedToStage(object sender, EventArgs e)
        {
            textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.TaskListEndOfStoriesTitle");
            textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.TaskListEndOfStoriesDesc");
            CharacterDataTable characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
            CharacterData charData = characterDataTable.Characters["C_Mike"];
            Ixtarex.Engine.GameObject renderer = FlashTools.LoadCharacter(render, charData);
            renderer.GetComponent<CharacterAnimationController>().ForceAnimation("pose_end", 0, true);
        }
    }
}
