/*
 * Checks GameObject and Component behaviour in a world from TestApp.Start(). One test checks that
 * a child's world position follows its parent's translation, rotation and scale, and back again.
 * One checks that an object-space rotation composes with the current rotation. One checks the
 * order of a component's lifecycle callbacks. Each test destroys the objects it created before it
 * ends.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Xunit;

namespace Tests.Engine
{
	public class GameObjectTests
	{
		/// <summary>
		/// Writes the name of each lifecycle callback into Log so the test can compare the exact
		/// order. Log is static and shared by every instance, so a test clears it before adding a
		/// Recorder.
		/// </summary>
		class Recorder : Component
		{
			public static List<string> Log = new List<string>();
			/// <summary>
			/// Set from GameObject inside the constructor. The test requires it to already be the
			/// owner, so the owner must be assigned before the constructor body runs.
			/// </summary>
			public readonly GameObject OwnerInConstructor;
			public Recorder() { OwnerInConstructor = GameObject; }
			protected override void OnCreate() => Log.Add("create");
			public override void OnStart() => Log.Add("start");
			public override void OnPostStart() => Log.Add("poststart");
			public override void OnStop() => Log.Add("stop");
			protected override void OnDestroy() => Log.Add("destroy");
		}

		/// <summary>
		/// Compares each coordinate to three decimal places, because quaternion rotation leaves
		/// small float errors.
		/// </summary>
		static void AssertNear(Vector3 expected, Vector3 actual)
		{
			Assert.Equal(expected.X, actual.X, 3);
			Assert.Equal(expected.Y, actual.Y, 3);
			Assert.Equal(expected.Z, actual.Z, 3);
		}

		[Fact]
		public void ChildTransformFollowsItsParent()
		{
			var world = TestApp.Start().World;
			var parent = world.CreateObject(name: "parent");
			var child = world.CreateObject(name: "child");
			child.Parent = parent;
			child.LocalPosition = new Vector3(1, 0, 0);
			parent.LocalPosition = new Vector3(0, 2, 0);
			parent.LocalRotation = Quaternion.FromAngleAxis(Angle.FromDegrees(90), Vector3.Back);
			parent.LocalScale = new Vector3(2, 2, 2);

			Assert.Same(parent, child.Parent);
			// Worked example: the local (1,0,0) is scaled by 2 to give (2,0,0). The 90° turn must
			// carry that onto (0,2,0). Adding the parent's (0,2,0) gives (0,4,0).
			AssertNear(new Vector3(0, 4, 0), child.WorldPosition);
			// Setting WorldPosition inverts the same chain. (0,2,0) minus the parent's (0,2,0) is
			// zero, so the local position is zero whatever the rotation and scale are.
			child.WorldPosition = new Vector3(0, 2, 0);
			AssertNear(Vector3.Zero, child.LocalPosition);

			// Once the child has no parent, its local and world positions must be the same.
			child.Parent = null;
			AssertNear(child.LocalPosition, child.WorldPosition);
			parent.Destroy();
			child.Destroy();
		}

		[Fact]
		public void ObjectSpaceRotationTurnsAboutTheObjectsOwnAxis()
		{
			var world = TestApp.Start().World;
			var obj = world.CreateObject(name: "turned");
			var start = Quaternion.FromAngleAxis(Angle.FromDegrees(90), Vector3.Up);
			var turn = Quaternion.FromAngleAxis(Angle.FromDegrees(90), Vector3.Right);
			obj.LocalRotation = start;
			// In object space the turn is applied inside the existing rotation. The front vector
			// is first turned about Right and then by start, which is the start * (turn * Front)
			// that the test expects.
			obj.Rotate(turn, GameObject.Space.Object);
			AssertNear(start * (turn * Vector3.Front), obj.WorldRotation * Vector3.Front);
			obj.Destroy();
		}

		[Fact]
		public void ComponentLifecycleRunsOnceInOrder()
		{
			var world = TestApp.Start().World;
			var owner = world.CreateObject(name: "owner");
			Recorder.Log.Clear();
			var recorder = owner.AddComponent<Recorder>();
			Assert.Same(owner, recorder.OwnerInConstructor);
			// AddComponent runs create, start and poststart right away, each exactly once, before
			// it returns.
			Assert.Equal(new[] { "create", "start", "poststart" }, Recorder.Log);

			owner.RemoveComponent(recorder);
			// Removal appends stop and then destroy. It also cancels the component's
			// CancellationToken and drops the component from the owner's Components.
			Assert.Equal(new[] { "create", "start", "poststart", "stop", "destroy" }, Recorder.Log);
			Assert.True(recorder.CancellationToken.IsCancellationRequested);
			Assert.DoesNotContain(recorder, owner.Components);
			owner.Destroy();
		}
	}
}
