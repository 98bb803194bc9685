/*
 * Runs the screen where the player picks among the story variants of one campaign-map point of
 * interest, each shown as a 3D character model placed at the POI. The constructor collects the
 * stories and the starting index. Going on stage hides the map's own characters, loads the models
 * from a positions template and blends the camera in. Taps on a model raycast to a story index,
 * and RefreshPanel turns that index into text, buttons and a temporary map customization. Close,
 * redirect, purchase or removal from stage all go through ResetPOIIfNeeded, which puts the map
 * back on the last owned and completed choice once and tears the models down.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Components.CampaignMap;
using Game.Components.CampaignMap.Locations;
using Game.Components.Interactibles;
using Game.DataTables;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Game.Tutorials;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Logs;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.Aspects;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Redirections;
using Game.Store;
using Game.Characters.Animators;
using Game.Components;
using System;
using System.Threading;

namespace UserInterface.Screens
{
	public class POICustomization : UIMenu
	{
		/// <summary>
		/// Payload for a redirect to another POI's narrative, built by RefreshPanel when the chosen
		/// story is locked behind that narrative.
		/// </summary>
		public class POIRedirection : Redirection
		{
			public readonly CampaignDataTable.PoiData poiData;
			public readonly string narrativeID;

			public POIRedirection(CampaignDataTable.PoiData poiData, string narrativeID)
			{
				this.poiData = poiData;
				this.narrativeID = narrativeID;
			}
		}

        #region Components
        public MovieClip topbarSC;
		public TemplateBg bg;
		public MovieClip iconLock;
		public Textfield textPOIName;
		public Textfield textStyle;
		public Textfield textDesc;
		public UIButtonBuy btnBuy;
		public UIButton btnRedirect;
		public UIButton btnClose;
        #endregion
		/// <summary>
		/// POI this screen customizes. RefreshPanel's locked-story branch declares a local with the
		/// same name, so it writes this.poiData to reach the field.
		/// </summary>
		private readonly CampaignDataTable.PoiData poiData;

		/// <summary>
		/// Stories for this POI in the order Progression returns them. A story's index is also its
		/// customization index on the map and the number in the name of the "Pos{index}" child that
		/// holds its model.
		/// </summary>
		private readonly Story[] stories;

		/// <summary>
		/// Handler now attached to btnBuy, stored so SetGoButtonHandler can detach it before
		/// attaching another and EnableButtons can toggle it.
		/// </summary>
		private TouchEventHandler btnBuyTouchTap;

		private TouchEventHandler btnRedirectTouchTap;

		private MainMenuLogic mainMenuLogic => Root.GetGlobalComponent<MainMenuLogic>();

		private const float CharacterScaleBig = 1.6f;

		private const float CharacterScaleSmall = 1f;

		/// <summary>
		/// Its token goes to every DlcManager request made in LoadCharacters. DestroyCharacters
		/// cancels it.
		/// </summary>
		private CancellationTokenSource dlcCancellationTokenSource;

		/// <summary>
		/// Root of the "CharacterPositions" template under the POI node. It stays null until
		/// LoadCharacters loads it, and LoadCharacters returns whether it is set.
		/// </summary>
		private GameObject characterPositions;

		/// <summary>
		/// Model hit by the latest handled tap, so a second tap on the same model is ignored.
		/// </summary>
		private GameObject lastSelectedGameObject = null;

		private Poi poi;

		/// <summary>
		/// Last index shown that counts as owned and completed, set only in RefreshPanel's
		/// completed branch. ResetPOIIfNeeded restores the map to it, and it stays 0 until such a
		/// story is shown.
		/// </summary>
		private int lastValidIndex;

		/// <summary>
		/// Index the panel now shows. RefreshPanel reads it to find the previously highlighted
		/// model and to skip a repeated, unforced selection.
		/// </summary>
		private int selectedIndex;

		public Story story;

		/// <summary>
		/// Lets the teardown in ResetPOIIfNeeded run only once, whichever of close, redirect,
		/// purchase or removal from stage reaches it first.
		/// </summary>
		private bool resetPoi = true;

		public POICustomization(CampaignDataTable.PoiData poiData, string currentNarrativeId)
		{
			this.poiData = poiData;
			stories = Root.GetGlobalComponent<Progression>().EnumeratePOIStories(poiData).ToArray();
			// With a narrative id, the start index is that story's position, or -1 if none
			// matches, and RefreshPanel then returns early. Without one, the campaign's stored
			// customization for the POI is used.
			selectedIndex = ((!string.IsNullOrEmpty(currentNarrativeId)) ? stories.FindIndex((Story story) => story.NarrativeId == currentNarrativeId) : Root.GetGlobalComponent<Campaign>().GetCustomizationOfPOI(poiData));
		}

		protected override void AddFocusedListeners()
		{
			base.AddFocusedListeners();
			// Detaching before attaching keeps each handler subscribed once even if the focus
			// listeners are added again.
			btnClose.TouchTap -= BtnClose_TouchTap;
			TouchTap -= POICustomization_TouchTap;
			TouchTap += POICustomization_TouchTap;
			btnClose.TouchTap += BtnClose_TouchTap;
		}

		protected override void RemoveFocusedListeners()
		{
			btnClose.TouchTap -= BtnClose_TouchTap;
			TouchTap -= POICustomization_TouchTap;
			base.RemoveFocusedListeners();
		}

		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			// Stacks the elements from the top: the topbar below the notch, then the name, style,
			// lock icon and description, each 16 below the last. The lock icon is placed by its
			// centre, hence the half heights. Example: style bottom 300 and icon height 40 give
			// iconLock.Y = 336 and textDesc.Y = 372.
			topbarSC.Y = 32f + Root.topNotchSize;
			textPOIName.Y = topbarSC.GetBounds(this).Bottom + 16f;
			textStyle.Y = textPOIName.Y + textPOIName.Height + 16f;
			iconLock.Y = textStyle.Y + textStyle.Height + iconLock.Height / 2f + 16f;
			textDesc.Y = iconLock.Y + iconLock.Height / 2f + 16f;
			btnBuy.Anchor(VerticalAnchor.BOTTOM, 228f);
			btnRedirect.Anchor(VerticalAnchor.BOTTOM, 228f);
			bg.BgTemplateName = "Templates/BGRadial/BgPoiFocus.tx";
			Anchor(HorizontalAnchor.Center);
			Map map = Root.GetGlobalComponent<MainMenuLogic>().Map;
			// Hides the map characters so only the models spawned here show. The first story's
			// narrative is used to find the POI, so stories must not be empty here.
			map.ToggleAllCharactersOnMap(false);
			map.ToggleCharactersForNarrative(stories[0].NarrativeId, false);
			poi = map.FindPoiByNarrative(stories[0].NarrativeId);
			// Without a loaded positions template the screen plays only its hide animation, which
			// also takes it off the menu stack.
			if (LoadCharacters())
			{
				// force makes the first selection draw even though selectedIndex already equals
				// it, and applies the map customization with no reveal effect.
				RefreshPanel(selectedIndex, true);
				HandleCameraMovement();
				StartShowAnimation();
			}
			else
			{
				StartHideAnimation();
			}
		}

		/// <summary>
		/// Blends from the template's "BaseCamera" child to its "CinematicCamera" child while the
		/// camera is under script control. UI input and the buy and close handlers stay off until
		/// the blend ends, and only then is the customization-added event raised.
		/// </summary>
		private void HandleCameraMovement()
		{
			CameraBrain cameraBrain = Root.GetGlobalComponent<MainMenuLogic>().CameraBrain;
			GameObject baseCamera = characterPositions?.GetChildByName("BaseCamera");
			GameObject target = characterPositions?.GetChildByName("CinematicCamera");
			cameraBrain.SetBaseCamera(baseCamera);
			cameraBrain.FreezeCamera(controlled: true, CameraBrain.ControlType.Script);
			FlashTools.DisableUiInput(true);
			EnableButtons(enabled: false);
			Action onBlendEnd = delegate
			{
				EnableButtons(enabled: true);
				FlashTools.DisableUiInput(false);
				Root.GetGlobalComponent<EventManager>().OnPoiCustomizationAddedToStage?.Invoke();
			};
			cameraBrain.Blend(target, onBlendEnd);
		}

		/// <summary>
		/// Starts every child but the background and topbar at alpha 0. The background fades in,
		/// the topbar slides down from one height above to its laid-out Y, and the remaining
		/// children fade in one after another.
		/// </summary>
		private void StartShowAnimation()
		{
			FlashTools.DisableUiInput(true);
			MaterialFade bgFade = bg.gameObject.GetComponent<MaterialFade>();
			List<DisplayObject> list = Children.ToList();
			list.Remove(bg);
			list.Remove(topbarSC);
			foreach (DisplayObject item in list)
			{
				item.Alpha = 0f;
			}
			bgFade.Fade = 0f;
			TweenSequence tweenSequence = new TweenSequence();
			float duration = 250f;
			float delay = 50f;
			tweenSequence.Add(new Tween(bgFade, 400f, new TweenProperties(new { Fade = 1f }, 100f)));
			tweenSequence.Add(new Tween(topbarSC, duration, new TweenProperties
			{
				FromValues = new { Y = -topbarSC.Height },
				ToValues = new { Y = topbarSC.Y }
			}, 350f));
			TweenProperties tweenProperties = new TweenProperties(new { Alpha = 1f }, 350f);
			// Each child's tween starts 50 later than the previous one: 350 for the first, 400 for
			// the second, 450 for the third.
			foreach (DisplayObject item in list)
			{
				tweenSequence.Add(new Tween(item, duration, tweenProperties));
				tweenProperties.Delay += delay;
			}
			tweenSequence.OnComplete = delegate
			{
				FlashTools.DisableUiInput(false);
			};
			tweenSequence.Play();
		}

		public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
		{
			base.OnFocusIn(actionArgs);
			// Hides the shared topbar while this screen has focus.
			Topbar.Instance.Hide();
		}

		protected override void OnRemovedFromStage(object sender, EventArgs e)
		{
			base.OnRemovedFromStage(sender, e);
			// When the screen leaves the stage, map characters come back, the POI is reset with
			// its reveal effect, the camera is released once the blend ends, and the save is
			// written.
			mainMenuLogic.Map.ToggleAllCharactersOnMap(show: true);
			ResetPOIIfNeeded(withEffect: true, delegate
			{
				mainMenuLogic.CameraBrain.FreezeCamera(controlled: false, CameraBrain.ControlType.Forced);
			});
			Root.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
		}

		/// <summary>
		/// Returns at once after its first run. It blends the camera back, with the callback
		/// running at the blend's end, destroys the models and restores the POI's own characters.
		/// It also reapplies lastValidIndex on the map if either the shown or the stored
		/// customization differs from it.
		/// </summary>
		private void ResetPOIIfNeeded(bool withEffect = false, Action OnBlendEnd = null)
		{
			if (!resetPoi)
            {
				return;

			}
			StartHideAnimation();
			mainMenuLogic.CameraBrain.Blend(null, () => { OnBlendEnd?.Invoke(); },false);
			resetPoi = false;
			DestroyCharacters();
			Map map = Root.GetGlobalComponent<MainMenuLogic>()?.Map;
			map?.ToggleCharactersForNarrative(stories[0].NarrativeId, true);
			// Clears the temporary customization set by RefreshPanel before the stored
			// customization is read for the comparison below.
			Root.GetGlobalComponent<Campaign>().ResetTemporaryCustomizationOfPOI();
			int customizationOfPOI = Root.GetGlobalComponent<Campaign>().GetCustomizationOfPOI(poiData);
			if (selectedIndex != lastValidIndex || customizationOfPOI != lastValidIndex)
			{
				// The reveal effect plays only when asked for and the map currently shows a
				// different index than the one being restored.
				RevealParameters revealParameters = ((withEffect && selectedIndex != lastValidIndex) ? RevealParameters.Default : RevealParameters.None);
				map.SetPoiCustomization(poi, lastValidIndex, PoiMeshParameters.Default, revealParameters);
				if (lastValidIndex != customizationOfPOI)
				{
					// Index 0 is the main character and index n is CustomizationCharacters[n - 1].
					// Example: lastValidIndex 2 tracks CustomizationCharacters[1].
					string characterId = ((lastValidIndex > 0) ? poiData.CustomizationCharacters[lastValidIndex - 1] : poiData.MainCharacter);
					Root.GetGlobalComponent<GameTrackingComponent>().Customization(new CustomizationArgs
					{
						poi_id = TrackingHelperFunctions.GetPoiId(poiData.POI),
						character = TrackingHelperFunctions.GetItemName(characterId)
					});
				}
			}
			// The restored story's character is set as the POI's home character.
			map?.ReplaceCharacterHome(stories[lastValidIndex].Character, poi, false);
		}

		/// <summary>
		/// Returns false only when the POI names a template file that does not exist, or when no
		/// template name is given and nothing was loaded before. For each story with a mesh, a
		/// model is requested from DlcManager. The callback puts it under Pos{i}, makes it
		/// clickable, pauses its animation and tints it with the map fade colour if the player does
		/// not own the character.
		/// </summary>
		private bool LoadCharacters()
		{
			GameSettings gameSettings = Root.GetGlobalComponent<GameSettings>();
			string templateWithPath = poi.GetTemplateWithPath("CharacterPositions");
			if (!string.IsNullOrEmpty(templateWithPath))
			{
				if (!TemplateReader.FileExists(templateWithPath))
				{
					return false;
				}
				characterPositions = poi.POINode.AddGameObjectFromFile(templateWithPath, "CharacterPositions");
				characterPositions.CanSave = false;
				dlcCancellationTokenSource = new CancellationTokenSource();
				for (int i = 0; i < stories.Length; i++)
				{
					Story story = stories[i];
					// Copies i so each callback places its model under its own story's position.
					int position = i;
					if (!string.IsNullOrEmpty(story?.Character?.Mesh))
					{
						DlcManager.Instance.TemplateRequired(story.Character.Mesh, dlcCancellationTokenSource.Token, delegate (string template, bool isPlaceholder, CancellationToken cancellation)
						{
							GameObject gameObject = characterPositions.GetChildByName($"Pos{position}", false).AddGameObjectFromFile(template);
							gameObject.CanSave = false;
							gameObject.MakeItClickable();
							gameObject.GetComponent<CharacterAnimationController>().PauseAnimation();
							if (!Root.Instance.Inventory.HasItem(story.Character))
							{
								gameObject.SetFadeToColorEnabled(true);
								gameObject.SetFadeToColorShaderParam(gameSettings.CharacterFadeColorOnMap);
							}
							else
							{
								gameObject.SetFadeToColorEnabled(false);
							}
						});
					}
				}
			}
			return characterPositions != null;
		}

		private void DestroyCharacters()
		{
			// Cancels outstanding model requests before the positions root and its models are
			// destroyed.
			dlcCancellationTokenSource?.Cancel();
			poi?.POINode?.GetChildByName("CharacterPositions", false)?.Destroy();
		}

		private async void POICustomization_TouchTap(object sender, TouchEventArgs args)
		{
			// Casts a ray from the tap against the mesh colliders under CharacterPositions.
			Ixtarex.Engine.Line3 ray = this.Stage.World.MainCamera.ScreenToWorld(args.GlobalPos);
			GameObject positionsObject = poi.POINode.GetChildByName("CharacterPositions", false);
			if (positionsObject.IsNullOrDisposed())
			{
				return;
			}
			GameObject touchedGameObject = await RayCastHandler.FindTouchedGameObject(ray,
				positionsObject.AllComponents
				.OfType<LegacyMeshColliderComponent>()
				);
			// Taps are ignored while any tutorial is running.
			if (touchedGameObject != null && (Root.GetGlobalComponent<TutorialManager>().CurrentTutorial == null))
			{
				if (!(lastSelectedGameObject == touchedGameObject))
				{
					// Matches the hit model's template source name to a story mesh. No match gives
					// -1, which RefreshPanel ignores.
					int selectedCustomization = stories.FindIndex(delegate (Story s)
					{
						string templateName = ((TNode)touchedGameObject.Template).SourceName;
						CharacterData character = s?.Character;
						return ((character == null) ? null : character.Mesh) == templateName;
					});
					RefreshPanel(selectedCustomization);
					Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_select");
					lastSelectedGameObject = touchedGameObject;
				}
			}
		}

		/// <summary>
		/// Toggles only the buy and close handlers. The redirect button keeps its handler.
		/// </summary>
		private void EnableButtons(bool enabled)
		{
			if (enabled)
			{
				btnBuy.TouchTap += btnBuyTouchTap;
				btnClose.TouchTap += BtnClose_TouchTap;
			}
			else
			{
				btnBuy.TouchTap -= btnBuyTouchTap;
				btnClose.TouchTap -= BtnClose_TouchTap;
			}
		}

		/// <summary>
		/// Branches are checked in order. An unowned character shows a lock and an unlock hint. A
		/// locked story shows a redirect to the narrative to play. A completed narrative needs
		/// nothing and becomes lastValidIndex. An unlocked non-main customization shows a price.
		/// The map then shows the index temporarily, and selectedIndex is updated last.
		/// </summary>
		public void RefreshPanel(int index, bool force = false)
		{
			if (index < 0 || (selectedIndex == index && !force))
            {
				return;

			}
			UIButton redirectButton = btnRedirect;
            {
				// Hides both buttons first, and each branch shows again only the ones that apply.
				btnBuy.Visible = redirectButton.Visible = false;
			}
			GameSettings gameSettings = Root.GetGlobalComponent<GameSettings>();
			// Reads the previous position before selectedIndex is overwritten at the end.
			GameObject previousCharacterPos = characterPositions.GetChildByName($"Pos{selectedIndex}", false);
			GameObject selectedCharacterPos = characterPositions.GetChildByName($"Pos{index}", false);
			if (previousCharacterPos != null)
			{
				OutlineGlow.HideOutline(previousCharacterPos);
				CharacterAnimationController characterAnimationController = previousCharacterPos.AllComponents.OfType<CharacterAnimationController>().Single();
				characterAnimationController.PauseAnimation();
				characterAnimationController.ResetToIdle();
			}
			OutlineGlow.ShowOutline(selectedCharacterPos, gameSettings.POISelectedCharacterSilhuetteColor, gameSettings.POISelectedCharacterSilhuetteOutlineWidth, gameSettings.POISelectedCharacterSilhuetteBlurAmount);
			CharacterAnimationController characterAnimationController2 = selectedCharacterPos.AllComponents.OfType<CharacterAnimationController>().Single();
			characterAnimationController2.ResumeAnimation();
			characterAnimationController2.PlayWave();
			Campaign item = Root.GetGlobalComponent<Campaign>();
			Progression progression = Root.GetGlobalComponent<Progression>();
			story = stories[index];
			bool flag = !Root.Instance.Inventory.HasItem(story.Character);
			bool flag2 = !story.Unlocked;
			// Buyable only if this is not the POI's main variant and the campaign reports its
			// narrative unlocked.
			bool flag3 = !story.POIAndCustomization.IsMain && item.IsPoiNarrativeUnlocked(story.NarrativeId);
			bool unlocked = progression.IsNarrativeCompleted(story.NarrativeId);
			textPOIName.AntiSpillType = AntiSpillType.All;
			textPOIName.HtmlText = Root.Instance.Localization.FormatString(poiData.NameLocId).ToUppercase();
			textStyle.HtmlText = Root.Instance.Localization.FormatString("UI.POICustomizationStyle", story.Character.NameLocId);
			textDesc.HtmlText = string.Empty;
			if (flag)
			{
				iconLock.Visible = (textDesc.Visible = true);
				// The View button shows only when the photo wall can redirect to where this
				// character is earned.
				PhotoWall.PhotoWallRedirection redirection = PhotoWall.PhotoWallRedirection.TryCreateRedirectionByCharacterReward(story.Character);
				if (redirection != null)
				{
					textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.PhotoWallCharacterUnlockAtPage");
				}
				else if (story.Character.UnlockLevel > 0)
				{
					// UnlockLevel is passed plus one, so a stored 4 is shown as level 5.
					textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.POICustomizationUnlockAtLevel", poiData.NameLocId, story.Character.NameLocId, story.Character.UnlockLevel + 1);
				}
				else
				{
					textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.POICustomizationFallbackRedirection", poiData.NameLocId, story.Character.NameLocId);
				}
				btnRedirect.LabelID = "UI.View";
				redirectButton.Visible = redirection != null;
				SetRedirectButtonHandler(delegate
				{
					ResetPOIIfNeeded(withEffect: false, delegate
					{
						mainMenuLogic.CameraBrain.FreezeCamera(controlled: false, CameraBrain.ControlType.Forced);
						Redirect(redirection);
					});
				});
			}
			else if (flag2)
			{
				iconLock.Visible = (textDesc.Visible = true);
				// POIs other than epilogues whose main character is this story's character.
				IEnumerable<CampaignDataTable.PoiData> poiStoriesUsingCharacter = from poi in Root.GetGlobalComponent<CampaignDataTable>().POIs.Values
				where poi.Type != CampaignDataTable.PoiType.Epilogue && poi.MainCharacter == story.Character.Id
				select poi;
				bool characterHasPois = poiStoriesUsingCharacter.Any();
				bool storyNarrativeCompleted = Root.GetGlobalComponent<Progression>().IsNarrativeCompleted(story.POIAndCustomization.POI.Narrative);
				bool usingPoiUnlocked = !characterHasPois || poiStoriesUsingCharacter.Any((CampaignDataTable.PoiData poi) => Root.GetGlobalComponent<Campaign>().IsPoiNarrativeUnlocked(poi.Narrative));
				bool usingPoiCompleted = !characterHasPois || poiStoriesUsingCharacter.Any((CampaignDataTable.PoiData poi) => Root.GetGlobalComponent<Progression>().IsNarrativeCompleted(poi.Narrative));
				// The target is the story's own POI if its narrative is not completed. Otherwise,
				// if no using POI is unlocked, it is the first active main story's POI. Otherwise,
				// if none is completed, it is the using POI with the lowest POI key. Otherwise it
				// is null, and only fallback text shows.
				CampaignDataTable.PoiData poiData = null;
				if (!storyNarrativeCompleted)
				{
					poiData = story.POIAndCustomization.POI;
				}
				else if (!usingPoiUnlocked)
				{
					List<MainStory> list = progression.CreateActiveMainStories().ToList();
					poiData = list.FirstOrDefault()?.POIAndCustomization.POI;
				}
				else if (!usingPoiCompleted)
				{
					poiData = poiStoriesUsingCharacter.OrderBy((CampaignDataTable.PoiData poi) => poi.POI).FirstOrDefault();
				}
				if (poiData != null)
				{
					SetRedirectButtonHandler(delegate
					{
						ResetPOIIfNeeded(withEffect: false, delegate
						{
							mainMenuLogic.CameraBrain.FreezeCamera(controlled: false, CameraBrain.ControlType.Forced);
							Redirect(new POIRedirection(poiData, poiData.Narrative));
						});
					});
					textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.POICustomizationStoryLockedRedirection", poiData.NameLocId, story.Character.NameLocId);
					btnRedirect.LabelID = "UI.View";
					redirectButton.Visible = true;
				}
				else
				{
					textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.POICustomizationFallbackRedirection", this.poiData.NameLocId, story.Character.NameLocId);
					btnBuy.Visible = false;
				}
			}
			else if (unlocked)
			{
				iconLock.Visible = (textDesc.Visible = false);
				btnBuy.Visible = false;
				lastValidIndex = index;
			}
			else if (flag3)
			{
				textDesc.Visible = true;
				iconLock.Visible = false;
				StoreItem storeItem = Root.Instance.StoreManager.GetStoreItem(story.POIAndCustomization.CustomizationPrice);
				btnBuy.SetPrice(storeItem.Price, storeItem.OldPrice?.Amount);
				btnBuy.Visible = true;
				// Buy and close are disabled while the purchase is awaited. On success the screen
				// saves, hides, resets and redirects to the bought narrative. On failure the
				// buttons come back on.
				SetGoButtonHandler(async delegate
				{
					EnableButtons(enabled: false);
					bool bought = await storeItem.Buy(delegate (CurrencySpentArgs trackingArgs)
					{
						trackingArgs.item_name = TrackingHelperFunctions.GetItemName(storeItem.Id);
						trackingArgs.item_number = 1;
						// Level id falls back to 0 when no Level component is present.
						trackingArgs.level_id = Root.GetGlobalComponent<Level>()?.Data.TrackingID ?? 0;
						trackingArgs.price = (int)storeItem.Price.Amount;
						trackingArgs.purchase_location = GameTrackingComponent.Screen.CUSTOMIZATION;
						trackingArgs.spend_action = GameTrackingComponent.SpendAction.Customization;
						trackingArgs.narrative_id = story.POIAndCustomization.NarrativeID;
					});
					if (bought)
					{
						Root.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
						Visible = false;
						ResetPOIIfNeeded(withEffect: false, delegate
						{
							mainMenuLogic.CameraBrain.FreezeCamera(controlled: false, CameraBrain.ControlType.Forced);
							Redirect(new MainMenu.NarrativeRedirection(story.POIAndCustomization, bought));
						});
						Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_buy");
					}
					else
					{
						EnableButtons(enabled: true);
					}
				});
			}
			Map map = Root.GetGlobalComponent<MainMenuLogic>().Map;
			PoiMeshParameters poiMeshParameters = new PoiMeshParameters
			{
				Unlocked = unlocked
			};
			// A forced refresh, as on first show, applies without a reveal effect.
			RevealParameters revealParameters = (force ? RevealParameters.None : RevealParameters.Default);
			map.SetPoiTemporaryCustomization(poi, index, poiMeshParameters, revealParameters);
			selectedIndex = index;
		}

		/// <summary>
		/// Swaps the buy handler. A null handler only detaches the old one.
		/// </summary>
		private void SetGoButtonHandler(TouchEventHandler handler)
		{
			if (btnBuyTouchTap != null)
			{
				btnBuy.TouchTap -= btnBuyTouchTap;
			}
			if (handler != null)
			{
				btnBuy.TouchTap += handler;
			}
			btnBuyTouchTap = handler;
		}

		/// <summary>
		/// Same swap as SetGoButtonHandler, for the redirect button.
		/// </summary>
		private void SetRedirectButtonHandler(TouchEventHandler handler)
		{
			if (btnRedirectTouchTap != null)
			{
				btnRedirect.TouchTap -= btnRedirectTouchTap;
			}
			if (handler != null)
			{
				btnRedirect.TouchTap += handler;
			}
			btnRedirectTouchTap = handler;
		}

		private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			ITutorial currentTutorial = Root.Instance.TutorialManager.CurrentTutorial;
			// Close does nothing while the "CustomizationTutorial" is running.
			if (!(currentTutorial != null && currentTutorial.ID == "CustomizationTutorial"))
			{
				RemoveFocusedListeners();
				ResetPOIIfNeeded(withEffect: true, delegate
				{
					mainMenuLogic.CameraBrain.FreezeCamera(controlled: false, CameraBrain.ControlType.Forced);
				});
			}
		}

		/// <summary>
		/// Slides the topbar up, fades the other children out 50 apart, and starts the background
		/// fade after the last child's delay. With three children, delays are 50, 100 and 150, and
		/// the background starts at 200. Completion removes this menu from the stack.
		/// </summary>
		private void StartHideAnimation()
		{
			MaterialFade bgFade = bg.gameObject.GetComponent<MaterialFade>();
			List<DisplayObject> list = Children.ToList();
			list.Remove(bg);
			list.Remove(topbarSC);
			TweenSequence tweenSequence = new TweenSequence();
			float duration = 150f;
			float delay = 50f;
			tweenSequence.Add(new Tween(topbarSC, 250f, new TweenProperties(new { Y = -topbarSC.Height })));
			TweenProperties tweenProperties = new TweenProperties(new { Alpha = 0f }, delay);
			foreach (DisplayObject item in list)
			{
				tweenSequence.Add(new Tween(item, duration, tweenProperties));
				tweenProperties.Delay += delay;
			}
			tweenSequence.Add(new Tween(bgFade, 400f, new TweenProperties(new { Fade = 0f }, tweenProperties.Delay)));
			tweenSequence.OnComplete = delegate
			{
				Root.Instance.MenuStack.Remove(this);
			};
			tweenSequence.Play();
		}

		/// <summary>
		/// The back key acts on the close button.
		/// </summary>
		public override InteractiveObject BackKeyHandler => btnClose;
	}
}
