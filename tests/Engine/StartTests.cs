/*
 * Checks what TestApp.Start() builds. Systems must be created in an order that respects their
 * DependsOn attributes. There must be a GameDefinitionSystem and a first world. Each frame must
 * update components and advance world time. Sends from other threads must carry back the
 * callback's exception, and the topological sort must handle cycles. The private systems field and
 * TopologicalSort of GameApplication are reached by reflection, so renaming them breaks these
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixtarex.Engine;
using Xunit;

namespace Tests.Engine
{
	public class StartTests
	{
		/// <summary>
		/// Counts OnUpdate calls so they can be matched to the number of ticked frames.
		/// </summary>
		class FrameCounter : Component
		{
			public int Updates;
			public override void OnUpdate() => Updates++;
		}

		/// <summary>
		/// Reads the private systems field and maps each system to its type, keeping the order in
		/// which they are held.
		/// </summary>
		static List<Type> CreatedSystems(GameApplication app) =>
			((IEnumerable<ISystem>)typeof(GameApplication).GetField("systems", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app))
				.Select(s => s.GetType()).ToList();

		[Fact]
		public void StartCreatesSystemsInDependencyOrderAndAWorld()
		{
			var app = TestApp.Start();
			var order = CreatedSystems(app);
			// For each DependsOn of each created system, a dependency that was also created must
			// come earlier in the list. Dependencies that are not in the list are skipped.
			foreach (var type in order)
				foreach (DependsOnAttribute dependsOn in type.GetCustomAttributes(typeof(DependsOnAttribute), true))
					if (order.Contains(dependsOn.Dependency))
						Assert.True(order.IndexOf(dependsOn.Dependency) < order.IndexOf(type), $"{dependsOn.Dependency.Name} before {type.Name}");
			// This pair is checked directly, apart from any attributes.
			Assert.True(order.IndexOf(typeof(ColladaManager)) < order.IndexOf(typeof(TemplateSystem)));
			Assert.NotNull(app.GetSystem<GameDefinitionSystem>());
			// The engine's own assembly must not be among the game assemblies listed for
			// components.
			Assert.DoesNotContain(ComponentAssemblies.GameAssemblies, a => a == typeof(World).Assembly);
			Assert.Same(app.Worlds[0], app.World);
		}

		[Fact]
		public void FramesAdvanceWorldTimeAndUpdateComponents()
		{
			var world = TestApp.Start().World;
			var counter = world.CreateObject(name: "counter").AddComponent<FrameCounter>();
			var before = world.TotalTime.Seconds;
			TestApp.Tick(3);
			Assert.Equal(3, counter.Updates);
			// Each tick adds TestApp.kDeltaTime to TotalTime, so three ticks add three deltas,
			// compared to three decimals.
			Assert.Equal(3 * TestApp.kDeltaTime, world.TotalTime.Seconds - before, 3);
			counter.GameObject.Destroy();
		}

		[Fact]
		public void ASendFromAnotherThreadEndsWithTheCallbacksException()
		{
			var app = TestApp.Start();
			// The callback throws inside Send on the app's context, and the sending task must
			// fault with that same exception. Frames are ticked until the task ends, so the
			// callback gets its chance to run.
			var send = System.Threading.Tasks.Task.Run(() => app.Context.Send(_ => throw new InvalidOperationException("sent"), null));
			Assert.True(TestApp.TickUntil(() => send.IsCompleted, 5));
			Assert.IsType<InvalidOperationException>(send.Exception?.InnerException);
		}

		[Fact]
		public void CyclicSystemDependenciesAreRejected()
		{
			// TopologicalSort is private and generic. It is closed over string so plain names can
			// be sorted.
			var sort = typeof(GameApplication).GetMethod("TopologicalSort", BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(typeof(string));
			var edges = new List<(string, string)> { ("a", "b"), ("b", "a") };
			// The edges a→b and b→a form a cycle, which raises ArgumentException. Reflection wraps
			// it in TargetInvocationException.
			var error = Assert.Throws<TargetInvocationException>(() => sort.Invoke(TestApp.Start(), new object[] { new List<string> { "a", "b", "c" }, edges }));
			Assert.IsType<ArgumentException>(error.InnerException);
			// With only a before b, input c, b, a must give c, a, b. Here c keeps first place and
			// a moves ahead of b.
			var sorted = (List<string>)sort.Invoke(TestApp.Start(), new object[] { new List<string> { "c", "b", "a" }, new List<(string, string)> { ("a", "b") } });
			Assert.Equal(new[] { "c", "a", "b" }, sorted);
		}
	}
}
