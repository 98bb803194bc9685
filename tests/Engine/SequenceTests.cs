using Ixtarex.Engine;
using Xunit;

namespace Tests.Engine
{
	public class SequenceTests
	{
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
			Assert.Equal(7f, PlayCopies(KeyframeInterpolationMode.Linear, 1f), 3);
			Assert.Equal(4f, PlayCopies(KeyframeInterpolationMode.Constant, 1.5f), 3);
		}
	}
}
