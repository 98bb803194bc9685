/*
 * Moves its game object between stages, either by snapping at once or by stepping one stored
 * enumerator a step per OnUpdate. The public move calls replace that enumerator, so starting a new
 * movement drops the previous one. Every placement goes through SetNewWorldPosition, which adds
 * the position offset and resets the level part objects; elsewhere, the logical position is the
 * world position minus that offset. In tag-follow mode, the object tracks a matching tile with
 * hysteresis and searches for a new tile once the followed one is collected.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Components;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Firebase.Crashlytics;

namespace Game.Scripts.Stages
{
	[FastAspect]
	public class StagedCamera : Component
	{
		/// <summary>
		/// When true, the showcase starts from a point beyond the last stage and glides onto it;
		/// otherwise it snaps straight to the last stage.
		/// </summary>
		public bool StartShowcaseUnderLevel { get; set; } = true;

		/// <summary>
		/// Added to the lerp progress per second of delta time, so at 0.7 the progress reaches 1
		/// after about 1.43 seconds.
		/// </summary>
		public float CameraMovementSpeed { get; set; } = 0.7f;

		/// <summary>
		/// Multiplied by delta time to give the per-frame lerp fraction while following; at 60
		/// frames per second, 3.0 closes about 5% of the gap each frame.
		/// </summary>
		public float CameraFollowSpeed { get; set; } = 3.0f;

		/// <summary>
		/// Following starts once the gap exceeds this value and stops once the gap falls to
		/// TargetMinFollowDistance or below.
		/// </summary>
		public float TargetMaxFollowDistance { get; set; } = 2.0f;

		public float TargetMinFollowDistance { get; set; } = 0;

		public bool HorizontalFollowLock { get; set; } = false;

		private IEnumerator cameraMovement = null;
		private Stage currentStage = null;
		private LevelEdgeMeshGenerator leveledgeMeshGenerator = null;
		/// <summary>
		/// Added to every logical position when it is written; OnStart sets it from the local
		/// position with Z zeroed.
		/// </summary>
		private Vector3 posOffset = Vector3.Zero;

		public Vector3 PositionOffset
		{
			get
			{
				return posOffset;
			}
			set
			{
				// The old offset is removed before the new one is stored, so the logical position
				// stays the same and only the applied offset changes.
				Vector3 currentPos = GameObject.WorldPosition - posOffset;
				posOffset = value;
				SetNewWorldPosition(currentPos);
			}
		}
		public Tile FollowedTile { get; private set; }

		public event System.Action MovedOneStage;

		public override void OnStart()
		{
			posOffset = GameObject.LocalPosition.WithZ(0.0f);
			leveledgeMeshGenerator = World.GetGlobalComponent<LevelEdgeMeshGenerator>();
		}


		public void SetStage(Stage stage, System.Action OnCameraMoveComplete = null)
		{
			currentStage = stage;

			FirebaseCrashlytics.Instance.Log("SetStage: start");
			// Movement restarts unless the stage follows a tag that the followed tile already has;
			// a null target tag always restarts it.
			if (currentStage.StageCameraMode != Stage.CameraMode.FollowTileWithTag || FollowedTile?.Tag != currentStage.TargetTag || currentStage.TargetTag == null)
			{
				FirebaseCrashlytics.Instance.Log("SetStage: in if");
				FollowedTile = null;
				switch (currentStage.StageCameraMode)
				{
					case Stage.CameraMode.FollowTileWithTag:
						SearchAndFollowTile(currentStage.TargetTag, OnCameraMoveComplete);
						break;

					case Stage.CameraMode.LockedToStage:
						MoveCameraToStage(stage, false, OnCameraMoveComplete);
						break;
				}
			}
		}

		public void MoveCameraThroughStages(IEnumerable<Stage> stages, System.Action onComplete = null)
		{
			cameraMovement = ShowcaseLevel(stages, onComplete);
		}

		public void MoveCameraToStage(Stage targetStage, bool snapToTarget = false, System.Action onComplete = null)
		{
			cameraMovement = MoveToStage(targetStage, snapToTarget, onComplete);
		}

		public void MoveAfterLastStage(Stage lastStage, bool isReversed)
		{
			SetNewWorldPosition(AfterLastStagePosition(lastStage, isReversed));
		}
				
		public override void OnUpdate()
		{
			// Advances at most one step per frame; a finished enumerator stays stored, and
			// MoveNext simply returns false.
			cameraMovement?.MoveNext();
		}


		private void SetNewWorldPosition(Vector3 worldPos)
		{
			GameObject.WorldPosition = worldPos + posOffset;

			foreach (var level in leveledgeMeshGenerator.LevelPartObjects)
			{
				// After each move, every level part object is put back at the origin in X and Y,
				// keeping its own Z, and then compensates for perspective.
				level.WorldPosition = Vector3.Zero.WithZ(level.WorldPosition.Z);

				level.CompensatePerspectiveProjection();
			}
		}

		private Vector3 AfterLastStagePosition(Stage lastStage, bool isReversed)
		{
			var lastStageSize = lastStage.CalculateStageAreaSize();

			float stageSize = 0;
			if (lastStageSize.HasValue) {
				var lastStageArea = lastStageSize.Value;
				// Example: MinEdge.Y -4 and Extent.Y 3 give -7, so the start point lies 7 units
				// below the stage, or 7 above it when the level is reversed.
				stageSize = lastStageArea.MinEdge.Y - lastStageArea.Extent.Y;
			}
			else {
				AxisBox3 safeArea = World.GetGlobalComponent<Level>().SafeArea;
				stageSize = safeArea.MinEdge.Y - safeArea.Extent.Y;
			}

			if (isReversed)
			{
				stageSize = -stageSize;
			}

			return lastStage.GameObject.WorldPosition.WithZ(GameObject.WorldPosition.Z) + new Vector3(0, stageSize, 0);
		}

		private IEnumerator ShowcaseLevel(IEnumerable<Stage> stages, System.Action onComplete = null)
		{
			// The stages are visited from last back to first.
			var lastStage = stages.Last();
			FirebaseCrashlytics.Instance.Log("ShowcaseLevel: started");
			if (StartShowcaseUnderLevel)
			{
				FirebaseCrashlytics.Instance.Log("ShowcaseLevel: StartShowcaseUnderLevel");
				MoveAfterLastStage(lastStage, IsReversedLevel(stages));
				Vector3 previous = AfterLastStagePosition(lastStage, IsReversedLevel(stages));
				Vector3 target = lastStage.GameObject.WorldPosition.WithZ(GameObject.WorldPosition.Z);

				float progress = 0;
				// Lerps from a fixed start point, so the accumulated progress alone drives the
				// position until it is within 0.1 units.
				while (Vector3.Distance(GameObject.WorldPosition - posOffset, target) > 0.1f)
				{
					progress += World.DeltaTime.Seconds * CameraMovementSpeed;
					SetNewWorldPosition(Vector3.Lerp(previous, target, GameMath.SmootherStep(progress)));
					yield return null;
				}
			}
			else
			{
				// Snap to first stage.
				SetNewWorldPosition(lastStage.GameObject.WorldPosition.WithZ(GameObject.WorldPosition.Z));
			}
			// Fires once on arriving at the last stage and once more for each further stage.
			MovedOneStage?.Invoke();

			Vector3 prev = lastStage.GameObject.WorldPosition.WithZ(GameObject.WorldPosition.Z);
			foreach (var stage in stages.Reverse().Skip(1))
			{
				Vector3 target = stage.GameObject.WorldPosition.WithZ(GameObject.WorldPosition.Z);

				float progress = 0;
				while (Vector3.Distance(GameObject.WorldPosition - posOffset, target) > 0.1f)
				{
					progress += World.DeltaTime.Seconds * CameraMovementSpeed;
					SetNewWorldPosition(Vector3.Lerp(prev, target, GameMath.SmootherStep(progress)));
					yield return null;
				}
				MovedOneStage?.Invoke();
				prev = target;
			}

			onComplete?.Invoke();
		}

		public bool IsReversedLevel(IEnumerable<Stage> stages)
		{
			// A level counts as reversed when its first stage lies lower in Y than its last.
			return stages.First().GameObject.WorldPosition.Y < stages.Last().GameObject.WorldPosition.Y;
		}

		private IEnumerator MoveToStage(Stage targetStage, bool snapToTarget = false, System.Action onComplete = null)
		{
			Vector3 start = GameObject.WorldPosition - posOffset;
			Vector3 target = targetStage.GameObject.WorldPosition.WithZ(GameObject.WorldPosition.Z);
			FirebaseCrashlytics.Instance.Log("MoveToStage: started");
			float progress = 0;
			// With snapToTarget set, the loop is skipped and the object jumps straight to the
			// target.
			while (Vector3.Distance(GameObject.WorldPosition - posOffset, target) > 0.1f && snapToTarget == false)
			{
				// Finding a tile mid-move makes SearchAndFollowTile replace cameraMovement, so
				// this enumerator is no longer stepped.
				if (currentStage.StageCameraMode == Stage.CameraMode.FollowTileWithTag && SearchTileToFollow(currentStage.TargetTag) != null)
				{
					SearchAndFollowTile(currentStage.TargetTag);
				}
				progress += World.DeltaTime.Seconds * CameraMovementSpeed;
				SetNewWorldPosition(Vector3.Lerp(start, target, GameMath.SmootherStep(progress)));
				yield return null;
			}

			FirebaseCrashlytics.Instance.Log("MoveToStage: ended");

			// The final snap removes the remaining gap of up to 0.1 units before the callback
			// runs.
			SetNewWorldPosition(target);
			onComplete?.Invoke();
		}

		private Tile SearchTileToFollow(string tileTag)
		{
			// Returns the first tile in the safe area with the tag that is not being collected, or
			// null when there is none.
			return World.GetGlobalComponent<Level>().TilesOnStageInSafeArea
				.Where(tile => tile.Tag == tileTag && tile.IsBeingCollected == false)
				.FirstOrDefault();
		}

		private void SearchAndFollowTile(string tileTag, System.Action OnCameraMoveComplete = null)
		{
			var tile = SearchTileToFollow(tileTag);
			if (tile != null) {
				cameraMovement = FollowTile(tile, OnCameraMoveComplete);
			}
			else {
				MoveCameraToStage(currentStage, false, OnCameraMoveComplete);
			}
		}

		private IEnumerator FollowTile(Tile tileToFollow, System.Action OnCameraMoveComplete = null)
		{
			FollowedTile = tileToFollow;

			bool moving = false;
			while (currentStage?.StageCameraMode == Stage.CameraMode.FollowTileWithTag)
			{
				// A lost or collected tile starts a new search, which replaces this enumerator,
				// and this one then ends.
				if (tileToFollow == null || tileToFollow.IsBeingCollected)
				{
					SearchAndFollowTile(currentStage.TargetTag, OnCameraMoveComplete);
					yield break;
				}

				float distanceFromTarget;
				// With the horizontal lock only the X gap counts; otherwise the tile's X is
				// swapped for the object's X, so the gap is measured mainly along Y.
				if (HorizontalFollowLock)
					distanceFromTarget = Vector2.Distance(new Vector2(tileToFollow.GameObject.WorldPosition).WithY(0), new Vector2(GameObject.WorldPosition - PositionOffset).WithY(0));
				else
					distanceFromTarget = Vector2.Distance(new Vector2(tileToFollow.GameObject.WorldPosition).WithX(GameObject.WorldPosition.X), new Vector2(GameObject.WorldPosition - PositionOffset));

				// Hysteresis example: with a max of 2 and a min of 0, following starts once the
				// gap passes 2 and continues until the gap reaches 0.
				moving = (moving && distanceFromTarget > TargetMinFollowDistance) || (!moving && distanceFromTarget > TargetMaxFollowDistance);
				if (moving)
				{
					// Only one axis of the target comes from the tile: X when the horizontal lock
					// is on, and Y otherwise.
					Vector3 target = new Vector3((HorizontalFollowLock ? tileToFollow.GameObject.WorldPosition.X : GameObject.WorldPosition.X), (HorizontalFollowLock ? GameObject.WorldPosition.Y : tileToFollow.GameObject.WorldPosition.Y), GameObject.WorldPosition.Z);
					SetNewWorldPosition(Vector3.Lerp(GameObject.WorldPosition - PositionOffset, target, World.DeltaTime.Seconds * CameraFollowSpeed));
				}

				yield return null;
			}
			FollowedTile = null;
		}
	}
}
