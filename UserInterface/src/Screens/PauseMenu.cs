/*
 * Shows the in-game pause overlay with the level number, resume and give-up buttons, sound and
 * music toggles and a quest progress bar. Setup and event subscriptions happen in OnAddedToStage
 * and are removed in OnRemovedFromStage. Resume plays a hide animation and then pops the menu,
 * give-up replaces this menu with a QuitLevel screen, and a level ending while paused pops this
 * menu and everything above it.
 */
using Game;
using Game.Components;
using Game.LevelEnd;
using Game.Levels;
using Game.Scripts;
using Game.SaveData;
using Ixtarex;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Layout;
using System;
using UserInterface.Buttons;
using UserInterface.Components;
using UserInterface.MovieClips;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Text;
using Game.DataTables;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Screens {
  public class PauseMenu : UIMenu {
    public TemplateBg bg;

    public Textfield textLevelNumber;

    public Textfield textLevelDesc;

    public UIButton btnResume;

    public ButtonGiveUp btnLeave;

    public ButtonSound btnSound;

    public ButtonMusic btnMusic;

    public Textfield textQuest;

    public QuestProgress questProgress;

    /// <summary>
    /// Both are resolved once in the constructor; currentLevel may be null, which later uses handle
    /// with null-conditional access.
    /// </summary>
    readonly GameLogic gameLogic = null;

    readonly LevelInfo currentLevel = null;

    public override bool PausesGame {
      get {
        return true;
      }
    }

    public PauseMenu() {
      gameLogic = Root.GetGlobalComponent<GameLogic>();
      currentLevel = Root.GetGlobalComponent<LevelManager>().CurrentLevel;
      IsKeepingBelowVisible = true;

      FlashTools.CenterPivot(textLevelDesc);
      FlashTools.CenterPivot(textLevelNumber);
    }

    protected override void OnAddedToStage(object sender, System.EventArgs e) {
      bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
      Anchor(HorizontalAnchor.CENTER, 0);

      textLevelNumber.AntiSpillType = AntiSpillType.Fit;
      // Argument formatting is turned off only while the level number is inserted, and the
      // previous setting is restored afterwards so other strings keep their normal formatting.
      bool autoFormat = Root.Instance.Localization.MustFormatArguments;
      Root.Instance.Localization.MustFormatArguments = false;
      textLevelNumber.HtmlText = Root.Instance.Localization.FormatString("UI.Level_X", currentLevel?.Number);
      textLevelDesc.HtmlText = string.Empty;
      Root.Instance.Localization.MustFormatArguments = autoFormat;

      btnLeave.Label = Root.Instance.Localization.FormatString("UI.GiveUp");
      btnResume.Label = Root.Instance.Localization.FormatString("UI.Resume");

      btnResume.TouchTap += BtnClose_TouchTap;
      btnLeave.TouchTap += BtnLeave_TouchTap;
      btnLeave.Init(Root.Instance.Level.Data.LifeType);

      Anchor(HorizontalAnchor.CENTER, 0);

      Root.Instance.AudioGlobalActor?.StartAction("m_gameplay_pause");
      FlashTools.CenterPivot(textLevelNumber);
      FlashTools.CenterPivot(textLevelDesc);

      FlashTools.CenterPivot(textQuest);
      textQuest.HtmlText = Root.Instance.Localization.FormatString("UI.ButtonCustomization");
      questProgress.Anchor(VerticalAnchor.BOTTOM_SAFE_LOCAL_VIEWPORT, 42);
      // Places the quest caption above the bar: with bar Y 900, bar height 100 and caption height
      // 40, the caption ends up at 900 - 40 - 50 - 16 = 794.
      textQuest.Y = questProgress.Y - textQuest.Height - questProgress.Height / 2 - 16;
      // The bar and its caption are both hidden when InitWithCurrentCharacter returns false.
      questProgress.Visible = questProgress.InitWithCurrentCharacter();
      textQuest.Visible = questProgress.Visible;

      FlashTools.StartShowAnimation(new[] { textLevelNumber, textLevelDesc },
          new DisplayObject[] { btnResume, btnLeave, btnMusic, btnSound, textQuest, questProgress });

      btnSound.isInPauseMenu = true;
      // This subscription is removed in OnRemovedFromStage, so the handler runs only while the
      // menu is on stage.
      gameLogic.OnLevelEnding += PauseMenu_OnLevelConditionFulfilled;
    }

    void PauseMenu_OnLevelConditionFulfilled(LevelEndSequence sequence) {
      // Removes every menu stacked above this one first, so the next Pop removes this menu itself.
      Root.Instance.MenuStack.PopAllAbove(this);
      Root.Instance.MenuStack.Pop();
    }

    protected override void OnResize(object sender, EventArgs e) {
      base.OnResize(sender, e);
      Anchor(HorizontalAnchor.CENTER, 0);
    }

    void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent) {
      ReEnableSounds();
      // Blocks further taps on the child buttons while the hide animation runs.
      MouseChildren = false;
      Close();
    }

    void BtnLeave_TouchTap(object sender, TouchEventArgs touchEvent) {
      ReEnableSounds();
      // The OnScreenWithBlurRemoved handler is detached from this menu and attached to the
      // QuitLevel screen pushed in its place, so it runs when that screen leaves the stage
      // instead.
      RemovedFromStage -= FlashTools.OnScreenWithBlurRemoved;

      Root.Instance.MenuStack.Pop();
      // Falls back to CurrencyType.Invalid when there is no current level.
      CurrencyType lifeHeartType = currentLevel?.Data.LifeType ?? CurrencyType.Invalid;
      QuitLevel quitLevel = new QuitLevel(lifeHeartType);
      Root.Instance.MenuStack.Push(quitLevel);
      quitLevel.RemovedFromStage += FlashTools.OnScreenWithBlurRemoved;
    }

    void ReEnableSounds() {
      var playerSaveData = Root.GetGlobalComponent<PlayerSave>().SaveData;
      var newSfxAmbEnabled = playerSaveData.IsSfxAmbEnabled;
      // The ambient sound action starts only if the saved settings have it enabled.
      if (newSfxAmbEnabled) Root.Instance.AudioGlobalActor?.StartAction("sfx_amb_on");
    }

    protected override void OnRemovedFromStage(object sender, EventArgs e) {
      base.OnRemovedFromStage(sender, e);

      btnResume.TouchTap -= BtnClose_TouchTap;
      btnLeave.TouchTap -= BtnLeave_TouchTap;
      gameLogic.OnLevelEnding -= PauseMenu_OnLevelConditionFulfilled;
    }

    void Close() {
      // The handlers are detached before the animation so a second tap cannot start another close.
      // Removing them again in OnRemovedFromStage does nothing, because removing a delegate that
      // is not subscribed has no effect.
      btnResume.TouchTap -= BtnClose_TouchTap;
      btnLeave.TouchTap -= BtnLeave_TouchTap;

      FlashTools.StartHideAnimation(new[] { textLevelNumber, textLevelDesc },
          new DisplayObject[] { btnResume, btnLeave, btnMusic, btnSound, textQuest, questProgress },
          () => Root.Instance.MenuStack.Pop());

      Root.Instance.AudioGlobalActor?.StartAction("m_gameplay_unpause");
    }

    public override Ixtarex.Engine.UI.Flash.Display.InteractiveObject BackKeyHandler {
      get {
        // The back key is routed to the resume button.
        return btnResume;
      }
    }
  }
}
