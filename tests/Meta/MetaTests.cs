extern alias server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Game.Components;
using Game.DataTables;
using Game.Rewards;
using Game.Album;
using Game.Characters;
using Game.Components.CampaignMap;
using Game.Scripts;
using Game.Inventories;
using Game.Levels;
using Game.Narrative;
using Game.PhotoWall;
using Game.PostProgress;
using Game.Scripts.Events;
using Game.Scripts.Quests;
using Game.Store;
using Game.Online;
using GameServer = server::Server.GameServer;
using UserInterface.MainMenuCommands;
using Game.Tutorials;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Meta
{
	// Economy and meta features through the global components of the main world, as the start creates them.
	public class MetaTests
	{
		static World World => TestApp.Start().World;

		// The main scene holds the save storage that every permanent component loads from.
		static T Global<T>() where T : class
		{
			var world = World;
			world.GetGlobalComponent<PlayerSaveStorage>();
			// the start button reloads the level table before the map (Splash.StartGame)
			if (world.GetGlobalComponent<LevelDataTable>().Levels == null)
				world.GetGlobalComponent<LevelDataTable>().Reload();
			// the main scene's narrative mode is disabled until a story starts
			if (!world.Root.AllComponents.OfType<NarrativeMode>().Any())
			{
				var narrative = world.LevelComponents.AddGameObject(null, "NarrativeMode", options: CreateOptions.SuspendCreate);
				narrative.AddComponent<NarrativeMode>().Enabled = false;
				narrative.FinishCreate();
			}
			// RewardFacade takes the reward managers active when it starts; the scene has them all.
			foreach (var manager in new[] { typeof(Economy), typeof(LifeManager), typeof(Inventory), typeof(CharacterManager), typeof(CharacterRewardManager), typeof(AvatarRewardManager) })
				world.GetGlobalComponent(manager);
			return world.GetGlobalComponent<T>();
		}

		static void SetBalance(CurrencyType currency, long amount)
		{
			var economy = Global<Economy>();
			economy.Gain(currency, amount - economy.GetBalance(currency));
		}

		[Fact]
		public void LivesRegenerateAfterTheirIntervalAndNoneLeftMeansNoPlay()
		{
			var lives = Global<LifeManager>();
			var economy = Global<Economy>();
			Global<LevelManager>();
			economy.TryGetData(CurrencyType.Life, out var life);
			SetBalance(CurrencyType.Life, life.AbsoluteMaxLimit);

			lives.LoseLife(CurrencyType.Life, life.AbsoluteMaxLimit);
			Assert.Equal(0, lives.NumberOfLives(CurrencyType.Life));
			Assert.False(lives.CanPlay(CurrencyType.Life));

			// one interval and a bit ago on the clock the manager reads
			lives.SaveData.Lives[CurrencyType.Life].PrevLifeGenerationTime -= TimeSpan.FromSeconds(life.GenerationTime + 10);
			TestApp.Tick();
			Assert.Equal(1, lives.NumberOfLives(CurrencyType.Life));
			Assert.True(lives.CanPlay(CurrencyType.Life));
			Assert.InRange(lives.GetRemainingTimeUntilLifeGeneration(CurrencyType.Life).TotalSeconds, life.GenerationTime - 20, life.GenerationTime - 5);

			lives.LoseLife(CurrencyType.Life);
			Assert.True(lives.Add(new LifeManager.InfiniteLivesItemTimeData { Id = "InfiniteLives", Minutes = 30, Type = CurrencyType.Life }));
			Assert.True(lives.CanPlay(CurrencyType.Life));
			lives.LoseLife(CurrencyType.Life);
			Assert.Equal(0, lives.NumberOfLives(CurrencyType.Life));
			lives.SaveData.Lives[CurrencyType.Life].InfiniteLivesEndTime = DateTimeOffset.MinValue;
			Assert.False(lives.CanPlay(CurrencyType.Life));

			Assert.Equal(life.AbsoluteMaxLimit, lives.RefillLives(CurrencyType.Life));
			Assert.Equal(life.AbsoluteMaxLimit, lives.NumberOfLives(CurrencyType.Life));
		}

		// The server's remote config (Data/Server/hestia_config.json) applied as the main menu applies it after login:
		// its offline store holds what the screens sell for gold.
		static StoreManager ShippedStore()
		{
			Tests.Save.SaveTests.LoadedSave();
			Tests.Save.SaveTests.Deliver(ENetworkMessageType.HESTIA_CONFIG, new JObject {
				["config"] = File.ReadAllText(Path.Combine(TestApp.DataPath, "Server", "hestia_config.json")), ["slot"] = 0, ["forced"] = true });
			World.GetGlobalComponent<EasyOnlineComponent>().ApplyHestiaConfig(true);
			return Global<StoreManager>();
		}

		[Fact]
		public void EveryGoldPurchaseOfTheScreensIsInTheShippedStore()
		{
			var store = ShippedStore();
			var pois = Global<CampaignDataTable>().Locations.SelectMany(l => l.Pois).ToList();
			var ids = new[] { "RefillLives", "TLERefillLives" }
				.Concat(Enumerable.Range(1, 10).SelectMany(i => new[] { "FiveMoves" + i, "TLEFiveMoves" + i }))
				.Concat(new[] { "BoosterRocket", "BoosterBomb", "BoosterDiscoBall", "BoosterHammer", "BoosterSkillCharge", "BoosterRearrange", "BoosterRowClearer", "BoosterColumnClearer" })
				.Concat(pois.SelectMany(p => p.CustomizationPrices).Concat(pois.Select(p => p.PhotoPriceTier)).Where(id => !string.IsNullOrEmpty(id)));
			var items = ids.Distinct().ToDictionary(id => id, store.GetStoreItem);
			items["the skill charge"] = Global<CharacterManager>().GetSkillChargeItem();
			foreach (var (id, item) in items)
				Assert.True(item.IsValid && item.Price.Currency == CurrencyType.Gold && item.Price.Amount > 0, id);
		}

		[Fact]
		public void TheLivesRefillIsPaidInGoldAndRefusedWithoutEnoughGold()
		{
			var economy = Global<Economy>();
			var refill = ShippedStore().GetStoreItem("RefillLives");
			SetBalance(CurrencyType.PurchasedGold, 0);
			SetBalance(CurrencyType.Gold, refill.Price.Amount + 10);
			long shortfall = -1;
			Action<TaskCompletionSource<bool>, long> showIap = (completion, missing) => { shortfall = missing; completion.SetResult(false); };
			// the shop the UI would open for the shortfall, answered here as closed without a purchase
			var events = Global<EventManager>();
			var uiShowIap = events.UI_ShowIAP;
			events.UI_ShowIAP = showIap;
			try
			{
				Assert.True(Run(() => refill.Buy(null)));
				Assert.Equal(10, economy.GetBalance(CurrencyType.Gold));
				Assert.False(refill.CanBuy());
				Assert.False(Run(() => refill.Buy(null)));
				Assert.Equal((long)refill.Price.Amount - 10, shortfall);
				Assert.Equal(10, economy.GetBalance(CurrencyType.Gold));
			}
			finally
			{
				events.UI_ShowIAP = uiShowIap;
			}
		}

		[Fact]
		public void MixedRewardsGoToTheirManagersAndSpendingNeedsTheBalance()
		{
			var economy = Global<Economy>();
			var rewards = Global<RewardFacade>();
			SetBalance(CurrencyType.Gold, 0);
			SetBalance(CurrencyType.ActionPoint, 0);
			rewards.Add("Gold", 40);
			rewards.Add("ActionPoint", 2);
			Assert.Equal(40, economy.GetBalance(CurrencyType.Gold));
			Assert.Equal(2, economy.GetBalance(CurrencyType.ActionPoint));
			Assert.False(economy.Spend(CurrencyType.ActionPoint, 3));
			Assert.True(economy.Spend(CurrencyType.ActionPoint, 2));
			Assert.Equal(0, economy.GetBalance(CurrencyType.ActionPoint));
		}

		// Runs the game's async code on the application's context, as the host's thread does, ticking until it ends.
		static T Run<T>(Func<Task<T>> start)
		{
			var previous = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(World.Context);
			try
			{
				var task = start();
				for (int i = 0; i < 600 && !task.IsCompleted; i++)
					TestApp.Tick();
				Assert.True(task.IsCompleted, "the game's task did not end");
				return task.GetAwaiter().GetResult();
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(previous);
			}
		}

		// The game's network work continues on the application's context, run by frames, as under the host.
		static bool TickUntil(Func<bool> done)
		{
			var previous = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(World.Context);
			try
			{
				var clock = System.Diagnostics.Stopwatch.StartNew();
				while (!done() && clock.Elapsed.TotalSeconds < 20)
				{
					TestApp.Tick();
					Thread.Sleep(2);
				}
				return done();
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(previous);
			}
		}

		// Game code that starts async work (placing a character, loading a mesh) continues on the application's context.
		static void OnApp(Action action) => Run(() => { action(); return Task.FromResult(true); });

		// The map shows an island once the main menu is entered.
		static Map MapOnAnIsland()
		{
			var map = Global<MainMenuLogic>().Map;
			// back on the main menu's scene if a test left it for a level
			if (map == null || map.Destroyed)
			{
				Run(async () => { await Global<LevelManager>().LoadMainMenu(); return true; });
				TestApp.Tick(2);
				map = Global<MainMenuLogic>().Map;
			}
			// the tutorial's A/B version is drawn when the tutorial manager first starts; another test may have reset it
			Global<TutorialManager>().SaveData.ABVersion ??= TutorialABTestVersion.A;
			if (map.CurrentLocation == null)
				Run(() => map.SwitchToLocation(Global<CampaignDataTable>().Locations[0]));
			return map;
		}

		static void GainCharacter(string id)
		{
			var character = Global<CharacterDataTable>().Characters[id];
			MapOnAnIsland();
			if (!character.IsUnlockedIn(Global<Inventory>()))
				OnApp(() => Global<Inventory>().AddItem(character, 1));
		}

		[Fact]
		public void QuestChainStartsCountsItsEventAndClaimStartsTheNextQuest()
		{
			var quests = Global<QuestManager>();
			var economy = Global<Economy>();
			Global<TutorialManager>().SetTutorialFinished("QuestsTutorial");
			// quests come after the first levels (Config QuestUnlockLevel)
			var completed = Global<LevelManager>().MainLevelLine.LevelsCompleted;
			Global<LevelManager>().MainLevelLine.LevelsCompleted = 3;
			try
			{
			GainCharacter("C_Mickey");
			quests.SaveData.FinishedQuests.Remove("C_Mickey");
			if (quests.OngoingQuests.TryGetValue("C_Mickey", out var old))
				quests.FinishQuest(old);
			quests.SaveData.FinishedQuests.Remove("C_Mickey");

			quests.TryToStartQuests();
			var quest = quests.OngoingQuests["C_Mickey"];
			Assert.Equal("Q_Mickey_Win1", quest.QuestId);
			Assert.False(quest.Fulfilled);
			Assert.Null(quests.TryToStartQuests("C_Mickey"));

			// A win with the character counts only inside a level (the quest checks the character loaded there); the
			// progress it saves is checked again when the manager starts with the save.
			((WinLevelsUsingCharacterQuest)quest).WinAmount = 1;
			Global<PlayerSave>().UpdateClientId(); // as the login does; the save is written from then on
			TestApp.Tick();
			Assert.True(Global<PlayerSaveStorage>().SerializeAll());
			quests.GameObject.RemoveComponent(quests);
			quests = Global<QuestManager>();
			quest = quests.OngoingQuests["C_Mickey"];
			Assert.True(quest.Fulfilled);

			// the claim on the task list's quests tab, the fulfilled quest's row first
			var gold = economy.GetBalance(CurrencyType.Gold);
			var progression = Global<Progression>();
			var list = new UserInterface.Screens.StoriesQuests(progression.CreateActiveMainStories().ToList(), progression.CreateComingStories().ToList());
			OnApp(() => UserInterface.Root.Instance.MenuStack.Push(list));
			TestApp.Tap(list, "hitzoneQuests");
			TestApp.Tap(list, "btnClaim");
			Assert.Equal(gold + 50, economy.GetBalance(CurrencyType.Gold));
			Assert.Equal("Q_Mickey_Skill1", quests.OngoingQuests["C_Mickey"].QuestId);
			TestApp.Tap(list, "btnClose");
			Assert.True(TickUntil(() => !UserInterface.Root.Instance.MenuStack.Contains(list)));
			Assert.Equal(1, quests.FinishedQuests["C_Mickey"]);
			// a claimed quest is no longer ongoing: it cannot be claimed in its character's place again
			Assert.NotSame(quest, quests.OngoingQuests["C_Mickey"]);
			}
			finally
			{
				Global<LevelManager>().MainLevelLine.LevelsCompleted = completed;
			}
		}

		[Fact]
		public void TwoTapsOnCloseOfTheNewLevelsPopupCloseOnlyThePopup()
		{
			TestApp.Tick(2);
			var below = new UserInterface.Screens.PostProgressNewLevels();
			var popup = new UserInterface.Screens.PostProgressNewLevels();
			OnApp(() => { UserInterface.Root.Instance.MenuStack.Push(below); UserInterface.Root.Instance.MenuStack.Push(popup); });
			TestApp.Tap(popup, "btnClose");
			OnApp(() => popup.btnClose.DispatchTouchTap(new Ixtarex.Engine.UI.Flash.Display.TouchEventArgs(Ixtarex.Engine.UI.Flash.Display.TouchEventArgs.TouchType.TAP, true, false)));
			Assert.True(TickUntil(() => !UserInterface.Root.Instance.MenuStack.Contains(popup)));
			TestApp.Tick(60);
			Assert.True(UserInterface.Root.Instance.MenuStack.Contains(below));
			OnApp(() => UserInterface.Root.Instance.MenuStack.Remove(below));
		}

		[Fact]
		public void AfterTheMainLineTheServersPostProgressIdsAreTheNextLevels()
		{
			var levels = Global<LevelManager>();
			var post = Global<PostProgressManager>();
			var online = Global<EasyOnlineComponent>();
			var completed = levels.MainLevelLine.LevelsCompleted;
			var given = (online.LocalHost, online.LocalPort, online.OverrideCredential);
			var data = Path.Combine(Path.GetTempPath(), "meta-server-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(data);
			Directory.CreateSymbolicLink(Path.Combine(data, "Design"), Path.Combine(TestApp.DataPath, "Design"));
			var gameServer = new GameServer(data, 0) { Log = _ => { } };
			gameServer.Start();
			levels.MainLevelLine.LevelsCompleted = levels.AvailableLevelCount(LevelType.Main);
			try
			{
				Assert.False(levels.HasNextLevel(LevelType.Main));
				(online.LocalHost, online.LocalPort, online.OverrideCredential) = ("127.0.0.1", gameServer.Port, "anonymous:" + Guid.NewGuid().ToString("N"));
				OnApp(() => online.EasyConnect());
				Assert.True(TickUntil(() => online.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE));
				// the main menu's arrival asks the server (GET_POST_PROGRESS_LEVELS); its PostProgressPattern picks the ids
				post.HasNewLevels = false;
				OnApp(() => Global<EventManager>().OnEnterMainMenu(new global::Game.Scripts.Events.EnterMainMenuEventArgs(false)));
				Assert.True(TickUntil(() => post.HasNewLevels));
				// the main menu's start-up command announces them, to a new player with the end-of-content screen
				Assert.True(new ShowPostProgressNewLevelsCommand().CanExecute());
				Assert.Equal(PostProgressState.Unknown, post.PostProgressState);
				Assert.True(levels.HasPlayableLevel());
				var next = levels.GetNextLevelData(LevelType.PostProgress);
				Assert.Equal("Levels/Level_003", next.Id);
				Assert.Equal("Gold", Assert.Single(post.RewardPools[next]).Id);
				Assert.Equal(new[] { "Levels/Level_003" }, post.SaveData.CurrentLevels);

				// one unknown id leaves the line as it was
				post.SetNewPostProgressLevels(new List<string> { "Levels/Level_004", "Levels/NoSuchLevel" });
				Assert.Equal("Levels/Level_003", levels.GetNextLevelData(LevelType.PostProgress).Id);
			}
			finally
			{
				gameServer.Dispose();
				(online.LocalHost, online.LocalPort, online.OverrideCredential) = given;
				levels.MainLevelLine.LevelsCompleted = completed;
				Global<PlayerSave>().SaveData.LevelsCompleted.Remove(LevelType.PostProgress);
				// no new post-progress levels left for the main menu's start-up popups of other tests
				post.HasNewLevels = false;
				try { Directory.Delete(data, true); } catch (IOException) { }
			}
		}

		[Fact]
		public void ASavedPostProgressLevelThatTheTableNoLongerHasIsLeftOutWhenTheLevelsLoad()
		{
			var levels = Global<LevelManager>();
			var post = Global<PostProgressManager>();
			var saved = post.SaveData.CurrentLevels;
			// a save from before a data update dropped one of its post-progress levels
			post.SaveData.CurrentLevels = new HashSet<string> { "Levels/NoSuchLevel", "Levels/Level_003" };
			try
			{
				post.LoadPostProgressLevels();
				Assert.Equal(new[] { "Levels/Level_003" }, levels.LevelLines[LevelType.PostProgress].Levels.Select(l => l.Id));
				Assert.Equal("Gold", Assert.Single(post.RewardPools[post.PostProgressLevels[0]]).Id);
			}
			finally
			{
				post.SaveData.CurrentLevels = saved;
				post.LoadPostProgressLevels();
			}
		}

		[Fact]
		public void ARetakenPhotoTurnsTheCameraByItsSavedDollyAgain()
		{
			const string story = "Loc1_Building1_Narrative";
			var poi = MapOnAnIsland().FindPoiByNarrative(story);
			var narrative = Global<NarrativeMode>();
			// the story's last mesh holds its photo camera
			Assert.True(Run(async () => { await poi.SetMesh(Global<Campaign>().GetFinalMeshPOI(poi.POIData)); return true; }));
			Assert.True(TickUntil(() => poi.PhotoNode?.AllComponents.OfType<NarrativeCamera>().Any() == true));
			// the saved photo, as the narrative's save holds it
			var photo = Newtonsoft.Json.JsonConvert.DeserializeObject<NarrativePhotoData>("{\"NarrativeId\": \"" + story + "\", \"CameraZoomPercentage\": 50.0, \"CameraDollyPercentage\": 75.0}");
			NarrativeCamera camera = null;
			try
			{
				// the player's shot: the dolly slider moved to 75%
				OnApp(() => camera = narrative.ActivateNarrativePhotoCamera(poi.PhotoNode));
				var facing = camera.TargetCamera.GameObject.WorldRotation;
				OnApp(() => camera.UpdateDolly(75));
				var turned = camera.TargetCamera.GameObject.WorldRotation;
				Assert.NotEqual(facing, turned);
				OnApp(narrative.DeactivateNarrativePhotoCamera);

				// its retake (RecreateNarrativePhoto) activates the camera again and sets the saved shot
				OnApp(() => camera = narrative.ActivateNarrativePhotoCamera(poi.PhotoNode));
				Assert.Equal(facing, camera.TargetCamera.GameObject.WorldRotation);
				OnApp(() => camera.SetFromPhotoData(photo));
				Assert.Equal(turned, camera.TargetCamera.GameObject.WorldRotation);
			}
			finally
			{
				OnApp(narrative.DeactivateNarrativePhotoCamera);
			}
		}

		[Fact]
		public void ACharacterUnlockedByProgressIsGrantedOnceStartsItsQuestsAndItsSelectionIsSaved()
		{
			TestApp.Tick(2);
			var levels = Global<LevelManager>();
			var inventory = Global<Inventory>();
			var quests = Global<QuestManager>();
			var minnie = Global<CharacterDataTable>().Characters["C_Minnie"];
			Global<TutorialManager>().SetTutorialFinished("QuestsTutorial");
			var completed = levels.MainLevelLine.LevelsCompleted;
			levels.MainLevelLine.LevelsCompleted = 2;
			try
			{
				inventory.SaveData.Items.Remove(minnie);
				if (quests.OngoingQuests.TryGetValue("C_Minnie", out var old))
					quests.FinishQuest(old);
				quests.SaveData.FinishedQuests.Remove("C_Minnie");
				var photos = Global<NarrativeMode>().SaveData.NarrativePhotos.Keys;

				MapOnAnIsland();
				Assert.Same(minnie, HandleNewCharacters.GetUnlockedCharacter(2, photos));
				// the reveal that ShowNewCharacter pushes (the character's art is a blank placeholder), then the grant
				var stack = UserInterface.Root.Instance.MenuStack;
				var reveal = new UserInterface.Screens.GetCharacter(minnie);
				OnApp(() => stack.Push(reveal));
				OnApp(() => UserInterface.Root.Instance.Inventory.AddItem(minnie, 1));
				Assert.True(TickUntil(() => reveal.btnClaim.MouseEnabled));
				Assert.True(reveal.btnClaim.Visible);
				OnApp(() => stack.Remove(reveal));
				Assert.True(minnie.IsUnlockedIn(inventory));
				Assert.Null(HandleNewCharacters.GetUnlockedCharacter(2, photos));
				Assert.Equal("Q_Minnie_Skill1", quests.OngoingQuests["C_Minnie"].QuestId);

				// the selector in the level intro (its per-skill filter needs the level scene)
				CharacterManager.CharacterFilterDisable();
				try
				{
					Global<CharacterManager>().SelectedCharacter = minnie;
					Assert.Same(minnie, Global<CharacterManager>().SelectedCharacter);
				}
				finally
				{
					CharacterManager.CharacterFilterReset();
				}
				Global<PlayerSave>().UpdateClientId();
				TestApp.Tick();
				Assert.True(Global<PlayerSaveStorage>().SerializeAll());
				Assert.Equal("C_Minnie", (string)Global<PlayerSaveStorage>().GetToken("CharacterManager.selectedCharacter"));
			}
			finally
			{
				levels.MainLevelLine.LevelsCompleted = completed;
			}
		}

		[Fact]
		public void AStoryAdvancesOnActionPointsAndItsPhotoIsSavedWhereTheNarrativeReadsIt()
		{
			const string story = "Loc1_Building2_Narrative";
			MapOnAnIsland();
			var narrative = Global<NarrativeMode>();
			var economy = Global<Economy>();
			narrative.SaveData.LastNarrativeSteps.Remove(story);
			narrative.SaveData.NarrativePhotos.Remove(story);
			var poi = Global<CampaignDataTable>().POIsByNarrativeID[story];

			Assert.True(Run(() => Global<MainMenuLogic>().StartNarrativeOnPOI(poi, null)));
			// the mesh reveal effect's template is absent art without its animator
			NarrativeMode.SkipCinematic = true;
			try
			{
				Assert.Equal("01", narrative.CurrentStep.Id);
				Assert.True(Run(() => Task.FromResult(narrative.ToNextStep())));
				Assert.Equal(NarrativeStepType.ActionPrompt, narrative.CurrentStep.Type);

				SetBalance(CurrencyType.ActionPoint, 0);
				Assert.False(narrative.ToNextStep());
				Assert.Equal("02", narrative.CurrentStep.Id);
				// the narrative screen then shows the out-of-action-points screen, which gives input back once shown
				var stack = UserInterface.Root.Instance.MenuStack;
				var outOfPoints = new UserInterface.Screens.OutOfActionPoints(false);
				OnApp(() => stack.Push(outOfPoints));
				Assert.True(TickUntil(() => !UserInterface.Layers.UICover.Visible));
				OnApp(() => stack.Remove(outOfPoints));

				SetBalance(CurrencyType.ActionPoint, 3);
				while (narrative.CurrentStep.Type != NarrativeStepType.PhotoShoot)
					Assert.True(narrative.ToNextStep());
				Assert.Equal(0, economy.GetBalance(CurrencyType.ActionPoint));
				Assert.Equal("05", narrative.LastNarrativeSteps[story]);
				Assert.False(Global<Progression>().IsNarrativeCompleted(story));

				// the narrative screen's photo: the photo camera of the step's mesh, its picture kept as the story's photo
				var photoPoi = Global<MainMenuLogic>().Map.FindPoiByNarrative(story);
				OnApp(narrative.ToNextMesh);
				Assert.True(TickUntil(() => photoPoi.PhotoNode.AllComponents.OfType<NarrativeCamera>().Any()));
				var camera = narrative.ActivateNarrativePhotoCamera();
				var picture = camera.TakePhoto(400, 300, Vector3.One);
				picture.SaveToFile(NarrativePhotoData.GetPhotoPathForNarrativeId(story));
				picture.Dispose();
				Assert.True(narrative.FinishStory());
				narrative.AddNarrativePhotoData(new NarrativePhotoData(story));
				narrative.Completed(true);
				narrative.LeavePhotoMode();

				Assert.True(narrative.HasPhoto(story));
				Assert.True(Global<Progression>().IsNarrativeCompleted(story));
				Assert.DoesNotContain(narrative.FindMissingPhotos(), photo => photo.NarrativeId == story);
				Assert.Equal(0x89, File.ReadAllBytes(narrative.SaveData.NarrativePhotos[story].PhotoPath)[0]);
			}
			finally
			{
				NarrativeMode.SkipCinematic = false;
				narrative.Enabled = false;
			}
		}

		[Fact]
		public void ABoughtCustomizationIsSetOnTheLandmark()
		{
			var map = MapOnAnIsland();
			var campaign = Global<Campaign>();
			var poi = map.CurrentLocation.Pois.First(p => p.POIData.POI == "Loc1_Building1");
			var price = ShippedStore().GetStoreItem(poi.POIData.CustomizationPrice1);
			SetBalance(CurrencyType.PurchasedGold, 0);
			SetBalance(CurrencyType.Gold, price.Price.Amount + 20);

			// POICustomization's buy, then the chosen style on the map
			Assert.True(Run(() => price.Buy(null)));
			OnApp(() => map.SetPoiCustomization(poi, 1, new PoiMeshParameters { Unlocked = true }, RevealParameters.None));
			Assert.Equal(20, Global<Economy>().GetBalance(CurrencyType.Gold));
			Assert.Equal(1, campaign.GetCustomizationOfPOI(poi.POIData));
			Assert.Equal(1, campaign.Customizations["Loc1_Building1"]);
		}

		[Fact]
		public void AlbumPagesShowEachIslandsCharactersThenTheEventCharactersAndATappedCharacterOpensItsDetails()
		{
			GainCharacter("C_MinnieVacation");
			var album = Global<AlbumPageDataHolder>();
			album.UpdateAlbumPageData();

			Assert.Equal(new[] { "Loc1", "Loc2" }, album.AlbumPages.Where(page => page.IsIslandPage).Select(page => page.Location.Id));
			var minniesPage = album.AlbumPages[album.GetCollectionPageForCharacter("C_Minnie")];
			Assert.Equal("POIs.Loc1", minniesPage.LocalizationId);
			Assert.Equal(new[] { "C_Mickey", "C_Minnie" }, minniesPage.CharactersOnPage.Select(c => c.Id));
			var eventPage = album.AlbumPages[album.GetCollectionPageForCharacter("C_MinnieVacation")];
			Assert.Equal(CharacterType.TLEReward, eventPage.CharacterType);
			Assert.Equal("UI.Album.EventCharacters", eventPage.LocalizationId);
			Assert.Equal("Album_Events", eventPage.PhotoId);

			// the main menu's album button (open once the second character is unlocked): the screen, then a character's details
			GainCharacter("C_Minnie");
			Assert.True(Global<Features>().IsAlbumEnabled);
			var stack = UserInterface.Root.Instance.MenuStack;
			var screen = new UserInterface.Screens.AlbumScreen();
			OnApp(() => stack.Push(screen));
			TestApp.Tick(60);
			try
			{
				var items = screen.collectionPage.EnumerateAllChildren<UserInterface.MovieClips.AlbumScreenCollectionPageItem>().Where(item => item.Visible);
				Assert.Equal(new[] { "C_Mickey", "C_Minnie" }, items.Select(item => item.characterId));
				OnApp(() => items.First().DispatchTouchTap(new Ixtarex.Engine.UI.Flash.Display.TouchEventArgs(Ixtarex.Engine.UI.Flash.Display.TouchEventArgs.TouchType.TAP, true, true)));
				TestApp.Tick(2);
				Assert.IsType<UserInterface.Screens.CharacterDetails>(stack.Top);
				OnApp(() => stack.Remove(stack.Top));
			}
			finally
			{
				OnApp(() => stack.Remove(screen));
			}
		}

		[Fact]
		public void AComingSoonCharacterDetailsStaysOpenWhenItsArrowIsTapped()
		{
			MapOnAnIsland();
			var stack = UserInterface.Root.Instance.MenuStack;
			var details = new UserInterface.Screens.CharacterDetails(string.Empty);
			OnApp(() => stack.Push(details));
			TestApp.Tick(2);
			try
			{
				OnApp(() => details.btnRight.DispatchTouchTap(new Ixtarex.Engine.UI.Flash.Display.TouchEventArgs(Ixtarex.Engine.UI.Flash.Display.TouchEventArgs.TouchType.TAP, true, true)));
				TestApp.Tick(2);
				Assert.Same(details, stack.Top);
			}
			finally
			{
				OnApp(() => stack.Remove(details));
			}
		}

		static void CompleteStory(string narrativeId)
		{
			var narrative = Global<NarrativeMode>();
			narrative.SaveData.LastNarrativeSteps[narrativeId] = "05";
			narrative.AddNarrativePhotoData(new NarrativePhotoData(narrativeId));
		}

		[Fact]
		public void APhotoWallSegmentGivesItsRewardsOnlyOnceAllItsStoriesHavePhotos()
		{
			MapOnAnIsland();
			// the photo wall of the main menu's scene
			var wall = World.Root.AllComponents.OfType<PhotoWallCollection>().Single();
			var narrative = Global<NarrativeMode>();
			foreach (var story in new[] { "Loc1_Building1_Narrative", "Loc1_Building2_Narrative" })
			{
				narrative.SaveData.LastNarrativeSteps.Remove(story);
				narrative.SaveData.NarrativePhotos.Remove(story);
			}
			var economy = Global<Economy>();
			var gold = economy.GetBalance(CurrencyType.Gold);

			CompleteStory("Loc1_Building1_Narrative");
			Assert.False(wall.ClaimRewardsIfAny("Loc1_Building1_Narrative", out _));
			Assert.Equal(gold, economy.GetBalance(CurrencyType.Gold));

			CompleteStory("Loc1_Building2_Narrative");
			Assert.True(wall.ClaimRewardsIfAny("Loc1_Building2_Narrative", out var reward));
			Assert.Equal("Gold", Assert.Single(reward.RewardPoolData).Id);
			Assert.Equal(gold + 100, economy.GetBalance(CurrencyType.Gold));
		}
	}
}
