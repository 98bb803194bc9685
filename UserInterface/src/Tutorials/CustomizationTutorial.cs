/*
 * Guides the player from the main menu or an open photo wall into a building customization, then
 * through the buy button and the narrative that follows, until that narrative completes. StartStep
 * and EndStep handle the same Step values in pairs: whatever a step subscribes, shows or blocks in
 * StartStep is unsubscribed, hidden or released in EndStep. Steps move on when a subscribed tap or
 * event calls GoToNextStep, or when Start jumps ahead with GoToStep. The nested Condition listens
 * for main-menu entry and photo-wall entry, and reports the tutorial as fulfilled when the save
 * state matches.
 */
namespace UserInterface.Tutorials
{
    public class CustomizationTutorial : TutorialBase<CustomizationTutorial.Step>
    {
        /// <summary>
        /// Set only when Start finds the main menu on top; the photo-wall steps that use it are
        /// skipped when the tutorial starts from the photo wall.
        /// </summary>
        private Screens.MainMenu mainMenu;

        /// <summary>
        /// Set either in Start or when the photo wall menu appears during WaitForPhotoWall;
        /// ShowTapOnCustomize relies on it being set by then.
        /// </summary>
        private Screens.PhotoWall photoWall;

        /// <summary>
        /// Kept so that EndStep for ShowTapOnBuy unsubscribes from the same button instance that
        /// StartStep subscribed to.
        /// </summary>
        private Components.UIButtonBuy btnBuy = null;

        /// <summary>
        /// Looked up again on each access instead of being cached, so it follows the narrative menu
        /// currently on the stack; a null MenuStack short-circuits the whole chain to null.
        /// </summary>
        private Components.UIButtonBuy BtnChoose => Root.Instance.MenuStack?.GetMenuByType<Screens.Narrative>().speechBubble.btnChoose;

        /// <summary>
        /// Lets a pending delayed hand pointer on the photo wall be cancelled; ShowTapOnCustomize
        /// replaces it because a cancelled source cannot be reused.
        /// </summary>
        private System.Threading.CancellationTokenSource cancellationTokenSource = new System.Threading.CancellationTokenSource();

        /// <summary>
        /// Held from WaitForPoiCustomization until ShowTapOnBuy disposes it.
        /// </summary>
        private Game.Components.InputBlockScope inputBlock = null;

        public override string ID => "CustomizationTutorial";

