using System;
using System.IO;
using Game.AI;
using Xunit;

namespace Tests.Level
{
	public class AIEnvironmentTests
	{
		// The agents are internal to the game and nothing in its code sets one; snapshots need the level's character (the
		// test level plays without one). The environment is joined to the level as its scene would hold it.
		[Fact]
		public void TheEnvironmentOpensItsLogWhenTheLevelStarts()
		{
			var started = DateTime.Now.AddSeconds(-1);
			using var level = LevelScene.Load(5, "BallRed", 3, ("BallRed", 0, 0), ("BallRed", 1, 0), ("BallRed", 2, 0), ("BallBlue", 6, 0));
			level.Level.GameObject.AddComponent(typeof(AIEnvironment), (ISnapshotManager)null);
			level.Start();

			Assert.Contains(new DirectoryInfo("Logs").GetFiles("AI_*.log"), f => f.LastWriteTime >= started);
		}
	}
}
