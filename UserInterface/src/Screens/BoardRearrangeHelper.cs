/*
 * Shows an overlay while the board-rearrange booster is active: a top background strip, a
 * description text and a cancel button placed over the HUD's rearrange button. The constructor
 * subscribes to the global booster's deactivation event. ChildrenInit anchors the overlay to the
 * stage's top right, sizes the strip and hides the HUD's bottom UI. The overlay closes itself by
 * leaving the menu stack when cancel is tapped, when the booster deactivates, or when the level
 * starts ending. Removal from the stack restores the HUD's input, bottom UI and rearrange counter.
 */
using Game.Boosters;
using Game.LevelEnd;
using Game.Scripts.Events;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Game.Components;
using UserInterface.Components;
using Ixtarex.Aspects;

namespace UserInterface.Screens
{
    public class BoardRearrangeHelper : UIMenu, IFastAccess
    {
        public MovieClip bgTop;
        public UIButton btnCancel;
        public MovieClip panel;
        public Textfield textDesc;

        private BoardRearrangeBooster boardRearrangeBooster;

        public BoardRearrangeHelper()
        {
            boardRearrangeBooster = Root.GetGlobalComponent<BoardRearrangeBooster>();
            boardRearrangeBooster.OnRearrangeBoosterDeactivated += OnRearrangeBoosterDeactivated;
            IsKeepingBelowVisible = true;
            MouseEnabled = bgTop.MouseChildren = false;
        }

        protected override void ChildrenInit()
        {
            base.ChildrenInit();

            AnchorReference = AnchorReference.STAGE;
            Anchor(VerticalAnchor.TOP, 0);
            Anchor(HorizontalAnchor.RIGHT, 0);

            IngameHUD ingameHUD = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;
            // CalculateActualTop is multiplied by the viewport height, so it is used as a fraction
            // of it; for example, 0.1 on a 1920-high viewport gives a 192-unit strip.
            bgTop.Height = Root.GetGlobalComponent<ScissorManager>().CalculateActualTop() * Stage.LocalViewportSize.Y;
            bgTop.Width = Stage.LocalViewportSize.X;

            DisplayObject rearrageButton = ingameHUD.btnBoardRearrange;
            // The rearrange button's XY is converted from HUD space into this overlay's space, so
            // the cancel button sits exactly over the button it stands in for.
            Ixtarex.Engine.Vector2 localToOtherLocal = FlashTools.LocalToOtherLocal(ingameHUD, this, rearrageButton.Translation.Sizzle.XY);

            btnCancel.X = localToOtherLocal.X;
            btnCancel.Y = localToOtherLocal.Y;

            textDesc.VAlign = TextFormatVAlign.TOP;
            textDesc.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.BoardRearrangeHelperDesc");

            // Paired with ShowBottomUI in OnRemovedFromStack, so each opening of the overlay is
            // undone when it leaves the stack.
            ingameHUD.HideBottomUI();
        }

        protected override void AddFocusedListeners()
        {
            base.AddFocusedListeners();
            btnCancel.TouchTap += BtnCancel_TouchTap;
        }

        protected override void RemoveFocusedListeners()
        {
            base.RemoveFocusedListeners();
            btnCancel.TouchTap -= BtnCancel_TouchTap;
        }

        public override void OnAddedToStack(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnAddedToStack(actionArgs);
            Root.Instance.GameLogic.OnLevelEnding += OnLevelEnding;
        }


        public override void OnRemovedFromStack(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnRemovedFromStack(actionArgs);

            // The level-ending handler is only detached while GameLogic still exists.
            if (Root.Instance.GameLogic != null)
            {
                Root.Instance.GameLogic.OnLevelEnding -= OnLevelEnding;
            }

            IngameHUD ingameHUD = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;
            ingameHUD.MouseChildren = true;

            ingameHUD.ShowBottomUI();
            ingameHUD.RefreshBoardRearrangeCounter();
        }

        /// <summary>
        /// Visibility is switched on each of the four children instead of through the base
        /// implementation.
        /// </summary>
        public override void Show()
        {
            bgTop.Visible = true;
            btnCancel.Visible = true;
            panel.Visible = true;
            textDesc.Visible = true;
        }

        public override void Hide()
        {
            bgTop.Visible = false;
            btnCancel.Visible = false;
            panel.Visible = false;
            textDesc.Visible = false;
        }

        private void BtnCancel_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The booster is deactivated and the UI event is raised before Close, so both happen
            // while the overlay is still on the stack.
            boardRearrangeBooster.Deactivate();
            Root.GetGlobalComponent<EventManager>().UI_OnBoardRearrangeDeactivated?.Invoke();
            Close();
        }

        private void OnRearrangeBoosterDeactivated()
        {
            // Unsubscribes so that a later deactivation of the shared global booster no longer
            // reaches this overlay.
            boardRearrangeBooster.OnRearrangeBoosterDeactivated -= OnRearrangeBoosterDeactivated;
            Close();
        }

        private void Close()
        {
            // Close has three triggers, and detaching the tap handler first stops a further cancel
            // tap from reaching it.
            RemoveFocusedListeners();
            Root.Instance.MenuStack.Remove(this);
        }

        private void OnLevelEnding(LevelEndSequence obj) => Close();

        /// <summary>
        /// The back key is handled as a press of the cancel button.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnCancel;
    }
}
