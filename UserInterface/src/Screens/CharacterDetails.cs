/*
 * A full-screen menu that shows one character's details: a 3D render, the name, a logo, a
 * description panel and buttons that depend on whether the character is unlocked or locked behind
 * level progress, an event, a battle pass, an offer or a photo. The constructor builds the list of
 * characters to page through and the starting index. OnAddedToStage then lays out the controls,
 * wires the buttons and fills the content through SetCharacter or SetComingSoon. Arrow taps and
 * horizontal swipes step through the list with wraparound. When the arrows are hidden, the menu
 * flies its token in from the main menu's characterUnlockProgress widget on entry and back to it
 * on close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Game.Album;
using Game.Characters;
using Game.Characters.Animators;
using Game.Components;
using Game.DataTables;
using Game.Inventories;
using Game.Levels;
using Game.Rewards;
using Game.SideProgress;
using Game.SideProgress.BattlePass;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using UserInterface.Components;
using UserInterface.MainMenuCommands;
using UserInterface.MovieClips;
using UserInterface.Redirections;
using static UserInterface.Screens.PhotoWall;
using Tween = Ixtarex.Engine.UI.Animation.Tween;

namespace UserInterface.Screens
{
    /// <summary>
    /// The visibility of btnLeft doubles as the mode flag. When it is hidden, the screen was opened
    /// in unlock-progress mode and uses the token entry and exit animations. Otherwise it pages
    /// through the list and listens for swipes.
    /// </summary>
    [FastAccess]
    public class CharacterDetails : UIMenu
    {
        // MAIN CONTROLS
        public MovieClip bgSky;
        public TemplateBg bg;
        public TemplateBg unlockedBg;
        public TemplateBg starryBg;
        public Textfield textCharacterName;
        public IPLogo logo;
        public MovieClip render;
        public CharacterUnlockToken token;
        public CharacterDetailsPanel panel;
        public UIButton btnLeft;
        public UIButton btnRight;
        public UIButton btnPlay;
        public UIButton btnShow;
        public UIButtonBuy btnBuy;
        public UIButton btnClose;

        /// <summary>
        /// An index into currentCharacters. A value of -1 means the coming-soon view, and it is
        /// also the result when the character is not in the list or no list exists.
        /// </summary>
        private int CurrentCharacterIndex;
        private GameObject unlockedBgStarsObject;
        /// <summary>
        /// Holds the position of the previous touch while a drag is in progress and is null before
        /// the first touch begins.
        /// </summary>
        private Vector2? SwipeStartPosition = null;
        /// <summary>
        /// Recomputed on every read, so the play button reflects the current level state each time
        /// a character is shown; it yields false when no LevelManager is registered.
        /// </summary>
        private bool canShowPlayButton => Root.GetGlobalComponent<LevelManager>()?.HasPlayableLevel() ?? false;

        /// <summary>
        /// SetCharacter replaces this with a new source for each character, and its token goes to
        /// the async model load. Cancelling the previous source lets a load for a character the
        /// user has already paged past be abandoned; Close cancels it as well.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Recomputed for the current character in SetCharacter. It may be null, and the photo
        /// branch shows btnShow only when it is not.
        /// </summary>
        private PhotoWallRedirection photoWallRedirection;
        private string albumIslandLocation;
        /// <summary>
        /// Stays null when the constructor receives an empty id, since no list is built in that
        /// case.
        /// </summary>
        private List<CharacterData> currentCharacters;

        public CharacterDetails(string characterId, bool ShowCharacterUnlockProgress = false)
        {
            // Only an exact empty string selects the coming-soon view, and no character list is
            // built then.
            if (characterId == string.Empty)
            {
                CurrentCharacterIndex = -1;
            }
            else
            {
                CharacterDataTable charactersDT = Root.GetGlobalComponent<CharacterDataTable>();
                CharacterData currentCharacter =
                    charactersDT.EnabledCharacters.Where(id => id.Id == characterId).FirstOrDefault();
                
                albumIslandLocation = currentCharacter.Island;

                if (ShowCharacterUnlockProgress)
                {
                    // In unlock-progress mode the list covers every enabled character, so the
                    // index matches the character's position in that table.
                    currentCharacters = charactersDT.EnabledCharacters.ToList();
                }
                else
                {
                    // Otherwise paging is limited to the album page that holds this character, so
                    // the arrows cycle only through that page's characters.
                    AlbumPageDataHolder albumPageDataHolder = Root.GetGlobalComponent<AlbumPageDataHolder>();
                    int currentCharacterCollection = albumPageDataHolder.GetCollectionPageForCharacter(characterId);

                    currentCharacters = albumPageDataHolder.AlbumPages[currentCharacterCollection]
                        .CharactersOnPage.ToList();
                }

                // IndexOf returns -1 when the character is not on the chosen list, which later
                // sends OnAddedToStage to the coming-soon view.
                CurrentCharacterIndex = currentCharacters.IndexOf(currentCharacter);
            }

            // Hiding the arrows here is what later selects the token animations and disables swipe
            // paging.
            if (ShowCharacterUnlockProgress)
            {
                btnLeft.Visible = btnRight.Visible = false;
            }
        }

        public override InteractiveObject BackKeyHandler => btnClose;

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            // The topbar is hidden for this full-screen menu.
            Topbar.Instance.Hide(true);
            FlashTools.CenterPivot(textCharacterName);
            textCharacterName.AntiSpillType = AntiSpillType.SCALE_X_AND_TR_TO_FIT;

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            unlockedBg.BgTemplateName = "Templates/BGRadial/BgAquisition.tx";

            unlockedBgStarsObject = FlashTools.LoadTemplate(starryBg, "Templates/Meshes/FX/fx_character_acquisition_back.tx",
                1.5f, false);

            unlockedBgStarsObject.GetComponent<EmbeddedAnimatorComponent>().Time = 1;

            // The horizontal anchors have to be applied before the vertical layout below, because
            // the chain of positions starts from btnLeft.Y.
            base.Anchor(HorizontalAnchor.CENTER, 0);
            bgSky.Width = Root.Instance.LocalViewport.Width;
            bgSky.Height = Root.Instance.LocalViewport.Height;
            btnLeft.Anchor(HorizontalAnchor.LEFT, 16);
            btnRight.Anchor(HorizontalAnchor.RIGHT, 16);

            btnLeft.Anchor(VerticalAnchor.CENTER);
            btnRight.Anchor(VerticalAnchor.CENTER);
            btnPlay.Anchor(VerticalAnchor.BOTTOM, 228);
            btnShow.Anchor(VerticalAnchor.BOTTOM, 228);
            btnBuy.Anchor(VerticalAnchor.BOTTOM, 228);

            // Positions are chained from the vertically centred arrow. For example, with btnLeft.Y
            // = 500 the render sits at 597, the token at 376, the name at 664 and the panel at
            // 939.
            render.Y = btnLeft.Y + 97;
            token.Y = render.Y - 221;
            textCharacterName.Y = render.Y + 67;
            panel.Y = textCharacterName.Y + 275;

            btnPlay.LabelID = "UI.Play";
            btnShow.LabelID = "UI.Show";

            btnClose.TouchTap += BtnClose_TouchTap;
            btnLeft.TouchTap += BtnLeft_TouchTap;
            btnRight.TouchTap += BtnRight_TouchTap;
            btnShow.TouchTap += BtnShow_TouchTap;
            btnPlay.TouchTap += BtnPlay_TouchTap;

            CharacterDataTable charactersDt = Root.GetGlobalComponent<CharacterDataTable>();

            // The buy button is hidden regardless of the character shown.
            btnBuy.Visible = false;

            // The IP logo is shown only when the UI language is English.
            if (Root.Instance.Localization.Language.LanguageCode != "en")
            {
                logo.Visible = false;
            }

            SetRedirections();

            // An index of -1 shows the coming-soon content; any other index shows the character at
            // that position.
            if (CurrentCharacterIndex == -1)
            {
                SetComingSoon();
            }
            else
            {
                SetCharacter(currentCharacters.ElementAt(CurrentCharacterIndex));
            }

            // In unlock-progress mode the entry animation plays. Otherwise only the touch-begin
            // handler is registered, and it attaches the move and end handlers for each gesture.
            if (!btnLeft.Visible)
            {
                StartTokenAnimation();
            }
            else
            {
                TouchBegin += SwipeBegin;
            }
        }

        private void SetRedirections()
        {
            // Redirections this menu does not handle are set to the popping behaviour.
            RedirectionHandler.SetUnhandled(UnhandledRedirection.Popping);
        }

        private void StartTokenAnimation()
        {
            // Input stays disabled until the whole entry tween completes.
            FlashTools.DisableUiInput();

            // Every child is hidden first, then the tweens below bring each one back to full
            // alpha. Render, panel and token are shown at once so the flying token and character
            // are visible from the start.
            foreach (DisplayObject child in Children)
            {
                child.Alpha = 0;
            }

            render.Alpha = panel.Alpha = token.Alpha = 1;

            MainMenu mainMenu = Root.Instance.MenuStack.GetMenuByType(typeof(MainMenu)) as MainMenu;
            // Converts the main menu widget's position into this menu's coordinates, so the token
            // can start exactly where the widget appears on screen.
            Vector2 mainMenuLocalCoordinates = FlashTools.LocalToOtherLocal(mainMenu, this,
                new Vector2(mainMenu.characterUnlockProgress.X, mainMenu.characterUnlockProgress.Y));

            var parallelTween = new TweenSequence();

            parallelTween.Add(new Tween(bg, 200, new TweenProperties(Easing.Cubic.EaseOut) {To = new {Alpha = 1f}}));

            // The To values capture the layout position set in OnAddedToStage, so the token moves
            // from the widget back into place.
            parallelTween.Add(new Tween(token, 400, new TweenProperties(Easing.Quintic.EaseOut)
                {FromValues = new {Y = mainMenuLocalCoordinates.Y}, To = new {token.Y}}));

            // Calling the camera adjustment on every update and at completion keeps the 3D
            // character framed while the token and render change scale.
            parallelTween.Add(new Tween(token, 400, new TweenProperties(Easing.Cubic.EaseOut)
            {
                FromValues = new {X = mainMenuLocalCoordinates.X, ScaleX = 1f, ScaleY = 1f},
                To = new {token.X, token.ScaleX, token.ScaleY},
                OnUpdate = (_) => { CharacterDetails_EnterFrameOnTokenHideAnimation(); },
                OnComplete = (_) => { CharacterDetails_EnterFrameOnTokenHideAnimation(); }
            }));

            parallelTween.Add(new Tween(panel, 400, new TweenProperties(Easing.Cubic.EaseOut)
                {FromValues = new {ScaleX = 0.4f, ScaleY = 0.4f, Alpha = 0f}, To = new {panel.ScaleX, panel.ScaleY, Alpha = 1f}}));

            parallelTween.Add(new Tween(textCharacterName, 400, new TweenProperties(Easing.Cubic.EaseOut)
            {
                FromValues = new {ScaleX = 0.4f, ScaleY = 0.4f, Alpha = 0f}, To = new {textCharacterName.ScaleX, textCharacterName.ScaleY, Alpha = 1f},
                Delay = 200
            }));

            parallelTween.Add(new Tween(logo, 400, new TweenProperties(Easing.Cubic.EaseOut)
            {
                FromValues = new {ScaleX = 0.4f, ScaleY = 0.4f, Alpha = 0f},
                To = new {logo.ScaleX, logo.ScaleY, Alpha = 1f},
                Delay = 400
            }));

            // The play and close buttons fade in quickly and bounce from 40% to full scale, with
            // later delays than the panel, name and logo.
            parallelTween.Add(new Tween(btnPlay, 100,
                new TweenProperties(Easing.Cubic.EaseOut) {To = new {Alpha = 1f}, Delay = 450}));

            parallelTween.Add(new Tween(btnPlay, 300, new TweenProperties(Easing.Bounce.EaseOut)
                {FromValues = new {ScaleX = 0.4f, ScaleY = 0.4f}, To = new {ScaleX = 1f, ScaleY = 1f}, Delay = 450}));

            parallelTween.Add(new Tween(btnClose, 100,
                new TweenProperties(Easing.Cubic.EaseOut) {To = new {Alpha = 1f}, Delay = 650}));

            parallelTween.Add(new Tween(btnClose, 300, new TweenProperties(Easing.Bounce.EaseOut)
                {FromValues = new {ScaleX = 0.4f, ScaleY = 0.4f}, To = new {ScaleX = 1f, ScaleY = 1f}, Delay = 650}));

            TweenSequence sequence = parallelTween;
            // Input is enabled again only after every tween in the sequence has finished.
            sequence.OnComplete = (_) => { FlashTools.DisableUiInput(false); };

            sequence.Play();
        }


        private void SwipeBegin(object sender, TouchEventArgs touchEvent)
        {
            // Move and end are listened to on the stage, so a drag keeps being tracked after the
            // finger leaves this menu's controls.
            Stage.TouchMove += SwipeMove;
            Stage.TouchEnd += SwipeEnd;
            SwipeStartPosition = touchEvent.GlobalPos;
        }

        private void SwipeEnd(object sender, TouchEventArgs touchEvent)
        {
            // Detaching both handlers ends the gesture, so another step needs a fresh touch.
            Stage.TouchMove -= SwipeMove;
            Stage.TouchEnd -= SwipeEnd;
            SwipeStartPosition = null;
        }

        private void SwipeMove(object sender, TouchEventArgs touchEvent)
        {
            // The delta is measured from the previous move event rather than the gesture start,
            // because the start is reset at the end of each call. Only a jump of more than 20
            // units between two events triggers a step.
            Vector2 delta = touchEvent.GlobalPos - SwipeStartPosition.Value;
            // A leftward drag goes to the next character and a rightward drag to the previous one.
            // For example, moving from x = 100 to x = 75 gives a delta of -25, which acts like the
            // right button. Each gesture advances at most one character because SwipeEnd detaches
            // the handlers.
            if (delta.X < -20)
            {
                BtnRight_TouchTap(sender, touchEvent);
                SwipeEnd(sender, touchEvent);
            }
            else if (delta.X > 20)
            {
                BtnLeft_TouchTap(sender, touchEvent);
                SwipeEnd(sender, touchEvent);
            }

            SwipeStartPosition = touchEvent.GlobalPos;
        }

        private void BtnRight_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The index is allowed to run past either end here; FindAndSetCharacter wraps it back
            // into range.
            CurrentCharacterIndex++;
            FindAndSetCharacter();
        }

        private void BtnLeft_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            CurrentCharacterIndex--;
            FindAndSetCharacter();
        }

        /// <summary>
        /// Wraps the index around the list and shows that character. For example, with 5 characters
        /// an index of 5 becomes 0 and an index of -1 becomes 4. With no list, the index resets to
        /// -1 and the display is left unchanged.
        /// </summary>
        private void FindAndSetCharacter()
        {
            CharacterDataTable
                charactersDt =
                    Root.GetGlobalComponent<CharacterDataTable>();

            if (currentCharacters == null)
            {
                CurrentCharacterIndex = -1;
                return;
            }

            int charactersCount = currentCharacters.Count();
            if (CurrentCharacterIndex >= charactersCount)
            {
                CurrentCharacterIndex = 0;
            }
            else if (CurrentCharacterIndex < 0)
            {
                CurrentCharacterIndex = charactersCount - 1;
            }

            SetCharacter(currentCharacters.ElementAt(CurrentCharacterIndex));
        }

        /// <summary>
        /// The branches are checked in priority order: a character in a current offer, then a
        /// battle pass character, then an event reward, and otherwise the photo wall.
        /// </summary>
        private void BtnShow_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            CharacterManager charManager = Root.GetGlobalComponent<CharacterManager>();

            CharacterData character = currentCharacters.ElementAt(CurrentCharacterIndex);

            if (charManager.CharactersInOffers.Contains(character))
            {
                IAPManager iapManager = GameApplication.Instance.GetSystem<IAPManager>();
                if (iapManager != null)
                {
                    // Only hub promo store items with no missing DLC are kept. The index of the
                    // first one whose bundle rewards parse to this character is passed so the
                    // offers screen can open on it.
                    List<IapStoreItem> specialOffers = iapManager.GetIapItems()
                        .Where(i => i.IsHubPromo).Where(i => !Game.DlcManager.Instance.GetMissingDlcForIapItem(i).Any())
                        .ToList();
                    int index = specialOffers.FindIndex((i) => i.BundleItems
                        .FirstOrDefault(b => Root.GetGlobalComponent<RewardFacade>().Parse(b.Item) is CharacterData c &&
                                             c == character) != null);
                    Offers offersScreen = new Offers(specialOffers, index);
                    MoreAsync.FireAndForgetTask(FlashTools.PushScreenWithBlurAsync(offersScreen));

                    // When this menu regains focus after the pushed offers screen, OnFocusIn
                    // closes it.
                    FocusIn += OnFocusIn;
                }
            }
            else if (character.CharacterType == CharacterType.BattlePass)
            {
                BattlePassDataProvider battlePassDataProvider = Root.GetGlobalComponent<BattlePassDataProvider>();
                // The purchase screen appears only while the pass is unlocked but not yet bought;
                // in every other case the user is sent to the event.
                if (battlePassDataProvider.IsUnlocked && !battlePassDataProvider.IsBattlePassPurchased)
                {
                    BuyBattlePass.ShowScreen();
                    FocusIn += OnFocusIn;
                }
                else
                {
                    RedirectToEvent();
                }
            }
            else if (character.CharacterType == CharacterType.TLEReward)
            {
                RedirectToEvent();
            }
            else
            {
                Redirect(photoWallRedirection);
            }
        }

        /// <summary>
        /// If an EventMain menu is already on the stack, everything above it is popped, this menu
        /// included, instead of opening a second one.
        /// </summary>
        private void RedirectToEvent()
        {
            var eventMain = Root.Instance.MenuStack.GetMenuByType<EventMain>();
            if (eventMain != null)
            {
                Root.Instance.MenuStack.PopAllAbove(eventMain);
            }
            else
            {
                Redirect(new EventMain.TLERedirection {ToActiveEvent = true});
            }
        }

        private void OnFocusIn(object sender, EventArgs e)
        {
            // Detaching the handler first makes this a one-shot close on the next focus.
            FocusIn -= OnFocusIn;
            Close();
        }

        private void BtnPlay_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Redirect(new LevelIntro.Redirection());
        }

        private void LoadPhotoWallRedirectionForCharacter()
        {
            CharacterDataTable allCharacters = Root.GetGlobalComponent<CharacterDataTable>();
            CharacterData currentCharacter = currentCharacters.ElementAt(CurrentCharacterIndex);

            // The redirection is derived from the character at the current index, so the index
            // must already be updated before this is called.
            photoWallRedirection = PhotoWallRedirection.TryCreateRedirectionByCharacterReward(currentCharacter);
        }

        private void SetComingSoon()
        {
            // The coming-soon model loads in the background without waiting, and no cancellation
            // token is passed to it.
            MoreAsync.FireAndForgetTask(FlashTools.LoadTemplateAsync(render, "Templates/UIParticles/Coming_soon_character.tx", 30, false,
                150, 0));
            panel.GotoAndStop("locked");
            token.bg.Visible = false;
            // Only the play button can stay visible in this view, and only when a playable level
            // exists.
            btnPlay.Visible = canShowPlayButton;

            panel.textDesc.AntiSpillType = AntiSpillType.SCALE_X_AND_TR_TO_FIT;
            panel.textDesc.VAlign = TextFormatVAlign.MIDDLE;
            panel.textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.CharacterDetailsComingSoon");
            textCharacterName.Visible = false;
            logo.Visible = false;
        }

        private void SetCharacter(CharacterData characterData)
        {
            // Cancelling the previous source before creating a new one lets a model load still
            // running for the previously shown character be dropped when the user pages quickly.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = new CancellationTokenSource();

            // This must run before the branches below, because the photo branch checks
            // photoWallRedirection to decide whether to show btnShow.
            LoadPhotoWallRedirectionForCharacter();

            Inventory inventory = Root.GetGlobalComponent<Inventory>();
            bool characterUnlocked = characterData.IsUnlockedIn(inventory);
            bool shouldShowBg = false;

            textCharacterName.HtmlText = Root.Instance.Localization.FormatString(characterData.NameLocId + "_Uppercase");
            logo.ShowLogo(characterData.IPId);

            // Play, show and token start hidden on every call, so each branch turns on only what
            // it needs and nothing carries over from the previous character.
            btnPlay.Visible = btnShow.Visible = token.Visible = false;
            // The starry and acquisition backgrounds are shown only for unlocked characters.
            starryBg.Visible = unlockedBg.Visible = characterUnlocked;

            if (characterUnlocked)
            {
                panel.GotoAndStop("unlocked");
                panel.iconSkill.GotoAndStop(characterData.UI_SkillType);
                panel.textDesc.AntiSpillType = AntiSpillType.SCALE_X_AND_TR_TO_FIT;
                panel.textDesc.HtmlText =
                    Root.Instance.Localization.FormatString("Skills." + characterData.SkillId + "_desc");
            }
            else
            {
                int levelsCompleted = Root.GetGlobalComponent<PlayerSave>().LevelsCompleted;
                // The next character to be unlocked by level is computed from the completed level
                // count. Only that character gets the progress view below.
                CharacterData nextLockedCharacter = HandleNewCharacters.GetNextLockedCharacter(levelsCompleted);

                // A non-empty TLE value takes precedence over the level-based cases.
                if (!String.IsNullOrEmpty(characterData.TLE))
                {
                    BattlePassDataProvider battlePassProvider = Root.GetGlobalComponent<BattlePassDataProvider>();
                    btnShow.LabelID = "UI.Check";
                    panel.GotoAndStop("locked");
                    panel.textDesc.AntiSpillType = AntiSpillType.SCALE_X_AND_TR_TO_FIT;

                    CharacterManager charManager = Root.GetGlobalComponent<CharacterManager>();
                    // A character that is currently on offer shows the special-offers text and a
                    // visible Check button, whatever the event state.
                    if (charManager.CharactersInOffers.Contains(characterData))
                    {
                        btnShow.Visible = true;
                        panel.textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.CharacterAlbumSpecialOffers");
                    }
                    else
                    {
                        // Otherwise the Check button appears only while the event is active.
                        btnShow.Visible = battlePassProvider.IsEventActive;

                        if (characterData.CharacterType == CharacterType.BattlePass)
                        {
                            string sNewCharName = Root.Instance.Localization.FormatString(characterData.NameLocId);
                            panel.textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.CharacterDetailsUnlockWithPass", sNewCharName);
                        }
                        else
                        {
                            string sTLE = Root.Instance.Localization.FormatString("UI.EventTitle_TLE_" + characterData.TLE);
                            panel.textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.CharacterDetailsUnlockAtEvent", sTLE);
                        }
                    }

                    shouldShowBg = true;
                }
                else if (characterData.Id == nextLockedCharacter?.Id)
                {
                    // The baseline is the enabled, unlocked character with the highest unlock
                    // level at or below the completed count. Without one, the baseline is 0.
                    CharacterData lastUnlockedCharacter =
                        Root.GetGlobalComponent<CharacterDataTable>().EnabledCharacters
                            .Where(ch => ch.UnlockLevel <= levelsCompleted &&
                                         ch.IsUnlockedIn(Root.Instance.Inventory))
                            .MaxByOrDefault(ch => ch.UnlockLevel);

                    int minCharacterUnlockLevel = lastUnlockedCharacter?.UnlockLevel ?? 0;
                    int maxCharacterUnlockLevel = nextLockedCharacter?.UnlockLevel ?? 0;

                    panel.GotoAndStop("progress");
                    token.Visible = true;
                    btnPlay.Visible = canShowPlayButton;
                    token.chain.Visible = false;
                    shouldShowBg = true;

                    // Progress is measured between the two unlock levels. For example, with a min
                    // of 10, a max of 20 and 14 levels completed, the bar gets 0.4, the fraction
                    // reads 4/10 and the description shows 6 levels remaining.
                    panel.progressBar.SetInitValue(GameMathExtension.InvLerpClamped(minCharacterUnlockLevel,
                        maxCharacterUnlockLevel,
                        levelsCompleted));
                    panel.textProgress.HtmlText = Root.Instance.Localization.FormatString("UI.Fraction",
                        levelsCompleted - minCharacterUnlockLevel, maxCharacterUnlockLevel - minCharacterUnlockLevel);
                    panel.textDesc.AntiSpillType = AntiSpillType.SCALE_X_AND_TR_TO_FIT;
                    panel.textDesc.HtmlText =
                        Root.Instance.Localization.FormatString("UI.CharacterDetailsUnlockProgress",
                            nextLockedCharacter.UnlockLevel - levelsCompleted);
                }
                else if (characterData.UnlockLevel > 0)
                {
                    panel.GotoAndStop("locked");
                    btnPlay.Visible = canShowPlayButton;
                    panel.textDesc.AntiSpillType = AntiSpillType.SCALE_X_AND_TR_TO_FIT;
                    panel.textDesc.HtmlText =
                        Root.Instance.Localization.FormatString("UI.CharacterDetailsUnlockAtLevel",
                            characterData.UnlockLevel);
                    shouldShowBg = true;
                }
                else
                {
                    // The remaining locked characters use the photo panel. They can be shown only
                    // when a photo wall redirection exists for them.
                    panel.GotoAndStop("photo");
                    if (photoWallRedirection != null)
                    {
                        btnShow.Visible = true;
                    }

                    shouldShowBg = true;
                    panel.textDesc.AntiSpillType = AntiSpillType.SCALE_X_AND_TR_TO_FIT;
                    panel.textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.CharacterDetailsPhotoLocked");
                }
            }

            // Once loaded, a real model with an animation controller waves if it is unlocked and
            // is held in a neutral pose otherwise; placeholders are left untouched.
            FlashTools.LoadCharacterAsyncAndContinueWith(render, characterData, shouldShowBg, null, (characterObj, isPlaceholder) =>
            {
                if (!isPlaceholder && characterObj.GetComponent<CharacterAnimationController>() != null)
                {
                    if (characterUnlocked)
                    {
                        characterObj.GetComponent<CharacterAnimationController>().ForceAnimation("waving", 0);
                    }
                    else
                    {
                        characterObj.GetComponent<CharacterAnimationController>().DisableAnimatorWithClip("pose_neutral", 10);
                    }
                }
            }, cancellationTokenSource.Token);

            // Vertical centring is applied after every branch so it holds for each panel frame.
            panel.textDesc.VAlign = TextFormatVAlign.MIDDLE;
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }

        private void Close()
        {
            // Input is disabled before any animation starts, and the pending model load is
            // cancelled so it does not finish on a closing menu.
            FlashTools.DisableUiInput();
            cancellationTokenSource?.Cancel();
            // The close path mirrors the open path: unlock-progress mode animates back to the main
            // menu widget, while paging mode removes the menu at once.
            if (!btnLeft.Visible)
            {
                StartTokenHideAnimation();
            }
            else
            {
                StartHideAnimation();
            }
        }

        private void StartTokenHideAnimation()
        {
            FlashTools.DisableUiInput();
            MainMenu mainMenu = Root.Instance.MenuStack.GetMenuByType(typeof(MainMenu)) as MainMenu;
            // The main menu's unlock-progress animation flag is cleared before this menu is
            // removed and the main menu regains focus.
            mainMenu.ShouldAnimatecharacterUnlockProgressOnFocus = false;
            CharacterUnlockProgress buttonCharacterProgress = mainMenu.characterUnlockProgress;
            // Gets the widget's origin in this menu's coordinates, so the token and render can
            // shrink onto the widget's own position and size.
            Vector2 characterToButtonCoordinates =
                FlashTools.LocalToOtherLocal(buttonCharacterProgress, this, Vector2.Zero);
            var parallelTween = new TweenSequence();

            parallelTween.Add(new Tween(token, 400, new TweenProperties(Easing.Quintic.EaseOut)
                {FromValues = new {Y = token.Y}, To = new {Y = characterToButtonCoordinates.Y}}));

            parallelTween.Add(new Tween(token, 400, new TweenProperties(Easing.Cubic.EaseOut)
                {
                    FromValues = new {X = token.X, Width = token.Width, Height = token.Height},
                    To = new
                    {
                        X = characterToButtonCoordinates.X, Width = buttonCharacterProgress.Width,
                        Height = buttonCharacterProgress.Height,
                    }
                }));

            // The render's target is offset by the widget's own render Y, so the character lands
            // on the small portrait inside the widget.
            parallelTween.Add(new Tween(render, 400, new TweenProperties(Easing.Quintic.EaseOut)
                {FromValues = new {Y = render.Y}, To = new {Y = characterToButtonCoordinates.Y + buttonCharacterProgress.render.Y}}));

            parallelTween.Add(new Tween(render, 400, new TweenProperties(Easing.Cubic.EaseOut)
            {
                FromValues = new {X = render.X, Width = render.Width, Height = render.Height},
                To = new
                {
                    X = characterToButtonCoordinates.X, Width = buttonCharacterProgress.render.Width,
                    Height = buttonCharacterProgress.render.Height,
                }
            }));

            parallelTween.Add(new Tween(panel, 300,
                new TweenProperties(Easing.Cubic.EaseOut)
                    {FromValues = new {ScaleX = panel.ScaleX, ScaleY = panel.ScaleY, Alpha = 1f}, To = new {ScaleX = 0.4f, ScaleY = 0.4f, Alpha = 0f}}));

            parallelTween.Add(new Tween(textCharacterName, 300,
                new TweenProperties(Easing.Cubic.EaseOut)
                {
                    FromValues = new {ScaleX = textCharacterName.ScaleX, ScaleY = textCharacterName.ScaleY, Alpha = 1f},
                    To = new {ScaleX = 0.4f, ScaleY = 0.4f, Alpha = 0f},
                }));

            parallelTween.Add(new Tween(logo, 300,
                new TweenProperties(Easing.Cubic.EaseOut)
                {
                    FromValues = new {ScaleX = logo.ScaleX, ScaleY = logo.ScaleY, Alpha = 1f},
                    To = new {ScaleX = 0.4f, ScaleY = 0.4f, Alpha = 0f},
                }));

            parallelTween.Add(new Tween(btnClose, 100, new TweenProperties(Easing.Cubic.EaseOut) {To = new {Alpha = 0f}, Delay = 250}));

            parallelTween.Add(new Tween(btnClose, 300,
                new TweenProperties(Easing.Bounce.EaseOut)
                    {FromValues = new {ScaleX = 1f, ScaleY = 1f}, To = new {ScaleX = 0.4f, ScaleY = 0.4f}, Delay = 50}));

            parallelTween.Add(new Tween(bg, 200, new TweenProperties(Easing.Cubic.EaseOut) {To = new {Alpha = 0f}, Delay = 200}));

            TweenSequence sequence = parallelTween;
            // On completion the frame handler is detached, input is re-enabled and the menu
            // removes itself from the stack, in that order.
            sequence.OnComplete = (_) =>
            {
                EnterFrame -= CharacterDetails_EnterFrameOnTokenHideAnimation;
                FlashTools.DisableUiInput(false);
                Root.Instance.MenuStack.Remove(this);
            };
            // Running the camera adjustment every frame keeps the 3D character framed while the
            // render's size tweens down.
            EnterFrame += CharacterDetails_EnterFrameOnTokenHideAnimation;

            sequence.Play();
        }

        /// <summary>
        /// The default parameters let this run both from tween callbacks and as an EnterFrame
        /// handler. It switches the first 3D display under render to orthographic and scales its
        /// camera height with the render, for example 75 at a ScaleY of 0.5.
        /// </summary>
        void CharacterDetails_EnterFrameOnTokenHideAnimation(object sender = null, EventArgs e = null)
        {
            BdaeDisplay character = render.Children.OfType<BdaeDisplay>().FirstOrDefault();
            if (character != null)
            {
                character.Ortho = true;
                character.CameraPosY = 150 * render.ScaleY;
            }
        }

        private void StartHideAnimation()
        {
            // Paging mode has no exit animation, so input is restored and the menu is removed
            // immediately.
            FlashTools.DisableUiInput(false);
            Root.Instance.MenuStack.Remove(this);
        }
    }
}
