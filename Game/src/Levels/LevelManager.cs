/*
 * Builds one LevelLine per LevelType from the level tables, keeping only levels with a positive
 * LevelOrder, sorted by it, and rebuilds a line whenever its table refreshes, pushing each new
 * line through LevelLineChanged. OnStart must run before anything else, since it resolves the
 * tables and event manager and subscribes the refresh handlers that OnStop removes. CurrentLevel
 * is the shared state: null means the main menu, and every load sets it before the scene work
 * starts so event subscribers see the new level. Loading a scene raises SceneLoading, then
 * SceneLoadingFinished, then loads the file, then raises SceneLoaded, awaiting the tasks
 * subscribers add at each step. Availability queries read the lines, with the main count capped by
 * the config value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Game.Components;
using Game.DataTables;
using Game.PostProgress;
using Game.Scripts.Events;
using Game.Tutorials;

[assembly:InjectAspects(@"Game")]
namespace Game.Levels
{
    [ComponentSystem(ComponentSystemCreationMode.Type)]
    public class LevelManager : ComponentSystem, ICanUpdateCurrentLevel, IFastAccess
    {
        /// <summary>
        /// Id searched for in the main table to find the fallback level used when a scene is
        /// running without a CurrentLevel.
        /// </summary>
        const string defaultLevelId = "Default";
        /// <summary>
        /// Loaded by LoadMainMenu and compared against World.CurrentLevelPath to tell the menu
        /// scene apart from a level.
        /// </summary>
        const string mainMenuLevelPath = "Levels/MainMenu.level";

        public event EventHandler<SceneLoadEventArgs> SceneLoading;
        public event EventHandler<SceneLoadEventArgs> SceneLoadingFinished;
        public event EventHandler<SceneLoadEventArgs> SceneLoaded;

        #region Level Properties
        /// <summary>
        /// Null until the main table has been loaded through UpdateLevels.
        /// </summary>
        public LevelLine MainLevelLine =>
            levelLines.TryGetValue(LevelType.Main, out var line) ? line : null;
        public IReadOnlyDictionary<LevelType, LevelLine> LevelLines => levelLines;
        public LevelInfo CurrentLevel { get; private set; }

        public bool IsInMainMenu => CurrentLevel == null;

        /// <summary>
        /// Before the main line exists, the count comes from the player save instead.
        /// </summary>
        public int LevelsCompleted => MainLevelLine?.LevelsCompleted ?? PlayerSave.LevelsCompleted;

        /// <summary>
        /// Null means no config cap on the number of main levels.
        /// </summary>
        public int? ConfigAvailableLevelsCount => ConfigDataTable.Config.AvailableLevels;

        /// <summary>
        /// Example: LevelsCompleted 3 gives true, 2 gives false.
        /// </summary>
        public bool AfterHardTutorialLevel => LevelsCompleted > 2;
        #endregion

        #region Reactive Streams

        /// <summary>
        /// Each read builds a new observable whose subscription attaches a handler to the event and
        /// whose disposal detaches it; handlers run inside the Invoke call, so tasks added to the
        /// args' reactions there are awaited by the loader.
        /// </summary>
        public IObservable<SceneLoadEventArgs> WheneSceneLoading =>
            Observable.FromEventPattern<SceneLoadEventArgs>(
                h => SceneLoading += h,
                h => SceneLoading -= h)
                .Select(ep => ep.EventArgs);
        public IObservable<SceneLoadEventArgs> WheneSceneLoadingFinished =>
            Observable.FromEventPattern<SceneLoadEventArgs>(
                    h => SceneLoadingFinished += h,
                    h => SceneLoadingFinished -= h)
                .Select(ep => ep.EventArgs);
        public IObservable<SceneLoadEventArgs> WheneSceneLoaded =>
            Observable.FromEventPattern<SceneLoadEventArgs>(
                    h => SceneLoaded += h,
                    h => SceneLoaded -= h)
                .Select(ep => ep.EventArgs);

        /// <summary>
        /// A plain Subject, so a subscriber only sees line changes made after it subscribed.
        /// </summary>
        public IObservable<LevelLineChangeEventArgs> LevelLineChanged => levelLineChanged;
        public IObservable<LevelLine> MainLevelLineChanged =>
            LevelLineChanged
                .Where(args => args.LevelType == LevelType.Main)
                .Select(args => args.LevelLine);
        /// <summary>
        /// MainLevelLine is read when this property is read: if a line exists its changes are
        /// included, otherwise Never is used, and later main lines add both their starting count
        /// and their own change stream.
        /// </summary>
        public IObservable<int> LevelsCompletedChanged =>
            Observable.Merge(
                MainLevelLine?.LevelsCompletedChanged ?? Observable.Never<int>(),
                MainLevelLineChanged
                    .Select(line => line.LevelsCompleted),
                MainLevelLineChanged
                    .SelectMany(line => line.LevelsCompletedChanged));
        #endregion

        #region Component Systems

        /// <summary>
        /// A key is present only after its source has been loaded once; the indexer throws
        /// KeyNotFoundException for a missing type.
        /// </summary>
        readonly Dictionary<LevelType, LevelLine> levelLines = new Dictionary<LevelType, LevelLine>();

        /// <summary>
        /// These lookups go to World on every access instead of being cached.
        /// </summary>
        private PlayerSave PlayerSave => World.GetGlobalComponent<PlayerSave>();
        private ConfigDataTable ConfigDataTable => World.GetGlobalComponent<ConfigDataTable>();
        private TutorialManager TutorialManager => World.GetGlobalComponent<TutorialManager>();
        private LevelChallengeLevelDataTable LevelChallengeLevelDataTable => World.GetGlobalComponent<LevelChallengeLevelDataTable>();
        private LevelData DefaultLevelData => defaultLevelData.Value;
        #endregion

        #region Fields

        readonly Subject<LevelLineChangeEventArgs> levelLineChanged = new Subject<LevelLineChangeEventArgs>();
        readonly Subject<int> levelsCompletedChanged = new Subject<int>();

        /// <summary>
        /// Replaced by UpdateLevels so the default is searched in the newest main table; the search
        /// runs on first read only.
        /// </summary>
        Lazy<LevelData> defaultLevelData;

        /// <summary>
        /// Assigned in OnStart and read by the refresh handlers and by
        /// ActionPointCountUntilCurrentLevel.
        /// </summary>
        EventManager eventManager;
        LevelDataTable levelDataTable;
        TLELevelDataTable tleLevelDataTable;
        #endregion

        #region ComponentSystem

        public LevelManager()
        {
            // Until the main table loads, the search runs over an empty sequence and yields null.
            defaultLevelData = new Lazy<LevelData>(() => FindDefaultLevelData(Enumerable.Empty<LevelData>()));
        }

        /// <summary>
        /// Lines are built only for tables that already hold levels; the post-progress line is not
        /// built here and waits for its refresh event.
        /// </summary>
        public override void OnStart()
        {
            levelDataTable = World.GetGlobalComponent<LevelDataTable>();
            tleLevelDataTable = World.GetGlobalComponent<TLELevelDataTable>();
            eventManager = World.GetGlobalComponent<EventManager>();

            if (levelDataTable.Levels != null)
            {
                UpdateLevels();
            }

            if (tleLevelDataTable.Levels != null)
            {
                UpdateTLELevels();
            }

            if (LevelChallengeLevelDataTable.Levels != null)
            {
                UpdateLevelChallengeLevels();
            }
            
            levelDataTable.OnRefreshed += LevelDataTableRefreshed;
            tleLevelDataTable.OnRefreshed += TLELevelDataTableRefreshed;
            eventManager.OnPostProgressLevelsRefreshed += PostProgressLevelsRefreshed;
            eventManager.OnLevelFinished += LevelFinished;
            LevelChallengeLevelDataTable.OnRefreshed += LevelChallengeLevelDataTableRefreshed;
        }

        /// <summary>
        /// Detaches exactly the handlers attached in OnStart, using the tables cached then.
        /// </summary>
        public override void OnStop()
        {
            levelDataTable.OnRefreshed -= LevelDataTableRefreshed;
            tleLevelDataTable.OnRefreshed -= TLELevelDataTableRefreshed;
            eventManager.OnPostProgressLevelsRefreshed -= PostProgressLevelsRefreshed;
            eventManager.OnLevelFinished -= LevelFinished;
            LevelChallengeLevelDataTable.OnRefreshed -= LevelChallengeLevelDataTableRefreshed;
        }

        #endregion

        #region Events
        void LevelDataTableRefreshed(object sender, EventArgs args)
            => UpdateLevels();


        void TLELevelDataTableRefreshed(object sender, EventArgs args)
            => UpdateTLELevels();
        
        void PostProgressLevelsRefreshed(bool reset)
            => UpdatePostProgressLevels(reset);

        void LevelChallengeLevelDataTableRefreshed(object sender, EventArgs args)
            => UpdateLevelChallengeLevels();

        /// <summary>
        /// The new line replaces the old object, and the event is raised after the default lookup
        /// is reset so subscribers see a consistent state.
        /// </summary>
        void UpdateLevels()
        {
            levelLines[LevelType.Main] = CreateLevelLine(LevelType.Main, levelDataTable.Levels);

            defaultLevelData = new Lazy<LevelData>(() => FindDefaultLevelData(levelDataTable.Levels));
            InvokeLevelLineChanged(LevelType.Main);
        }

        void UpdateTLELevels()
        {
            levelLines[LevelType.SideProgressEvent] = CreateLevelLine(LevelType.SideProgressEvent, tleLevelDataTable.Levels);
            InvokeLevelLineChanged(LevelType.SideProgressEvent);
        }

        /// <summary>
        /// When the manager has no levels, the existing post-progress line is kept and no change is
        /// raised; with reset, the new line starts at zero completed.
        /// </summary>
        void UpdatePostProgressLevels(bool reset)
        {
            var postProgressLevels = World.GetGlobalComponent<PostProgressManager>().PostProgressLevels;

            if (postProgressLevels == null)
            {
                return;
            }

            levelLines[LevelType.PostProgress] = CreateLevelLine(LevelType.PostProgress, postProgressLevels);
            if (reset)
            {
                levelLines[LevelType.PostProgress].LevelsCompleted = 0;
            }

            InvokeLevelLineChanged(LevelType.PostProgress);
        }

        void UpdateLevelChallengeLevels()
        {
            levelLines[LevelType.LevelChallenge] = CreateLevelLine(LevelType.LevelChallenge, LevelChallengeLevelDataTable.Levels);
            InvokeLevelLineChanged(LevelType.LevelChallenge);
        }

        /// <summary>
        /// Example: LevelOrder values 3, 0, 1, -1 become a line of the levels with orders 1 then 3;
        /// orderby is stable, so equal orders keep table order.
        /// </summary>
        LevelLine CreateLevelLine(LevelType levelType, IEnumerable<LevelData> levels)
        {
            var positiveSpecialLevels = levels.Where(l => l.LevelOrder > 0);
            var orderedLevels = from level in positiveSpecialLevels orderby level.LevelOrder select level;
            return new LevelLine(levelType, orderedLevels, PlayerSave.SaveData);
        }

        /// <summary>
        /// Reads back the line just stored for that type, so it must run after the assignment.
        /// </summary>
        void InvokeLevelLineChanged(LevelType levelType)
        {
            var args = new LevelLineChangeEventArgs(levelType, levelLines[levelType]);
            levelLineChanged.OnNext(args);
        }

        /// <summary>
        /// Covers a non-menu scene running with no CurrentLevel: the Default level is filled in
        /// with type Unknown and a default number, which requires a level with id Default in the
        /// main table.
        /// </summary>
        void ICanUpdateCurrentLevel.UpdateCurrentLevel()
        {
            if (CurrentLevel == null && World.CurrentLevelPath != mainMenuLevelPath)
            {
                var defaultLevel = DefaultLevelData;
                string path = GetPath(defaultLevel);
                CurrentLevel = new LevelInfo(defaultLevel, path, LevelType.Unknown, default);
            }
        }

        /// <summary>
        /// Example: "Levels/Forest" becomes "Levels/Forest.level", while an id already ending in
        /// ".level" is kept.
        /// </summary>
        string GetPath(LevelData levelData) => levelData.Id.EndsWith(".level")
            ? levelData.Id
            : levelData.Id + ".level";
        
        LevelData FindDefaultLevelData(IEnumerable<LevelData> levels)
        {
            // Exact id match; the first match wins and null is returned when there is none.
            var defaultLevelData = levels.FirstOrDefault(x => x.Id == defaultLevelId);
            return defaultLevelData;
        }

        /// <summary>
        /// Routes the result to the line of the finished level's type; every type other than
        /// Unknown must have a line here.
        /// </summary>
        void LevelFinished(object sender, LevelFinishedEventArgs args)
        {
            if (args.LevelInfo.Type == LevelType.Unknown)
            {
                // these ones aren't managed by any LevelLine
                return;
            }

            LevelLines[args.LevelInfo.Type].LevelFinished(args);
        }
        #endregion

        #region Level Loading

        /// <summary>
        /// A tutorial that starts with a level sends the player straight into the next main level;
        /// otherwise CurrentLevel is cleared first so IsInMainMenu is true during the scene events.
        /// </summary>
        public Task LoadMainMenu()
        {
            var tutorialStartsOnLevel = TutorialManager.CurrentTutorial?.StartWithLevel ?? false;
            if (tutorialStartsOnLevel)
            {
                return LoadNextLevel(LevelType.Main);
            }
            CurrentLevel = null;
            return LoadScene(mainMenuLevelPath);
        }

        /// <summary>
        /// Requires the main line to exist.
        /// </summary>
        internal void ForceSetLevelsCompleted(int value)
        {
            LevelLines[LevelType.Main].LevelsCompleted = value;
        }

        /// <summary>
        /// Loads the next available level for the given level type.
        /// </summary>
        /// <param name="levelType">The type of level to load.</param>
        public Task LoadNextLevel(LevelType levelType)
        {
            // The line for the type must exist; the index read here is passed on and stored one
            // higher in CurrentLevel.
            var levelLine = LevelLines[levelType];
            var levelData = levelLine.GetNextLevelData();
            var levelIndex = levelLine.NextLevelIndex;

            return LoadLevel(levelData, levelType, levelIndex);
        }

        /// <summary>
        /// Loads the level at the given index for the given type.
        /// </summary>
        /// <param name="levelType">The type of level to load.</param>
        /// <param name="levelIndex">The index of the level to load.</param>
        public Task LoadLevel(LevelType levelType, int levelIndex)
        {
            // The index must be inside Levels, since ElementAtOrDefault gives null beyond the end
            // and GetPath needs the level's id.
            var levelData = LevelLines[levelType].Levels.ElementAtOrDefault(levelIndex);
            return LoadLevel(levelData, levelType, levelIndex);
        }

        public Task LoadLevel(LevelData levelData, LevelType levelType, int levelIndex)
        {
            string path = GetPath(levelData);
            // Set before LoadScene so all three scene events carry the new level; index 0 is
            // stored as 1.
            CurrentLevel = new LevelInfo(levelData, path, levelType, levelIndex + 1);
            return LoadScene(path);
        }

        /// <summary>
        /// Each phase waits for every task its subscribers added, so the file only starts loading
        /// after the SceneLoadingFinished reactions finish.
        /// </summary>
        async Task LoadScene(string path)
        {
            await InvokeSceneLoading();

            await InvokeSceneLoadingFinished();

            await World.LoadLevelFromFile(path);

            await InvokeSceneLoaded();
        }

        /// <summary>
        /// Reactions are gathered while the handlers run; with no subscribers WhenAll over the
        /// empty list completes at once, and tasks added after WhenAll has been called are not
        /// awaited.
        /// </summary>
        Task InvokeSceneLoading()
        {
            var reactions = new List<Task>();
                var args = new SceneLoadEventArgs(CurrentLevel, reactions);
            SceneLoading?.Invoke(this, args);

            return Task.WhenAll(reactions);
        }

        Task InvokeSceneLoadingFinished()
        {
            var reactions = new List<Task>();
                var args = new SceneLoadEventArgs(CurrentLevel, reactions);
            SceneLoadingFinished?.Invoke(this, args);
            
            return Task.WhenAll(reactions);
        }
        
        Task InvokeSceneLoaded()
        {
            var reactions = new List<Task>();
                var args = new SceneLoadEventArgs(CurrentLevel, reactions);
            SceneLoaded?.Invoke(this, args);
            
            return Task.WhenAll(reactions);
        }

        /// <summary>
        /// Needs a CurrentLevel, so it is meant for use inside a level; CurrentLevel is reused
        /// unchanged for the reload.
        /// </summary>
        public Task ReloadLevel()
        {
            if (CurrentLevel.Type == LevelType.LevelChallenge)
            {
                var lifeCount = World.GetGlobalComponent<Economy>().GetBalance(CurrencyType.LevelChallengeLife);
                // Example: a balance of 1 returns to the menu, a balance of 2 reloads the
                // challenge.
                if (lifeCount <= 1)
                {
                    return LoadMainMenu();
                }
            }
            
            return LoadScene(CurrentLevel.Path);
        }

        public bool HasNextLevel(LevelType levelType = LevelType.Main)
        {
            // The main line falls back to the saved count when no main line exists yet. Other
            // types have no next level while their line does not exist.
            if (levelType != LevelType.Main && !levelLines.ContainsKey(levelType))
            {
                return false;
            }
            // Example: 10 completed against 10 available gives false.
            int levelsCompleted = levelType == LevelType.Main ? LevelsCompleted : LevelLines[levelType].LevelsCompleted;
            return levelsCompleted < AvailableLevelCount(levelType);
        }

        /// <summary>
        /// A missing line yields 0 through the caught KeyNotFoundException; only the main line is
        /// capped, e.g. 50 levels with a config value of 30 gives 30.
        /// </summary>
        public int AvailableLevelCount(LevelType levelType = LevelType.Main)
        {
            int availableLevels = 0;
            try
            {
                availableLevels = LevelLines[levelType].Levels.Count;

                if (levelType == LevelType.Main && ConfigAvailableLevelsCount is int configAvailableLevelsCount)
                {
                    availableLevels = GameMath.Min(availableLevels, configAvailableLevelsCount);
                }
            }
            catch (KeyNotFoundException)
            {}
            return availableLevels;
        }

        /// <summary>
        /// Level is zero-based and the config cap applies to every type here; a missing line throws
        /// instead of returning false.
        /// </summary>
        public bool HasLevel(int level, LevelType levelType = LevelType.Main)
        {
            int availableLevels = LevelLines[levelType].Levels.Count();
            if (ConfigDataTable.Config.AvailableLevels is int configAvailableLevelCount)
            {
                availableLevels = GameMath.Min(availableLevels, configAvailableLevelCount);
            }

            return level < availableLevels;
        }

        /// <summary>
        /// True when either the main line or the post-progress line still has a level to play.
        /// </summary>
        public bool HasPlayableLevel()
        {
            return HasNextLevel() || HasNextLevel(LevelType.PostProgress);
        }
        #endregion

        #region Changer Validation

        /// <summary>
        /// The line for the type must exist, or the indexer throws.
        /// </summary>
        public LevelData GetNextLevelData(LevelType levelType = LevelType.Main)
        {
            return LevelLines[levelType].GetNextLevelData();
        }

        public LevelData GetLastLevelData(LevelType levelType = LevelType.Main)
        {
            return LevelLines[levelType].GetLastLevelData();
        }
        /// <summary>
        /// Returns true unless the CRM levels changer references a level name
        /// that doesn't match an existing level in the game.
        /// </summary>
        public bool IsChangerValid()
        {
            // Without the system or its game config the changer is treated as valid; otherwise
            // each referenced cell value must equal a main-level path including its ".level"
            // suffix, and a changer with no cells passes.
            var captainPlanet = World.GetApplicationSystem<CaptainPlanet>();
            if (captainPlanet?.HasGameConfig == true)
            {
                var changerFamily = captainPlanet.GetChanger("Levels"); 
                var changer = changerFamily.TableChangers.Find(x => x.TableName == "Levels");
                if (changer != null)
                {
                    // Needs the main line to be loaded once a Levels changer is present.
                    var existingLevelNames = MainLevelLine.Levels.Select(GetPath).ToList();
                    IEnumerable<string> changerLevelNames = changer.FieldChangers
                        .SelectMany(x => x.TableCells)
                        .Select(x => x.CellRefValue);
                    
                    return changerLevelNames.All(name => existingLevelNames.Contains(name));
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Gets how many Action Points have been completed
        /// </summary>
        /// <returns>How many Action Points have been completed</returns>
        internal int ActionPointCountUntilCurrentLevel()
        {
            // Take stops at the end of the line, so a completed count larger than the line sums
            // every level.
            var pastLevels = levelLines[LevelType.Main].Levels.Take(LevelsCompleted);
            return levelDataTable.ActionPointCount(pastLevels);
        }
    }
}
