/*
 * Shows a modal screen for buying one booster type, priced from the store item that matches the
 * booster's name. The constructor wires the tap handlers but leaves input off. OnAddedToStage lays
 * out and localizes the texts, sets the price, loads the booster render and picks the close
 * button. It then plays a show animation that turns input back on when it finishes. A tap on buy
 * awaits the store purchase, grants and saves the reward, then calls Close. Close reads the shared
 * bought flag to either activate the booster through the helper UI or play a hide animation,
 * redirects, and raises the buy-finished event.
 */
using UserInterface.Components;
using Game.Store;
using Game.Boosters;
using System;
using UserInterface.Redirections;
using Game.Scripts;
using Ixtarex.CaptainPlanet;
using Game;
using Game.Rewards;
using UserInterface.MovieClips;
using Game.Online;
using Game.Tutorials;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Game.Components;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Animation;
using Game.LevelEnd;

namespace UserInterface.Screens
{
  public class BuyBooster
    : UIMenu
  {
    public TemplateBg bg;
    public MovieClip ray;
    public MovieClip buyBg;
    public Textfield textName;
    public Textfield textDesc;
    public Textfield textPurchase;
    public UITextField textAmount;
    public UIButtonBuy btnBuy;
    public UIButton btnClose;
    public UIButton btnCloseOFT;
    public MovieClip render;
    public TopbarSlotSC topbarSC;

    /// <summary>
    /// Set once in the constructor; it drives the store lookup, the localization keys, the render
    /// and which booster Close activates.
    /// </summary>
    public readonly BoosterType BoosterType;

    /// <summary>
    /// Set only after a successful purchase, and before Close runs, because Close uses it to choose
    /// the activation path and passes it to OnBoosterBuyFinished.
    /// </summary>
    private bool bought;
    /// <summary>
    /// Only set by the second constructor; when null, Close neither shows nor removes a helper.
    /// </summary>
    private UIMenu boosterHelperUI;
    /// <summary>
    /// Only assigned for the hammer booster, so it stays null for other types and the show sequence
    /// checks for that.
    /// </summary>
    private EmbeddedAnimatorComponent hammerAnimator;
    /// <summary>
    /// Resolved in OnAddedToStage; buying can't happen earlier because input stays off until the
    /// show sequence completes.
    /// </summary>
    private StoreItem storeItem;

    public override bool PausesGame {
      get { return true; }
    }

    private GameLogic gameLogic {
      get { return Root.GetGlobalComponent<GameLogic>(); }
    }

    /// <summary>
    /// Successfully bought item.
    /// 
    /// Will be not null only if the item was bought with success
    /// </summary>
    public IReward SuccessfullyBoughtItem { get; private set; } = null;


    /// <summary>
    /// Builds the menu that buys Boosters.
    /// </summary>
    /// <param name="boosterType">The type of booster to be bought.</param>
    public BuyBooster(BoosterType boosterType)
    {
      // Input is re-enabled only in the show sequence's OnComplete, so taps can't reach the
      // buttons while they animate in.
      this.MouseChildren = false;
      this.IsKeepingBelowVisible = true;
      this.BoosterType = boosterType;

      this.btnClose.TouchTap += this.BtnClose_TouchTap;
      this.btnBuy.TouchTap += this.BtnBuy_TouchTapAsync;
      this.bought = false;
    }

    /// <summary>
    /// Chains to the single-argument constructor so the handlers are wired before the helper is
    /// stored.
    /// </summary>
    public BuyBooster(BoosterType boosterType, UIMenu boosterHelperUI) : this(boosterType)
    {
      this.boosterHelperUI = boosterHelperUI;
    }

    protected override void OnAddedToStage(object sender, EventArgs e)
    {
      this.btnBuy.Anchor(VerticalAnchor.Bottom, 228f);
      // Puts the purchase text above the buy button, with a 16 gap. For example, a button at Y 900
      // that is 100 high, with text 40 high, gives 900 - 40 - 50 - 16 = 794.
      this.textPurchase.Y = this.btnBuy.Y - this.textPurchase.Height - this.btnBuy.Height / 2 - 16;

      this.bg.BgTemplateName = "Templates/BGRadial/BgPurchasePowerup.tx";

      FlashTools.LoadTemplate(this.ray, "Templates/UIParticles/ItemBg.tx");
      this.topbarSC.Anchor(HorizontalAnchor.Right, 0f);

      StoreManager sm = Root.Instance.StoreManager;
      this.storeItem = Root.Instance.StoreManager.GetStoreItem(BoosterType.ToString());
      // The same booster id builds the name key ("UI." prefix) and the description key ("Items."
      // prefix, "_ShortDesc" suffix).
      string longDescKey = TutorialUtils.GetBoosterId(this.BoosterType);

      textName.Y += Root.topNotchSize;
      textDesc.Y += Root.topNotchSize;

      this.textName.AntiSpillType = AntiSpillType.Shrink;
      this.textName.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString((Ixtarex.Engine.LocId)("UI." + longDescKey)));
      this.textDesc.HtmlText = Root.Instance.Localization.FormatString((Ixtarex.Engine.LocId)("Items." + longDescKey + "_ShortDesc"));
      this.textPurchase.HtmlText = Root.Instance.Localization.FormatString((Ixtarex.Engine.LocId)"UI.BuyBooster_Purchase_X", storeItem.Quantity);

      this.textAmount.Label = Root.Instance.Localization.FormatString((Ixtarex.Engine.LocId)"common.MultiplyAmount", storeItem.Quantity);

      // Tutorial booster types never show an old price; for the others it stays null when the
      // store item has no OldPrice.
      long? oldPrice = null;
      if (!TutorialUtils.IsTutorialBoosterType(this.BoosterType))
        oldPrice = sm.GetStoreItem(this.BoosterType.ToString()).OldPrice?.Amount;

      this.btnBuy.SetPrice(storeItem.Price, oldPrice);

      // The hammer gets an animated model whose "gethammer" clip starts when the topbar tween
      // ends; other boosters get a static reward render.
      if (this.BoosterType == BoosterType.BoosterHammer)
      {
        this.render.GotoAndStop("render");
        GameObject item = FlashTools.LoadItem(this.render, this.BoosterType.ToString(), 0.6f, false, 150f);
        this.hammerAnimator = item.GetComponent<EmbeddedAnimatorComponent>();
        // With looping off, the first clip ends and raises "clipEnd", which
        // HammerAnimator_EventHandlers handles.
        this.hammerAnimator.Loop = false;
        this.hammerAnimator.EventHandlers += HammerAnimator_EventHandlers;
      }
      else
      {
        FlashTools.ShowReward(this.BoosterType.ToString(), this.render, 4, false);
      }

      // Not on desktop
      if (PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.Win32)
      {
        this.HAnchor = HorizontalAnchor.Right;
      }

      if (this.gameLogic != null)
      {
        // Closes the screen if the level ends while it is open; OnRemovedFromStage unsubscribes
        // this.
        this.gameLogic.OnLevelEnding += this.OnLevelEnding;
      }

      // Under this compliance restriction, the alternative button takes the normal close button's
      // place, with an exit label and the same handler. BackKeyHandler follows whichever button is
      // visible.
      if (GameApplication.Instance.GetSystem<CaptainPlanet>().IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.OutOfTheGameturePaym))
      {
        btnClose.Visible = false;
        btnCloseOFT.Y = btnClose.Y;
        btnCloseOFT.LabelID = "UI.Exit";
        btnCloseOFT.TouchTap += this.BtnClose_TouchTap;
      }
      else
      {
        btnCloseOFT.Visible = false;
      }
      this.SetRedirections();
      this.StartShowAnimation();
    }

    private void SetRedirections()
    {
      // Redirections from this screen that nothing handles fall back to the Popping behaviour.
      RedirectionHandler.SetUnhandled(UnhandledRedirection.Popping);
    }

    protected override void OnResize(object sender, EventArgs e)
    {
      base.OnResize(sender, e);
      // Keeps the screen anchored to the right edge after every resize.
      this.Anchor(HorizontalAnchor.Right, 0f);
    }

    private void HammerAnimator_EventHandlers(object sender, AnimatorEventArgs e)
    {
      // Switches from the one-shot "gethammer" clip to a looping "gethammer_idle" at time 1. The
      // end of any other clip detaches this handler.
      if (e.Name == "clipEnd")
      {
        if (this.hammerAnimator.CurrentClipName == "gethammer")
        {
          this.hammerAnimator.CurrentClipName = "gethammer_idle";
          this.hammerAnimator.Time = 1f;
          this.hammerAnimator.Loop = true;
        }
        else
        {
          this.hammerAnimator.EventHandlers -= HammerAnimator_EventHandlers;
        }
      }
    }

    protected override void OnRemovedFromStage(object sender, EventArgs e)
    {
      base.OnRemovedFromStage(sender, e);
      if (this.gameLogic != null)
      {
        this.gameLogic.OnLevelEnding -= this.OnLevelEnding;
      }
    }

    private void StartShowAnimation()
    {
      FlashTools.CenterPivot(textName);
      FlashTools.CenterPivot(textDesc);
      FlashTools.CenterPivot(textPurchase);
      FlashTools.CenterPivot(textAmount);
      // Every child starts fully transparent so the tweens can fade it in; the ray is then made
      // visible again so it shows from the start.
      foreach (DisplayObject item in this.Children)
      {
        item.Alpha = 0f;
      }

      this.ray.Alpha = 1;

      float effectsDuration = 350f;
      float effectsDurationFast = 200f;
      float textDuration1 = 250f;
      float textDuration2 = 450f;
      TweenSequence showSequence = new TweenSequence();
      
      //Bg
      showSequence.Add(new Tween(this.bg, textDuration1, new TweenProperties(new ValueTuple<float>(1f))));
      // The topbar slides down from one height above the top to 32 plus the notch. When it
      // finishes, the hammer clip starts, unless there is no hammer or its object is already
      // disposed.
      showSequence.Add(new Tween(this.topbarSC, effectsDurationFast, new TweenProperties((1f, 32 + Root.topNotchSize), 150, Easing.Cubic.EaseOut)
      {
        FromValues = (0f, -topbarSC.Height),
        OnComplete = _ =>
        {
          if (this.hammerAnimator != null && !this.hammerAnimator.GameObject.IsDisposed())
          {
            this.hammerAnimator.CurrentClipName = "gethammer";
          }
        }
      }));

      // The name and description drop in from a quarter of the viewport height above their final
      // Y; with a 1600-high viewport they start 400 higher.
      showSequence.Add(new Tween(this.textName, textDuration1, new TweenProperties((1f, this.textName.Y), effectsDurationFast, Easing.Cubic.EaseOut) { FromValues = (0f, this.textName.Y - Root.Instance.LocalViewport.Height * 0.25f) }));
      showSequence.Add(new Tween(this.textDesc, textDuration1, new TweenProperties((1f, this.textDesc.Y), effectsDurationFast, Easing.Cubic.EaseOut) { FromValues = (0f, this.textDesc.Y - Root.Instance.LocalViewport.Height * 0.25f) }));

      //Render
      showSequence.Add(new Tween(this.render, textDuration2, new TweenProperties((1f, this.render.ScaleX, this.render.ScaleY), effectsDuration, Easing.Overbounce.EaseOut) { FromValues = (0f, this.render.ScaleX * 2f, this.render.ScaleY * 2f) }));

      //Amount
      showSequence.Add(new Tween(this.textAmount, textDuration2, new TweenProperties((1f, this.textAmount.ScaleX, this.textAmount.ScaleY), effectsDuration, Easing.Overbounce.EaseOut) { FromValues = (0f, this.textAmount.ScaleX * 2f, this.textAmount.ScaleY * 2f) }));

      //Purchase for
      showSequence.Add(new Tween(this.textPurchase, textDuration2, new TweenProperties(new ValueTuple<float>(1f), effectsDuration + 400f, Easing.Cubic.EaseOut) { FromValues = new ValueTuple<float>(0f) }));

      //Button Buy
      showSequence.Add(new Tween(this.btnBuy, effectsDuration, new TweenProperties((1f, 1f, 1f), 750f, Easing.Bounce.EaseOut) { FromValues = (0f, 0.4f, 0.4f) }));
      showSequence.Add(new Tween(this.btnCloseOFT, effectsDuration, new TweenProperties((1f, 1f, 1f), 800f, Easing.Bounce.EaseOut) { FromValues = (0f, 0.4f, 0.4f) }));

      //Close Button
      showSequence.Add(new Tween(this.btnClose, effectsDuration, new TweenProperties((1f, 1f, 1f), 800f, Easing.Bounce.EaseOut) { FromValues = (0f, 0.4f, 0.4f) }));

      // This is the only place input is turned back on after the screen opens.
      showSequence.OnComplete = _ =>
      {
        this.MouseChildren = true;
      };

      showSequence.Play();

      Root.Instance.AudioGlobalActor?.StartAction("sfx_level_booster");
    }


    private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
    {
      this.Close();
    }

    private async void BtnBuy_TouchTapAsync(object sender, TouchEventArgs touchEvent)
    {
      // Input stays off while the purchase is awaited, so repeated taps can't start a second
      // purchase.
      MouseChildren = false;
      bool successful = await storeItem.Buy((CurrencySpentArgs trackingArgs) =>
      {
        trackingArgs.item_name = TrackingHelperFunctions.GetItemName(storeItem.Id);
        trackingArgs.item_number = 1;
        // Tracks level 0 when there is no Level component. Purchase location is left unset unless
        // LevelIntro or IngameHUD is on the menu stack, and LevelIntro wins if both are.
        trackingArgs.level_id = Root.GetGlobalComponent<Game.Scripts.Level>()?.Data.TrackingID ?? 0;
        trackingArgs.price = (int)storeItem.Price.Amount;
        if (Root.Instance.MenuStack.Contains(typeof(LevelIntro)))
        {
          trackingArgs.purchase_location = GameTrackingComponent.Screen.PRE_LEVEL_SCREEN;
        }
        else if(Root.Instance.MenuStack.Contains(typeof(IngameHUD)))
        {
          trackingArgs.purchase_location = GameTrackingComponent.Screen.IN_LEVEL;
        }
        trackingArgs.spend_action = GameTrackingComponent.SpendAction.BOOST;
      });
      
      // On success, the booster is reported as consumed, the reward is granted and kept in
      // SuccessfullyBoughtItem, and all player data is saved before closing. On failure, input
      // returns so the player can retry or close.
      if (successful)
      {
        Game.Online.TypedNetworkMessage<string>.Send(ENetworkMessageType.CONSUME_BOOSTER, this.BoosterType.ToString());

        SuccessfullyBoughtItem = Root.Instance.RewardFacade.Add(storeItem.Id, storeItem.Quantity);

        var storage = Root.GetGlobalComponent<PlayerSaveStorage>();
        storage.SerializeAll();

        bought = true;
        Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_buy");
        this.Close();
      }
      else
      {
        MouseChildren = true;
      }
    }

    private void OnLevelEnding(LevelEndSequence sequence)
    {
      this.Close();
    }

    private void Close()
    {
      // Detaches the button handlers so no further taps can buy or close during the exit.
      this.btnClose.TouchTap -= this.BtnClose_TouchTap;
      this.btnCloseOFT.TouchTap -= this.BtnClose_TouchTap;
      this.btnBuy.TouchTap -= this.BtnBuy_TouchTapAsync;

      // Looked up now because the hide-animation callback removes the helper from the HUD's menu
      // stack.
      IngameHUD ingameHUD = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;

      // After a purchase with a helper, the matching booster activates at once and the helper is
      // shown, skipping the hide animation. For the hammer, the helper first gets the render's
      // position.
      if (this.bought && this.boosterHelperUI != null)
      {
        if (this.BoosterType == BoosterType.BoosterHammer)
        {
          (this.boosterHelperUI as HammerHelper).PassHammerCoordinates(this.render.X, this.render.Y);
          Root.Instance.GameLogic.HammerSkill.Activate();
        }
        else if (this.BoosterType == BoosterType.BoosterColumnClearer)
        {
          Root.Instance.GameLogic.ColumnClearerBooster.Activate();
        }
        else if (this.BoosterType == BoosterType.BoosterRowClearer)
        {
          Root.Instance.GameLogic.RowClearerBooster.Activate();
        }

        this.boosterHelperUI.Show();

        Redirect(new BuyBoosterRedirection(BoosterType));
      }
      else
      {
        Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_powerup_anim_back");
        // Without a purchase or helper, the screen plays its hide animation and redirects only
        // after it completes.
        FlashTools.StartHideAnimation(new DisplayObject[] { topbarSC, textName, textDesc, render,ray, textAmount },
            new DisplayObject[] { textPurchase, btnBuy, btnClose, btnCloseOFT }, () =>
            {
              if (this.boosterHelperUI != null)
              {
                ingameHUD.MenuStack.Remove(this.boosterHelperUI);
              }

              Redirect(new BuyBoosterRedirection(BoosterType));
            }, new GameObject[] { this.bg.gameObject }
            );
      }

      // Raised at the end of Close, which in the hide branch is before the animation and its
      // redirect finish.
      Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnBoosterBuyFinished?.Invoke(this.bought);
    }


    /// <summary>
    /// Carries the booster type with the redirect so its handler knows which booster the screen was
    /// for.
    /// </summary>
    public class BuyBoosterRedirection : Redirection
    {
      public BoosterType type { get; set; }

      public BuyBoosterRedirection(BoosterType type)
      {
        this.type = type;
      }
    }

    public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
    {
      base.OnFocusIn(actionArgs);
      // Hides the shared topbar while this screen has focus, since it shows its own topbar slot.
      Topbar.Instance.Hide(false);
    }

    public override InteractiveObject BackKeyHandler
    {
      get
      {
        // Returns whichever close button is visible, or null when neither is.
        if (this.btnClose.Visible) { return this.btnClose; } else 
        if (this.btnCloseOFT.Visible) { return this.btnCloseOFT; } else
        return null;
      }
    }
  }
}
