/*
 * Runs the album screen, which shows characters one grid page at a time. When added to the stage
 * it refreshes the album data, lays out the title, book and page, and opens the page of the last
 * unlocked character that has an album page. Arrow taps, horizontal swipes and redirections all
 * change pages through GoToPage. GoToPage fades the page out, rebuilds it with
 * SetupCollectionsPage and fades it back in. Each rebuild starts async model loads tied to the
 * current page token, so loads finishing after a page change are discarded. The chosen character
 * is saved and sent as a network message, and closing plays a hide animation and pops the menu
 * stack.
 */
using System;
using Game;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Game.Components;
using Game.Album;
using Game.Characters;
using Game.Characters.Animators;
using Game.DataTables;
using Game.Inventories;
using Game.Online;
using Game.SaveData;
using Game.Scripts;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using UserInterface.Buttons;
using UserInterface.Components;
using UserInterface.MainMenuCommands;
using UserInterface.MovieClips;
using UserInterface.Redirections;
using UserInterface.Utils;
using Newtonsoft.Json;

namespace UserInterface.Screens
{
	public class AlbumScreen : UIPermanentMenu<AlbumScreen.AlbumScreenSaveData>
	{
		public MovieClip bg;
		public MovieClip book;
		public Textfield textTitle;
		public AlbumScreenCollectionPage collectionPage;
		public ButtonCloseScreen btnClose;

		/// <summary>
		/// Non-null while a touch is being tracked; OnRemovedFromStage checks it to unhook the
		/// stage-level swipe handlers.
		/// </summary>
		Vector2? SwipeStartPosition = null;
		int CollectionPageCount;
		int CurrentPageIndex;
		/// <summary>
		/// Models loaded for the current page, destroyed and replaced on each page setup;
		/// LoadCharacter adds to it after an await, so it may be filled from continuations.
		/// </summary>
		ConcurrentBag<GameObject> loadedCollectionCharacters = new ConcurrentBag<GameObject>();
		public AlbumScreenCollectionPageItem LastSelectedCollectionPageItem;
		/// <summary>
		/// Cancelled on every page change and on close; LoadCharacter captures its token before
		/// awaiting, so a model finishing after its page was left is destroyed instead of shown.
		/// </summary>
		CancellationTokenSource pageCancellationTokenSource = new CancellationTokenSource();
		/// <summary>
		/// Invoked with false to stop the running page fade before a new one starts or the screen
		/// closes.
		/// </summary>
		TweenCancellationToken tweenCancellationToken = null;
		public DeferredAction OnShowAnimationCompleted = new DeferredAction();
		/// <summary>
		/// Used only for the location photo load, cancelled on each page setup and on removal from
		/// the stage.
		/// </summary>
		CancellationTokenSource cancellationTokenSource;
		List<DisplayObject> topObjects;
		List<DisplayObject> bottomObjects;
		List<DisplayObject> buttonObjects;
		List<object> fadeObjects;
		/// <summary>
		/// Original X of each grid cell, recorded the first time the cell is seen so the final-row
		/// centring shift below is undone before the next page is laid out.
		/// </summary>
		Dictionary<int, float> cellBaseX = new Dictionary<int, float>();

		/// <summary>
		/// The setter both persists the value in the screen's save data and broadcasts it as a
		/// network message.
		/// </summary>
		public string LastSelectedAlbumCharacter
		{
			get
			{
				return SaveData.LastSelectedAlbumCharacter;
			}
			set
			{
				SaveData.LastSelectedAlbumCharacter = value;
				TypedNetworkMessage<string>.Send(ENetworkMessageType.LastSelectedAlbumCharacter, value);
			}
		}

		Color LockedCharacterColor => Root.GetGlobalComponent<GameSettings>().LockedCharacterColorInAlbum;
		public override InteractiveObject BackKeyHandler => btnClose;
		AlbumPageDataHolder albumPageDataHolder => Root.GetGlobalComponent<AlbumPageDataHolder>();

