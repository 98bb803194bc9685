/*
 * Shows a conflict screen for a linked social account and turns the player's taps into a single
 * EAccountLinkerChoice. That choice is passed to accountConflict.Resolve, after which the screen
 * pops itself. In Switch mode, one "loggedin" frame shows local level, character and gold totals;
 * confirm resolves SwitchRemote and close resolves Cancel. In Conflict mode, a "select" frame puts
 * the cloud account on the left and the local account on the right. Picking a side resolves at
 * once when merging is not allowed. Otherwise the pick leads to a "confirm" frame where a hold
 * button resolves a merge toward the picked side. isLocalSelected carries the pick from
 * OnSelectVersion into ShowRemoveAccount and OnChoiceSelected.
 */
using System;
using System.Linq;
using Game.Characters;
using Game.DataTables;
using Game.Online;
using static Game.Online.AccountLinker;
using Ixtarex.Aspects;
using JetBrains.Annotations;
using Manhattan;
using UserInterface.MovieClips;
using UserInterface.Components;
using Game.Components;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;

namespace UserInterface.Screens
{
    [UsedImplicitly]
    public class AccountConflict : UIMenu
    {
        /// <summary>
        /// These display children are dereferenced in OnAddedToStage, so they must be set before
        /// the screen reaches the stage.
        /// </summary>
        public AccountConflictPanel panel;
        public TemplateBg bg;
        public Textfield textTitle;
        public Textfield textDesc;

        /// <summary>
        /// True when the player picked the local (right) panel; read by ShowRemoveAccount and
        /// OnChoiceSelected.
        /// </summary>
        bool isLocalSelected;
        readonly Game.Online.AccountConflict accountConflict;
        readonly SnsInfo snsInfo;

        public AccountConflict(Game.Online.AccountConflict accountConflict)
        {
            this.accountConflict = accountConflict;
            this.snsInfo = accountConflict.Info;
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Anchor(HorizontalAnchor.Center);
            // Places the panel 100 below the viewport's vertical middle, for example 640 for a
            // height of 1080.
            panel.Y = Root.Instance.LocalViewport.Height / 2 + 100;

            textTitle.AntiSpillType = textDesc.AntiSpillType = AntiSpillType.Height;

            // Argument formatting is switched off while the texts are filled, and the saved value
            // is put back after both branches.
            var mustFormat = Root.Instance.Localization.MustFormatArguments;
            Root.Instance.Localization.MustFormatArguments = false;

            if (snsInfo.conflictMode == ESNSConflictMode.Switch)
            {
                panel.GotoAndStop("loggedin");
                FlashTools.CreateNineSliceBg(panel.panel, NineSliceBgTemplates.Default);

                textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.AccountConflictSwitchTitle");
                textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.AccountConflictSwitchDesc");
                panel.textBottom.HtmlText = Root.Instance.Localization.FormatString("UI.AccountConflictSwitchBottom");

                // The level label gets an empty argument; the number itself goes into
                // textLevelAmount.
                panel.textLevel.HtmlText = Root.Instance.Localization.FormatString("UI.Level_X", string.Empty);
                panel.textCharacters.HtmlText = Root.Instance.Localization.FormatString("UI.AccountConflictCharacters");

                // Do info about own data
                var save = Root.GetGlobalComponent<PlayerSave>();
                panel.header.LabelID = "UI.AccountConflictLocal";
                panel.textLevelAmount.HtmlText = Root.Instance.Localization.FormatNumber(Root.GetGlobalComponent<PlayerSave>().LevelsCompleted);
                panel.textCharactersAmount.HtmlText = Root.Instance.Localization.FormatNumber(CharacterManager.UnlockedCharacters.Count);
                panel.textGoldAmount.HtmlText = Root.Instance.Localization.FormatNumber(Root.GetGlobalComponent<Economy>().GetBalance(CurrencyType.Gold));

                panel.btnConfirm.LabelID = "UI.Confirm";

                panel.btnConfirm.TouchTap += BtnConfirm_TouchTap;
                panel.btnClose.TouchTap += BtnClose_TouchTap;
            }
            else if (snsInfo.conflictMode == ESNSConflictMode.Conflict)
            {
                // Local totals gathered up front so the right panel matches the Switch-mode
                // figures.
                var localGoldAmount = Root.GetGlobalComponent<Economy>().GetBalance(CurrencyType.Gold);
                var localCharCount = CharacterManager.UnlockedCharacters.Count;
                var localLevelCount = Root.GetGlobalComponent<PlayerSave>().LevelsCompleted;

                panel.GotoAndStop("select");
                textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.AccountConflictTitle");
                textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.AccountConflictDesc");

                // Left panel is the cloud side. Its character count is reduced by one and clamped
                // at zero, so 3 shows as 2 and 0 stays 0.
                SetupPanel(panel.panelLeft, snsInfo.name, false, snsInfo.gold, Math.Max(0, snsInfo.characterCount - 1), snsInfo.levelsCompleted);
                // Right panel is the local side, with no name.
                SetupPanel(panel.panelRight, null, true, localGoldAmount, localCharCount, localLevelCount);
            }

            Root.Instance.Localization.MustFormatArguments = mustFormat;

            // Runs after the frame change, because anchoring applies to the buttons of the current
            // frame.
            AlignBottomButtons();
        }

