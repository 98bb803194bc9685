/*
 * Holds a list of cubic Bézier control points and flattens it into two polylines: pathPoints at
 * PathQuality and visualPoints at VisualQuality. Setting ControlPoints rebuilds both lists, while
 * changing a quality rebuilds only its own list. Each curve segment is halved recursively until
 * its midpoint lies close enough to the chord. End points are then appended, skipping any that
 * equal the last point added.
 */
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	[Component("SvgComponent", false)]
	public class SvgComponent : Component
	{
		private float pathQuality = 0.4f;
		private float visualQuality = 0.2f;
		private bool reversePathPoints = true;
		private bool isInnerShape;

		private List<Vector2> controlPoints = new List<Vector2>();
		public List<Vector2> pathPoints = new List<Vector2>();
		public List<Vector2> visualPoints = new List<Vector2>();

		public bool IsNotClosed;

		[Range(0.1, 10)]
		public float PathQuality
		{
			get => pathQuality;
			set
			{
				if (value != pathQuality)
				{
					pathQuality = value;
					UpdatePathPoints();
					OnPropertyChanged(nameof(PathQuality));
				}
			}
		}

		[Range(0.1, 10)]
		public float VisualQuality
		{
			get => visualQuality;
			set
			{
				if (value != visualQuality)
				{
					visualQuality = value;
					UpdateVisualPoints();
					OnPropertyChanged(nameof(VisualQuality));
				}
			}
		}

		public bool IsInnerShape
		{
			get => isInnerShape;
			set => NotifySet(ref isInnerShape, value, nameof(IsInnerShape));
		}

		public bool ReversePathPoints
		{
			get => reversePathPoints;
			set => NotifySet(ref reversePathPoints, value, nameof(ReversePathPoints));
		}

		public List<Vector2> ControlPoints
		{
			get
			{
				return controlPoints;
			}
			set
			{
				controlPoints = value;
				UpdatePathPoints();
				UpdateVisualPoints();
				OnPropertyChanged(nameof(ControlPoints));
			}
		}

		public void UpdatePathPoints()
		{
			pathPoints = GeneratePoints(PathQuality);
		}

		public void UpdateVisualPoints()
		{
			visualPoints = GeneratePoints(VisualQuality);
		}

		/// <summary>
		/// The first control point starts the list, and each segment then uses the next three
		/// points, with neighbouring segments sharing an end point. With 7 points, the segments are
		/// indices 0-3 and 3-6, and an incomplete trailing group is ignored.
		/// </summary>
		private List<Vector2> GeneratePoints(float quality)
		{
			List<Vector2> points = new List<Vector2>();
			if (controlPoints.Count == 0)
				return points;

			points.Add(controlPoints[0]);
			for (int i = 0; i < controlPoints.Count - 3; i += 3)
			{
				CubicBez(controlPoints[i], controlPoints[i + 1], controlPoints[i + 2], controlPoints[i + 3], 0, quality, points);
			}
			return points;
		}

		private void CubicBez(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, int level, float pathQuality, List<Vector2> points)
		{
			// Depth is capped so recursion stops at level 13, and a capped branch appends nothing.
			if (level > 12) return;

			var middle1 = (p1 + p2) * 0.5f;
			var middle2 = (p2 + p3) * 0.5f;
			var middle3 = (p3 + p4) * 0.5f;
			var middle4 = (middle1 + middle2) * 0.5f;
			var middle5 = (middle2 + middle3) * 0.5f;
			var middle = (middle4 + middle5) * 0.5f;

			var currSpline = Line2.FromPoints(p1, p4);
			// The tolerance is quality squared, so 0.4 allows 0.16 of deviation from the chord.
			// Smaller quality values therefore produce more points.
			if (currSpline.DistanceToPoint(middle) > pathQuality * pathQuality)
			{
				CubicBez(p1, middle1, middle4, middle, level + 1, pathQuality, points);
				CubicBez(middle, middle5, middle3, p4, level + 1, pathQuality, points);
			}
			else if (p4 != points[points.Count - 1])
				points.Add(p4);
		}
	}
}
