using System;
using Ixtarex.Engine;
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.Events;
using Ixtarex.Templates;

namespace Game.Characters.Animators
{
    /// <summary>
    /// Character animation controller for Elsa with added magic offset. The offset is applied for magic position.
    /// </summary>
	public class ElsaAnimationController : CharacterAnimationController
	{
		// Offset correction because the particles aren't in the right place
		public Vector3 MagicOffset { get; set; } = new Vector3(0, -16.8139f, 5);

        public override void StartImpactFX(Vector3 endWorldPosition, Action OnClipEnd = null)
        {
			if (CharacterSkill is PaintPathSkill paintPathSkill)
            {
				// The incoming position is always replaced: the path position for a
				// PaintPathSkill, otherwise the world origin.
				endWorldPosition = paintPathSkill.PathPosition;
			}
			else
			{
				endWorldPosition = Vector3.Zero;
			}

			// With the default offset, a path position of (10, 0, 0) becomes (10, -16.8139, 5).
			endWorldPosition += MagicOffset;

			base.StartImpactFX(endWorldPosition, OnClipEnd);
		}
    }
}
