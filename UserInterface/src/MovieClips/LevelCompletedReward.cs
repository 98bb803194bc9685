/*
 * Shows one reward on the level-completed screen and later flies it off the screen. When the clip
 * is added to the stage, the handler fills the label with a duration or amount and shows the
 * reward icon. DisappearAsFlyer then sends Gold and ActionPoint icons to their top-bar slots
 * through the shared currency flyer. A clip built with a null reward is named "charactertoken",
 * and that name routes it to a custom flyer that carries a character token to the unlock progress
 * widget on the LevelCompleted menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Game;
using Game.Rewards;
using Game.Components;
using Game.Levels;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation;

using UserInterface.Utils;

namespace UserInterface.MovieClips
{
    public class LevelCompletedReward : MovieClip
    {
        public Textfield text;
        public MovieClip icon;
        public MovieClip render;

        public QuantifiedReward Reward { get { return reward; } }

        const float defaultIconScale = 1.2f;
        QuantifiedReward reward = null;
        internal static float IconFadeTime = 1000.0f;
        
        
        public LevelCompletedReward(QuantifiedReward reward):base()
        {
            // A null reward subscribes no added-to-stage handler, so the label and icon of a token
            // clip are never filled here.
            if (reward != null)
            {
                this.reward = reward;
                
                AddedToStage += LevelCompletedReward_AddedToStage;
                // The reward ID becomes the clip name, which DisappearAsFlyer checks against
                // "charactertoken".
                Name = reward.Reward.Id;               
            }        
            else
            {                
                Name = "charactertoken";
            }
        }

        void LevelCompletedReward_AddedToStage(object sender, EventArgs e)
        {
            // Timed infinite-lives rewards show a formatted duration built from their minutes, and
            // every other reward falls to the amount check.
            if (reward.Reward is LifeManager.InfiniteLivesItemTimeData timeData)
            {
                var time = Time.FromMinutes(timeData.Minutes);
                text.HtmlText = Root.Instance.Localization.FormatDuration(time, 2);
            }
            else if (reward.Amount > 1)
            {
                // An amount of 3 shows the localized "common.PlusAmount" string formatted with 3,
                // while an amount of 1 or less clears the label.
                text.HtmlText = Root.Instance.Localization.FormatString((LocId)"common.PlusAmount", reward.Amount);
            }
            else
            {
                text.HtmlText = string.Empty;
            }
            
            FlashTools.ShowReward(reward.Reward, icon, defaultIconScale);
        }
        
        internal Task DisappearAsFlyer(object param, TweenCancellationToken tweenCancellationToken)
        {
            // The icon's position is taken in global coordinates so the flyer can start where the
            // icon is drawn.
            var iconGlobalPos = LocalToGlobal(new Vector2(icon.X, icon.Y));

            DisplayObjectContainer endSlot = null;

            // The token path returns before reward is read, because a token clip holds no reward.
            if (Name == "charactertoken") //hack
            {
                return TokenDisappearAsFlyer();
            }
            else
            {
                // Only Gold and ActionPoint map to a top-bar icon, and any other ID passes a null
                // end slot to the flyer.
                if (reward.Reward.Id == "Gold")
                {
                    endSlot = Topbar.Instance.topbarSC.icon;
                }
                else if (reward.Reward.Id == "ActionPoint")
                {
                    endSlot = Topbar.Instance.topbarStar.icon;
                }
            }

            // The flyer's scale is the icon's scale times its parent's, so 1.2 and 0.5 give 0.6.
            var iconScale = icon.ScaleX * icon.Parent.ScaleX;

            // On arrival the end slot's parent, when it is a TopbarSlot, is set to its real value,
            // and a null slot skips this.
            return Root.Instance.ShowCurrencyFlyer(icon.CurrentLabel, iconGlobalPos, iconScale, null, endSlot, _ =>
            {
                (endSlot?.Parent as TopbarSlot)?.UpdateToRealValue();
            }, tweenCancellationToken);
        }

        async Task TokenDisappearAsFlyer()
        {
            var levelsCompleted = Root.GetGlobalComponent<LevelManager>().LevelsCompleted;
            var nextLockedCharacter = MainMenuCommands.HandleNewCharacters.GetNextLockedCharacter(levelsCompleted);

            var progression = Root.GetGlobalComponent<Progression>();
            var lastUnlockedCharacter = progression.GetLastUnlockedCharacter();

            // A missing last or next character counts as unlock level 0.
            var lastUnlockLevel = lastUnlockedCharacter?.UnlockLevel ?? 0;
            var nextUnlockLevel = nextLockedCharacter?.UnlockLevel ?? 0;
            var rewardedCharacter = progression.GetNextUnlockedCharacter();
            
            var levelCompleted = Root.Instance.MenuStack.GetMenuByType(typeof(UserInterface.Screens.LevelCompleted)) as UserInterface.Screens.LevelCompleted;
            var endSlot = levelCompleted.characterUnlockProgress;
            var flyerIcon = new CharacterUnlockToken();

            // This clip's position is converted into top-layer coordinates, so the flyer added
            // there starts over the original.
            var startPos = FlashTools.LocalToOtherLocal(this.Parent, Layers.TopLayer, this.Translation.Sizzle.XY);
            flyerIcon.X = startPos.X;
            flyerIcon.Y = startPos.Y;
            flyerIcon.Size = this.Size * Parent.ScaleX;

            Layers.TopLayer.AddChild(flyerIcon);
            
            FlashTools.LoadCharacter(flyerIcon.render, rewardedCharacter);
            // The original clip is hidden, and the flyer stands in for it during the flight.
            this.Alpha = 0f;
            
            var trail = FlashTools.LoadTemplate(flyerIcon, "Templates/UIParticles/ItemTrail.tx", null, false, 150, 0, FlashTools.DisplayAlign.FIT, false, false, true);

            var endPos = FlashTools.LocalToOtherLocal(endSlot, Layers.TopLayer, Vector2.Zero);

            var tweenSequence = new TweenSequence();
            var endSlotScale = endSlot.ScaleX;

            // Both tweens share the delay and duration, so Y eases in while X eases out, which
            // bends the path.
            var delay = 50.0f;
            tweenSequence.Add(new List<Tween>
            {
                new Tween()
                {
                    Target = flyerIcon,
                    Delay = delay,
                    Duration = 500,
                    Ease = Easing.Cubic.EaseIn,
                    ToValues = new {Y = endPos.Y, ScaleX = 1.0f, ScaleY = 1.0f },
                },
                new Tween()
                {
                    Target = flyerIcon,
                    Delay = delay,
                    Duration = 500,
                    Ease = Easing.Cubic.EaseOut,
                    ToValues = new {X = endPos.X},
                    OnUpdate = u =>
                    {
                        var imageContainer = flyerIcon.render.Children.OfType<BdaeDisplay>().FirstOrDefault();
                        if (imageContainer != null)
                        {
                            // On each X update, the first 3D display's camera Y is set to 150
                            // times this clip's render Y-scale.
                            imageContainer.CameraPosY = 150f * this.render.ScaleY;
                        }
                    }
                }
            });
            
            Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_collect_character_reward");
            tweenSequence.Play();
            // The cleanup below runs whether the sequence completes or is cancelled.
            await tweenSequence.WhenCompleteOrCancelled();
            
            flyerIcon.Parent.RemoveChild(flyerIcon);
            // The end slot's scale, read before the flight, is handed to the bounce.
            FlashTools.AnimateBounce(endSlot, 200f, endSlotScale, 1.4f);

            var impact = FlashTools.LoadTemplate(endSlot, "Templates/UIParticles/ItemImpact.tx", null, false, 150, 0, FlashTools.DisplayAlign.FIT, false, false, false);
            
            // The progress widget is updated only after the flyer is gone and the impact template
            // is loaded.
            endSlot.SetProgress(rewardedCharacter, lastUnlockLevel, nextUnlockLevel, levelsCompleted);
        }
        
        internal void Reload()
        {
            // The setup handler is called directly, and its sender and event arguments are not
            // used.
            LevelCompletedReward_AddedToStage(null, null);
        }
    }    
}
