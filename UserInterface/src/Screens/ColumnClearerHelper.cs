/*
 * Shows a touch-blocking overlay while the column clearer booster is being used. It has a
 * description panel and a cancel button placed over the HUD's own column clearer button.
 * ChildrenInit sizes and places the parts and hides the HUD's bottom UI, and OnAddedToStack hooks
 * level ending and blocks unhandled redirections. The menu closes on a cancel tap, the back key or
 * the level ending; OnRemovedFromStack then deactivates the booster and restores the HUD.
 */
using Game;
using UserInterface.Buttons;
using UserInterface.Redirections;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;

namespace UserInterface.Screens
{
    public class ColumnClearerHelper : UIMenu
    {
        public MovieClip bgTop = null;

        public ButtonColumnClearerActivated btnCancel = null;

        public MovieClip panel = null;

        public Textfield textDesc = null;

        public ColumnClearerHelper()
        {
            // Keeps the menus below drawn and turns off touch handling on this menu, the top
            // background and the panel; btnCancel is not switched off here.
            IsKeepingBelowVisible = true;
            MouseEnabled = false;
            bgTop.MouseChildren = panel.MouseChildren = panel.MouseEnabled = false;
        }

        protected override void ChildrenInit()
        {
            base.ChildrenInit();
            IngameHUD ingameHud = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;
            // CalculateActualTop is scaled by the viewport height, so a result of 0.1 on a
            // viewport 1920 high gives a top strip 192 high.
            bgTop.Height = Root.GetGlobalComponent<Game.Components.ScissorManager>().CalculateActualTop()*Stage.LocalViewportSize.Y;
            bgTop.Width = Stage.LocalViewportSize.X;
            // Keeps the gap between panel and text while the panel is centered: with panel.X 300,
            // textDesc.X 100 and a viewport 1080 wide, dx is 200, the panel moves to 540 and the
            // text to 340.
            var dx = panel.X - textDesc.X;
            panel.X = Stage.LocalViewportSize.X / 2;
            textDesc.X = panel.X - dx;
            AnchorReference = AnchorReference.Bottom;
            Anchor(VerticalAnchor.Bottom, 0);
            Anchor(HorizontalAnchor.Right, 0);
            var button = ingameHud.btnColumnClearer;
            // Converts the HUD button's position from HUD space into this menu's space, so the
            // cancel button is drawn exactly over the HUD's column clearer button.
            var pos = FlashTools.LocalToOtherLocal(ingameHud, this, button.Translation.Sizzle.XY);
            btnCancel.X = pos.X;
            btnCancel.Y = pos.Y;
            textDesc.VAlign = TextFormatVAlign.Bottom;
            textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.ColumnClearerHelperDesc");
            // Hidden here and shown again in OnRemovedFromStack.
            ingameHud.HideBottomUI();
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
            // Subscribed only while on the stack so that a level ending closes the helper; the
            // handler is removed in OnRemovedFromStack.
            Root.Instance.GameLogic.OnLevelEnding += OnLevelEnding;
            SetRedirections();
        }

        public override void OnRemovedFromStack(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnRemovedFromStack(actionArgs);
            // The booster is deactivated only when game logic still exists and the booster is an
            // ExplosiveBoosterComponent, but the HUD is restored in either case.
            if (Root.Instance.GameLogic != null)
            {
                (Root.Instance.GameLogic.ColumnClearerBooster as Game.Boosters.ExplosiveBoosterComponent)?.Deactivate();
                Root.Instance.GameLogic.OnLevelEnding -= OnLevelEnding;
            }
            IngameHUD ingameHud = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;
            ingameHud.MouseChildren = true;
            ingameHud.ShowBottomUI();
            ingameHud.RefreshColumnClearerCounter();
        }

        public override void Show()
        {
            bgTop.Visible = btnCancel.Visible = panel.Visible = textDesc.Visible = true;
        }

        public override void Hide()
        {
            bgTop.Visible = btnCancel.Visible = panel.Visible = textDesc.Visible = false;
        }

        private void BtnCancel_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }

        private void SetRedirections()
        {
            RedirectionHandler.SetUnhandled(UnhandledRedirection.Blocking);
        }

        private void Close()
        {
            // The tap handler is dropped before popping so that a second cancel tap cannot call
            // Close again.
            RemoveFocusedListeners();
            Root.Instance.MenuStack.Pop();
        }

        private void OnLevelEnding(Game.LevelEnd.LevelEndSequence sequence) => Close();
        /// <summary>
        /// The back key acts as a press of btnCancel.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnCancel;
    }
}
