/*
 * Checks sequence behaviour: keyframe copies in a track, a state machine recovering after an
 * EnterState handler throws, and the sender of SequenceStart; the last two tests use a
 * SequenceComponent on a new world object, destroyed at the end.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Xunit;

namespace Tests.Engine
{
	public class SequenceTests
	{
		/// <summary>
		/// Plays a track that holds only copies of two keys, time 0 value 4 and time 2 value 10, so
		/// the result shows what the copies kept.
		/// </summary>
		static float PlayCopies(KeyframeInterpolationMode mode, float time)
		{
			var track = new Track();
			var first = new KeyframeInterpolable(track, 0f, 4f) { InterpolationMode = mode };
			var last = new KeyframeInterpolable(track, 2f, 10f) { InterpolationMode = mode };
			track.InsertKeyframe(new KeyframeInterpolable(first), first.TimeBegin);
			track.InsertKeyframe(new KeyframeInterpolable(last), last.TimeBegin);
			return track.Simulate(time);
		}

		[Fact]
		public void CopiedKeyframesInterpolateAsTheOriginals()
		{
			// Linear at time 1: 4 + (10 - 4) × 1/2 = 7; constant at 1.5 still holds the first
			// key's 4.
			Assert.Equal(7f, PlayCopies(KeyframeInterpolationMode.Linear, 1f), 3);
			Assert.Equal(4f, PlayCopies(KeyframeInterpolationMode.Constant, 1.5f), 3);
		}

		[Fact]
		public void StateMachineChangesStateAgainAfterAHandlerThrew()
		{
			var owner = TestApp.Start().World.CreateObject(name: "sequence");
			var machine = owner.AddComponent<SequenceComponent>().GetStateMachine();
			StateChangedDelegate throwing = (sender, e) => throw new InvalidOperationException("handler");
			machine.EnterState += throwing;
			// The handler's exception reaches the ChangeState caller; the handler is removed next
			// so only the recording one runs below.
			Assert.Throws<InvalidOperationException>(() => machine.ChangeState("idle"));
			machine.EnterState -= throwing;

			var entered = new List<string>();
			machine.EnterState += (sender, e) => entered.Add(e.NewState);
			machine.ChangeState("walk");
			Assert.Equal("walk", machine.State);
			Assert.Equal(new[] { "walk" }, entered);
			owner.Destroy();
		}

		[Fact]
		public void SequenceStartIsRaisedWithTheOwnerAsSender()
		{
			var owner = TestApp.Start().World.CreateObject(name: "sequence");
			var component = owner.AddComponent<SequenceComponent>();
			var senders = new List<object>();
			component.SequenceStart += (sender, e) => senders.Add(sender);
			component.GetStateMachine().Start();
			component.GetStateMachine().ChangeState("idle");
			// Start and ChangeState("idle") are expected to raise it once each, with the component
			// as sender.
			Assert.Equal(new object[] { component, component }, senders);
			owner.Destroy();
		}
	}
}
