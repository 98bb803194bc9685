using Game.Boosters;
using Game.LevelEnd;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Logs;
using Game.Components;
using UserInterface.Buttons;
using UserInterface.Components;
using UserInterface.Redirections;

namespace UserInterface.Screens
{
    /// <summary>
    /// Overlay shown while the row-clearing booster is active; closing it by tap, back key or level
    /// end deactivates the booster and restores the HUD.
    /// </summary>
    public class RowClearerHelper : UIMenu
    {
        /// <summary>
        /// Top background button to turn off the row clear
        /// </summary>
        public MovieClip bgTop = null;
        /// <summary>
        /// The button to turn off the row clear
        /// </summary>
        public ButtonRowClearerActivated btnCancel = null;
        /// <summary>
        /// The panel used to make the background
        /// </summary>
        public MovieClip panel = null;
        /// <summary>
        /// The Text field for the description of the mode
        /// </summary>
        public Textfield textDesc = null;

        /// <summary>
        /// Constructor.
        /// </summary>

        public RowClearerHelper()
        {
            IsKeepingBelowVisible = true;
            // The panel and top background do not take input themselves.
            MouseEnabled = panel.MouseEnabled = panel.MouseChildren = bgTop.MouseChildren = false;
        }


        protected override void ChildrenInit()
        {
            base.ChildrenInit(); 

            // Assumes an IngameHUD is on the menu stack; if none is, the cast yields null and
            // later lines throw.
            var ingameHUD = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;

            // Make the top bg cover the area above the play field.
            bgTop.Height = Root.GetGlobalComponent<ScissorManager>().CalculateActualTop() * Stage.LocalViewportSize.Y;
            bgTop.Width = Stage.LocalViewportSize.X;

            // Make sure we're centered.
            var difference = panel.X - textDesc.X;
            panel.X = Stage.LocalViewportSize.X / 2f;
            textDesc.X = panel.X - difference;

            // We want to mirror the cancel button as we can't go through the other stack to do it easily.
            AnchorReference = AnchorReference.StageViewportSize;
            Anchor(VerticalAnchor.Bottom, 0.0f);
            Anchor(HorizontalAnchor.Right, 0.0f);
            // With the menu anchored to the bottom-right, the HUD booster button's position is
            // mapped into this menu so the cancel button sits exactly over it.
            var point = FlashTools.LocalToOtherLocal(ingameHUD, this, ingameHUD.btnRowClearer.Translation.Sizzle.XY);
            btnCancel.X = point.X;
            btnCancel.Y = point.Y;

            textDesc.VAlign = TextFormatVAlign.Center;
            textDesc.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.RowClearerHelperDesc");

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

        /// <summary>
        /// Adds listeners when the screen is added to the stack.
        /// </summary>

        public override void OnAddedToStack(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnAddedToStack(actionArgs);

            // Subscribed on stack add and unsubscribed on stack removal, so a level end pops this
            // overlay.
            Root.Instance.GameLogic.OnLevelEnding += OnLevelEnding;

            SetRedirections();
        }
        public override void OnRemovedFromStack(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnRemovedFromStack(actionArgs);
            // GameLogic may be gone when the overlay is removed, so booster deactivation and
            // unsubscription are skipped then.
            if (Root.Instance.GameLogic != null)
            {
                Root.Instance.GameLogic.RowClearerBooster?.Deactivate();
                Root.Instance.GameLogic.OnLevelEnding -= OnLevelEnding;
            }

            var hud = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;
            // The HUD's input and bottom UI come back every time the overlay leaves the stack,
            // however it was closed.
            hud.MouseChildren = true;
            hud.ShowBottomUI();
            hud.RefreshRowClearerCounter();
        }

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

        /// <summary>
        /// Handles the cancel button tap event.
        /// </summary>
        private void BtnCancel_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }

        private void SetRedirections()
        {
            // Redirections not handled elsewhere are blocked while the overlay is open.
            RedirectionHandler.SetUnhandled(UnhandledRedirection.Blocking);
        }

        private void Close()
        {
            // Listeners are removed before popping, so a second tap cannot pop again.
            RemoveFocusedListeners();
            Root.Instance.MenuStack.Pop();
        }

        private void OnLevelEnding(LevelEndSequence sequence)
        {
            Close();
        }

        public override InteractiveObject BackKeyHandler
        {
            get { return btnCancel; }
        }
    }
}
