/*
 * Shows a character's name, skill description and, when a quest is given, the quest text with its
 * progress, in a tooltip that pops in and pops out with a scale-and-fade tween. Init picks the
 * "quest" or "noquest" frame, fills the fields, then calls Show. A tap calls Hide and plays a
 * sound. Mouse input is turned on only when the show tween finishes and turned off when the hide
 * tween finishes, so a hidden tooltip ignores taps until it has fully popped in again.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Layout;

using Game.Utils;
using UserInterface.Components;
using Game.DataTables;
using Game.Scripts.Quests;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Collections;

namespace UserInterface.MovieClips
{
    public class CharacterSelectionTooltip : Ixtarex.Engine.UI.Controls.Control
    {
        public BubbleTag textName;
        public Ixtarex.Engine.UI.Flash.Display.MovieClip iconSkill;
        public UserInterface.Components.UITextField textSkill;
        public UserInterface.Components.UITextField textProgressDesc;

        public CharacterSelectionTooltip()
        {
            // Keeps the timeline still; the frame is only ever chosen by the GotoAndStop calls in
            // Init.
            Stop();
            TouchTap += CharacterSelectionTooltip_TouchTap;
        }

        private void CharacterSelectionTooltip_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Hide();
            Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_choose_character");
        }

        public void Init(CharacterData character, Quest quest)
        {
            var hasQuest = quest != null;
            // The frame label follows whether a quest was passed, and the quest text below is
            // filled only in the same case.
            GotoAndStop(hasQuest ? "quest" : "noquest");

            textName.LabelID = character.NameLocId;
            iconSkill.GotoAndStop(character.UI_SkillType);
            // The key is built from the skill id, so SkillId "dash" reads the entry
            // "Skills.dash_desc".
            textSkill.Label = Root.Instance.Localization.FormatString(new LocId("Skills." + character.SkillId +"_desc"));

            if(hasQuest)
            {
                // Formats the clamped progress against the target, so 3 of 10 is passed as the
                // arguments 3 and 10.
                string progress = Root.Instance.Localization.FormatString(new LocId("UI.Fraction"), quest.ProgressClamped, quest.TargetAmount);
                string description = string.Empty;
                // Every quest type gets the character name and the target amount; the two powerup
                // quest types also get their powerup or combo type as a fourth argument.
                if(quest is GeneratePowerupQuest generatePowerupQuest)
                    description = Root.Instance.Localization.FormatString(quest.QuestTypeLocId, character.NameLocId, quest.TargetAmount, generatePowerupQuest.PowerupTypeLocId);
                else if(quest is CreatePowerupComboQuest createPowerupComboQuest)
                    description = Root.Instance.Localization.FormatString(quest.QuestTypeLocId, character.NameLocId, quest.TargetAmount, createPowerupComboQuest.ComboTypeLocId);
                else
                    description = Root.Instance.Localization.FormatString(quest.QuestTypeLocId, character.NameLocId, quest.TargetAmount);
                // The finished description and the progress fraction are merged into one label.
                textProgressDesc.Label = Root.Instance.Localization.FormatString(new LocId("UI.QuestWithProgress"), description, progress);
            }

            Show();
        }

        public override void Show()
        {
            Visible = true;

            // The pop-in always starts from 40% scale and fully transparent, whatever state an
            // earlier Hide left behind.
            ScaleX = ScaleY = 0.4f;
            Alpha = 0f;
            TweenProperties tweenProps = new TweenProperties(new { scaleX = 1f, scaleY = 1f, alpha = 1f })
            {
                Ease = Easing.Cubic.EaseOut,
                OnComplete = (_) =>
                {
                    MouseEnabled = MouseChildren = true;
                }
            };

            Tween.To(this, 200, tweenProps);
        }

        public override void Hide()
        {
            // Only a visible tooltip gets the shrink-and-fade tween.
            if (Visible)
            {
                TweenProperties tweenProps = new TweenProperties(new { scaleX = 0.4f, scaleY = 0.4f, alpha = 0f })
                {
                    Ease = Easing.Cubic.EaseOut,
                    OnComplete = (_) =>
                    {
                        // Visibility and input are dropped only after the tween ends, so the
                        // fade-out stays on screen.
                        Visible = false;
                        MouseEnabled = MouseChildren = false;
                    }
                };
                Tween.To(this, 200, tweenProps);
            }
        }
    }
}
