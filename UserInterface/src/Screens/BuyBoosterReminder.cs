/*
 * Shows a reminder menu that offers a booster before play. At construction it works out which
 * booster types are unlocked for the current or next main level and whether the player owns any of
 * them. When added to the stage it fills in icons, text, an asynchronously loaded character render
 * and the button label, then plays an entrance tween sequence. Button taps are wired only after
 * that sequence completes. Activate either opens a purchase popup or reports the owned booster
 * through the callback, and Close pops the menu with or without a hide animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Boosters;
using Game.Characters.Animators;
using Game.DataTables;
using Game.Inventories;
using Game.Levels;
using Game.Scripts.Events;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;

namespace UserInterface.Screens
{
    public class BuyBoosterReminder : UIMenu
    {
        public TemplateBg bg;
        public MovieClip buyBg;
        public Textfield textName, textDesc;
        public MovieClips.IconCurrencies booster_discoball;
        public MovieClips.IconCurrencies booster_bomb;
        public MovieClips.IconCurrencies booster_rocket;
        public UIButton btnActivate, btnClose;
        public MovieClip render, shadowMickey, shadowBooster;

        /// <summary>
        /// Supplied at construction and invoked only from the activate path, never when the close
        /// button is tapped.
        /// </summary>
        private Action<BoosterReminderEventArgs> onClosed;

        private List<BoosterType> boosterTypes;
        /// <summary>
        /// Null when no unlocked booster has a positive inventory count, which is the only case
        /// that sets buyBooster.
        /// </summary>
        private BoosterType? currentBooster;

        /// <summary>
        /// The last unlocked type in boosterTypes, offered for purchase when nothing is owned.
        /// </summary>
        private BoosterType buyBoosterType;
        private bool buyBooster;

        public BuyBoosterReminder(Action<BoosterReminderEventArgs> onClosed)
        {
            this.onClosed = onClosed;
            InitBoosters();
        }

        /// <summary>
        /// Builds the unlocked list in the fixed order rocket, bomb, disco ball, so later entries
        /// win both choices made at the end.
        /// </summary>
        private void InitBoosters()
        {
            boosterTypes = new List<BoosterType>();

            boosterTypes.Add(BoosterType.BoosterRocket);

            var inventory = Root.GetGlobalComponent<Inventory>();
            var tutorialData = Root.GetGlobalComponent<TutorialsDataTable>();

            var levelManager = Root.GetGlobalComponent<LevelManager>();
            var currentLevel = levelManager.CurrentLevel;
            // With no current level, or one that is not a main level, the next level is used, e.g.
            // 12 levels completed gives 13.
            var levelNumber = currentLevel != null && currentLevel.Type == LevelType.Main
                ? currentLevel.Number
                : levelManager.LevelsCompleted + 1;

            var levels = Root.GetGlobalComponent<LevelDataTable>().Levels;
            // The tutorial level's index in the level table is compared with the level number.
            // FindIndex yields -1 when no id matches, so any non-negative level number passes.
            // Example: an index of 8 with level 13 adds the bomb.
            var levelTutorial = levels.FindIndex(levelData => levelData.Id == tutorialData.BombTutorialLevel);
            if (levelNumber >= levelTutorial)
                boosterTypes.Add(BoosterType.BoosterBomb);

            var discoTutorialLevel = levels.FindIndex(levelData => levelData.Id == tutorialData.DiscoBallTutorialLevel);
            if (levelNumber >= discoTutorialLevel)
                boosterTypes.Add(BoosterType.BoosterDiscoBall);

            currentBooster = null;
            buyBoosterType = boosterTypes.Last();
            // Picks the last unlocked type with a positive count. With rocket 2, bomb 0 and disco
            // ball 1 all unlocked, the filter keeps rocket and disco ball, and disco ball is
            // chosen.
            var enoughBoosters = boosterTypes.Where(booster => inventory.GetKeyValuePair(booster.ToString()).Value > 0);
            if (enoughBoosters.Count() > 0)
                currentBooster = enoughBoosters.Last();

            if (currentBooster == null) buyBooster = true;
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            bg.BgTemplateName = "Templates/BGRadial/BgPurchasePowerup.tx";
            // All three booster icons are shown whether or not their type is unlocked.
            FlashTools.ShowReward(BoosterType.BoosterBomb.ToString(), booster_bomb);
            FlashTools.ShowReward(BoosterType.BoosterRocket.ToString(), booster_rocket);
            FlashTools.ShowReward(BoosterType.BoosterDiscoBall.ToString(), booster_discoball);

            // The callback sets a fixed pose in place of the animator and zeroes CameraPosY on the
            // first BdaeDisplay child, if there is one.
            FlashTools.LoadCharacterAsyncAndContinueWith(render,
                Root.GetGlobalComponent<CharacterDataTable>().Characters["C_Mickey"],
                false, null,
                (gameObject, b) =>
                {
                    var anim = gameObject.GetComponent<CharacterAnimationController>();
                    anim?.DisableAnimatorWithClip("pose_curious", 10f);

                    var cameraLookAt = render.Children.OfType<BdaeDisplay>().FirstOrDefault();
                    if (cameraLookAt != null)
                        cameraLookAt.CameraPosY = 0f;
                });

            // On screens with a top notch, every child except the background and close button
            // moves down by the notch height.
            if (Root.topNotchSize > 0f)
            {
                var notToUpdate = new DisplayObject[] { bg, btnClose };
                foreach (var display in Children)
                {
                    if (!notToUpdate.Contains(display))
                       display.Y += Root.topNotchSize;
                }
            }

            textName.AntiSpillType = AntiSpillType.V;
            textName.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString("UI.BuyBoosterReminderTitle"));
            textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.BuyBoosterReminderDesc");

            // The label matches the branch BtnActivate_TouchTap will take: buy when nothing is
            // owned, otherwise activate.
            if (buyBooster)
            {
                btnActivate.LabelID = "UI.Buy";
            }
            else
            {
                btnActivate.LabelID = "UI.ActivateNow";
            }

            Anchor(HorizontalAnchor.CENTER, 0f);

            StartShowAnimation();
        }

        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);
            Anchor(HorizontalAnchor.CENTER, 0);
        }

        /// <summary>
        /// Hides every child except the background, then tweens them back in.
        /// </summary>
        private void StartShowAnimation()
        {
            FlashTools.CenterPivot(textName);
            FlashTools.CenterPivot(textDesc);
            foreach (var display in Children)
            {
                if (display != bg) display.Alpha = 0f;
            }

            var sequence = new TweenSequence();

            sequence.Add(new Tween(textName, 200, new TweenProperties(new { Alpha = 1f }, 100, Cubic.EaseOut) { FromValues = new { Alpha = 0f } }));
            sequence.Add(new Tween(textDesc, 200, new TweenProperties(new { Alpha = 1f }, 150, Cubic.EaseOut) { FromValues = new { Alpha = 0f } }));

            // The scale targets are the icon's current ScaleX/ScaleY, read before the tween
            // starts, so the icon grows from half size to its laid-out size.
            sequence.Add(new Tween(booster_rocket, 250, new TweenProperties(new { Alpha = 1f, booster_rocket.ScaleX, booster_rocket.ScaleY }, 250, Cubic.EaseOut) { FromValues = new { Alpha = 0f, ScaleX = 0.5f, ScaleY = 0.5f } }));
            sequence.Add(new Tween(shadowBooster, 250, new TweenProperties(new { Alpha = 1f }, 250, Cubic.EaseOut) { FromValues = new { Alpha = 0f } }));

            sequence.Add(new Tween(booster_bomb, 250, new TweenProperties(new { Alpha = 1f, booster_bomb.ScaleX, booster_bomb.ScaleY }, 350, Cubic.EaseOut) { FromValues = new { Alpha = 0f, ScaleX = 0.5f, ScaleY = 0.5f } }));

            sequence.Add(new Tween(booster_discoball, 250, new TweenProperties(new { Alpha = 1f, booster_discoball.ScaleX, booster_discoball.ScaleY }, 450, Cubic.EaseOut) { FromValues = new { Alpha = 0f, ScaleX = 0.5f, ScaleY = 0.5f } }));

            // Both tweens slide in from minus the render's width. The shadow's target X is the
            // render's X, not its own.
            sequence.Add(new Tween(render, 450, new TweenProperties(new { render.X, Alpha = 1f }, 200, Cubic.EaseOut) { FromValues = new { X = -render.Width, Alpha = 0f } }));
            sequence.Add(new Tween(shadowMickey, 450, new TweenProperties(new { render.X, Alpha = 1f }, 200, Cubic.EaseOut) { FromValues = new { X = -render.Width, Alpha = 0f } }));

            sequence.Add(new Tween(btnActivate, 350, new TweenProperties(new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f }, 550, Ixtarex.Engine.UI.Animation.Easing.Bounce.EaseOut) { FromValues = new { Alpha = 0f, ScaleX = 0.4f, ScaleY = 0.4f } }));
            sequence.Add(new Tween(btnClose, 350, new TweenProperties(new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f }, 650, Ixtarex.Engine.UI.Animation.Easing.Bounce.EaseOut) { FromValues = new { Alpha = 0f, ScaleX = 0.4f, ScaleY = 0.4f } }));
             // Input is re-enabled and the taps are subscribed only after the whole sequence ends,
             // so neither button responds mid-animation.
             sequence.OnComplete = _ =>
             {
                 FlashTools.DisableUiInput(false);

                 btnClose.TouchTap += BtnClose_TouchTap;
                 btnActivate.TouchTap += BtnActivate_TouchTap;
             };

             sequence.Play();
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent) => Close();

        /// <summary>
        /// In buy mode the purchase popup is pushed over this menu, which stays open with its
        /// handlers still attached. Otherwise the callback receives currentBooster before the menu
        /// closes with the hide animation.
        /// </summary>
        private void BtnActivate_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (buyBooster)
            {
                var popup = new BuyBooster(buyBoosterType);
                Root.Instance.MenuStack.Push(popup);
            }
            else
            {
                onClosed?.Invoke(new BoosterReminderEventArgs { SelectedBoosterType = currentBooster });
                Close(true);
            }
        }

        /// <summary>
        /// Both handlers are removed first, so further taps during the hide animation do nothing.
        /// Pop runs once the animation completes, or at once when showHideAnimation is false.
        /// </summary>
        private void Close(bool showHideAnimation = true)
        {
            btnClose.TouchTap -= BtnClose_TouchTap;
            btnActivate.TouchTap -= BtnActivate_TouchTap;

            if (showHideAnimation)
            {
                var children = new DisplayObject[] { textName, textDesc };
                var rewards = new DisplayObject[] { booster_bomb, booster_discoball, booster_rocket, render, shadowBooster, shadowMickey,
                    btnActivate, btnClose };

                FlashTools.StartHideAnimation(children, rewards, () => Root.Instance.MenuStack.Pop());
            }

            else
            {
                Root.Instance.MenuStack.Pop();
            }
        }

        /// <summary>
        /// Returns the close button as the back-key handler.
        /// </summary>
        public override InteractiveObject BackKeyHandler { get => btnClose; }
    }
}
