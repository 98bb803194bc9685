/*
 * Keeps the start button's caption and colour in step with the player's progress. CanExecute
 * reports whether the completed-level count changed or post-progress levels were refreshed since
 * its last call. ExecuteAsync then rewrites the button from the count that CanExecute stored.
 */
using System;
using System.Threading.Tasks;
using Game.Levels;
using Game.Scripts.Events;
using UserInterface.Buttons;
using UserInterface.Commands;

namespace UserInterface.MainMenuCommands
{
	public class UpdateLevelNumberCommand : AsyncCommand, IDisposable
	{
		private readonly LevelManager levelManager = Root.GetGlobalComponent<LevelManager>();
		private readonly ButtonStart btnStart;
		private int levelsCompleted;
		private bool postProgressLevelsRefreshed;

		public UpdateLevelNumberCommand(ButtonStart btnStart)
		{
			this.btnStart = btnStart;
			this.levelsCompleted = LevelsCompleted();

			var eventManager = Root.GetGlobalComponent<EventManager>();
			eventManager.OnPostProgressLevelsRefreshed += OnPostProgressLevelsRefreshed;
		}

		public void Dispose()
		{
			var eventManager = Root.GetGlobalComponent<EventManager>();
			eventManager.OnPostProgressLevelsRefreshed -= OnPostProgressLevelsRefreshed;
		}

		public override bool CanExecute()
		{
			var levelCompleted = LevelsCompleted();
			// Calling this consumes the change: the new count is stored and the refresh flag is
			// cleared, so an immediate second call returns false.
			var hasToUpdate = levelCompleted != levelsCompleted || postProgressLevelsRefreshed;
			levelsCompleted = levelCompleted;
			postProgressLevelsRefreshed = false;
			return hasToUpdate;
		}

		public async override Task ExecuteAsync()
		{
			using (FlashTools.BlockInput(this))
			{
				// Input stays blocked while this polls every 100 ms until the transition cover is
				// gone.
				while (Root.Instance.isInTransitionCover)
				{
					await Task.Delay(TimeSpan.FromMilliseconds(100));
				}

				if (levelManager.HasNextLevel(LevelType.Main))
				{
					// Shows the next main level; for example, 12 completed levels give "13".
					btnStart.Label = (levelsCompleted + 1).ToString();
				}
				else if (levelManager.HasNextLevel(LevelType.PostProgress))
				{
					var postProgressLevelLine = levelManager.LevelLines[LevelType.PostProgress];
					// Shows the next post-progress level out of the line's total; NextLevelIndex 4
					// in a 20-level line gives "5/20".
					btnStart.Label = $"{(postProgressLevelLine.NextLevelIndex + 1).ToString()}/{postProgressLevelLine.Levels.Count}";
					btnStart.SetButtonState(ButtonStart.States.Blue);
				}
				else
				{
					btnStart.SetButtonState(ButtonStart.States.Grey);
				}

				await GlowEffect.On(btnStart)
					.WithDelay(Ixtarex.Engine.Time.FromMilliseconds(200))
					.WithDuration(Ixtarex.Engine.Time.FromMilliseconds(250))
					.Play();
			}
		}

		private int LevelsCompleted()
		{
			// Once the main line has no next level and the save holds a post-progress count, that
			// count is used; otherwise the save's overall count is used.
			return !levelManager.HasNextLevel(LevelType.Main) &&
				   Root.GetGlobalComponent<Game.Components.PlayerSave>().SaveData.LevelsCompleted.ContainsKey(LevelType.PostProgress) ?
				(int)Root.GetGlobalComponent<Game.Components.PlayerSave>().SaveData.LevelsCompleted[LevelType.PostProgress] :
				Root.GetGlobalComponent<Game.Components.PlayerSave>().LevelsCompleted;
		}

		private void OnPostProgressLevelsRefreshed(bool reset)
		{
			postProgressLevelsRefreshed = true;
		}
	}
}
