/*
 * Carries a CharacterSkillBase as an AI action, but running DoAction always throws
 * NotSupportedException.
 */
using Game.CharacterSkills;
namespace Game.AI
{
	public class UseSkillAIAction : AIAction
	{
		public CharacterSkillBase Skill { get; set; }

		public UseSkillAIAction(AIEnvironment aiEnvironment) : base(aiEnvironment)
		{
		}

		public override void DoAction()
		{
			throw new System.NotSupportedException();
		}
	}
}