		protected override void OnAddedToStage(object sender, System.EventArgs e)
		{
			base.OnAddedToStage(sender, e);
			// Album data is refreshed first because CollectionPageCount and the initial page are
			// read from it below.
			albumPageDataHolder.UpdateAlbumPageData();

			if (PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.tvOS)
			{
				this.Anchor(HorizontalAnchor.Right);
			}

			this.textTitle.AntiSpillType = AntiSpillType.AtFullWidth;
			this.textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.AlbumCollectionTitle");
			this.textTitle.X = this.book.X = this.collectionPage.X = Root.Instance.LocalViewport.Width / 2;
			// The chained assignment above puts the title's left edge at the viewport centre;
			// subtracting half its width centres it.
			this.textTitle.X -= this.textTitle.Width / 2;
			this.textTitle.Y += Root.topNotchSize;
			this.collectionPage.Y = this.book.Y = Root.Instance.LocalViewport.Height / 2 + 48;
			UserInterface.MovieClips.Topbar.Instance.Hide(true);
			this.collectionPage.Visible = false;
			this.btnClose.TouchTap += BtnClose_TouchTap;

			// Must be set before InitCollectionsPage, because page setup uses it to decide which
			// arrows are visible.
			CollectionPageCount = albumPageDataHolder.AlbumPages.Count;

			InitCollectionsPage();

			this.TouchBegin += this.SwipeBegin;
			this.X = 0;
			this.btnClose.Anchor(HorizontalAnchor.Right);

			StartShowAnimation();

			// Redirections aimed at this screen are handled by HandleRedirection.
			RedirectionHandler.SetComplete<AlbumRedirection>(HandleRedirection);
		}

		void InitCollectionsPage()
		{
			var latestUnlockedCharacter = Root.GetGlobalComponent<Progression>().GetLastUnlockedCharacterWithAlbumPage();
			int collectionPageIndex = albumPageDataHolder.GetCollectionPageForCharacter(latestUnlockedCharacter.Id);

			SetupCollectionsPage(collectionPageIndex);
		}

		void StartShowAnimation()
		{
			// Input stays disabled for the whole show animation and is re-enabled only in its
			// completion callback.
			FlashTools.DisableUiInput(true);

            Root.Instance.AudioGlobalActor?.StartAction("stop_sfx_amb_main_menu");

			// The groups are kept in fields because StartHideAnimation plays the reverse animation
			// on the same objects.
			topObjects = new List<DisplayObject>(){
				this.textTitle
			};

			bottomObjects = new List<DisplayObject>(){
				this.book,
				this.collectionPage
			};

			buttonObjects = new List<DisplayObject>(){
				this.btnClose
			};

			fadeObjects = new List<object>(){
				this.bg
			};

			FlashTools.StartShowAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () =>
			{
				// The map is hidden only once the screen fully covers it; Map may be null here.
				Root.GetGlobalComponent<MainMenuLogic>().Map?.Hide();
				OnShowAnimationCompleted.Invoke();
				FlashTools.DisableUiInput(false);
			});
		}

		protected override void OnResize(object sender, System.EventArgs e)
		{
			base.OnResize(sender, e);

			FlashTools.ResizeAndCenterBg(this.bg);

			// CenteringLandscape may move the page itself, then page and book are aligned on the
			// close button's X.
			CenteringLandscape();
			this.collectionPage.X = this.btnClose.X;
			this.book.X = this.collectionPage.X;
			this.collectionPage.Y = Root.Instance.LocalViewport.Height / 2 + 48;
			this.book.Y = this.collectionPage.Y;
		}

		async Task GoToPage(int collectionPageIndex)
		{
			// Wraps the index into range, e.g. with 5 pages, -1 % 5 is -1, plus 5 gives 4, and 5
			// becomes 0, so the range check further down holds whenever there is at least one
			// page.
			collectionPageIndex = collectionPageIndex % CollectionPageCount;

			if (collectionPageIndex < 0)
			{
				collectionPageIndex += CollectionPageCount;
			}

			// Old sources are cancelled before new ones are made, so loads started by the next
			// setup get the fresh token while stale loads and tweens stop.
			this.pageCancellationTokenSource?.Cancel();
			this.pageCancellationTokenSource = new CancellationTokenSource();

			this.tweenCancellationToken?.Invoke(false);
			this.tweenCancellationToken = new TweenCancellationToken();

			// Input is blocked during the fade-out so taps cannot start another page change
			// mid-transition.
			FlashTools.DisableUiInput(true);

			TweenProperties tp = new TweenProperties(new { Alpha = 0f }, 0f, Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut);

			await Tween.To(this.collectionPage, 200f, tp, this.tweenCancellationToken).WhenComplete();
			// The empty frame clears the old page before it is rebuilt.
			this.collectionPage.GotoAndStop("empty");
			FlashTools.DisableUiInput(false);

			if (collectionPageIndex >= 0 && collectionPageIndex < CollectionPageCount)
			{
				SetupCollectionsPage(collectionPageIndex);
			}

			// The fade-in is not awaited; it shares the tween token so the next page change can
			// stop it.
			Tween.To(this.collectionPage, 350f, new { Alpha = 1f }, this.tweenCancellationToken);
		}

