/*
 * Shows a photo just taken or opened from the album and asks the player to keep it, retake it,
 * keep the older one or share it. The constructor wires the buttons. OnAddedToStage builds the
 * animation groups that Close later uses to hide the screen and remove it from the menu stack.
 * Keep and keep-old close the screen, raise their event and then restore the POI meshes. Retake
 * either closes the screen (campaign) or fades out and rebuilds the menu stack for a new photo
 * session (album). Share composites the photo with a watermark on the render thread and hands the
 * file to the platform share call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UserInterface.Components;
using UserInterface.MovieClips;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Game;
using Ixtarex.CaptainPlanet;
using System.IO;
using Game.DataTables;
using Game.Narrative;
using System.Linq;
using Story = Game.Story;
using POI = Game.DataTables.CampaignDataTable.PoiData;
using Game.Scripts;
using Game.Tracking;
using POIAndCustomization = Game.POIAndCustomization;
using Game.Tracking.DataClasses;
using Game.Scripts.Narrative;
using Game.Components.CampaignMap;
using Game.SideProgress;

namespace UserInterface.Screens
{
	/// <summary>
	/// Menu screen pushed on the menu stack, which removes itself from that stack once its hide
	/// animation ends.
	/// </summary>
	[FastAccess]
	public class PhotoConfirmation : UIMenu
	{
		/// <summary>
		/// Raised by the keep button after the hide animation has started and before the POI meshes
		/// are restored.
		/// </summary>
		public event System.Action OnKeepPhoto;
		/// <summary>
		/// Raised by the keep-old button, which is only visible in retake mode.
		/// </summary>
		public event System.Action OnKeepOld;

		public UserInterface.Components.TemplateBg bg;
		public UserInterface.Components.UIButton btnClose;
		public UserInterface.Components.UIButton btnRetake;
		public UserInterface.Components.UIButton btnKeep;
		public UserInterface.MovieClips.ButtonPhotoShare btnShare;
		public Textfield textTitle;
		public MovieClip photo;
		public MovieClip plaster;
		/// <summary>
		/// Child of photo named "render", looked up in the constructor; its world bounds and size
		/// decide where the loaded bitmap is placed and how it is scaled.
		/// </summary>
		public DisplayObject render;

		/// <summary>
		/// Chooses the show animation, the retake path, whether keeping is tracked and whether the
		/// photo fades on close.
		/// </summary>
		private bool openedFromAlbum;
		/// <summary>
		/// Shows the keep-old button, picks the back-key target and selects the TAKEN or RETAKE
		/// photo status for tracking.
		/// </summary>
		private bool inRetakeMode;
		/// <summary>
		/// Set through SetNarrative; keep, retake and share all use it as the lookup key for POI,
		/// narrative and photo path data.
		/// </summary>
		private string narrativeId;

		/// <summary>
		/// Animation groups built in OnAddedToStage and handed to the FlashTools show and hide
		/// animations; Close may append the photo to fadeObjects.
		/// </summary>
		private DisplayObject[] topObjects;
		private List<DisplayObject> bottomObjects;
		private DisplayObject[] buttonObjects;
		private List<object> fadeObjects;

		public PhotoConfirmation(bool fromAlbum = false, bool inRetakeMode = false) : base()
		{
			btnRetake.LabelID = "UI.PhotoConfirmation_Retake";
			btnKeep.LabelID = "UI.PhotoConfirmation_Keep";
			btnClose.LabelID = "UI.PhotoConfirmation_KeepOld";
			textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.PhotoConfirmation_Title");
			btnRetake.TouchTap += BtnRetake_TouchTap;
			btnKeep.TouchTap += BtnKeep_TouchTap;
			btnClose.TouchTap += BtnClose_TouchTap;
			btnShare.TouchTap += BtnShare_TouchTap;
			// The keep-old choice only exists in retake mode, where an earlier photo is already
			// stored.
			btnClose.Visible = inRetakeMode;
			render = photo.GetChildByName("render");

			openedFromAlbum = fromAlbum;
			this.inRetakeMode = inRetakeMode;

			// Sharing is offered only when IsSNSAllowed returns true.
			btnShare.Visible = Game.Tutorials.Features.IsSNSAllowed();

			btnShare.icon.GotoAndStop("android");
		}

		public void SetNarrative(string narrativeId)
		{
			this.narrativeId = narrativeId;
		}

		private void OnClose(object sender, TouchEventArgs touchEvent)
		{
			Close();
		}

		protected override void OnAddedToStage(object sender, System.EventArgs e)
		{
			bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkeningNoDepth.tx";

			Anchor(HorizontalAnchor.CENTER);

			btnKeep.Anchor(VerticalAnchor.BOTTOM, 228f);
			btnRetake.Anchor(VerticalAnchor.BOTTOM, 228f);

			// Layout runs once right away so positions are set before the show animation and the
			// slide tweens read them.
			OnResize(null, null);

			topObjects = new DisplayObject[]
			{
				textTitle
			};

			bottomObjects = new List<DisplayObject>();

			buttonObjects = new DisplayObject[]
			{
				btnShare
			};

			fadeObjects = new List<object>
			{
				bg
			};

			// Only the album entry animates in here; for a fresh campaign photo the buttons slide
			// in when Flash is called instead.
			if (openedFromAlbum)
			{
				// The disposable from BlockInput blocks input while the show animations are
				// started.
				using (FlashTools.BlockInput(this))
				{
					FlashTools.StartShowAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects);

					SlideInButtons();
				}
			}
		}

		protected override void OnResize(object sender, System.EventArgs e)
		{
			base.OnResize(sender, e);

			// Places the share button 16 units above the top of the keep button, offset by half
			// its height; e.g. keep top 900 and share height 80 give Y = 844.
			btnShare.Y = btnKeep.GetBounds(this).Top - btnShare.Height / 2 - 16;

			// Centers the photo vertically between the title and the share button.
			FlashTools.VerticalCenterDisplayObject(photo, textTitle, btnShare);
		}

		/// <summary>
		/// Covers the viewport with a white sprite on the parent, fades its alpha to zero and
		/// slides the buttons in; OnFlashFadedOut removes the sprite when the fade completes.
		/// </summary>
		public void Flash()
		{
			Sprite flash = new Sprite();
			flash.Graphics.BeginFill(0xffffff);
			flash.Graphics.DrawRect(0, 0, Stage.LocalViewportSize.X, Stage.LocalViewportSize.Y);
			Parent.AddChild(flash);

			TweenProperties fadeOutProperties = new TweenProperties(new { _alpha = 0.0f }, 0.1f);
			// Wrap (with closure) the conversion from (object) obj -> this.OnFlashFadedOut((Sprite) obj)
			fadeOutProperties.OnComplete = (obj) => OnFlashFadedOut(obj);
			fadeOutProperties.OnCompleteParam = flash;

			Tween.To(flash, 1000, fadeOutProperties);

			// The delay is changed after the tween has been started with these properties.
			fadeOutProperties.Delay = 1000;
			SlideInButtons();
		}

		/// <summary>
		/// From-tweens start each button off its resting place and ease it back: retake half a
		/// viewport width to the left, keep half a width to the right, keep-old 30% of the height
		/// below; e.g. width 1280 and retake X 300 start at -340.
		/// </summary>
		private void SlideInButtons()
		{
			Tween.From(btnRetake, 350, new TweenProperties(new { _x = btnRetake.X - Root.Instance.LocalViewport.Width * 0.5f }, 850, Easing.Cubic.EaseOut));
			Tween.From(btnKeep, 350, new TweenProperties(new { _x = btnKeep.X + Root.Instance.LocalViewport.Width * 0.5f }, 850, Easing.Cubic.EaseOut));
			Tween.From(btnClose, 350, new TweenProperties(new { _y = btnClose.Y + Root.Instance.LocalViewport.Height * 0.3f }, 850, Easing.Cubic.EaseOut));
		}

		/// <summary>
		/// Mirrors SlideInButtons with To-tweens, moving each button back out by the same offsets.
		/// </summary>
		private void SlideOutButtons()
		{
			Tween.To(btnRetake, 350, new TweenProperties(new { _x = btnRetake.X - Root.Instance.LocalViewport.Width * 0.5f }, 50, Easing.Cubic.EaseOut));
			Tween.To(btnKeep, 350, new TweenProperties(new { _x = btnKeep.X + Root.Instance.LocalViewport.Width * 0.5f }, 50, Easing.Cubic.EaseOut));
			Tween.To(btnClose, 350, new TweenProperties(new { _y = btnClose.Y + Root.Instance.LocalViewport.Height * 0.3f }, 50, Easing.Cubic.EaseOut));
		}

		/// <summary>
		/// An empty or null path hides the photo; if loading returns null, the photo is left as it
		/// was.
		/// </summary>
		public void SetPhoto(string photoPath)
		{
			if (!string.IsNullOrEmpty(photoPath))
			{
				BitmapData bitmapData = BitmapData.FromFile(photoPath);
				if (bitmapData != null)
				{
					AssignOrDisposeBitmapData(bitmapData);
				}
			}
			else
			{
				this.photo.Visible = false;
			}
		}

		private void AssignOrDisposeBitmapData(BitmapData bitmapData)
		{
			// Validate the UI element after the load. If it has been unloaded before the last asynchronous op, the Stage will be null; disposing and returning
			if (Stage == null)
			{
				bitmapData.Dispose();
				return;
			}

			// The bitmap is scaled by the smaller of the two size ratios, so it fits inside render
			// and keeps its aspect; e.g. render 400x300 and image 800x400 give min(0.5, 0.75) =
			// 0.5, which draws 400x200 at render's top-left.
			Bitmap bitmap = new Bitmap(bitmapData, true);

			Rectangle bounds = render.WorldBounds;
			bitmap.Translation = new Vector3(bounds.X, bounds.Y, 0);
			bitmap.Scale = Vector3.One * GameMath.Min(render.Width / bitmapData.Width, render.Height / bitmapData.Height);

			this.photo.AddChild(bitmap);
		}

		private async Task RestoreMeshesAfterPhoto()
		{
			await Root.GetGlobalComponent<MainMenuLogic>().RecreateNarrativePhoto.RestorePoi();
		}

		/// <summary>
		/// Closes first so the hide animation runs while the meshes are restored; tracking follows
		/// only after that await completes.
		/// </summary>
		private async void BtnKeep_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			OnClose(sender, touchEvent);
			OnKeepPhoto?.Invoke();

			await RestoreMeshesAfterPhoto();

			// Track only if the user has taken the photo form campaign
			if (!openedFromAlbum)
			{
				// make a photo
				string mainCharacterId = string.Empty;
				POIAndCustomization poi = null;
				var campaignDataTable = Root.GetGlobalComponent<CampaignDataTable>();
				if (campaignDataTable.POIsByNarrativeID.TryGetValue(narrativeId, out poi))
				{
					mainCharacterId = poi.POI.MainCharacter;
				}
				else
				{
					// Without a POI for this narrative nothing is tracked.
					return;
				}

				var narrativeTable = Root.GetGlobalComponent<NarrativeDataTable>().GetNarrativeTable(narrativeId);
				// action_prompt_count counts the narrative steps of type ActionPrompt.
				var trackingArgs = new NarrativeProgressArgs
				{
					character = TrackingHelperFunctions.GetItemName(mainCharacterId),
					action_prompt_count = narrativeTable.Steps.Count(step => step.Type == NarrativeStepType.ActionPrompt), // number of prompts
					narrative = TrackingHelperFunctions.GetNarrative(narrativeId),
					poi_id = TrackingHelperFunctions.GetPoiId(poi.POI.POI),
					// first time you take a photo or retake a photo
					photo_status = !inRetakeMode ? GameTrackingComponent.PhotoStatus.TAKEN : GameTrackingComponent.PhotoStatus.RETAKE
				};
				// Track photo
				Root.GetGlobalComponent<GameTrackingComponent>().NarrativeProgress(trackingArgs);
			}
		}

		private void BtnRetake_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			// If it's from Album, should show loading screen... otherwise, camera mode will break
			if (openedFromAlbum)
			{
				NarrativeMode narrativeMode = Root.GetGlobalComponent<NarrativeMode>();
				narrativeMode.SkipPhotoModeFade = true;

				// The fade sprite is kept after the transition ends so the screen stays covered
				// while the menus and photo scene are rebuilt.
				Transition fadeInTransition = narrativeMode.GameObject.AddComponent<Transition>(narrativeMode.FadeLength, 0f);
				fadeInTransition.DontDestroyFadeSpriteAfterEnd = true;

				// Fade in after ease
				fadeInTransition.OnFadeInComplete = async () =>
				{
					fadeInTransition.CancelTransition();

					// Pop all to main menu
					EventMain eventMain = MenuStack.GetMenuByType<EventMain>();
					bool fromEventMain = eventMain != null;
					bool isTLENarrative = narrativeMode.IsNarrativeTLE(narrativeId);
					if (isTLENarrative)
					{
						// pops the complete top of the stack and after that pushes the tle location into the stack - the tle side progress - only for redirecting to TLE location
						await RedirectionTask(new EventMain.TLERedirection { TLELocation = new CampaignDataTable.LocationData() });
					}
					else
					{
						Root.Instance.MenuStack.PopAllAbove(typeof(MainMenu));
					}

					var map = Root.GetGlobalComponent<MainMenuLogic>().Map;

					Narrative narrative = new Narrative();

					// If the story cannot be activated, retake mode, the photo scene setup, the
					// Narrative push and the map display are all skipped.
					if (narrativeMode.TryToActivateStory(narrativeId))
					{
						narrativeMode.InPhotoRetakeMode = true;

						// Make all POIs visible for photo recreation
						await Root.GetGlobalComponent<MainMenuLogic>().RecreateNarrativePhoto.SetupPhotoScene(narrativeId);


						// Enable progress bar since we're already in the top of the menu
						if (isTLENarrative)
						{
							Root.GetGlobalComponent<SideProgressNarrative>().ShowOnlyPOI(narrativeId);
						}

						Root.Instance.MenuStack.Push(narrative);
						narrativeMode.SkipPhotoModeFade = false;
						map.Show();
					}
				};

				fadeInTransition.StartTransition();
			}
			else
			{
				// A campaign retake only closes this screen and raises no event.
				OnClose(sender, touchEvent);
			}
		}

		private async void BtnShare_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.PHOTO_SHARE_BUTTON_TAPPED);

			// Uses the temp photo when it exists, else the saved one; if the saved file is also
			// missing, the temp path is used anyway.
			string photoPath = NarrativePhotoData.GetPhotoPathForNarrativeId(narrativeId);

			string tempPhotoPath = NarrativePhotoData.GetTempPhotoPathForNarrativeId(narrativeId);
			if (File.Exists(tempPhotoPath))
			{
				photoPath = tempPhotoPath;
			}
			if(!File.Exists(photoPath))
			    photoPath = NarrativePhotoData.GetTempPhotoPathForNarrativeId(narrativeId);
			string finalPhotoPath = Path.Combine(GameApplication.Instance.GetSystem<CaptainPlanet>().GetDownloadDirectory(), "photo_share.png");
			Texture watermark = Texture.FromFile("Menus/images/photo_share_watermark.png");

			await GameApplication.Instance.RenderContext.Run(() =>
			{
				// The render target takes the watermark's width and height, so the shared image
				// has the watermark's size.
				RenderTarget rt = new RenderTarget(watermark.Width, watermark.Height, PixelFormat.R8G8B8A8, DepthFormat.None);

				GameApplication.Instance.World.BeginScene();

				Material passThroughMaterial = Material.FromFile("PostProcess/PassThrough.bdae", "PassThrough");

				rt.BlitTexture(Texture.FromFile(photoPath), passThroughMaterial);

				// The blend mode is switched to alpha only after the photo blit, so the watermark
				// is alpha-blended over the photo.
				passThroughMaterial.BlendMode = BlendMode.Alpha;
				rt.BlitTexture(watermark, passThroughMaterial);

				GameApplication.Instance.World.EndScene();

				// Saved as R8G8B8 with no alpha to photo_share.png in the download directory.
				rt.SaveToFile(finalPhotoPath, PixelFormat.R8G8B8);
			});

			// Runs after the render task is awaited, so the composited file has been written
			// before it is shared.
			GameApplication.Instance.GetSystem<CaptainPlanet>().ShareFile(finalPhotoPath, Root.Instance.Localization.FormatString("UI.ShareVia"),"message","description");
		}

		private async void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			OnClose(sender, touchEvent);
			OnKeepOld?.Invoke();

			// if you press retake from top of the already taken photo and you hit keep old, you must restore
			await RestoreMeshesAfterPhoto();
		}

		/// <summary>
		/// Completion handler of the Flash fade; it removes the white sprite from its parent.
		/// </summary>
		private void OnFlashFadedOut(object obj)
		{
			Sprite flash = obj as Sprite;
			flash.Parent.RemoveChild(flash);
		}

		private void Close()
		{
			// Handlers are detached first so taps during the hide animation trigger nothing.
			btnRetake.TouchTap -= BtnRetake_TouchTap;
			btnKeep.TouchTap -= BtnKeep_TouchTap;
			btnClose.TouchTap -= BtnClose_TouchTap;
			btnShare.TouchTap -= BtnShare_TouchTap;

			// For the take new photo mode, add empty object for rotation animation
			if (!openedFromAlbum)
			{
				// For a fresh photo the photo itself also fades out with the background.
				fadeObjects.Add(photo);
			}

			using (FlashTools.BlockInput(this))
			{
				SlideOutButtons();

				FlashTools.StartHideAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () =>
				{
					Root.Instance.MenuStack.Remove(this);
				});
			}
		}

		public override InteractiveObject BackKeyHandler {
			// The back key acts as keep-old in retake mode and as keep otherwise.
			get { return inRetakeMode ? btnClose : btnKeep; }
		}
	}
}
