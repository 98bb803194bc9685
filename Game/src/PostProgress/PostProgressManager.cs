/*
 * Keeps the list of post-progress levels and saves it in this component's save data, and fetches
 * new level ids from the server when the main level line has run out. On start it hooks the main
 * menu, level finished and connection events. Entering the main menu or going online calls
 * GetNewLevels, which sends an RPC with the main level count. It either stores the returned ids or
 * resets the post-progress save when more main levels exist than were recorded. Saved ids are
 * turned back into level data by LoadPostProgressLevels. Both paths rebuild RewardPools by
 * position and raise OnPostProgressLevelsRefreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Game.Components;
using Game.DataTables;
using Game.Levels;
using Game.Online;
using Game.SaveData;
using Game.Scripts.Events;
using Newtonsoft.Json.Linq;
using Ixtarex.Util;
using JetBrains.Annotations;
using LevelManager = Game.Levels.LevelManager;

namespace Game.PostProgress
{
	[UsedImplicitly]
    public class PostProgressManager : PermanentComponent<PostProgressLevelsSaveData>
    {
		/// <summary>
		/// The setter acts only on a real change: it saves everything and sends the new state's
		/// name to the server.
		/// </summary>
		public PostProgressState PostProgressState
		{
			get => SaveData.PostProgressState;
			set
			{
				if (value != SaveData.PostProgressState)
				{
					SaveData.PostProgressState = value;
					PlayerSaveStorage.SerializeAll();
					TypedNetworkMessage<string>.Send(ENetworkMessageType.SET_POST_PROGRESS_STATUS, value.ToString());
				}
			}
		}

		public bool HasNewLevels { get; set; } = false;

		public List<LevelData> PostProgressLevels { get; private set; }
		public Dictionary<LevelData, List<RewardPoolData>> RewardPools { get; private set; }
		
		private LevelDataTable levelDataTable;
		private bool gettingNewLevels = false;
		
		private IDisposable disposables;
		
		/// <summary>
		/// This compares calendar days only, so a level finished at 23:00 makes this true from
		/// 00:00 of the next server day.
		/// </summary>
		public bool MayNeedNewLevels => SaveData.LastFinishedLevelDate.Date < World.GetGlobalComponent<TimeManager>().ServerNow.Date;

		public bool CanGetNewLevels => MayNeedNewLevels && PostProgressState != PostProgressState.Started;
		
		private LevelManager LevelManager => World.GetGlobalComponent<LevelManager>();
		/// <summary>
		/// This is null when no post-progress line is registered.
		/// </summary>
		private LevelLine LevelLine => LevelManager.LevelLines.TryGetValue(LevelType.PostProgress, out LevelLine line) ? line : null;
		
		private PlayerSaveStorage PlayerSaveStorage => World.GetGlobalComponent<PlayerSaveStorage>();

		/// <summary>
		/// The Rx subscription loads the saved post-progress levels on a level line change. It does
		/// so only while no levels are loaded yet and the main line has no next level, so once
		/// PostProgressLevels is set, later changes are ignored.
		/// </summary>
		public override void OnStart()
		{
			base.OnStart();
			
			levelDataTable = World.GetGlobalComponent<LevelDataTable>();

			// add listeners
			World.GetGlobalComponent<EventManager>().OnEnterMainMenu += OnEnterMainMenu;
			World.GetGlobalComponent<EventManager>().OnLevelFinished += OnLevelFinished;
			World.GetGlobalComponent<EasyOnlineComponent>().OnConnectionStatusChanged += OnConnectionStatusChanged;

			// register a disposable
			disposables = new CompositeDisposable
			{
				LevelManager.LevelLineChanged
				            .Where(_ => PostProgressLevels == null)
				            .Where(_ => !LevelManager.HasNextLevel(LevelType.Main))
				            .Subscribe(_ => LoadPostProgressLevels())
			};
		}

		public override void OnStop()
		{
			// The subscription is disposed before the event handlers are removed.
			disposables?.Dispose();
			
			// remove listeners
			World.GetGlobalComponent<EventManager>().OnEnterMainMenu -= OnEnterMainMenu;
			World.GetGlobalComponent<EventManager>().OnLevelFinished -= OnLevelFinished;
			World.GetGlobalComponent<EasyOnlineComponent>().OnConnectionStatusChanged -= OnConnectionStatusChanged;
			
			base.OnStop();
		}

		/// <summary>
		/// If the reward pool table is null, this returns early, so PostProgressLevels stays as it
		/// was (null on first use). The refresh event gets false here, marking levels restored from
		/// the save rather than newly received.
		/// </summary>
		public void LoadPostProgressLevels()
		{
			// sanity check
			if (levelDataTable.PostProgressRewardPools == null)
			{
				return;
			}

			// load post progress levels
			List<LevelData> postProgressLevels = new List<LevelData>();
			foreach (string currentLevel in SaveData.CurrentLevels)
			{
				// Levels missing from the table are skipped; the rest stay in saved
				// order.
				LevelData levelData = levelDataTable.Levels.Find(level => level.Id == currentLevel);
				if (levelData != null)
				{
					postProgressLevels.Add(levelData);
				}
			}

			PostProgressLevels = postProgressLevels;

			LoadRewardPools();

			EventManager eventManager = World.GetGlobalComponent<EventManager>();
			eventManager.OnPostProgressLevelsRefreshed?.Invoke(false);
		}

		/// <summary>
		/// This is all or nothing: if any id is missing from the table, it returns before saving,
		/// raising the event or setting HasNewLevels. For example, ["a","x"] with "x" unknown
		/// changes nothing.
		/// </summary>
		public void SetNewPostProgressLevels(List<string> newLevels)
		{
			List<LevelData> levelsData = new List<LevelData>();
			foreach (var newLevel in newLevels)
			{
				LevelData levelData = levelDataTable.Levels.Find(level => level.Id == newLevel);
				if (levelData == null)
				{
					return;
				}
				
				levelsData.Add(levelData);
			}
			
			SavePostProgressLevels(levelsData);
			
			LoadRewardPools();
			
			EventManager eventManager = World.GetGlobalComponent<EventManager>();
			eventManager.OnPostProgressLevelsRefreshed?.Invoke(true);
			
			HasNewLevels = true;
		}

		/// <summary>
		/// Stamping LastFinishedLevelDate with server time makes MayNeedNewLevels false until the
		/// next server day. LastPlayedLevelNum records the completed count that GetNewLevels later
		/// compares against the main level count.
		/// </summary>
		private void SavePostProgressLevels(List<LevelData> newLevels)
		{
			PostProgressLevels = newLevels;
			
			SaveData.CurrentLevels = newLevels.Select(level => level.Id).ToHashSet();
			SaveData.LastFinishedLevelDate = World.GetGlobalComponent<TimeManager>().ServerNow;
			SaveData.LastPlayedLevelNum = LevelManager.LevelsCompleted;

			PlayerSaveStorage.SerializeAll();
		}

		/// <summary>
		/// This writes SaveData directly instead of using the PostProgressState setter, so no state
		/// message is sent. Setting LastPlayedLevelNum to 0 turns off the newMainLevelsAdded check
		/// until levels are saved again.
		/// </summary>
		private void ResetPostProgressSave()
		{
			PostProgressLevels?.Clear();
			
			SaveData.PostProgressState = PostProgressState.None;
			SaveData.LastPlayedLevelNum = 0;
			
			PlayerSaveStorage.SerializeAll();
			
			World.GetGlobalComponent<EventManager>().OnPostProgressLevelsRefreshed?.Invoke(true);
		}

		// only peek from server after last level was finished
		private async void GetNewLevels()
		{
			int mainLevelMax = LevelManager.AvailableLevelCount(LevelType.Main);
			
			// 0 means nothing recorded. For example, a recorded 50 with 60 main levels now
			// available gives true.
			bool newMainLevelsAdded = SaveData.LastPlayedLevelNum !=0 && SaveData.LastPlayedLevelNum < mainLevelMax;
			
			// Because && binds tighter than ||, a fetch runs when none is in flight and either the
			// main line is finished and CanGetNewLevels holds, or main levels were added.
			if (!gettingNewLevels && (LevelManager.HasNextLevel(LevelType.Main) == false && CanGetNewLevels || newMainLevelsAdded))
			{
				// flag as getting new levels to prevent double sending messages
				gettingNewLevels = true;
				// The reply is cast with as, so a reply of another type becomes null and is
				// treated as no levels.
				MessageJsonParam ack = await TypedNetworkMessage<long>.SendRPC(ENetworkMessageType.GET_POST_PROGRESS_LEVELS, mainLevelMax) as MessageJsonParam;
				
				// When main levels were added, the server reply is ignored and the post-progress
				// save is reset.
				if (newMainLevelsAdded)
				{
					ResetPostProgressSave();
				}
				else
				{
					// Only a non-empty JSON array of level ids is applied.
					if (ack?.Value?.HasValues == true)
					{
						List<string> newLevels = ack.Value.ToObject<string[]>()?.ToList();
						if (newLevels != null && newLevels.Count > 0)
						{
							SetNewPostProgressLevels(newLevels);
						}
					}
				}

				gettingNewLevels = false;
			}
		}

		/// <summary>
		/// Pools are matched to levels by position in the table's enumeration order. With 3 levels
		/// and 5 pool entries, only the first 3 entries are used. With fewer entries than levels,
		/// the remaining levels get no pool.
		/// </summary>
		private void LoadRewardPools()
		{
			RewardPools = new Dictionary<LevelData, List<RewardPoolData>>();

			int i = 0;
			foreach (KeyValuePair<string, List<RewardPoolData>> keyPair in levelDataTable.PostProgressRewardPools)
			{
				if (PostProgressLevels.Count > i)
				{
					// add new to dictionary
					LevelData levelData = PostProgressLevels[i];
					if (!RewardPools.ContainsKey(levelData))
					{
						RewardPools.Add(levelData, new List<RewardPoolData>());
					}

					RewardPools[levelData] = keyPair.Value;
					i++;
				}
			}
		}
		
		/// <summary>
		/// Only a successful post-progress level moves the date forward, which pushes the next
		/// fetch to a later server day.
		/// </summary>
		private void OnLevelFinished(object sender, LevelFinishedEventArgs e)
		{
			if (e.Success)
			{
				LevelInfo levelInfo = e.LevelInfo;
				if (levelInfo.Type == LevelType.PostProgress)
				{
					SaveData.LastFinishedLevelDate = World.GetGlobalComponent<TimeManager>().ServerNow;
					
					PlayerSaveStorage.SerializeAll();
				}
			}
		}
		
		/// <summary>
		/// Fetching waits until the main level line exists, because GetNewLevels reads the main
		/// line's counts.
		/// </summary>
		private void OnConnectionStatusChanged(EasyOnlineComponent.EConnectionStatus obj)
		{
			if (obj == EasyOnlineComponent.EConnectionStatus.ONLINE)
			{
				if (LevelManager.LevelLines.ContainsKey(LevelType.Main))
				{
					GetNewLevels();
				}
			}
		}
		
		private void OnEnterMainMenu(EnterMainMenuEventArgs obj)
		{
			GetNewLevels();
		}
    }
}