        protected override void StartStep(Step step)
        {
            switch (step)
            {
                case Step.Start:
                    // Resets the save data this tutorial depends on before any step runs.
                    InitProgress();
                    Ixtarex.Engine.UI.Controls.Menu topMenu = Root.Instance.MenuStack.Top;
                    // Main menu on top waits for the photo wall button and then advances; an open
                    // photo wall skips straight to ShowTapOnCustomize; any other menu cancels the
                    // tutorial.
                    switch (topMenu)
                    {
                        case Screens.MainMenu mainMenu:
                            this.mainMenu = mainMenu;
                            this.WaitForProperty(this.mainMenu, "PhotoWallButtonShown", true, GoToNextStep<bool>);
                            break;
                        case Screens.PhotoWall photoWall:
                            this.photoWall = photoWall;
                            GoToStep(Step.ShowTapOnCustomize);
                            break;
                        default:
                            CancelTutorial();
                            break;
                    }

                    break;

                case Step.ShowTapOnPhotoWall:
                    Ixtarex.Engine.UI.Flash.Display.MovieClip handOnPhotoWall = Tutorial.ShowTutorialHandOnMc(mainMenu.btnPhotoWall, 0, true, true);

                    handOnPhotoWall.RotationZ = -45;
                    handOnPhotoWall.X += 40;
                    handOnPhotoWall.Y -= 80;

                    // Tapping the real button advances; EndStep for ShowTapOnPhotoWall removes
                    // this handler and the hand.
                    this.mainMenu.btnPhotoWall.TouchTap += GoToNextStep;

                    break;

                case Step.WaitForPhotoWall:
                    // The cover stays up while the photo wall opens and is hidden in EndStep for
                    // WaitForPhotoWall.
                    Tutorial.ShowCover();

                    WaitForMenu<Screens.PhotoWall>(
                        (Screens.PhotoWall photoWall) =>
                        {
                            this.photoWall = photoWall;
                            // Advances on OnEntered, not when the menu is merely found, so the
                            // next step runs against a fully entered photo wall.
                            photoWall.OnEntered += GoToNextStep;
                        });

                    break;

                case Step.ShowTapOnCustomize:
                    Tutorial.ShowCover();

                    // Cancels any hand request still pending from an earlier pass, then creates a
                    // fresh source for the new one.
                    this.cancellationTokenSource.Cancel();
                    this.cancellationTokenSource = new System.Threading.CancellationTokenSource();

                    // Reset runs here, before WaitForPoiCustomization subscribes GoToNextStep to
                    // this same event.
                    Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnPoiCustomizationAddedToStage.Reset();

                    // After the delay, points the hand at the first story that is unlocked, not a
                    // main POI and whose narrative is not completed; the token lets a later pass
                    // or step cancel it.
                    _ = Ixtarex.Engine.UI.Animation.Tween.DelayedCall(1000, (_) =>
                    {
                        Game.Components.Progression progression = Root.GetGlobalComponent<Game.Components.Progression>();

                        this.photoWall.ShowTutorialHandOnFirstStory(
                            (s) => s.Unlocked && s.POIAndCustomization.IsMain == false
                                               && progression.IsNarrativeCompleted(s.NarrativeId) == false, cancellationToken: this.cancellationTokenSource.Token);
                    });

                    // The step ends when the photo wall closes.
                    this.photoWall.OnClose += GoToNextStep;

                    Tutorial.ShowTutorialSpeechBubble("Tutorial.Customization_1");
                    Tracking.TutorialInteraction(new Game.Tracking.DataClasses.TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.Iap_1
                    });

                    break;

                case Step.WaitForPoiCustomization:
                    // Input stays blocked until the customization screen is added to the stage and
                    // ShowTapOnBuy disposes the scope.
                    inputBlock = FlashTools.BlockInput(this);
                    Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnPoiCustomizationAddedToStage += GoToNextStep;

                    break;

                case Step.ShowTapOnBuy:
                    inputBlock.Dispose();
                    // Cleared so that a disposed scope is not kept around.
                    inputBlock = null;

                    Screens.POICustomization currentCustomization = Root.Instance.MenuStack.GetMenuByType<Screens.POICustomization>();
                    // Stored in the field for the matching unsubscribe in EndStep.
                    btnBuy = currentCustomization.btnBuy;

                    Tutorial.ShowTutorialHandOnMc(btnBuy, 0, true, false);
                    btnBuy.TouchTap += GoToNextStep;

                    // Keeps the real store item's currency but shows an amount of 0 on the button.
                    Game.Store.StoreItem btnBuyStoreItem = Root.Instance.StoreManager.GetStoreItem(currentCustomization.story.POIAndCustomization.CustomizationPrice);
                    btnBuy.SetPrice(new Game.Store.Price(btnBuyStoreItem.Price.Currency, 0));

                    Tutorial.ShowTutorialSpeechBubble("Tutorial.Customization_2", alignPosition: Ixtarex.Engine.UI.Layout.VerticalAnchor.center);
                    Tracking.TutorialInteraction(new Game.Tracking.DataClasses.TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.IapAfterPurchase_1
                    });

                    break;

                case Step.WaitForNarrativeSpeechBubble:
                    // Subscribed through a wrapper method so that GoToNextStep only runs when the
                    // choose button is visible.
                    Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnShowNarrativeSpeechBubble += OnShowNarrativeSpeechBubble;
                    break;

                case Step.ShowTapOnDisplay:
                    // BtnChoose is looked up again here, on the next line and in EndStep; the
                    // unsubscribe only matches if the narrative menu has not changed between these
                    // calls.
                    Tutorial.ShowTutorialHandOnMc(BtnChoose, 0, true, false);
                    this.BtnChoose.TouchTap += GoToNextStep;

                    break;

                case Step.WaitForNarrativeCompletion:
                    // Unsubscribed in EndStep, where the matching completed tracking event is also
                    // sent.
                    Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnNarrativeCompleted += GoToNextStep;

                    Tracking.TutorialInteraction(new Game.Tracking.DataClasses.TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.IapAfterPurchase_2
                    });

