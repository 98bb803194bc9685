namespace Ixtarex.Engine.UI.Animation.Easing
{
    /// <summary>
    /// Piecewise easing built from quadratic segments; t runs from 0 to d, b is the start value and
    /// c the change, as the argument order in the Quadratic calls shows.
    /// </summary>
    public class Overbounce
    {
        public static double EaseIn(double t, double b, double c, double d)
        {
            var normalizedT = (float) (t / d);
            // The first quarter eases up by 5% of c, and the second quarter pulls back 15% to b -
            // 0.1c. The last half then runs from there across 1.1c, ending at b + c.
            if (normalizedT < 0.25f)
            {
                return Quadratic.EaseInOut(normalizedT, b, c * 0.05f, 0.25f);
            }

            if (normalizedT < 0.5f)
            {
                return Quadratic.EaseInOut(normalizedT - 0.25f, b + c * 0.05f, -c * 0.15f, 0.25f);
            }

            // Segments receive a normalized time rather than t, so each duration is normalized too.
            // They line up with the 0.25 and 0.5 breakpoints.
            return Quadratic.EaseIn(normalizedT - 0.5f, b - c * 0.1f, c * 1.1f, 0.5);
        }

        public static double EaseOut(double t, double b, double c, double d)
        {
            var normalizedT = (float) (t / d);
            // Overshoots to b + 1.1c by the halfway point, drops 15% to b + 0.95c, then settles by
            // 5% onto b + c at the end.
            if (normalizedT < 0.5f)
            {
                return Quadratic.EaseOut(normalizedT, b, c * 1.1f, 0.5);
            }

            if (normalizedT < 0.75)
            {
                return Quadratic.EaseInOut(normalizedT - 0.5f, b + c * 1.1f, -c * 0.15f, 0.25f);
            }

            return Quadratic.EaseInOut(normalizedT - 0.75f, b + c * 0.95f, c * 0.05f, 0.25f);
        }
    }
}