		private void SetupCollectionsPage(int pageIndex)
		{
			this.collectionPage.GotoAndStop("portrait");

			// Removing before adding keeps exactly one subscription per arrow however often the
			// page is rebuilt.
			this.collectionPage.btnLeft.TouchTap -= BtnLeft_TouchTap;
			this.collectionPage.btnRight.TouchTap -= BtnRight_TouchTap;
			this.collectionPage.btnLeft.TouchTap += BtnLeft_TouchTap;
			this.collectionPage.btnRight.TouchTap += BtnRight_TouchTap;
			// Arrow sounds are muted here because the page-switch sound is played by
			// BtnLeft/BtnRight instead.
			this.collectionPage.btnLeft.TouchEndAudio = string.Empty;
			this.collectionPage.btnRight.TouchEndAudio = string.Empty;
			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.tvOS)
			{
				CenteringLandscape();
			}

			var currentPage = albumPageDataHolder.AlbumPages[pageIndex];
			string pageNumberForSkillType = "";
			// Receptionists pages get their order within that type appended, giving a header like
			// "TITLE 2".
			if (currentPage.CharacterType == CharacterType.Receptionists)
			{
				var pageNumber = albumPageDataHolder.OrderOfPageWithinType(currentPage);
				pageNumberForSkillType = string.Format(" {0}", pageNumber);
			}

			this.collectionPage.header.Label = currentPage.LocalizedTitle.ToUppercase() + pageNumberForSkillType;
			cancellationTokenSource?.Cancel();
			this.cancellationTokenSource = new CancellationTokenSource();
			MoreAsync.FireAndForgetTask(FlashTools.LoadLocationRenderAsync(collectionPage.locationRender, currentPage.PhotoId, cancellationTokenSource.Token));

			var charactersOnPage = GetCharactersOfPage(pageIndex).ToArray();

			CurrentPageIndex = pageIndex;
			this.collectionPage.Visible = true;
			// Arrows are hidden at the first and last page, so buttons never wrap.
			this.collectionPage.btnLeft.Visible = (pageIndex == 0) ? false : true;
			this.collectionPage.btnRight.Visible = (pageIndex + 1 < CollectionPageCount) ? true : false;

			// Models from the previous page are destroyed, then the bag is swapped for an empty
			// one atomically.
			this.loadedCollectionCharacters.ForEach(obj => obj.Destroy());
			Interlocked.Exchange(ref this.loadedCollectionCharacters, new ConcurrentBag<GameObject>());

			var inventory = Root.GetGlobalComponent<Inventory>();

			int firstEmptyCell = -1;

