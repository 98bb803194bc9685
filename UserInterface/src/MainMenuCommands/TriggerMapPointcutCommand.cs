/*
 * Decides when the command fires the "Map" pointcut section. A flag is armed when a scene with
 * level info starts loading, or when the menu stack changes in a qualifying way onto one of the
 * listed screens. Execute disarms the flag, so each entry needs a fresh trigger. Both
 * subscriptions live in one composite that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Game.Levels;
using Game.Tutorials;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Commands;
using UserInterface.Screens;
using UserInterface.Utils;

namespace UserInterface.MainMenuCommands
{
	public partial class TriggerMapPointcutCommand : Command, IDisposable
	{
		private readonly MenuStack menuStack;
		private bool allowEnterSectionMap;
		private readonly IDisposable disposables;
		private TutorialManager TutorialManager => Root.GetGlobalComponent<TutorialManager>();
		private LevelManager LevelManager => Root.GetGlobalComponent<LevelManager>();
		private Game.DataTables.ConfigDataTable ConfigDataTable => Root.GetGlobalComponent<Game.DataTables.ConfigDataTable>();
		private readonly IReadOnlyList<Type> resettingScreens = new[]
		{
			typeof(Options),
			typeof(AlbumScreen),
			typeof(LotteryWheel),
			typeof(StoriesQuests),
			typeof(AlbumScreen),
			typeof(PhotoWall),
			typeof(EventMain),
			typeof(BattlePass),
			typeof(Leaderboard),
			typeof(MilestoneEventMap),
		};
		public TriggerMapPointcutCommand()
		{
			this.menuStack = Root.Instance.MenuStack;
			var d = new CompositeDisposable();
			d.Add(LevelManager.WheneSceneLoading.Where(a => IsLevel(a.LevelInfo)).Subscribe(a => allowEnterSectionMap = true));
			// A menu change arms the flag only if it is not already armed, the action qualifies,
			// and the new top screen's exact type is in resettingScreens; subclasses of those
			// screens do not match.
			d.Add(menuStack.WhenChanged()
				.Where(a => !allowEnterSectionMap)
				.Where(a => IsAllowanceResetByAction(a.Action))
				.Where(a => IsAllowanceResetByScreen(menuStack.Top))
				.Subscribe(a => allowEnterSectionMap = true));
			disposables = d;
		}
		public void Dispose() => disposables.Dispose();
		public override bool CanExecute() => allowEnterSectionMap && !IsTutorialRunning() && IsRequiredLevelReached();
		public override void Execute()
		{
			Pointcut.EnterSection("Map");
			allowEnterSectionMap = false;
		}
		private bool IsLevel(LevelInfo levelInfo) => levelInfo != null;
		private bool IsAllowanceResetByScreen(Menu screen) => resettingScreens.Contains(screen.GetType());
		/// <summary>
		/// For example, with InterstitialUnlockLevel 10, nine completed levels keep the command
		/// disabled and ten enable it.
		/// </summary>
		private bool IsRequiredLevelReached() => LevelManager.LevelsCompleted >= ConfigDataTable.Config.InterstitialUnlockLevel;
		private bool IsTutorialRunning() => TutorialManager.CurrentTutorial != null;
	}
}
