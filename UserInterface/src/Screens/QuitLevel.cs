/*
 * In-level pause screen that asks whether to give up the current level. When it is added to the
 * stage, it lays out the title, the buttons and any event progress panels the player would lose.
 * If there are no such panels, it shows the selected character looking sad instead. It then plays
 * a show animation over four object groups. Each button plays the matching hide animation with UI
 * input disabled; Quit then pops the menu and calls GiveUp, while Resume only pops.
 */
using Game.Characters;
using Game.Characters.Animators;
using Game.DataTables;
using Game.Levels;
using System.Collections.Generic;
using UserInterface.MovieClips;
using UserInterface.Buttons;
using UserInterface.Components;
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;

namespace UserInterface.Screens
{
	public class QuitLevel : UIMenu
	{
		public TemplateBg bg;

		public ButtonGiveUpSmall btnQuit;

		public UIButton btnResume;

		public Textfield textQuitLevel;

		public Textfield textLoseProgressDesc;

		public MovieClip render;

		private DisplayObject[] topObjects;

		private DisplayObject[] bottomObjects;

		private DisplayObject[] buttonObjects;

		private List<GameObject> fadeObjects;

		/// <summary>
		/// Holds every panel attached through SetPanelProperties; OnRemovedFromStage disposes each
		/// one together with the glow at its child index 0.
		/// </summary>
		private List<DisplayObjectContainer> progressPanels;

		private readonly CurrencyType lifeType;

		public override bool PausesGame => true;

		public override InteractiveObject BackKeyHandler => btnResume;

