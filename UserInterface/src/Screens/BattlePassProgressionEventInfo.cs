/*
 * Shows the battle pass progression info menu built from a BattlePassContent passed in. It lays
 * out the text lines, a progress bar with the score item icon and tier count, and the elements
 * that depend on the multiplier, and it loads the featured character into a render clip
 * asynchronously. OnAddedToStage creates the cancellation source and fade list, starts the load
 * and then does the layout. It runs the show animation, which re-enables input and attaches the
 * close handler when it finishes. Closing blocks input, plays the hide animation on the same
 * object groups and pops the menu. Removal cancels a pending load through the token.
 */
using Game.Characters.Animators;
using Game.Components;
using Game.DataTables;
using Game.SideProgress.BattlePass;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    /// <summary>
    /// Presents a progression, featured reward for a Battle Pass.
    ///
    /// This is a specific menu UI for the event type.
    /// Some of the UI is reused from the Collection Event info.
    /// </summary>
    public class BattlePassProgressionEventInfo : UIMenu
    {
        public TemplateBg bg;
        public Textfield textTitle;
        public MovieClip content;
        public UIButton btnClose;

        /// <summary>
        /// The show and hide animations share these groups, so both move the same objects.
        /// </summary>
        DisplayObject[] topObjects;
        DisplayObject[] bottomObjects;
        DisplayObject[] buttonObjects;

        /// <summary>
        /// LoadCharacter adds the loaded character here. Because this same list object is handed to
        /// both animation calls, the character becomes part of the list they were given.
        /// </summary>
        List<GameObject> fadeObjects;

        /// <summary>
        /// A new source is created on each add to the stage and cancelled on removal.
        /// </summary>
        CancellationTokenSource cts;

        readonly BattlePassContent eventContent;

        public BattlePassProgressionEventInfo(BattlePassContent eventContent)
        {
            this.eventContent = eventContent;
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);
            cts = new CancellationTokenSource();
            fadeObjects = new List<GameObject>();
            // Started first so loading overlaps the layout and animation setup. It depends on cts,
            // fadeObjects and eventContent being set.
            MoreAsync.FireAndForgetTask(LoadCharacter());

            Anchor(HorizontalAnchor.CENTER);
            Topbar.Instance.Hide(true);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            var progressBar = content.GetChildByName("progressBar") as CollectionEventProgressBar;
            var scoreIndicatorTag = eventContent.ScoreIndicatorTag;
            var scoreIndicatorTagText = Root.Instance.Localization.FormatString("Items." + scoreIndicatorTag);
            if (!string.IsNullOrEmpty(scoreIndicatorTag))
                FlashTools.LoadItem(progressBar.render, scoreIndicatorTag);

            var battlePassDataProvider = Root.GetGlobalComponent<BattlePassDataProvider>();
            progressBar.tier.Label = battlePassDataProvider.GetBattlePassTierCount().ToString();
            progressBar.textProgress.HtmlText = "";
            progressBar.SetInitValue(0.7f);

            // Minor detail hack to get the progress bar to start after the characters
            // instead of starting at character feet. This makes the Y:Scale match that of
            // the previous screen (screen II).
            progressBar.render.X += 100;
            // Stretch the bar down accordingly.
            progressBar.bg.X += 100;
            progressBar.fill.X += 100;
            // Shifting X and shrinking Width by the same 100 keeps each right edge in place. For
            // example, a bg at X = 20 with width 600 becomes X = 120 with width 500, so it still
            // ends at 620.
            progressBar.bg.Width -= 100;
            progressBar.fill.Width -= 100;
            // End hack.

            textTitle.HtmlText = Root.Instance.Localization.FormatString(eventContent.Title);
            InitTextLines(scoreIndicatorTagText);

            var textFirstTry = content.GetChildByName("textFirstTry") as Textfield;
            textFirstTry.HtmlText = Root.Instance.Localization.FormatString("UI.FirstTry");

            // Hide elements which depend on the score multiplier setting.
            var hasScoreMultiplier = eventContent.HasScoreMultiplier;
            // The final text is set by the multiplier flag: "UI.FirstTry" when the flag is on and
            // empty when it is off.
            textFirstTry.HtmlText = hasScoreMultiplier ? Root.Instance.Localization.FormatString("UI.FirstTry") : string.Empty;
            content.GetChildByName("iconDouble").Visible = hasScoreMultiplier;

            FlashTools.VerticalCenterDisplayObject(content, textTitle, btnClose);

            topObjects = new DisplayObject[] { textTitle };
            bottomObjects = new DisplayObject[] { content };
            buttonObjects = new DisplayObject[] { btnClose };

            FlashTools.StartShowAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () =>
            {
                // Removing before adding leaves exactly one subscription, even if this callback
                // runs more than once.
                btnClose.TouchTap -= BtnClose_TouchTap;
                btnClose.TouchTap += BtnClose_TouchTap;

                // This is paired with the DisableUiInput(true, Name) call in BtnClose_TouchTap,
                // and both calls use this menu's name.
                FlashTools.DisableUiInput(false, Name);
            });
        }

        /// <summary>
        /// Initializes text lines with the respective bullet points
        /// in the event.
        /// The total number of bullets points should be in line with the
        /// number of text nodes contained in this content. Visual placement is not dynamically generated.
        /// </summary>
        void InitTextLines(string scoreIndicatorTagText)
        {
            // The layout must contain Textfields textDesc_0 to textDesc_3, or the cast yields null
            // and the next line throws.
            for (int i = 0; i < 4; i++)
            {
                var textDesc = content.GetChildByName("textDesc_" + i) as Textfield;
                textDesc.AntiSpillType = AntiSpillType.ANTI_SPILL_SCALE;

                switch (i)
                {
                    case 3:

                        if (!eventContent.HasScoreMultiplier)
                        {
                            textDesc.Visible = false;
                            return;
                        }

                        textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.FirstTimeScoreMultiplier");
                        break;
                    case 2:

                        var characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
                        CharacterData characterData = null;

                        var characterName = string.Empty;
                        var revenueString = string.Empty;
                        // If the id is missing, TryGetValue leaves characterData null. The name
                        // and revenue then stay empty, and the line is still formatted with empty
                        // arguments.
                        characterDataTable.Characters.TryGetValue(eventContent.FeaturedCharacter.Id, out characterData);

                        if (characterData != null)
                        {
                            characterName = Root.Instance.Localization.FormatString(characterData.NameLocId);
                            revenueString = Root.Instance.Localization.FormatNumber(characterData.CompensationGoldValue);
                        }

                        textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.EventInfoBattlePassProgressDesc3", characterName, revenueString);
                        break;
                    case 1:
                        // For i = 1 the key is "UI.EventInfoBattlePassProgressDesc2". The title
                        // key is passed unformatted, unlike the localized title field.
                        textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.EventInfoBattlePassProgressDesc" + (i + 1), eventContent.Title);
                        break;
                    case 0:
                        // For i = 0 the key is "UI.EventInfoBattlePassProgressDesc1", with the
                        // localized score item name as its argument.
                        textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.EventInfoBattlePassProgressDesc" + (i + 1), scoreIndicatorTagText);
                        break;
                }
            }
        }

        void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The tap handler stays attached, so blocking input here is what stops repeated taps
            // during the hide animation.
            FlashTools.DisableUiInput(true, Name);

            FlashTools.StartHideAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () =>
            {
                Root.Instance.MenuStack.Pop();
            });
        }

        async Task LoadCharacter()
        {
            var characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
            // Unlike InitTextLines, this uses the indexer, so an id missing from the table throws
            // KeyNotFoundException inside the fire-and-forget task.
            var characterData = characterDataTable.Characters[eventContent.FeaturedCharacter.Id];
            var go = await FlashTools.LoadCharacterAsync(content.GetChildByName("render") as MovieClip, characterData, cancellationToken: cts.Token);
            // If the load produces no object, nothing is added to the fade list and no pose is
            // set.
            if (go != null)
            {
                fadeObjects.Add(go);
                go.GetComponent<CharacterAnimationController>().ForceAnimation("pose_neutral", 0f, true);
            }
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);
            // Cancelling lets a LoadCharacterAsync call that is still running observe the token
            // after the menu is gone.
            cts?.Cancel();
        }

        public override InteractiveObject BackKeyHandler => btnClose;
    }
}
