/*
 * Connects its mesh, animation and VFX controllers to events raised by its Observer. It validates
 * itself on creation and becomes disabled if validation fails. Only an enabled instance
 * subscribes: the direction handler stays hooked from creation to destruction, and the level-load
 * and spawn handlers from start to stop.
 */
using Ixtarex.Engine;
using Game.Scripts.Spawning.SpecialSpawnerSubComponents;

namespace Game.Scripts.Spawning
{
	public class SpecialSpawner : Component
	{
		public MeshController MeshController { get; set; }
		public AnimationController AnimationController { get; set; }
		public VfxController VfxController { get; set; }
		public Observer Observer { get; set; }
		

		[Ixtarex.Util.Verb]
		public void Validate()
		{
			bool isValid = new SpecialSpawnerSubComponents.Validator(this).Validate();
			// &= can only turn the component off. For example, Enabled false with isValid true
			// stays false.
			Enabled &= isValid;
		}

		protected override void OnCreate()
		{
			Validate();

			if (Enabled)
			{
				// Called once right away so the mesh matches the current direction before any
				// change event arrives.
				MeshController.UpdateMeshDirection();
				Observer.DirectionChanged += MeshController.UpdateMeshDirection;
			}
		}
		
		public override void OnStart()
		{
			if (Enabled)
			{
				Observer.LevelLoaded += MeshController.UpdateMeshDirection;
				Observer.LevelLoaded += MeshController.UpdateMeshLabelTile;
				Observer.TileSpawning += AnimationController.PlaySpawnAnimation;
			}
		}

		public override void OnStop()
		{
			Observer.LevelLoaded -= MeshController.UpdateMeshDirection;
			Observer.LevelLoaded -= MeshController.UpdateMeshLabelTile;
			Observer.TileSpawning -= AnimationController.PlaySpawnAnimation;
		}

		protected override void OnDestroy()
		{
			if (Observer != null && MeshController != null)
				Observer.DirectionChanged -= MeshController.UpdateMeshDirection;
			// The destroy effect is created whenever the component is destroyed with a VFX
			// controller set, including when it is disabled.
			VfxController?.CreateDestroyVfx();
		}
	}
}
