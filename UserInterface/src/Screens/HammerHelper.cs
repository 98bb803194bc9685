/*
 * Runs a full-screen overlay over the in-game HUD while the hammer booster is in use. On init it
 * copies the HUD hammer button's position, hides the HUD bottom UI and picks a description text
 * from the tutorial step, platform and input type. Unless needToBuyHammer is set, it also loads an
 * animated hammer into render and tweens it toward the panel. A tap on btnHammer, the back key or
 * the level ending pops the menu. Removal from the stack deactivates the hammer skill and restores
 * the HUD.
 */
using Game;
using Game.Boosters;
using Game.LevelEnd;
using Game.Scripts.Events;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Buttons;
using UserInterface.Components;
using UserInterface.Tutorials;

namespace UserInterface.Screens
{
	public class HammerHelper : UIMenu, IFastAccess
	{
		public MovieClip bgTop = null;
		public ButtonHammerActivated btnHammer = null;
		public MovieClip panel = null;
		public MovieClip render = null;
		public Textfield textDesc = null;

		private bool needToBuyHammer;

		private GameObject hammer;
		private EmbeddedAnimatorComponent hammerAnimator = null;

		/// <summary>
		/// The menu itself and the bgTop and panel children are made non-interactive, while
		/// btnHammer keeps its tap handler.
		/// </summary>
		public HammerHelper()
		{
			IsKeepingBelowVisible = true;
			MouseEnabled = false;
			bgTop.MouseChildren = panel.MouseChildren = panel.MouseEnabled = false;
		}

		/// <summary>
		/// Chains to the parameterless constructor so the input setup runs before the flag is
		/// stored.
		/// </summary>
		public HammerHelper(bool needToBuyHammer) : this()
		{
			this.needToBuyHammer = needToBuyHammer;
		}

		protected override void ChildrenInit()
		{
			base.ChildrenInit();

			IngameHUD ingameHUD = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;

			// Example: if CalculateActualTop returns 0.1 on a viewport 1920 high, bgTop becomes
			// 192 tall.
			bgTop.Height = Root.GetGlobalComponent<Game.Components.ScissorManager>().CalculateActualTop() * Stage.LocalViewportSize.Y;
			bgTop.Width = Stage.LocalViewportSize.X;

			// Keeps textDesc's horizontal offset to panel while panel is centred: panel.X 500 and
			// textDesc.X 300 give offset 200; on a 1080-wide viewport panel moves to 540 and
			// textDesc to 340.
			float textDescOffset = panel.X - textDesc.X;
			panel.X = Stage.LocalViewportSize.X / 2f;
			textDesc.X = panel.X - textDescOffset;

			AnchorReference = AnchorReference.LocalViewport;
			Anchor(VerticalAnchor.Top, 0f);
			Anchor(HorizontalAnchor.Right, 0f);

			// The button is placed exactly over the HUD's hammer button; ingameHUD must be on the
			// menu stack or this dereference throws.
			DisplayObject btnIngameHUDHammer = ingameHUD.btnHammer;
			btnHammer.X = btnIngameHUDHammer.X;
			btnHammer.Y = btnIngameHUDHammer.Y;

			textDesc.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Bottom;

			Game.Tutorials.ITutorial currentTutorial = Root.Instance.TutorialManager.CurrentTutorial;
			// With no current tutorial the null-conditional yields null, the comparison fails and
			// the platform texts are used.
			if (currentTutorial?.CurrentStepName == HammerTutorial.Step.ShowTapOnHammer.ToString())
			{
				textDesc.HtmlText = Root.Instance.Localization.FormatString("Tutorial.HammerTuto_1_ALT");
			}
			else
			{
				InputManager.WCPInteraction currentWcpInteraction = GameApplication.Instance.GetSystem<InputManager>().WCP_GetInteractionType();
				// UWP with pen or touch input gets its own text; mouse and other input use the
				// default string.
				if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.UWP &&
				    (currentWcpInteraction == InputManager.WCPInteraction.Pen ||
				     currentWcpInteraction == InputManager.WCPInteraction.Touch))
				{
					textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.HammerHelperDesc_UWP");
				}
				else
				{
					textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.HammerHelperDesc");
				}
			}

			ingameHUD.HideBottomUI();

			// Both offsets use Width, so the start point is half a button width left of and above
			// btnHammer's X and Y.
			if (!needToBuyHammer)
			{
				PassHammerCoordinates(btnHammer.X - btnHammer.Width / 2f, btnHammer.Y - btnHammer.Width / 2f);
			}
		}