			for (int i = 0; i < AlbumPageData.maxCharactersOnPage; ++i)
			{
				var item = this.collectionPage.GetChildByName("item_" + i) as AlbumScreenCollectionPageItem;
				// Restores the cell's base X, or records it on first use.
				if (cellBaseX.TryGetValue(i, out var baseX))
					item.X = baseX;
				else
					cellBaseX[i] = item.X;
				if (i < charactersOnPage.Length)
				{
					var character = charactersOnPage[i];
					item.Visible = true;
					item.characterId = character.Id;

					// The cell matching the saved selection shows the selected frame and becomes
					// the current selection.
					if (LastSelectedAlbumCharacter == item.characterId)
					{
						item.GotoAndStop("selected");
						this.LastSelectedCollectionPageItem = item;
					}
					else
					{
						item.GotoAndStop("normal");
					}

					bool unlocked = character.IsUnlockedIn(inventory);
					// A non-empty TLE shows the skill icon even while the character is locked.
					bool smurfAlbum = !string.IsNullOrEmpty(character.TLE);
					item.chain.Visible = !unlocked;

					// Each model loads independently; completion order does not matter.
					MoreAsync.FireAndForgetTask(LoadCharacter(item, character, unlocked));

					item.iconSkill.Visible = unlocked || smurfAlbum;
					item.iconPhoto.Visible = item.progressBar.Visible = item.textProgress.Visible = item.textUnlockLevel.Visible = false;
					item.TouchTap -= CollectionItemTapped;
					item.TouchTap += CollectionItemTapped;

					if (unlocked || smurfAlbum)
					{
						item.iconSkill.GotoAndStop(character.UI_SkillType);
					}
					else
					{
						// A locked character shows one of three things: a progress bar if it is
						// the next to unlock, its unlock level if that is above zero, otherwise
						// the photo icon.
						int levelsCompleted = Root.GetGlobalComponent<PlayerSave>().LevelsCompleted;
						var nextLocked = HandleNewCharacters.GetNextLockedCharacter(levelsCompleted);
						if (character.Id == nextLocked?.Id)
						{
							var lastUnlocked = Root.GetGlobalComponent<CharacterDataTable>().EnabledCharacters.Where(ch => ch.UnlockLevel <= levelsCompleted && ch.IsUnlockedIn(Root.Instance.Inventory)).MaxByOrDefault(ch => ch.UnlockLevel);
							int lowerBound = lastUnlocked?.UnlockLevel ?? 0;
							int upperBound = nextLocked?.UnlockLevel ?? 0;
							// Example: last unlocked at level 10, next locked at 16, 13 levels
							// completed gives 0.5 on the bar and fraction arguments 3 and 6.
							item.progressBar.SetInitValue(GameMathExtension.InvLerpClamped(lowerBound, upperBound, levelsCompleted));
							item.textProgress.HtmlText = Root.Instance.Localization.FormatString("UI.Fraction", levelsCompleted - lowerBound, upperBound - lowerBound);
							item.textProgress.Visible = item.progressBar.Visible = true;
						}
						else if (character.UnlockLevel > 0)
						{
							item.textUnlockLevel.AntiSpillType = AntiSpillType.AtFullWidth;
							item.textUnlockLevel.HtmlText = Root.Instance.Localization.FormatString("UI.AlbumCharacterLevel", character.UnlockLevel);
							item.textUnlockLevel.Visible = true;
						}
						else
						{
							item.iconPhoto.Visible = true;
						}
					}
				}
				else
				{
					// Characters fill cells from index 0, so the first empty cell also marks where
					// the final row ends.
					if (firstEmptyCell < 0)
					{
						firstEmptyCell = i;
					}
					item.Visible = false;
					item.TouchTap -= CollectionItemTapped;
				}
			}

			int TotalCellPerRow = 4;