        void BtnConfirm_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            accountConflict.Resolve(EAccountLinkerChoice.SwitchRemote);
            Root.Instance.MenuStack.Pop();
        }

        void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            accountConflict.Resolve(EAccountLinkerChoice.Cancel);
            Root.Instance.MenuStack.Pop();
        }

        /// <summary>
        /// The null-conditional calls skip buttons the current frame lacks; close sits at 42 and
        /// both confirm buttons at 228 from the bottom.
        /// </summary>
        void AlignBottomButtons()
        {
            panel.btnClose?.Anchor(VerticalAnchor.Bottom, 42);

            panel.btnConfirm?.Anchor(VerticalAnchor.Bottom, 228);
            panel.btnConfirmHold?.Anchor(VerticalAnchor.Bottom, 228);
        }

        void SetupPanel(AccountConflictAccount panel,
                        string name, bool isLocal,
                        long goldAmount, int characterCount, int level)
        {
            // Resets the sub-panel to its first frame before filling it.
            panel.GotoAndStop(0);

            panel.Children.OfType<Textfield>().ForEach(tf => tf.AntiSpillType = AntiSpillType.Height);

            // The key ends in "Local" or "Cloud" according to the side.
            panel.textType.HtmlText = Root.Instance.Localization.FormatString("UI.AccountConflict" + (isLocal ? "Local" : "Cloud"));
            panel.textLevel.HtmlText = Root.Instance.Localization.FormatString("UI.Level_X", string.Empty);

            panel.textLevelAmount.HtmlText = Root.Instance.Localization.FormatNumber(level);
            panel.textSCAmount.HtmlText = Root.Instance.Localization.FormatMoney(goldAmount);

            panel.textCharacters.HtmlText = Root.Instance.Localization.FormatString("UI.AccountConflictCharacters");
            panel.textCharactersAmount.HtmlText = characterCount.ToString();

            panel.btnSelect.LabelID = Root.Instance.Localization.FormatString("UI.AccountConflictUseThis");

            panel.iconTick.Visible = false;
            // The lambda captures isLocal, so each panel's button reports its own side.
            panel.btnSelect.TouchTap += (sender, args) =>  OnSelectVersion(isLocal);
        }

        /// <summary>
        /// Switches to the "confirm" frame for a merge once a side has been picked.
        /// </summary>
        void ShowRemoveAccount()
        {
            panel.GotoAndStop("confirm");
            AlignBottomButtons(); // Because it's a different frame with a different layout

            // Hides both select buttons so the pick can no longer change on this frame.
            panel.panelLeft.btnSelect.Visible = panel.panelRight.btnSelect.Visible = false;

            panel.textBottom.AntiSpillType = AntiSpillType.Height;

            textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.AccountConflictWarning");
            textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.AccountConflictRemoveDesc");
            panel.textBottom.HtmlText = Root.Instance.Localization.FormatString("UI.AccountConflictConfirmDesc");

            // The tick goes on the panel that was not picked, while the picked panel is tinted
            // black at alpha 92.
            var losingPanel = isLocalSelected ? panel.panelRight : panel.panelLeft;
            var selectedPanel = isLocalSelected ? panel.panelLeft : panel.panelRight;

            losingPanel.iconTick.Visible = true;

            Colorize.Tint(selectedPanel, Color32.Black.WithA(92));

            panel.btnConfirmHold.LabelID = "UI.Confirm";
            panel.btnConfirmHold.TouchTap += OnRemoveAccountConfirm;
            panel.btnClose.TouchTap += BtnClose_TouchTap;
        }

        void OnRemoveAccountConfirm(object sender, TouchEventArgs touchEvent)
        {
            var btn = sender as UIButton;
            // Unsubscribing first means a repeated tap cannot resolve the conflict twice.
            panel.btnConfirmHold.TouchTap -= OnRemoveAccountConfirm;

            // Passing false makes OnChoiceSelected resolve to a merge toward the picked side.
            OnChoiceSelected(false);
        }

        void OnSelectVersion(bool isLocalSelected)
        {
            this.isLocalSelected = isLocalSelected;

            if (!snsInfo.canMerge)
            {
                // No need for confirmation, keep other selected directly
                var choice = isLocalSelected ? EAccountLinkerChoice.Cancel : EAccountLinkerChoice.SwitchRemote;
                // For example, picking local gives Cancel and picking cloud gives SwitchRemote,
                // with no merge offered.
                accountConflict.Resolve(choice);
                Root.Instance.MenuStack.Pop();
            }
            else
            {
                ShowRemoveAccount();
            }
        }

        /// <summary>
        /// Mapping: local with keepOther gives Cancel, otherwise MergeLocal; cloud with keepOther
        /// gives SwitchRemote, otherwise MergeRemote.
        /// </summary>
        void OnChoiceSelected(bool keepOther)
        {
            EAccountLinkerChoice choice;
            if (isLocalSelected)
            {
                choice = keepOther ? EAccountLinkerChoice.Cancel : EAccountLinkerChoice.MergeLocal;
            }
            else
            {
                choice = keepOther ? EAccountLinkerChoice.SwitchRemote : EAccountLinkerChoice.MergeRemote;
            }

            accountConflict.Resolve(choice);
            Root.Instance.MenuStack.Pop();
        }
    }
}