                    break;
            }
        }

        /// <summary>
        /// Sets the Loc1_Building1 customization back to 0 and drops the saved last step of its
        /// customization narrative, unless that step equals the given narrative id.
        /// </summary>
        private static void InitProgress()
        {
            Game.Components.Campaign campaign = Root.GetGlobalComponent<Game.Components.Campaign>();
            if (campaign.SaveData.Customizations["Loc1_Building1"] != 0)
            {
                campaign.SaveData.Customizations["Loc1_Building1"] = 0;
            }

            var narrativeMode = Root.GetGlobalComponent<Game.Narrative.NarrativeMode>();
            // ContainsKey is checked first so that the indexer only reads an existing key.
            if (narrativeMode.SaveData.LastNarrativeSteps.ContainsKey("Loc1_Building1_Cust1_Narrative") &&
                narrativeMode.SaveData.LastNarrativeSteps["Loc1_Building1_Cust1_Narrative"] != "Loc1_Building2_Cust1_Narrative01")
            {
                narrativeMode.SaveData.LastNarrativeSteps.Remove("Loc1_Building1_Cust1_Narrative");
            }
        }

        private void OnShowNarrativeSpeechBubble()
        {
            // The speech bubble event can fire while the choose button is hidden; the step waits
            // for a bubble that shows it.
            if (BtnChoose.Visible)
            {
                GoToNextStep();
            }
        }

        /// <summary>
        /// Undoes what StartStep set up for the same step; every tracking event sent with
        /// TUTORIAL_STARTED gets a matching TUTORIAL_COMPLETED here.
        /// </summary>
        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.ShowTapOnPhotoWall:
                    Tutorial.HideTutorialHand();
                    this.mainMenu.btnPhotoWall.TouchTap -= GoToNextStep;
                    break;

                case Step.WaitForPhotoWall:
                    this.photoWall.OnEntered -= GoToNextStep;
                    // Cancels any hand call still pending on the photo wall.
                    this.cancellationTokenSource.Cancel();

                    Tutorial.HideCover();
                    break;

                case Step.ShowTapOnCustomize:
                    Tutorial.HideTutorialSpeechBubble();
                    Tutorial.HideTutorialHand();
                    // Looks up the photo wall on the stack instead of using the field, so the
                    // handler is removed from the menu that is on the stack now.
                    Root.Instance.MenuStack.GetMenuByType<Screens.PhotoWall>().HideTutorialHand();
                    Root.Instance.MenuStack.GetMenuByType<Screens.PhotoWall>().OnClose -= GoToNextStep;

                    Tracking.TutorialInteraction(new Game.Tracking.DataClasses.TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.Iap_1,
                    });

                    break;

                case Step.WaitForPoiCustomization:
                    Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnPoiCustomizationAddedToStage -= GoToNextStep;

                    break;

                case Step.ShowTapOnBuy:
                    Tutorial.HideTutorialSpeechBubble();
                    Tutorial.HideTutorialHand();
                    this.btnBuy.TouchTap -= GoToNextStep;

                    Tracking.TutorialInteraction(new Game.Tracking.DataClasses.TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.IapAfterPurchase_1,
                    });

                    break;

                case Step.WaitForNarrativeSpeechBubble:
                    Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnShowNarrativeSpeechBubble -= OnShowNarrativeSpeechBubble;
                    break;

                case Step.ShowTapOnDisplay:
                    Tutorial.HideTutorialHand();
                    this.BtnChoose.TouchTap -= GoToNextStep;
                    break;

                case Step.WaitForNarrativeCompletion:
                    Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnNarrativeCompleted -= GoToNextStep;

                    Tracking.TutorialInteraction(new Game.Tracking.DataClasses.TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.IapAfterPurchase_2
                    });

                    break;
            }
        }

        /// <summary>
        /// StartStep and EndStep handle every value except Finished.
        /// </summary>
        public enum Step
        {
            Start,
            ShowTapOnPhotoWall,
            WaitForPhotoWall,
            ShowTapOnCustomize,
            WaitForPoiCustomization,
            ShowTapOnBuy,
            WaitForNarrativeSpeechBubble,
            ShowTapOnDisplay,
            WaitForNarrativeCompletion,
            Finished
        }

        /// <summary>
        /// Listens for main-menu entry and for the photo wall being entered, and checks the save
        /// state each time either happens.
        /// </summary>
        public class Condition : TutorialCondition
        {
            protected override void RegisterEvents()
            {
                Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnEnterMainMenu += EnterMainMenu;
                Root.Instance.MenuStack.StackChanged += MenuStackChanged;
            }

            protected override void UnregisterEvents()
            {
                Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnEnterMainMenu -= EnterMainMenu;
                Root.Instance.MenuStack.StackChanged -= MenuStackChanged;
            }

            private void EnterMainMenu(Game.Scripts.Events.EnterMainMenuEventArgs args)
            {
                Check();
            }

            private void MenuStackChanged(object sender, Ixtarex.Engine.UI.Controls.MenuEventArgs args)
            {
                // Only a stack change that leaves the photo wall on top adds a handler; the local
                // handler removes itself on first call, so each such change causes one check after
                // entry.
                if (Root.Instance.MenuStack.Top is Screens.PhotoWall photoWall)
                {
                    photoWall.OnEntered += PhotoWallEnterHandler;

                    void PhotoWallEnterHandler(object photoWallEnterSender, System.EventArgs photoWallEnterArgs)
                    {
                        photoWall.OnEntered -= PhotoWallEnterHandler;

                        Check();
                    }
                }
            }

            private void Check()
            {
                Game.Narrative.NarrativeMode narrative = Root.GetGlobalComponent<Game.Narrative.NarrativeMode>();
                // Needs the Building2 narrative photo, no customization narrative photo, and no
                // pending redirection.
                if (narrative.HasPhoto("Loc1_Building2_Narrative")
                    && !narrative.HasPhoto("Loc1_Building1_Cust1_Narrative")
                    && Root.Instance.Redirection == null)
                {
                    Fulfilled();
                    // Stops listening once fulfilled, so Fulfilled is not reported again.
                    UnregisterEvents();
                }
            }
        }
    }
}
