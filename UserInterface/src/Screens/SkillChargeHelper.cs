/*
 * Overlays the in-game HUD while the skill-charge booster is active. It places a skill button, a
 * hint bubble and a charge button over the matching HUD elements, and it hides the HUD's bottom
 * UI. Tapping the skill button uses the booster. The overlay closes when the charge button is
 * tapped, when the booster reports deactivation, or when the level starts ending. Removal from the
 * menu stack unhooks the level-ending handler and restores the HUD's bottom UI, input and
 * skill-charge counter.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Boosters;
using Game.Characters;
using Game.LevelEnd;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Tutorials;
using UserInterface.Components;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Controls;
using UserInterface.MovieClips;
using Vector2 = Ixtarex.Engine.Vector2;

namespace UserInterface.Screens
{
    public class SkillChargeHelper : UIMenu, IFastAccess
    {
        public ButtonSkillChargeActivated btnSkillCharge;
        public SkillChargeHelperBubble bubble;
        public UIButton btnSkill;

        private SkillChargeBooster skillChargeBooster;

        public SkillChargeHelper()
        {
            // The deactivation event is subscribed at construction, so the overlay closes even
            // when the booster ends by some other path.
            skillChargeBooster = Root.GetGlobalComponent<SkillChargeBooster>();
            skillChargeBooster.OnSkillChargeBoosterDeactivated += OnSkillChargeBoosterDeactivated;
            IsKeepingBelowVisible = true;
            MouseEnabled = false;
        }

        protected override void ChildrenInit()
        {
            base.ChildrenInit();
            AnchorReference = AnchorReference.Viewport;
            // The overlay is anchored to the bottom-right corner of the viewport. All positions
            // below are converted from HUD coordinates into this menu's local space.
            Anchor(VerticalAnchor.Bottom, 0);
            Anchor(HorizontalAnchor.Right, 0);

            var ingameHUD = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;

            // In the original skill display mode, the skill button follows the world position of
            // the character manager's target node, and its X is aligned to the HUD's requirements
            // background. Otherwise the button is centred horizontally on the HUD's skill display
            // and lowered by 40% of its own height.
            if (IngameHUD.UseOriginalSkillDisplay)
            {
                var hookNode = Root.GetGlobalComponent<CharacterManager>().FindTargetNode();
                btnSkill.SetPositionFromWorldPos(hookNode.WorldPosition);
                var skillButtonCenter = FlashTools.LocalToOtherLocal(ingameHUD, this, ingameHUD.bgRequirements.Translation.Sizzle.XY);
                bubble.X = btnSkill.X = skillButtonCenter.X;
            }
            else
            {
                var centerOfSkillDisplay = FlashTools.LocalToOtherLocal(ingameHUD.skillDisplay, this, Vector2.Zero);
                bubble.X = btnSkill.X = centerOfSkillDisplay.X;
                btnSkill.Y = centerOfSkillDisplay.Y + btnSkill.Height * .4f;
            }
            btnSkill.TouchTap += BtnSkill_TouchTap;
            // The bubble always sits 96 units above the skill button, whichever layout was used.
            bubble.Y = btnSkill.Y - 96;
            // The charge button is placed exactly over the HUD's own charge button, so the overlay
            // copy replaces it visually.
            var position = FlashTools.LocalToOtherLocal(ingameHUD, this, ingameHUD.btnSkillCharge.Translation.Sizzle.XY);
            btnSkillCharge.X = position.X;
            btnSkillCharge.Y = position.Y;
            var inputManager = GameApplication.Instance.GetSystem<InputManager>();
            var interaction = inputManager.WCP_GetInteractionType();
            // The UWP description is chosen only on UWP when the interaction type is either
            // content without input or no input.
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.UWP && (interaction == InputManager.WCPInteraction.ContentWithoutInput || interaction == InputManager.WCPInteraction.NoInput))
            {
                bubble.LabelID = "UI.SkillChargeHelperDesc_UWP";
            }
            else
            {
                bubble.LabelID = "UI.SkillChargeHelperDesc";
            }

            btnSkill.LabelID = "UI.SkillChargeButton";
            ingameHUD.HideBottomUI();
        }

        protected override void AddFocusedListeners()
        {
            base.AddFocusedListeners();
            // The charge button responds only while this menu has focus. Its handler is attached
            // and detached together with focus.
            btnSkillCharge.TouchTap += BtnSkillCharge_TouchTap;
        }

        protected override void RemoveFocusedListeners()
        {
            base.RemoveFocusedListeners();
            btnSkillCharge.TouchTap -= BtnSkillCharge_TouchTap;
        }

        public override void OnAddedToStack(Ixtarex.Engine.UI.Controls.ViewsStackActionArgs<Ixtarex.Engine.UI.Controls.Menu> actionArgs)
        {
            base.OnAddedToStack(actionArgs);
            Root.Instance.GameLogic.OnLevelEnding += OnLevelEnding;
        }

        public override void OnRemovedFromStack(Ixtarex.Engine.UI.Controls.ViewsStackActionArgs<Ixtarex.Engine.UI.Controls.Menu> actionArgs)
        {
            base.OnRemovedFromStack(actionArgs);

            if (Root.Instance.GameLogic != null)
            {
                Root.Instance.GameLogic.OnLevelEnding -= OnLevelEnding;
            }

            // The HUD menu is looked up again here rather than stored during layout.
            var ingameHUD = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;
            ingameHUD.MouseChildren = true;
            ingameHUD.ShowBottomUI();
            ingameHUD.RefreshSkillChargeCounter();
        }

        public override void Show()
        {
            btnSkillCharge.Visible = true;
            bubble.Visible = true;
            btnSkill.Visible = true;
        }

        public override void Hide()
        {
            btnSkillCharge.Visible = false;
            bubble.Visible = false;
            btnSkill.Visible = false;
        }

        private void BtnSkillCharge_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            skillChargeBooster.Deactivate();
            // The booster is deactivated before the UI event fires, and the overlay then removes
            // itself.
            Root.GetGlobalComponent<EventManager>().UI_OnSkillChargeDeactivated?.Invoke();
            Close();
        }

        private void BtnSkill_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The booster is used when no booster placement is in progress, or when the current
            // tutorial forbids boosters. With no tutorial, the ?? true makes the second test
            // false, so a placement in progress then blocks the tap.
            if (!Root.GetGlobalComponent<GameLogic>().BoosterPlacementInProgress || !(Root.GetGlobalComponent<TutorialManager>().CurrentTutorial?.CanGenerateBoosters ?? true))
            {
                skillChargeBooster.Use();
                Root.GetGlobalComponent<EventManager>().UI_OnSkillChargeActivated?.Invoke();
            }
        }

        private void OnSkillChargeBoosterDeactivated()
        {
            // Unsubscribing first means this handler runs at most once per subscription.
            skillChargeBooster.OnSkillChargeBoosterDeactivated -= OnSkillChargeBoosterDeactivated;
            Close();
        }

        private void Close()
        {
            // Detaching the charge tap before removal keeps it from firing while the menu is being
            // taken off the stack. Removal then runs OnRemovedFromStack, which restores the HUD.
            btnSkillCharge.TouchTap -= BtnSkillCharge_TouchTap;
            Root.Instance.MenuStack.Remove(this);
        }

        private void OnLevelEnding(LevelEndSequence sequence) => Close();

        /// <summary>
        /// The back key is handled through the charge button rather than through a separate close
        /// control.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnSkillCharge;
    }
}
