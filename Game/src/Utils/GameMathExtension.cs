/*
 * Small math helpers for gameplay: stepping values toward targets, inverse interpolation,
 * point-in-polygon testing, index wrapping, easing, degree-based angle interpolation, a 2D
 * perpendicular and curve control point, a full-screen screen-to-world line, and a random sign.
 * Most methods stand alone. The exceptions are MoveTowardsWithVelocity, which builds on the float
 * MoveTowards, LerpAngle and InverseLerpAngle, which build on CalculateRotationDistance, and
 * CalculateControlPoint, which uses GetNormal2D.
 */
using System.Collections.Generic;
using Ixtarex.Engine;

using System;

namespace Game.Utils
{
    public static class GameMathExtension
    {
        /// <summary>
        /// Moves by step toward the target's side and snaps onto it once within step: from 2 to 10
        /// with step 3 gives 5, and from 9 gives 10.
        /// </summary>
        public static float MoveTowards(this float from , float to, float step)
        {
            float difference = to - from;

            if (GameMath.Abs(difference) <= step)
            {
                return to;
            }

            return from + step * (difference / GameMath.Abs(difference));
        }
        
        public static Vector3 MoveTowards(Vector3 current , Vector3 target, float maxDistanceDelta)
        {
            var difference = target - current;
            var magnitude = difference.Length;

            // The zero check keeps the division below from dividing by zero even when
            // maxDistanceDelta is negative.
            if (magnitude <= maxDistanceDelta || magnitude == 0)
                return target;

            return current + difference / magnitude * maxDistanceDelta;
        }
        
        public static float MoveTowardsWithVelocity(float current, float target, float deltaSec, float velocity, float maxSpeed) 
        {
            // Speed scales with the remaining gap and is capped at maxSpeed, so motion eases in
            // near the target. For current 0, target 10, velocity 2 and maxSpeed 5, the speed is
            // 20, clamped to 5.
            var newSpeed = GameMath.Clamp((target - current) * velocity, -maxSpeed, maxSpeed);
            return MoveTowards(current, target, GameMath.Abs(newSpeed) * deltaSec);
        }
        
        
        /// <summary>
        /// Returns where value sits between a and b, unclamped: a = 10, b = 20, value = 15 gives
        /// 0.5, and value 25 gives 1.5.
        /// </summary>
        public static float InvLerp(this float a, float b, float value) => (value - a) / (b - a);

        public static float InvLerpClamped(float a, float b, float value) => GameMath.Clamp01((value - a) / (b - a));
        
        
        /// <summary>
        /// Even-odd test: a ray from p toward +X toggles oddNodes at each edge it crosses, and an
        /// odd count means inside. j trails i, so the closing edge from last to first point is
        /// included. The division runs only after the first condition confirms the edge straddles
        /// p.Y, so its Y values differ.
        /// </summary>
        public static bool IsPointInsidePolygon(Vector2 p, List<Vector2> points) 
        { 
            var oddNodes = false;
            var j = points.Count - 1; 
  
            for (var i = 0; i < points.Count; j = i++) 
            { 
                if (points[i].Y > p.Y != points[j].Y > p.Y 
                    && p.X < (points[j].X - points[i].X) * (p.Y - points[i].Y) / 
                    (points[j].Y - points[i].Y) + points[i].X) 
                { 
                    oddNodes = !oddNodes; 
                }
            } 
            return oddNodes;
        }


        /// <summary>
        /// Wraps any index into 0..count-1: -1 with count 5 becomes 4, and 7 becomes 2. A count of
        /// 0 returns -1.
        /// </summary>
        public static int NormalizeIndex(this int index, int count)
        {
            if (count == 0)
            {
                return -1;
            }

            index %= count;
            if (index < 0)
            {
                index += count;
            }

            return index;
        }

        /// <summary>
        /// Computes (f - 1)^5 + 1, mapping 0 to 0 and 1 to 1; f = 0.5 gives 0.96875.
        /// </summary>
        public static float EaseOutQuint(float f)
        {
            f--;

            return (float)Math.Pow(f, 5) + 1;
        }

        /// <summary>
        /// Offsets the midpoint along the perpendicular and keeps start's Z. For start (0,0,0) and
        /// end (2,0,0), the normal is (0,-1,0), giving (1,-1,0).
        /// </summary>
        public static Vector3 CalculateControlPoint(Vector3 start, Vector3 end, float distance = 1.0f)
        {
            var vector = GetNormal2D(start, end);
            vector = (start + end) / 2.0f + vector * distance;

            vector.Z = start.Z;
            return vector;
        }

        /// <summary>
        /// In degrees: with clockwise set this is the distance going upward from a to b, otherwise
        /// downward. For example, 350 to 10 clockwise is 20. When a equals b, clockwise gives 0 and
        /// the other direction gives 360.
        /// </summary>
        public static float CalculateRotationDistance(this float a, float b, bool clockwise)
        {
            if (clockwise)
            {
                return a > b ? 360 - GameMath.Abs(b - a) : GameMath.Abs(b - a);
            }
            return a > b ? GameMath.Abs(b - a) : 360 - GameMath.Abs(b - a);
        }

        /// <summary>
        /// Walks upward from a by fraction w of that distance and wraps: a = 350, b = 10, w = 0.5
        /// gives n = 20, t = 10 and a result of 0.
        /// </summary>
        public static float LerpAngle(float a, float b, float w)
        {
            var n = CalculateRotationDistance(a, b, true);
            var t = GameMath.Lerp(0, n, w);
            return (t + a) % 360;
        }

        
        /// <summary>
        /// Walks downward from a and wraps once: a = 10, b = 350, w = 0.5 gives n = 20 and t = 0.
        /// </summary>
        public static float InverseLerpAngle(float a, float b, float w)
        {
            var n = CalculateRotationDistance(a, b, false);
            var t = a - GameMath.Lerp(0, n, w);
            if (t < 0)
            {
                t = 360 + t;
            }

            return t;
        }
        /// <summary>
        /// Converts a negative angle to its eqivalent positive angle
        /// </summary>
        /// <returns>The positive angle</returns>
        /// <param name="a">The angle.</param>
        public static float ToPositiveAngle(float a)
        {
            // Only one 360 is added, so -30 becomes 330 but -400 becomes -40.
            return a < 0 ? a + 360 : a;
        }
        
        /// <summary>
        /// Rotates the difference 90 degrees in the XY plane, (x, y) to (-y, x). Z keeps its
        /// difference and joins the normalization, so the result is a flat unit vector only when
        /// start and end share Z.
        /// </summary>
        public static Vector3 GetNormal2D(Vector3 start, Vector3 end)
        {
            var normal = start - end;
            var temp = normal.X;
            normal.X = -normal.Y;
            normal.Y = temp;
            normal.Normalize();

            return normal;
        }
        
        
        public static Line3 ScreenToWorld(this CameraComponent camera, Vector2 screenPosition)
        {
            // The whole screen's size is used as the viewport, so this suits cameras that render
            // to the full screen.
            Vector2 vector = new Vector2((float)RenderTarget.ScreenRenderTarget.Width, (float)RenderTarget.ScreenRenderTarget.Height);
            Line3 line = camera.ScreenToWorld(screenPosition, vector);

            return line;
        }

        public static int GetRandomSign()
        {
            System.Random random = new System.Random();
            // Next(0, 2) yields 0 or 1, which maps to +1 or -1.
            int randomNumber = random.Next(0, 2);
                
            int sign = (randomNumber == 0) ? 1 : -1;
            return sign;
        }
    }
}
