// Stand-in for the Ixtarex engine's Range<T>, a min/max pair set from templates (native engine library absent).
namespace Ixtarex.Engine
{
	public struct Range<T>
	{
		public Range(T min, T max)
		{
			Min = min;
			Max = max;
		}

		public T Min { get; set; }
		public T Max { get; set; }
	}
}