			if (firstEmptyCell >= 0 && firstEmptyCell < AlbumPageData.maxCharactersOnPage)
			{
				// Example: 6 characters give firstEmptyCell 6 and 2 used cells, so cells 4 and 5
				// shift right by (4-2)*0.5 = one cell distance; 8 characters give 0 used cells and
				// no shift; a full page never sets firstEmptyCell.
				int usedCellsInFinalRow = firstEmptyCell % TotalCellPerRow;
				// Final row is only missing > 0 and < 4 cells
				if (usedCellsInFinalRow > 0 && usedCellsInFinalRow < TotalCellPerRow)
				{
					// Get distance between 2 cells
					float cellDistance = collectionPage.GetChildByName("item_1").X - collectionPage.GetChildByName("item_0").X;
					// Move every cell in final row to their middle position, so it is align with rows above
					float movedDistance = (TotalCellPerRow - usedCellsInFinalRow) * 0.5f * cellDistance;
					for (int i = firstEmptyCell - usedCellsInFinalRow; i < firstEmptyCell; ++i)
					{
						collectionPage.GetChildByName("item_" + i).X += movedDistance;
					}
				}
			}
		}

		private IEnumerable<CharacterData> GetCharactersOfPage(int pageIndex)
		{
			return albumPageDataHolder.AlbumPages[pageIndex].CharactersOnPage;
		}

		private async Task LoadCharacter(AlbumScreenCollectionPageItem item, CharacterData character, bool characterUnlocked)
		{
			// The token is read before the await so cancellation is checked against the page that
			// started this load.
			var pageToken = this.pageCancellationTokenSource.Token;
			GameObject characterObject = await FlashTools.LoadCharacterAsync(item.render, character);
			// A stale model is destroyed, then OperationCanceledException ends this task before
			// the model is registered or shown.
			if (pageToken.IsCancellationRequested)
				characterObject?.Destroy();
			pageToken.ThrowIfCancellationRequested();

			this.loadedCollectionCharacters.Add(characterObject);
			characterObject.GetComponent<CharacterAnimationController>()?.ForceAnimation("pose_neutral", 0f, true, 0, true);
			// Locked characters are tinted with LockedCharacterColor and given the alternate rim
			// light textures.
			characterObject.SetFadeToColorEnabled(!characterUnlocked);
			if (!characterUnlocked)
			{
				characterObject.SetFadeToColorShaderParam(LockedCharacterColor);
				characterObject.ChangeRimLightTexture("Textures/Characters/rimlight.tga", "Textures/Characters/rimlight_2.tga");
			}
			// The placeholder is hidden only once the model is in place.
			item.placeholder.Visible = false;
		}

		private void CollectionItemTapped(object sender, TouchEventArgs touchEvent)
		{
			var itemMc = touchEvent.CurrentTarget as AlbumScreenCollectionPageItem;

			// If the character's mesh template is not installed, a DLC popup is shown and the
			// selection stays unchanged.
			if (Root.GetGlobalComponent<CharacterDataTable>().Characters.TryGetValue(itemMc.characterId, out var item))
			{
				if (!DlcManager.Instance.IsTemplateInstalled(item.Mesh, out var missingTemplate))
				{
					DlcManager.Instance.ShowDLCPopup(new[] { missingTemplate });
					return;
				}
			}

			// The previous cell's highlight is reset before the new one plays its select
			// animation.
			this.LastSelectedCollectionPageItem?.GotoAndStop("normal");
			this.LastSelectedCollectionPageItem = itemMc;
			itemMc.GotoAndPlay("select");
			Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_choose_character");

			LastSelectedAlbumCharacter = itemMc.characterId;

			// Opens the details screen for the tapped character on the menu stack.
			Root.Instance.MenuStack.Push(new CharacterDetails(itemMc.characterId, false));
		}

		protected override void OnRemovedFromStage(object sender, System.EventArgs e)
		{
			Root.Instance.AudioGlobalActor?.StartAction("sfx_amb_main_menu_beach");
			// Stops the photo load and ends any tracked swipe so stage handlers are not left
			// attached; SwipeEnd ignores its event argument.
			cancellationTokenSource?.Cancel();
			if (SwipeStartPosition != null)
				this.SwipeEnd(sender, null);
			base.OnRemovedFromStage(sender, e);
		}

		private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			Close();
		}

		private void SwipeBegin(object sender, TouchEventArgs touchEvent)
		{
			// Move and end are hooked on the stage so a drag leaving the screen is still followed.
			this.Stage.TouchMove += this.SwipeMove;
			this.Stage.TouchEnd += this.SwipeEnd;
			SwipeStartPosition = touchEvent.GlobalPos;
		}

		private void SwipeEnd(object sender, TouchEventArgs touchEvent)
		{
			this.Stage.TouchMove -= this.SwipeMove;
			this.Stage.TouchEnd -= this.SwipeEnd;
			SwipeStartPosition = null;
		}

		private void SwipeMove(object sender, TouchEventArgs touchEvent)
		{
			// The start point is reset after every move, so the 20-unit threshold applies to the
			// distance between two touch events, not the total drag; a leftward jump goes to the
			// next page and a rightward one to the previous.
			var delta = touchEvent.GlobalPos - SwipeStartPosition.Value;
			if (delta.X < -20)
			{
				BtnRight_TouchTap(sender, touchEvent);
				SwipeEnd(sender, touchEvent);
			}
			else if (delta.X > 20)
			{
				BtnLeft_TouchTap(sender, touchEvent);
				SwipeEnd(sender, touchEvent);
			}
			SwipeStartPosition = touchEvent.GlobalPos;
		}

		private void HandleRedirection(AlbumRedirection redirection)
		{
			// A redirection without a character leaves the current page as it is.
			if (redirection.ToCharacter != null)
			{
				int collectionPageIndex = albumPageDataHolder.GetCollectionPageForCharacter(redirection.ToCharacter);
				MoreAsync.FireAndForgetTask(GoToPage(collectionPageIndex));
			}
		}

		private void BtnRight_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			// Bounds are checked here, so buttons and swipes stop at the ends instead of relying
			// on GoToPage's wrapping.
			if (CurrentPageIndex + 1 < CollectionPageCount)
			{
				Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_switch_pages");
				MoreAsync.FireAndForgetTask(GoToPage(CurrentPageIndex + 1));
			}
		}
		private void BtnLeft_TouchTap(object sender, TouchEventArgs touchEvent)
		{
			if (CurrentPageIndex - 1 >= 0)
			{
				Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_switch_pages");
				MoreAsync.FireAndForgetTask(GoToPage(CurrentPageIndex - 1));
			}
		}

		/// <summary>
		/// Persisted as JSON under the key lastSelectedAlbumCharacter.
		/// </summary>
		public class AlbumScreenSaveData : BaseSaveData
		{
			[JsonProperty("lastSelectedAlbumCharacter")]
			public string LastSelectedAlbumCharacter { get; set; }
		}

		public class AlbumRedirection : Redirection
		{
			public string ToCharacter { get; }

			public AlbumRedirection(string toCharacter = null)
			{
				ToCharacter = toCharacter;
			}
		}

		private void Close()
		{
			// Unhooking first means repeated taps cannot start a second hide; pending loads and
			// the page fade are stopped too.
			this.btnClose.TouchTap -= BtnClose_TouchTap;
			this.pageCancellationTokenSource?.Cancel();
			this.tweenCancellationToken?.Invoke(false);
			StartHideAnimation();
		}

		private void StartHideAnimation()
		{
			FlashTools.DisableUiInput(true);

			// The map is shown before the hide animation so it is visible as the screen fades
			// away.
			Root.GetGlobalComponent<MainMenuLogic>().Map.Show();

			FlashTools.StartHideAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () =>
			{
				FlashTools.DisableUiInput(false);
				// The screen is popped only after the hide animation finishes.
				Root.Instance.MenuStack.Pop();
			});
		}

		internal void Reload()
		{
			// Redirects with the saved character, which HandleRedirection turns into a move to
			// that character's page.
			Redirect(new AlbumRedirection(SaveData.LastSelectedAlbumCharacter));
		}

		private void CenteringLandscape()
		{
			// Narrow viewport: the arrows sit beside the header at normal scale. Wide viewport:
			// they sit 200 units outside cells item_4 and item_7, scaled by 1.5.
			if (Root.Instance.LocalViewport.Width <= (this.book.Width + this.collectionPage.btnLeft.Width + 100))
			{
				this.collectionPage.btnRight.X = this.collectionPage.header.X + (this.collectionPage.header.Width / 2) + 32;
				this.collectionPage.btnLeft.X = this.collectionPage.header.X - (this.collectionPage.header.Width / 2) - 32;
				this.collectionPage.btnRight.Y = this.collectionPage.header.Y;
				this.collectionPage.btnLeft.Y = this.collectionPage.header.Y;
				this.collectionPage.btnRight.Scale = this.collectionPage.btnLeft.Scale = new Vector3(1, 1, 1);
			}
			else
			{
				this.collectionPage.btnRight.X = this.collectionPage.item_7.X + 200;
				this.collectionPage.btnLeft.X = this.collectionPage.item_4.X - 200;
				this.collectionPage.btnRight.Y = this.collectionPage.btnLeft.Y = 0;
				this.collectionPage.btnRight.Scale = this.collectionPage.btnLeft.Scale = new Vector3(1.5f, 1.5f, 1);
				this.collectionPage.X = this.book.X = this.btnClose.X;
				this.collectionPage.Y = this.book.Y = Root.Instance.LocalViewport.Height / 2 + 48;
			}

			// The title is always centred on the close button's X.
			this.textTitle.X = this.btnClose.X - this.textTitle.Width / 2;
		}
	}
}
