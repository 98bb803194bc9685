/*
 * Drives the Box2D physics backend through a world: each test builds boxes with Body, advances
 * frames with TestApp.Tick and checks positions, velocities, a joint's hold or the contacts that
 * reached components. ContactRecorder subscribes to its collider's enter events in OnStart and
 * keeps copies, so the assertions can run after the simulation. Each test works around its own X
 * (100, 200, 300), which keeps its bodies apart from the other tests' bodies, and destroys what it
 * made at the end.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Xunit;

namespace Tests.Physics
{
	public class PhysicsTests
	{
		/// <summary>
		/// Needs a Collider2D on its object when OnStart runs; Body adds the BoxCollider2D before
		/// any test adds the recorder.
		/// </summary>
		class ContactRecorder : Component
		{
			// The engine hands both colliders one CollisionData2D and swaps it in between, so the values are copied here.
			public readonly List<(Collider2D Own, Collider2D Other, RigidBody2D OtherBody, int Points)> Collisions = new List<(Collider2D, Collider2D, RigidBody2D, int)>();
			public readonly List<Collider2D> Triggers = new List<Collider2D>();

			public override void OnStart()
			{
				var collider = GetComponent<Collider2D>();
				// Points is 0 when the engine gives no point array; a box landing flat on the
				// ground is expected to give 1 or 2.
				collider.OnCollisionEnter2D += data => Collisions.Add((data.collider, data.incomingCollider, data.incomingRigidBody, data.points?.Length ?? 0));
				// The collider the trigger event passes is appended as it comes.
				collider.OnTriggerEnter2D += Triggers.Add;
			}
		}

		/// <summary>
		/// Size is the box's full width and height: a 10 by 1 ground at y 0 has its top at 0.5,
		/// which the resting height checked below bears out.
		/// </summary>
		static GameObject Body(World world, string name, Vector2 position, RigidBodyType2D type, Vector2 size, bool trigger = false)
		{
			var obj = world.CreateObject(name: name, position: new Vector3(position, 0));
			obj.AddComponent<RigidBody2D>().BodyType = type;
			var collider = obj.AddComponent<BoxCollider2D>();
			collider.Size = size;
			collider.IsTrigger = trigger;
			return obj;
		}

		[Fact]
		public void DynamicBodyFallsAndComesToRestOnAStaticCollider()
		{
			var world = TestApp.Start().World;
			// The numbers below hold for the Box2D backend, so the test first checks that the
			// world uses it.
			Assert.IsType<PhysicsBox2D>(world.GetPhysics());
			var ground = Body(world, "ground", new Vector2(100, 0), RigidBodyType2D.Static, new Vector2(10, 1));
			var box = Body(world, "box", new Vector2(100, 5), RigidBodyType2D.Dynamic, new Vector2(1, 1));
			var body = box.GetComponent<RigidBody2D>();

			TestApp.Tick(20);
			// After 20 frames the box must have left its start at 5 and be moving downward.
			Assert.True(box.WorldPosition.Y < 4.9f, $"box at {box.WorldPosition.Y} after 20 frames");
			Assert.True(body.LinearVelocity.Y < -1f);

			TestApp.Tick(280);
			// At rest the centre is at 1, the ground's top (0.5) plus half the box's height (0.5),
			// to one decimal; X stays at 100 because nothing pushes it sideways.
			Assert.Equal(1f, box.WorldPosition.Y, 1);
			Assert.Equal(100f, box.WorldPosition.X, 2);
			// A body at rest may not have been put to sleep yet, so a near-zero vertical speed
			// also passes.
			Assert.True(body.IsSleeping() || System.Math.Abs(body.LinearVelocity.Y) < 0.01f);
			Assert.Equal(0f, ground.WorldPosition.Y, 3);

			box.Destroy();
			ground.Destroy();
		}

		[Fact]
		public void ContactsReachTheCollidingComponents()
		{
			var world = TestApp.Start().World;
			var ground = Body(world, "ground", new Vector2(200, 0), RigidBodyType2D.Static, new Vector2(10, 1));
			// The area spans y 2.5 to 3.5, between the box's start at 5 and the ground's top at
			// 0.5, so the falling box passes through it.
			var area = Body(world, "area", new Vector2(200, 3), RigidBodyType2D.Static, new Vector2(4, 1), trigger: true);
			var box = Body(world, "box", new Vector2(200, 5), RigidBodyType2D.Dynamic, new Vector2(1, 1));
			var boxRecorder = box.AddComponent<ContactRecorder>();
			var groundRecorder = ground.AddComponent<ContactRecorder>();
			var areaRecorder = area.AddComponent<ContactRecorder>();

			TestApp.Tick(120);

			var boxCollider = box.GetComponent<Collider2D>();
			var groundCollider = ground.GetComponent<Collider2D>();
			// The trigger enter reaches only the area, once, and carries the box's collider; the
			// box records no trigger.
			Assert.Same(boxCollider, Assert.Single(areaRecorder.Triggers));
			Assert.Empty(boxRecorder.Triggers);
			// Single: one enter for the pair, even though the box stays in contact with the ground
			// for many frames, and the trigger area adds no collision.
			var hit = Assert.Single(boxRecorder.Collisions);
			Assert.Same(boxCollider, hit.Own);
			Assert.Same(groundCollider, hit.Other);
			Assert.Same(ground.GetComponent<RigidBody2D>(), hit.OtherBody);
			Assert.InRange(hit.Points, 1, 2);
			// The ground gets the mirrored record, with its own collider first and the box as the
			// other side.
			var hitGround = Assert.Single(groundRecorder.Collisions);
			Assert.Same(groundCollider, hitGround.Own);
			Assert.Same(boxCollider, hitGround.Other);
			Assert.Same(box.GetComponent<RigidBody2D>(), hitGround.OtherBody);

			box.Destroy();
			area.Destroy();
			ground.Destroy();
		}

		[Fact]
		public void HingeJointHoldsTwoBodiesTogether()
		{
			var world = TestApp.Start().World;
			var anchor = Body(world, "anchor", new Vector2(300, 10), RigidBodyType2D.Static, new Vector2(0.5f, 0.5f));
			var weight = Body(world, "weight", new Vector2(302, 10), RigidBodyType2D.Dynamic, new Vector2(0.5f, 0.5f));
			var loose = Body(world, "loose", new Vector2(310, 10), RigidBodyType2D.Dynamic, new Vector2(0.5f, 0.5f));
			// The hinge sits on the static anchor and holds the weight, which starts 2 to the
			// right; loose has no joint.
			anchor.AddComponent<HingeJoint2D>().ConnectedBody = weight.GetComponent<RigidBody2D>();

			var lowest = float.MaxValue;
			for (int i = 0; i < 60; i++)
			{
				TestApp.Tick();
				// The weight must stay 2 (302 - 300) from the anchor, to one decimal, on every
				// frame while it swings.
				var offset = new Vector2(weight.WorldPosition) - new Vector2(anchor.WorldPosition);
				Assert.Equal(2f, offset.Length, 1);
				lowest = System.Math.Min(lowest, weight.WorldPosition.Y);
			}

			// Starting level with the anchor at y 10 on a radius-2 arc, the weight must get below
			// 8.2 within 60 frames, so it swings rather than hangs fixed.
			Assert.True(lowest < 8.2f, $"weight swung down to {lowest} only");
			// The body without a joint falls freely from the same height to below 6.
			Assert.True(loose.WorldPosition.Y < 6f, $"loose body at {loose.WorldPosition.Y}");

			anchor.Destroy();
			weight.Destroy();
			loose.Destroy();
		}
	}
}
