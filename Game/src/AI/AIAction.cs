/*
 * Models a game-AI action as an object bound to an AIEnvironment when built and run by calling
 * DoAction.
 */
namespace Game.AI
{
	public interface IAIAction
	{
		AIEnvironment AIEnvironment { get; }

		void DoAction();
	}

	public abstract class AIAction : IAIAction
	{
		public AIEnvironment AIEnvironment { get; private set; }
		public AIAction(AIEnvironment aiEnvironment)
		{
			AIEnvironment = aiEnvironment;
		}

		public abstract void DoAction();
	}
}