		/// <summary>
		/// Tap and activation events are only listened to while the menu has focus.
		/// </summary>
		protected override void AddFocusedListeners()
		{
			base.AddFocusedListeners();
			btnHammer.TouchTap += BtnHammer_TouchTap;

			EventManager eventManager = Root.GetGlobalComponent<EventManager>();
			eventManager.UI_OnHammerActivate += ActivateHammerUI;
		}

		protected override void RemoveFocusedListeners()
		{
			base.RemoveFocusedListeners();
			btnHammer.TouchTap -= BtnHammer_TouchTap;

			EventManager eventManager = Root.GetGlobalComponent<EventManager>();
			eventManager.UI_OnHammerActivate -= ActivateHammerUI;
		}

		public override void OnAddedToStack(ViewsStackActionArgs<Menu> actionArgs)
		{
			base.OnAddedToStack(actionArgs);

			// A level ending closes the menu through OnLevelEnding.
			Root.Instance.GameLogic.OnLevelEnding += OnLevelEnding;
			
			SetRedirections();
		}

		public override void OnRemovedFromStack(ViewsStackActionArgs<Menu> actionArgs)
		{
			base.OnRemovedFromStack(actionArgs);

			// GameLogic can be null at this point, so both the skill deactivation and the
			// unsubscription are guarded.
			if (Root.Instance.GameLogic != null)
			{
				((ExplosiveBoosterComponent) Root.Instance.GameLogic.HammerSkill)?.Deactivate();
				Root.Instance.GameLogic.OnLevelEnding -= OnLevelEnding;
			}

			IngameHUD ingameHUD = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;
			ingameHUD.MouseChildren = true;
			ingameHUD.ShowBottomUI();
			ingameHUD.RefreshHammerCounter();
		}

		/// <summary>
		/// Show and Hide leave render alone; its visibility is driven only by ActivateHammerUI.
		/// </summary>
		public override void Show()
		{
			bgTop.Visible = true;
			btnHammer.Visible = true;

			panel.Visible = true;
			textDesc.Visible = true;
		}

		public override void Hide()
		{
			bgTop.Visible = false;
			btnHammer.Visible = false;

			panel.Visible = false;
			textDesc.Visible = false;
		}

		/// <summary>
		/// The back key acts like a tap on btnHammer, which closes the menu.
		/// </summary>
		public override InteractiveObject BackKeyHandler => btnHammer;

		/// <summary>
		/// When the one-shot "move" clip ends, it switches to a looping "move_idle" started at time
		/// 0.5; the end of any other clip makes the handler unsubscribe itself.
		/// </summary>
		private void HammerAnimator_EventHandlers(object sender, AnimatorEventArgs e)
		{
			if(e.Name == "clipEnd")
			{
				if(hammerAnimator.CurrentClipName == "move")
				{
					hammerAnimator.CurrentClipName = "move_idle";
					hammerAnimator.Time = 0.5f;
					hammerAnimator.Loop = true;
				}
				else
				{
					hammerAnimator.EventHandlers -= HammerAnimator_EventHandlers;
				}
			}
		}

		public void ActivateHammerUI(bool activation)
		{
			if (activation)
			{
				render.Visible = true;
			}
			else
			{
				render.Visible = false;
			}
		}

		/// <summary>
		/// Each call loads a new hammer item into render at (x, y) and plays "move" once.
		/// </summary>
		public void PassHammerCoordinates(float x, float y)
		{
            render.X = x;
			render.Y = y;

			hammer = FlashTools.LoadItem(render, BoosterType.BoosterHammer.ToString(), 2f);
			hammerAnimator = hammer.GetComponent<EmbeddedAnimatorComponent>();
			hammerAnimator.CurrentClipName = "move";
			hammerAnimator.Loop = false;
			hammerAnimator.EventHandlers += HammerAnimator_EventHandlers;

			// Tween target: x at btnHammer's left edge, y an eighth of panel's height below
			// panel.Y (panel.Y 1000 and Height 400 give 1050), scaled to 0.6.
			TweenProperties tp = new TweenProperties(new {x = btnHammer.X - btnHammer.Width / 2f, y = panel.Y + panel.Height / 8, scaleX = 0.6f, scaleY = 0.6f}, 1f);
			Tween.To(render, 1000, tp, null);
		}

		private void SetRedirections()
		{
			// While this menu is on the stack, unhandled redirections are set to blocking.
			RedirectionHandler.SetUnhandled(Redirections.UnhandledRedirection.Blocking);
		}

		private void Close()
		{
			// The tap handler is detached before popping, so a further tap on btnHammer during the
			// pop does not reach Close again.
			btnHammer.TouchTap -= BtnHammer_TouchTap;

			Root.Instance.MenuStack.Pop();
		}

		private void BtnHammer_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			Close();
		}

		private void OnLevelEnding(LevelEndSequence sequence)
		{
			Close();
		}
	}
}
