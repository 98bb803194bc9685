/*
 * Runs the out-of-moves screen: the player can buy a continue from the store or give up, and
 * giving up may first show the event progress that would be lost. OnAddedToStage sizes, places and
 * localizes the fixed child controls, picks the store item from the purchase counter and level
 * type, and then plays a staggered intro with UI input disabled. The close button works in two
 * stages: the first tap asks SetupAnyProgress to build progress panels and, if any exist, swaps to
 * the lose-progress view, while a later tap raises OnLeave and then either opens a booster
 * reminder popup or hides the screen and pops it. A successful purchase raises OnBuy, saves and
 * redirects to the action phase, and panels built here are disposed when the screen leaves the
 * stage.
 */
using Game.Characters.Animators;
using Game.Components;
using Game.DataTables;
using Game.Levels;
using Game.Online;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Store;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using System;
using System.Collections.Generic;
using UserInterface.Buttons;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    public class OutOfMoves : UIMenu, IFastAccess
    {
        public Textfield textOutOfMoves;
        public OutOfMovesContinueBadge continueBadge;
        public ButtonGiveUp btnClose;
        public UIButtonBuy btnBuy;
        public UIButton btnPlay;
        public TemplateBg bg;
        public OutOfMovesRequirements bubbleLarge;
        public MovieClip render;
        public TopbarSlotSC topbarSC;
        public Textfield textLoseProgress;
        public Textfield textLoseProgressDesc;

        /// <summary>
        /// Reports that the game is paused while this menu is shown.
        /// </summary>
        public override bool PausesGame => true;

        public event Action OnBuy;
        public event Action OnLeave;
        public event Action<BoosterReminderEventArgs> OnBoosterReminderClosed;

        private readonly CharacterData currentCharacter;
        /// <summary>
        /// Zero-based count used by GetMovePurchaseShopItemId to pick which store item is offered.
        /// </summary>
        private readonly int movePurchaseCounter;

        private StoreItem storeItem;
        /// <summary>
        /// Set only when the swap to the lose-progress view finishes. It turns the next close tap
        /// into a real leave.
        /// </summary>
        private bool progressShown;

        /// <summary>
        /// Null until the first close tap calls SetupAnyProgress. OnRemovedFromStage checks for
        /// null before disposing anything.
        /// </summary>
        private List<DisplayObjectContainer> progressPanels;

        public OutOfMoves(CharacterData currentCharacter, int movePurchaseCounter)
        {
            this.currentCharacter = currentCharacter;
            this.movePurchaseCounter = movePurchaseCounter;

            // Centering the pivots lets the intro and swap tweens scale these texts around their
            // middle.
            FlashTools.CenterPivot(textOutOfMoves);
            FlashTools.CenterPivot(textLoseProgress);
            FlashTools.CenterPivot(textLoseProgressDesc);
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            if(GameApplication.Instance.GetSystem<CaptainPlanet>().IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.OfficialRep))
            {
                // All three buttons take the mean width of close and buy, so close 300 and buy 500
                // both become 400. ScaleY then copies ScaleX so each button keeps its proportions.
                float halfWidth = (btnClose.Width + btnBuy.Width) / 2;
                btnPlay.Width = btnBuy.Width = btnClose.Width = halfWidth;
                btnClose.ScaleY = btnClose.ScaleX;
                btnBuy.ScaleY = btnBuy.ScaleX;
                btnPlay.ScaleY = btnPlay.ScaleX;
            }

            btnClose.Init(Root.Instance.Level.Data.LifeType);
            LevelManager levelManager = Root.GetGlobalComponent<LevelManager>();
            // The item is looked up once here, and both the price label and BtnBuy_TouchTap use
            // it.
            storeItem = Root.Instance.StoreManager.GetStoreItem(GetMovePurchaseShopItemId(movePurchaseCounter, levelManager.CurrentLevel.Type));

            // If the item has no OldPrice, the null-conditional passes null, so only the current
            // price is shown.
            btnBuy.SetPrice(storeItem.Price, Root.Instance.Localization.FormatString("UI.Continue"), (int?)storeItem.OldPrice?.Amount);
            btnPlay.LabelID = "UI.Continue";

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Anchor(HorizontalAnchor.CENTER);
            btnBuy.Anchor(VerticalAnchor.BOTTOM, 228);
            btnPlay.Anchor(VerticalAnchor.BOTTOM, 228);

            // This runs after Anchor so the badge takes the buy button's final anchored Y.
            continueBadge.Y = btnBuy.Y;
            render.Y = Root.Instance.LocalViewport.Height / 2;
            textOutOfMoves.AntiSpillType = textLoseProgress.AntiSpillType = textLoseProgressDesc.AntiSpillType = AntiSpillType.Manual_2;
            textOutOfMoves.HtmlText = Root.Instance.Localization.FormatString("UI.OutOfMoves");
            continueBadge.LabelID = "UI.OutOfMovesDesc";
            textLoseProgress.HtmlText = Root.Instance.Localization.FormatString("UI.LoseQuestTitle");

            if(levelManager.CurrentLevel.Type == LevelType.LevelChallenge)
            {
                // For challenge levels the description depends on lives: exactly one
                // LevelChallengeLife left selects the last-life text, and any other count selects
                // the general one.
                string loseChallengeDescLocKey = Root.GetGlobalComponent<LifeManager>().NumberOfLives(CurrencyType.LevelChallengeLife) == 1 ? "UI.LoseTenLevelChallengeDescLastLife" : "UI.LoseTenLevelChallengeDesc";
                textLoseProgressDesc.HtmlText = Root.Instance.Localization.FormatString(loseChallengeDescLocKey);
            }
            else
            {
                textLoseProgressDesc.HtmlText = Root.Instance.Localization.FormatString("UI.LoseQuestDesc");
            }
            
            textLoseProgress.VAlign = TextFormatVAlign.Center;

            topbarSC.Y = 32 + Root.topNotchSize;
            // Finds the lowest Y the lose-progress title may use, 16 below the topbar bounds. For
            // example, a topbar bottom of 200 gives 216, and a title at Y 180 gets a shift of 36.
            float topbarBottom = topbarSC.GetBounds(this).Bottom + 16;
            float spaceBelowTopbar = topbarBottom - textLoseProgress.Y;

            // A shift of zero or less means the title already clears the topbar, so nothing moves.
            // A positive shift moves the title, description, out-of-moves text and bubble down
            // together.
            if (spaceBelowTopbar > 0)
            {
                textLoseProgress.Y += spaceBelowTopbar;
                textLoseProgressDesc.Y += spaceBelowTopbar;
                textOutOfMoves.Y += spaceBelowTopbar;
                bubbleLarge.Y += spaceBelowTopbar;
            }

            btnPlay.TouchTap += BtnPlay_TouchTap;
            btnBuy.TouchTap += BtnBuy_TouchTap;
            btnClose.TouchTap += BtnClose_TouchTap;

            btnBuy.TouchEndAudio = "sfx_ui_buy";

            // If the character fails to load, the null-conditionals skip the "sad" animation and
            // do not throw.
            FlashTools.LoadCharacter(render, currentCharacter)?.GetComponent<CharacterAnimationController>()?.ForceAnimation("sad", 0.0f, false, -1, true);
            Root.Instance.AudioGlobalActor?.SetState("m_gameplay_bgm", "waiting_screen");

            bubbleLarge.SetRequirements();

            // ShowOutOfMoves has to run before the intro so hidden controls start invisible. The
            // intro only changes alpha, not Visible.
            ShowOutOfMoves();
            StartShowAnimation();
        }

        private void StartShowAnimation()
        {
            // Input stays off until the whole sequence completes, so taps can't land on buttons
            // that are still fading in.
            FlashTools.DisableUiInput();

            // Every child starts at alpha zero so nothing shows before its own tween begins.
            foreach (DisplayObject child in Children)
            {
                child.Alpha = 0.0f;
            }

            // The second TweenProperties argument grows from 0 up to 1150, which staggers the
            // elements. The last button tween runs 600 on top of that, so the intro spans 1750.
            // The button ToValues read the scale the buttons have now, which keeps the width set
            // by the restriction branch above.
            var showSequence = new TweenSequence()
            {
                // Bg
                new Tween(bg, 250, new TweenProperties(null, 0, Easing.Cubic.EaseOut)
                {
                    FromValues = new { Alpha = 0f },
                    ToValues = new { Alpha = 1f }
                }),
                new Tween(topbarSC, 250, new TweenProperties(null, 200, Easing.Cubic.EaseOut)
                {
                    FromValues = new { Alpha = 0f, Y = -topbarSC.Height },
                    ToValues = new { Alpha = 1f, Y = topbarSC.Y }
                }),

                new Tween(textLoseProgress, 250, new TweenProperties(null, 250, Easing.Cubic.EaseOut)
                {
                    FromValues = new { Alpha = 0f, ScaleX = 0.6f, ScaleY = 0.6f },
                    ToValues = new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f }
                }),
                new Tween(textOutOfMoves, 250, new TweenProperties(null, 250, Easing.Cubic.EaseOut)
                {
                    FromValues = new { Alpha = 0f, ScaleX = 0.6f, ScaleY = 0.6f },
                    ToValues = new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f }
                }),
                new Tween(bubbleLarge, 250, new TweenProperties(null, 450, Easing.Cubic.EaseOut)
                {
                    FromValues = new { Alpha = 0f, ScaleX = 0.6f, ScaleY = 0.6f },
                    ToValues = new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f }
                }),
                new Tween(render, 250, new TweenProperties(null, 650, Easing.Cubic.EaseOut)
                {
                    FromValues = new { Alpha = 0f, ScaleX = 0.6f, ScaleY = 0.6f },
                    ToValues = new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f }
                }),
                new Tween(continueBadge, 250, new TweenProperties(null, 850, Easing.Cubic.EaseOut)
                {
                    FromValues = new { Alpha = 0f, ScaleX = 0.6f, ScaleY = 0.6f },
                    ToValues = new { Alpha = 1f, ScaleX = 1f, ScaleY = 1f }
                }),
                new Tween(btnBuy, 600, new TweenProperties(null, 850, Easing.Bounce.EaseOut)
                {
                    FromValues = new { Alpha = 0f, ScaleX = 0.6f, ScaleY = 0.6f },
                    ToValues = new { Alpha = 1f, ScaleX = btnBuy.ScaleX, ScaleY = btnBuy.ScaleY }
                }),
                new Tween(btnPlay, 600, new TweenProperties(null, 850, Easing.Bounce.EaseOut)
                {
                    FromValues = new { Alpha = 0f, ScaleX = 0.6f, ScaleY = 0.6f },
                    ToValues = new { Alpha = 1f, ScaleX = btnPlay.ScaleX, ScaleY = btnPlay.ScaleY }
                }),
                new Tween(btnClose, 600, new TweenProperties(null, 1150, Easing.Bounce.EaseOut)
                {
                    FromValues = new { Alpha = 0f, ScaleX = 0.6f, ScaleY = 0.6f },
                    ToValues = new { Alpha = 1f, ScaleX = btnClose.ScaleX, ScaleY = btnClose.ScaleY }
                })
            };

            showSequence.OnComplete = delegate(object _)
            {
                // Turns input back on, ending the lock set at the start of StartShowAnimation.
                FlashTools.DisableUiInput(false);
            };

            showSequence.Play(0.0f);
        }

        private void BtnPlay_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Leaves this menu and hands control back to the level's action phase.
            Redirect(new IngameHUD.ActionPhaseRedirection());
            Root.Instance.AudioGlobalActor?.StartAction("m_gameplay");
        }

        private void ShowOutOfMoves()
        {
            // Sets the first view: lose-progress texts and btnPlay hidden; buy, out-of-moves text,
            // badge and character shown.
            textLoseProgress.Visible = textLoseProgressDesc.Visible = btnPlay.Visible = false;

            btnBuy.Visible = textOutOfMoves.Visible = continueBadge.Visible = render.Visible = true;
        }

        private void ShowProgressToLose()
        {
            // Button scales are saved before the hide tween shrinks them, so the completion
            // callback can restore them exactly.
            float btnBuyScale = btnBuy.ScaleX;
            float btnCloseScale = btnClose.ScaleX;

            TweenProperties hideProperties = new TweenProperties(new { ScaleX = 0.4f, ScaleY = 0.4f, Alpha = 0.0f }, 0, Easing.Cubic.EaseOut);

            Tween.To(textOutOfMoves, 200, hideProperties);
            Tween.To(continueBadge, 200, hideProperties);
            Tween.To(bubbleLarge, 200, hideProperties);
            Tween.To(btnBuy, 200, hideProperties);
            Tween.To(btnClose, 200, hideProperties);
            // The swap runs when the hide tween finishes: it changes the background, replaces the
            // out-of-moves text and character with the lose-progress texts, and brings the panels,
            // badge and buttons back.
            hideProperties.OnComplete = delegate (object param)
            {
                bg.BgTemplateName = "Templates/BGRadial/BgWarning.tx";

                textOutOfMoves.Visible = render.Visible = false;
                textLoseProgress.Visible = textLoseProgressDesc.Visible = true;

                TweenProperties showProperties = new TweenProperties(null)
                {
                    ToValues = new { ScaleX = 1.0f, ScaleY = 1.0f, Alpha = 1.0f },
                    FromValues = new { ScaleX = 0.0f, ScaleY = 0.4f, Alpha = 0.4f },
                    Ease = Easing.Bounce.EaseOut
                };

                // Lays out the panels from SetupAnyProgress vertically, using textLoseProgressDesc
                // and btnBuy as references with an offset of -32.
                FlashTools.VerticalCenterDisplayObjects(progressPanels, textLoseProgressDesc, btnBuy, -32);

                Tween.To(textLoseProgress, 200, showProperties);
                Tween.To(textLoseProgressDesc, 200, showProperties);
                Tween.To(continueBadge, 200, showProperties);

                Tween.To(btnBuy, 200, new TweenProperties(new { ScaleX = btnBuyScale, ScaleY = btnBuyScale, Alpha = 1.0f }, 0, Easing.Bounce.EaseOut));
                Tween.To(btnClose, 200, new TweenProperties(new { ScaleX = btnCloseScale, ScaleY = btnCloseScale, Alpha = 1.0f }, 0, Easing.Bounce.EaseOut));

                // Releases the input lock taken at the end of ShowProgressToLose. progressShown is
                // set here, so the next close tap leaves.
                FlashTools.DisableUiInput(false);
                progressShown = true;
            };

            Tween.To(bubbleLarge, 200, hideProperties);
            // Input stays locked from here until the swap callback has finished.
            FlashTools.DisableUiInput();
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // SetupAnyProgress runs only while progressShown is false, and it adds panels as
            // children as a side effect. With no panels the first tap goes straight to leaving.
            if (!progressShown && SetupAnyProgress())
            {
                ShowProgressToLose();
            }
            else
            {
                OnLeave?.Invoke();
                // Unsubscribing makes the leave path run at most once per screen, even if the
                // player taps again during the hide animation.
                btnClose.TouchTap -= BtnClose_TouchTap;

                int boosterReminderLevelFailedCount = Root.GetGlobalComponent<ConfigDataTable>().Config.BuyBoosterReminderLevelFailedCount;
                TutorialsDataTable tutorialData = Root.GetGlobalComponent<TutorialsDataTable>();
                Game.Tutorials.ITutorial currentTutorial = Root.Instance.TutorialManager.CurrentTutorial;
                LevelData currentLevelData = Root.GetGlobalComponent<Game.Scripts.Level>().Data;
                List<LevelData> levelList = Root.GetGlobalComponent<LevelDataTable>().Levels;
                // These defaults are overwritten in both branches below.
                int currentLevelIndex = 0;
                // FindIndex returns -1 if the configured level is absent. That makes the later
                // index check pass for any level that is found.
                int rocketLevelIndex = levelList.FindIndex(levelData => levelData.Id == tutorialData.RocketTutorialLevel);
                int consecutiveLosses = 0;
                long currentLives = 0;
                bool hasInfiniteLives = false;

                if (currentLevelData is LevelChallengeLevelData)
                {
                    // The +1 counts the loss happening now. The -1 on the balance takes off the
                    // life this loss costs.
                    consecutiveLosses = Root.GetGlobalComponent<Game.SideProgress.SideProgressManager>().SaveData.EventConsecutiveLosses + 1;
                    currentLives = Root.GetGlobalComponent<Game.Components.Economy>().GetBalance(CurrencyType.LevelChallengeLife) - 1;
                    hasInfiniteLives = Root.GetGlobalComponent<LifeManager>().HasInfiniteLives(CurrencyType.LevelChallengeLife);
                    // For challenge levels the index is set equal to rocketLevelIndex, so the
                    // index condition below always holds for them.
                    currentLevelIndex = rocketLevelIndex;
                }
                else
                {
                    consecutiveLosses = Root.GetGlobalComponent<PlayerSave>().SaveData.ConsecutiveLosses + 1;
                    currentLives = Root.GetGlobalComponent<Game.Components.Economy>().GetBalance(CurrencyType.Life) - 1;
                    hasInfiniteLives = Root.GetGlobalComponent<LifeManager>().HasInfiniteLives(CurrencyType.Life);
                    currentLevelIndex = levelList.FindIndex(levelData => levelData.Id == currentLevelData.Id);
                }

                // The reminder shows only when all five conditions hold. For example, with a
                // threshold of 3 and a saved count of 2, consecutiveLosses is 3. A balance of 2
                // gives currentLives 1. If lives are not infinite, no tutorial is active, and the
                // level is at or after the rocket tutorial level, the popup shows.
                if (consecutiveLosses >= boosterReminderLevelFailedCount && !hasInfiniteLives && currentTutorial == null
                        && currentLevelIndex >= rocketLevelIndex && currentLives == 1)
                {
                    ShowBuyBoosterReminderPopup();
                    // When this menu gets focus back after the popup closes, MenuPop pops it.
                    // MenuPop removes itself, so it fires only once.
                    FocusIn += MenuPop;
                }
                else
                {
                    // The first group is hidden, then the badge and buttons group, and the
                    // callback pops this menu off the stack.
                    FlashTools.StartHideAnimation(
                        new DisplayObject[]
                        {
                            topbarSC,
                            textOutOfMoves,
                            bubbleLarge,
                            textLoseProgress,
                            textLoseProgressDesc
                        },
                        new DisplayObject[]
                        {
                            continueBadge,
                            btnBuy,
                            btnPlay,
                            btnClose
                        },
                        delegate
                        {
                            Root.Instance.MenuStack.Pop();
                        }
                    );
                }
            }
        }

        private bool SetupAnyProgress()
        {
            // Each call starts a new list. The return value tells whether any panel was created
            // and added.
            progressPanels = new List<DisplayObjectContainer>();
            LevelManager levelManager = Root.GetGlobalComponent<LevelManager>();

            // Challenge levels get a single challenge panel. Other levels get a quest panel plus
            // any collection event panels.
            if(levelManager.CurrentLevel.Type == LevelType.LevelChallenge)
            {
                AddChallengePanel();
            }
            else
            {
                AddProgressPanel();
                AddCollectionEventPanels();
            }

            return progressPanels.Count > 0;
        }

        private void AddChallengePanel()
        {
            EventPanelCreator panelCreator = new EventPanelCreator();
            TenLevelChallengeProgressPanel challengePanel = panelCreator.CreateChallengePanel();

            // A null result means there is no challenge progress to show, and nothing is added.
            if (challengePanel != null)
            {
                SetPanelProperties(challengePanel);
            }
        }

        private void AddProgressPanel()
        {
            EventPanelCreator panelCreator = new EventPanelCreator();
            EventProgressPanel questPanel = panelCreator.CreateProgressPanel();

            if (questPanel != null)
            {
                SetPanelProperties(questPanel);
            }
        }

        private void AddCollectionEventPanels()
        {
            EventPanelCreator panelCreator = new EventPanelCreator();
            List<CollectionEventProgressPanel> collectionPanels = panelCreator.CreateCollectionPanels();

            // A null or empty list adds no panels.
            if (collectionPanels != null && collectionPanels.Count > 0)
            {
                collectionPanels.ForEach(panel => SetPanelProperties(panel));
            }
        }

        private void SetPanelProperties(DisplayObjectContainer progressPanel)
        {
            // Every panel gets the same fixed X of 540.
            progressPanel.X = 540f;

            // The glow goes in at index 0 so it draws behind the panel's content.
            // OnRemovedFromStage relies on it being child 0.
            progressPanel.AddChildAt(new ProgressPanelRedGlow(), 0);
            // Inserting at textLoseProgress's index places the panel just below that text in draw
            // order.
            AddChildAt(progressPanel, GetChildIndex(textLoseProgress));

            progressPanels.Add(progressPanel);
        }

        /// <summary>
        /// async void: the push is not awaited by the caller. Closing the popup reaches
        /// ReturnFromBoosterReminder.
        /// </summary>
        private async void ShowBuyBoosterReminderPopup()
        {
            BuyBoosterReminder buyBoosterReminder = new BuyBoosterReminder(ReturnFromBoosterReminder);
            await FlashTools.PushScreenWithBlurAsync(buyBoosterReminder);
        }

        private void ReturnFromBoosterReminder(BoosterReminderEventArgs args)
        {
            // Forwards the popup's result to outside listeners without handling it here.
            OnBoosterReminderClosed?.Invoke(args);
        }

        private void MenuPop(object sender, EventArgs e)
        {
            FocusIn -= MenuPop;
            Root.Instance.MenuStack.Pop();
        }

        private async void BtnBuy_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The delegate fills the tracking arguments. Buy reports whether the purchase went
            // through.
            bool bought = await storeItem.Buy(delegate (CurrencySpentArgs trackingArgs)
            {
                // The store item id is matched to a tracking item name, ignoring case. An id with
                // no match is recorded as ITEM_INVALID.
                if(!Enum.TryParse(storeItem.Id, true, out trackingArgs.item_name))
                {
                    trackingArgs.item_name = GameTrackingComponent.ItemName.ITEM_INVALID;
                }

                trackingArgs.item_number = storeItem.Quantity;
                trackingArgs.level_id = Root.GetGlobalComponent<Game.Scripts.Level>().Data.TrackingID;
                // Any fraction in the price amount is cut off by the int cast.
                trackingArgs.price = (int)storeItem.Price.Amount;
                trackingArgs.purchase_location = GameTrackingComponent.Screen.OUT_OF_MOVES;
                trackingArgs.spend_action = GameTrackingComponent.SpendAction.REVIVE;
            });

            // A failed or cancelled purchase does nothing, so the screen stays open for another
            // choice.
            if (bought)
            {
                TypedNetworkMessage<object>.Send(ENetworkMessageType.TIME_INGAME_ITEM_BUY_LIFE, (object) 0);
                OnBuy?.Invoke();
                // The save is written before the redirect, so the purchase is persisted before
                // play resumes.
                Root.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
                Redirect(new IngameHUD.ActionPhaseRedirection());
                Root.Instance.AudioGlobalActor?.SetState("m_gameplay_bgm", "normal");
                Root.Instance.AudioGlobalActor?.StartAction("m_gameplay");
            }
        }

        private string GetMovePurchaseShopItemId(int counter, LevelType type)
        {
            // counter + 1 is clamped to 1..10. Counter 0 gives "FiveMoves1", counter 12 gives
            // "FiveMoves10", and a negative counter gives "FiveMoves1".
            string purchaseName = $"FiveMoves{GameMath.Clamp(counter + 1, 1, 10)}";
            // Only SideProgressEvent levels get the prefixed id, such as "TLEFiveMoves1". Every
            // other level type uses the plain id.
            if(type == LevelType.SideProgressEvent)
            {
                purchaseName = $"TLE{purchaseName}";
            }
            return purchaseName;
        }

        public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnFocusIn(actionArgs);
            // Runs on every focus gain, including the return from the booster reminder popup. The
            // global topbar is hidden at once, without animation.
            MovieClips.Topbar.Instance.Hide(anim: false);
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            // progressPanels is null if the close button never ran SetupAnyProgress.
            if(progressPanels != null)
            {
                foreach(DisplayObjectContainer panel in progressPanels)
                {
                    // Child 0 is the red glow added by SetPanelProperties. It is detached and
                    // disposed before its panel.
                    DisplayObject redGlow = panel.GetChildAt(0);
                    panel.RemoveChildAt(0);
                    redGlow.Dispose();
                    panel.Dispose();
                }
            }
        }
    }
}
