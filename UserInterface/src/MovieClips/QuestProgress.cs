/*
 * Shows a character's ongoing quest as a localized title, a progress fraction and a progress bar
 * with a tick icon that appears once the bar is full. InitWithCurrentCharacter or
 * InitWithCharacter finds the quest by character id in the quest manager, keeps it for GetQuest
 * and seeds the bar through SetInitValue. Later, CheckProgress compares the bar with the active
 * character's clamped possible progress. When asked, it assigns Value, which updates the bar and
 * fades the tick in on reaching 1. The two empty subclasses share all of this behaviour.
 */
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using System;

namespace UserInterface.MovieClips
{
    public class QuestProgressPanelFat : QuestProgress
    {
    }
    public class QuestProgressPanelThin : QuestProgress
    {
    }
    public class QuestProgress : Ixtarex.Engine.UI.Controls.Control, IValueProvider<float>
    {
        public MovieClip            bg                  = null;
        public MovieClip            iconTick            = null;
        public QuestProgressBar     progressBar         = null;
        public Textfield            textProgress        = null;
        public Textfield            textTitle           = null;

        /// <summary>
        /// The out argument of the lookup in InitWithCharacter overwrites this field on every call,
        /// and GetQuest returns it.
        /// </summary>
        private Game.Scripts.Quests.Quest   affectedQuest;

        public float     Value
        {
            get
            {
                return progressBar.Value;
            }
            set
            {
                progressBar.Value = value;

                // The visibility check makes the tick fade in only once, not every time a value of
                // 1 or more is set. This setter never hides the tick; only SetInitValue does.
                if (value >= 1 && !iconTick.Visible)
                {
                    iconTick.Visible = true;
                    Tween.From(iconTick, 200, new TweenProperties(new { Alpha = 0f }, 150));
                }
            }
        }

        public QuestProgress()
        {
            textTitle.AntiSpillType = AntiSpillType.Hard;
        }

        public void SetInitValue(float value)
        {
            progressBar.SetInitValue(value);
            // Unlike the Value setter, this switches the tick without a fade, and a value below 1
            // hides it again.
            iconTick.Visible = value >= 1f;
        }

        internal void ShowProgressDisplay(bool show)
        {
            // The fraction text and the bar are always shown or hidden together.
            textProgress.Visible = progressBar.Visible = show;
        }

        /// <summary>
        /// Returns false when the character manager, its character or that character's data is
        /// missing. Otherwise it returns what InitWithCharacter returns.
        /// </summary>
        public bool InitWithCurrentCharacter(bool OnlyIfHasProgressAdvance = false, bool ShowPossibleProgress = false)
        {
            Game.DataTables.CharacterData   character   = Root.GetGlobalComponent<Game.Characters.CharacterManager>()?.Character?.Data;

            if(character != null)
            {
                return InitWithCharacter(character, OnlyIfHasProgressAdvance, ShowPossibleProgress);
            }
            return false;
        }

