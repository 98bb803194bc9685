/*
 * Moves the character by a local offset while a skill is in use. On skill cluster activation the
 * current local position is stored, and a transition eases the object to that position plus
 * CharacterOffsetPosition. The "SkillUseEnded" animator event eases it back to the stored
 * position. Both moves share one duration and one easing.
 */
using Game.Scripts.TapLogic;
using Game.Transitions;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
	[Component("Animations/CharacterAnimationControllerDecorators/Position")]
	internal class CharacterAnimationControllerPositionDecorator : Decorator
	{
		public Vector3 CharacterOffsetPosition { get; set; } = new Vector3(0, 0, 15);
		public Time CharacterOffsetDuration { get; set; } = Time.FromSeconds(0.5f);
		public EaseHelper.BaseFunction CharacterOffsetEaseType { get; set; } = EaseHelper.BaseFunction.Linear;
		public EaseHelper.Direction CharacterOffsetEaseDirection { get; set; } = EaseHelper.Direction.InOut;

		private Vector3 characterOriginalPosition;

		public override void OnSkillClusterActivated(Cluster cluster)
		{
			characterOriginalPosition = GameObject.LocalPosition;
			MoveToOffsetPosition();
		}

		public override void Animator_EventHandlers(object sender, AnimatorEventArgs eventArgs)
		{
			if (eventArgs.Name == "SkillUseEnded")
			{
				MoveToOriginalPosition();
			}
		}

		/// <summary>
		/// With the defaults, a character at local (2,0,0) moves to (2,0,15) over half a second
		/// with linear easing.
		/// </summary>
		private void MoveToOffsetPosition() => MoveTo(characterOriginalPosition + CharacterOffsetPosition);
		private void MoveToOriginalPosition() => MoveTo(characterOriginalPosition);

		private void MoveTo(Vector3 position)
		{
			Transitioning.Builder
				.Position(GameObject, ReferenceMode.Local)
				.To(position)
				.Duration(CharacterOffsetDuration)
				.Ease(CharacterOffsetEaseType, CharacterOffsetEaseDirection)
				.Build()
				;
		}
	}
}
