// Stand-in helper for the Ixtarex engine's UI anchoring arithmetic.
namespace Ixtarex.Engine.UI.Layout
{
	public static class LayoutMath
	{
		/// <summary>
		/// Start coordinate of an object of the given size placed against a target span: inside aligns to the span's
		/// edge, outside puts the object next to it. Anchor values: 0 none, 1 start, 2 center, 3 end, 4 stretch,
		/// 5 before (above), 6 after (below).
		/// </summary>
		public static float Place(float objStart, float objSize, float targetStart, float targetSize, int anchor, float offset, bool inside)
		{
			switch (anchor)
			{
				case 1:
				case 4: return inside ? targetStart + offset : targetStart - objSize - offset;
				case 2: return targetStart + (targetSize - objSize) / 2 + offset;
				case 3: return inside ? targetStart + targetSize - objSize - offset : targetStart + targetSize + offset;
				case 5: return targetStart - objSize - offset;
				case 6: return targetStart + targetSize + offset;
				default: return objStart;
			}
		}
	}
}
