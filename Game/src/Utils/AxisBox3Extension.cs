/*
 * Returns the centre point of each face of an axis-aligned box by keeping the box centre and
 * replacing one coordinate with the matching minimum or maximum edge.
 */
namespace Game.Utils
{
    using Ixtarex.Engine;

    public static class AxisBox3Extension
    {
        public static Vector3 Left(this AxisBox3 box) => box.Center.WithX(box.MinEdge.X);

        public static Vector3 Right(this AxisBox3 box) => box.Center.WithX(box.MaxEdge.X);

        public static Vector3 Bottom(this AxisBox3 box) => box.Center.WithY(box.MinEdge.Y);

        public static Vector3 Top(this AxisBox3 box) => box.Center.WithY(box.MaxEdge.Y);

        /// <summary>
        /// Front takes the minimum Z edge and Back the maximum.
        /// </summary>
        public static Vector3 Front(this AxisBox3 box) => box.Center.WithZ(box.MinEdge.Z);

        public static Vector3 Back(this AxisBox3 box) => box.Center.WithZ(box.MaxEdge.Z);
    }
}
