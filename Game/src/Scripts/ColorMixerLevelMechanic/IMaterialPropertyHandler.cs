/*
 * Abstract component that declares an untyped, editor-exposed value and an update method, both
 * implemented by subclasses.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.ColorMixerLevelMechanic
{
	public abstract class IMaterialPropertyHandler : Component
	{
		[Expose, ShowInEditor, InspectorOrder( 1 )]
		public abstract object MaterialPropertyValue { get; set; }

		public abstract void UpdateMaterialComponentProperty();
	}
}