        public bool InitWithCharacter(Game.DataTables.CharacterData characterData, bool OnlyIfHasProgressAdvance = false, bool ShowPossibleProgress = false)
        {
            Game.Components.QuestManager            questManager    = Root.GetGlobalComponent< Game.Components.QuestManager>();
            Game.DataTables.QuestsDataTable         questsCollection = Root.GetGlobalComponent<Game.DataTables.QuestsDataTable>();
            // Because out always assigns, the stored quest is replaced even when this call goes on
            // to return false.
            questManager.OngoingQuests.TryGetValue(characterData.Id, out affectedQuest);
            
            // With OnlyIfHasProgressAdvance set, a quest without HasAdvance is treated like no
            // quest: nothing on screen changes and false is returned.
            if (affectedQuest != null && (!OnlyIfHasProgressAdvance || affectedQuest.HasAdvance))
            {
                //Set Title
                
                string  text = string.Empty;
                // Powerup and combo quests pass one extra localization id as a fourth format
                // argument. All other quests format with the character name and the target amount
                // only.
                if (affectedQuest is Game.Scripts.Quests.GeneratePowerupQuest generatePowerupQuest)
                {   
                    text = Root.Instance.Localization.FormatString(affectedQuest.QuestTypeLocId, characterData.NameLocId, affectedQuest.TargetAmount, generatePowerupQuest.PowerupTypeLocId);
                }
                else if (affectedQuest is Game.Scripts.Quests.CreatePowerupComboQuest createPowerupComboQuest)
                {  
                    text = Root.Instance.Localization.FormatString(affectedQuest.QuestTypeLocId, characterData.NameLocId, affectedQuest.TargetAmount, createPowerupComboQuest.ComboTypeLocId);
                }
                else
                {
                    text = Root.Instance.Localization.FormatString(affectedQuest.QuestTypeLocId, characterData.NameLocId, affectedQuest.TargetAmount);
                }

                textTitle.VAlign            = TextFormatVAlign.CENTER;
                textTitle.AntiSpillType     = AntiSpillType.Hard;
                textTitle.HtmlText          = text;

                // Set Progress
                float possible = Ixtarex.Engine.GameMath.Min(affectedQuest.PossibleProgress, affectedQuest.TargetAmount);

                // possible caps PossibleProgress at TargetAmount. For example, with progress 3,
                // possible 7 and target 10, this branch sets the bar to 0.3 and the possible
                // overlay to 0.7. The other branch sets the bar straight to 0.7.
                if (ShowPossibleProgress)
                {
                    SetInitValue((float)affectedQuest.ProgressClamped / (float)affectedQuest.TargetAmount);
                    SetPossibleProgress(possible / affectedQuest.TargetAmount);
                }
                else
                {
                    SetInitValue(possible / affectedQuest.TargetAmount);

                }
                // In both branches the fraction text shows the capped possible progress, 7/10 in
                // the example above, not the actual progress.
                textProgress.HtmlText = Root.Instance.Localization.FormatString("UI.Fraction", possible, affectedQuest.TargetAmount);

                ShowProgressDisplay(true);
                return true;
            }
            else 
                return false;
        }

        public void SetPossibleProgress(float percent)
        {
            progressBar.SetPossibleProgress(percent);
        }

        public bool CheckProgress(bool updateValues = false)
        {
            Game.DataTables.CharacterData   activeCharacter = Root.GetGlobalComponent<Game.Characters.CharacterManager>()?.Character?.Data;
            
            if(activeCharacter != null)
            {
                Game.Components.QuestManager    questManager = Root.GetGlobalComponent<Game.Components.QuestManager>();
                Game.DataTables.QuestsDataTable questsCollection = Root.GetGlobalComponent<Game.DataTables.QuestsDataTable>();

                // This looks up the active character's quest again rather than using the stored
                // quest from InitWithCharacter.
                questManager.OngoingQuests.TryGetValue(activeCharacter.Id, out Game.Scripts.Quests.Quest q);

                if (q != null)
                {
                    float valueBefore = (float)q.PossibleProgressClamped / q.TargetAmount;
                    // This is an exact float comparison against the clamped possible progress. It
                    // returns true whenever the values differ, but only when updateValues is set
                    // does it change the bar and the text.
                    if (this.Value != valueBefore)
                    {
                        if (updateValues)
                        {
                            // Setting Value rather than calling SetInitValue lets the tick fade in
                            // if this update reaches 1.
                            this.Value              = valueBefore;
                            textProgress.HtmlText   = Root.Instance.Localization.FormatString("UI.Fraction", q.PossibleProgressClamped, q.TargetAmount);
                            
                            ShowProgressDisplay(true);
                        }
                        return true;
                    }
                }
            }
            // Returns false when there is no active character, no ongoing quest for it, or the bar
            // already matches.
            return false;
        }

        public Game.Scripts.Quests.Quest GetQuest()
        {
            return affectedQuest;
        }
    }

}