		public QuitLevel(CurrencyType lifeType)
		{
			this.lifeType = lifeType;
			FlashTools.CenterPivot(textQuitLevel);
		}

		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			bg.BgTemplateName = "Templates/BGRadial/BgWarning.tx";
			Anchor(HorizontalAnchor.CENTER);
			btnQuit.Init(Root.Instance.Level.Data.LifeType);
			btnQuit.Anchor(VerticalAnchor.TOP, 42f);
			btnResume.Anchor(VerticalAnchor.TOP, 228f);
			btnQuit.LabelID = "UI.Quit";
			btnResume.LabelID = "UI.Resume";
			textQuitLevel.AntiSpillType = AntiSpillType.SIMPLE;
			textQuitLevel.VAlign = TextFormatVAlign.VALIGN_TOP;
			textQuitLevel.HtmlText = Root.Instance.Localization.FormatString("UI.QuitLevelTitle");
			textLoseProgressDesc.HtmlText = Root.Instance.Localization.FormatString("UI.LoseQuestDesc");
			progressPanels = new List<DisplayObjectContainer>();
			// If panels exist, they are spaced vertically between the description and the Resume
			// button; otherwise the description is hidden and the character is shown instead.
			bool anyProgress = SetupAnyProgress();
			if (anyProgress)
			{
				FlashTools.VerticalCenterDisplayObjects(progressPanels, textLoseProgressDesc, btnResume, -32f);
			}
			textLoseProgressDesc.Visible = anyProgress;
			btnResume.TouchTap += BtnResume_TouchTap;
			btnQuit.TouchTap += BtnQuit_TouchTap;
			FlashTools.CenterPivot(textQuitLevel);
			topObjects = new DisplayObject[2]
			{
				textQuitLevel,
				textLoseProgressDesc
			};
			// This is empty when there is no progress, so the bottom group then adds nothing to
			// the animations.
			bottomObjects = progressPanels.ToArray();
			buttonObjects = new DisplayObject[2]
			{
				btnResume,
				btnQuit
			};
			fadeObjects = new List<GameObject>
			{
				bg.gameObject
			};
			if (!anyProgress)
			{
				// This runs only when there are no progress panels: the selected character is
				// loaded into render, forced into its sad animation and added to the fade group
				// beside the background.
				CharacterData selectedCharacter = Root.GetGlobalComponent<CharacterManager>().SelectedCharacter;
				GameObject character = FlashTools.LoadCharacter(render, selectedCharacter);
				character.GetComponent<CharacterAnimationController>().ForceAnimation("sad");
				fadeObjects.Add(character);
			}
			FlashTools.StartShowAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, delegate
			{
				FlashTools.DisableUiInput(disabled: false);
			});
		}

		/// <summary>
		/// Challenge levels get only the challenge panel; every other level type gets the general
		/// progress panel followed by any collection event panels. A creator returning null adds
		/// nothing, and the result is true when at least one panel was attached.
		/// </summary>
		private bool SetupAnyProgress()
		{
			progressPanels = new List<DisplayObjectContainer>();
			if (Root.GetGlobalComponent<Game.Levels.LevelManager>().CurrentLevel.Type == LevelType.LevelChallenge)
			{
				AddChallengePanel();
			}
			else
			{
				AddProgressPanel();
				AddCollectionEventPanels();
			}
			return progressPanels.Count > 0;
		}

		private void AddChallengePanel()
		{
			TenLevelChallengeProgressPanel tenLevelChallengeProgressPanel = new EventPanelCreator().CreateChallengePanel();
			if (tenLevelChallengeProgressPanel != null)
			{
				SetPanelProperties(tenLevelChallengeProgressPanel);
			}
		}

		private void AddProgressPanel()
		{
			EventProgressPanel eventProgressPanel = new EventPanelCreator().CreateProgressPanel();
			if (eventProgressPanel != null)
			{
				SetPanelProperties(eventProgressPanel);
			}
		}

		private void AddCollectionEventPanels()
		{
			// This local list shadows the field; panels reach the field only through
			// SetPanelProperties, which writes to this.progressPanels.
			var progressPanels = new EventPanelCreator().CreateCollectionPanels();
			if (progressPanels != null && progressPanels.Count > 0)
			{
				progressPanels.ForEach(delegate(CollectionEventProgressPanel panel)
				{
					SetPanelProperties(panel);
				});
			}
		}

		/// <summary>
		/// Sets the panel at X 540 and inserts a red glow as its first child. It then inserts the
		/// panel at the description's current child index, which puts it just before the
		/// description in this menu's child order.
		/// </summary>
		private void SetPanelProperties(DisplayObjectContainer progressPanel)
		{
			progressPanel.X = 540f;
			progressPanel.AddChildAt(new ProgressPanelRedGlow(), 0);
			AddChildAt(progressPanel, GetChildIndex(textLoseProgressDesc));
			this.progressPanels.Add(progressPanel);
		}

		protected override void OnResize(object sender, EventArgs e)
		{
			base.OnResize(sender, e);
			Anchor(HorizontalAnchor.CENTER);
		}

		private void BtnQuit_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			// Boosters are hidden only when an IngameHUD is on the menu stack.
			if (Root.Instance.MenuStack.GetMenuByType<IngameHUD>() is IngameHUD ingameHud)
			{
				ingameHud.OnSetBoostersVisible(visible: false);
			}
			FlashTools.DisableUiInput(disabled: true);
			// GiveUp runs only after the hide animation finishes and this menu is popped, whereas
			// the two audio actions below start immediately.
			FlashTools.StartHideAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, delegate
			{
				Root.Instance.MenuStack.Pop();
				Root.Instance.GameLogic?.GiveUp();
				FlashTools.DisableUiInput(disabled: false);
			});
			Root.Instance.AudioGlobalActor?.StartAction("m_level_failed");
			Root.Instance.AudioGlobalActor?.StartAction("stop_sfx_amb_gameplay");
		}

		private void BtnResume_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			Root.Instance.AudioGlobalActor?.StartAction("m_gameplay_unpause");
			FlashTools.DisableUiInput(disabled: true);
			// Here input is re-enabled before the pop, whereas Quit pops and gives up first.
			FlashTools.StartHideAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, delegate
			{
				FlashTools.DisableUiInput(disabled: false);
				Root.Instance.MenuStack.Pop();
			});
		}

		protected override void OnRemovedFromStage(object sender, EventArgs e)
		{
			base.OnRemovedFromStage(sender, e);
			btnResume.TouchTap -= BtnResume_TouchTap;
			btnQuit.TouchTap -= BtnQuit_TouchTap;
			// Child 0 is the glow that SetPanelProperties inserted; it is detached and disposed
			// before the panel itself.
			foreach (DisplayObjectContainer progressPanel in progressPanels)
			{
				DisplayObject childAt = progressPanel.GetChildAt(0);
				progressPanel.RemoveChildAt(0);
				childAt.Dispose();
				progressPanel.Dispose();
			}
		}
	}
}
