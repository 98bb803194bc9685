// Stand-in for the Ixtarex engine's BoundsTracker: the per-index item bounds and positions of a scrolling list, with estimates for items not measured yet.
using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Layout
{
	/// <summary>
	/// Bounds are kept in the content (holder) space; <see cref="ViewBounds"/> and <see cref="OutBounds"/> are in the list's
	/// space, and <see cref="ContentOffset"/> is the holder's translation in that space. Positions are holder offsets along
	/// the main axis: they decrease toward the end of the content.
	/// </summary>
	public class BoundsTracker
	{
		private struct Entry
		{
			public Rectangle Bounds;
			public Vector3? Position;
			public bool Dirty;
		}

		private readonly List<Entry> entries = new List<Entry>();
		private int count;
		private int boundsPerGroup = 1;
		private float spacing;
		private Orientation orientation = Orientation.Vertical;
		private Rectangle viewBounds = Rectangle.Invalid;

		private bool estimated;
		private float[] groupMin = Array.Empty<float>(), groupMax = Array.Empty<float>();
		private Rectangle knownBounds = Rectangle.Invalid;
		private int firstKnown = -1, lastKnown = -1;

		public DisplayObject CoordinateSpace { get; set; }
		public Vector3 ContentOffset { get; set; }
		public Rectangle OutBounds { get; set; } = Rectangle.Invalid;

		public Orientation MainOrientation
		{
			get { return orientation; }
			set { orientation = value; estimated = false; }
		}

		public int BoundsPerGroup
		{
			get { return boundsPerGroup; }
			set { boundsPerGroup = System.Math.Max(1, value); estimated = false; }
		}

		public float MainOrientationBoundsSpacing
		{
			get { return spacing; }
			set { spacing = value; estimated = false; }
		}

		public Rectangle ViewBounds
		{
			get { return viewBounds; }
			set { viewBounds = value; estimated = false; }
		}

		public int Count
		{
			get { return count; }
			set
			{
				count = System.Math.Max(0, value);
				if (entries.Count > count) entries.RemoveRange(count, entries.Count - count);
				estimated = false;
			}
		}

		public Rectangle this[int index]
		{
			get { return GetAtIndex(index, false); }
			set
			{
				if (index < 0) return;
				Ensure(index);
				var e = entries[index];
				e.Bounds = value;
				e.Dirty = false;
				entries[index] = e;
				estimated = false;
			}
		}

		public Rectangle GetAtIndex(int index, bool evenIfDirty)
		{
			if (index < 0 || index >= entries.Count) return Rectangle.Invalid;
			var e = entries[index];
			return e.Dirty && !evenIfDirty ? Rectangle.Invalid : e.Bounds;
		}

		public bool HasCachedPositionAtIndex(int index)
		{
			return index >= 0 && index < entries.Count && entries[index].Position.HasValue && !entries[index].Dirty;
		}

		public Vector3 GetCachedPositionAtIndex(int index)
		{
			return index >= 0 && index < entries.Count ? entries[index].Position ?? Vector3.Zero : Vector3.Zero;
		}

		public void SetCachedPositionAtIndex(int index, Vector3 position)
		{
			if (index < 0) return;
			Ensure(index);
			var e = entries[index];
			e.Position = position;
			entries[index] = e;
		}

		/// <summary>Marks every stored bound and position as stale: they still feed the estimates but are no longer handed out as measured.</summary>
		public void FlagDirty()
		{
			for (int i = 0; i < entries.Count; i++)
			{
				var e = entries[i];
				e.Dirty = true;
				entries[i] = e;
			}
		}

		public void OffsetFromIndex(int fromIndex, float offset)
		{
			bool vertical = orientation == Orientation.Vertical;
			for (int i = System.Math.Max(0, fromIndex); i < entries.Count; i++)
			{
				var e = entries[i];
				if (e.Bounds.IsValid)
				{
					if (vertical) e.Bounds.Y += offset;
					else e.Bounds.X += offset;
				}
				if (e.Position is Vector3 p) e.Position = vertical ? new Vector3(p.X, p.Y + offset, p.Z) : new Vector3(p.X + offset, p.Y, p.Z);
				entries[i] = e;
			}
			estimated = false;
		}

		public bool IsIndexInKnownRange(int index)
		{
			Estimate();
			return firstKnown >= 0 && index >= firstKnown && index <= lastKnown;
		}

		/// <summary>Whether the bounds still reach into the outer bounds along the main axis.</summary>
		public bool BoundsFits(Rectangle bounds, Rectangle outer)
		{
			if (!bounds.IsValid || !outer.IsValid) return true;
			return bounds.GetMaxEdge(orientation) >= outer.GetMinEdge(orientation) && bounds.GetMinEdge(orientation) <= outer.GetMaxEdge(orientation);
		}

		public float ContentMainAxisOffset
		{
			get { return orientation == Orientation.Vertical ? ContentOffset.Y : ContentOffset.X; }
		}

		public float ViewSize
		{
			get
			{
				float size = viewBounds.IsValid ? viewBounds.GetMaxEdge(orientation) - viewBounds.GetMinEdge(orientation) : 0;
				return size > 0 ? size : float.PositiveInfinity;
			}
		}

		public float ContentSize
		{
			get { return ContentMax - ContentMin; }
		}

		public float ViewRatio
		{
			get
			{
				float content = ContentSize;
				return content <= 0 ? 1f : System.Math.Min(1f, ViewSize / content);
			}
		}

		public float PositionAtBeginning
		{
			get { return ViewMin - ContentMin; }
		}

		public float PositionAtEnd
		{
			get { return System.Math.Min(ViewMax - ContentMax, PositionAtBeginning); }
		}

		/// <summary>Relative distance from the beginning to the end (zero or negative).</summary>
		public float TravelRange
		{
			get { return PositionAtEnd - PositionAtBeginning; }
		}

		public float PositionRatio
		{
			get
			{
				float range = TravelRange;
				return range == 0 ? 0 : ToRelativePosition(ContentMainAxisOffset) / range;
			}
		}

		public float ToRelativePosition(float position)
		{
			return position - PositionAtBeginning;
		}

		/// <summary>The content offset that brings the item at <paramref name="index"/> to the start of the view.</summary>
		public float GetContentPositionAtIndex(int index)
		{
			Estimate();
			if (groupMin.Length == 0) return PositionAtBeginning;
			int g = System.Math.Max(0, System.Math.Min(index, count - 1)) / boundsPerGroup;
			return ViewMin - groupMin[g];
		}

		/// <summary>The first index of the group shown at the start of the view for a content offset.</summary>
		public int GetIndexAtContentPosition(float position)
		{
			Estimate();
			if (groupMin.Length == 0) return 0;
			float c = ViewMin - position;
			int g = 0;
			while (g < groupMax.Length - 1 && groupMax[g] < c) g++;
			return g * boundsPerGroup;
		}

		public Rectangle KnownContentBounds
		{
			get { Estimate(); return knownBounds; }
		}

		public Rectangle ContentBounds
		{
			get
			{
				Estimate();
				var cross = knownBounds.IsValid ? knownBounds : viewBounds.IsValid ? viewBounds : new Rectangle(0, 0, 0, 0);
				return orientation == Orientation.Vertical
					? new Rectangle { Left = cross.Left, Right = cross.Right, Top = ContentMin, Bottom = ContentMax }
					: new Rectangle { Left = ContentMin, Right = ContentMax, Top = cross.Top, Bottom = cross.Bottom };
			}
		}

		public Rectangle OffsettedContentBounds
		{
			get
			{
				var r = ContentBounds;
				r.X += ContentOffset.X;
				r.Y += ContentOffset.Y;
				return r;
			}
		}

		public void Draw(Graphics graphics)
		{
			graphics.Clear();
			graphics.LineStyle(Color32.White, 1f);
			for (int i = 0; i < entries.Count; i++)
			{
				if (entries[i].Bounds.IsValid) graphics.DrawRect(entries[i].Bounds);
			}
			graphics.LineStyle(Color32.Yellow, 1f);
			graphics.DrawRect(ContentBounds);
			if (viewBounds.IsValid)
			{
				graphics.LineStyle(Color32.Green, 1f);
				graphics.DrawRect(new Rectangle(viewBounds.X - ContentOffset.X, viewBounds.Y - ContentOffset.Y, viewBounds.Width, viewBounds.Height));
			}
		}

		private float ViewMin
		{
			get { return viewBounds.IsValid ? viewBounds.GetMinEdge(orientation) : 0; }
		}

		private float ViewMax
		{
			get { return viewBounds.IsValid ? viewBounds.GetMaxEdge(orientation) : ViewMin; }
		}

		private float ContentMin
		{
			get { Estimate(); return groupMin.Length > 0 ? groupMin[0] : ViewMin; }
		}

		private float ContentMax
		{
			get { Estimate(); return groupMax.Length > 0 ? groupMax[groupMax.Length - 1] : ViewMin; }
		}

		private void Ensure(int index)
		{
			while (entries.Count <= index) entries.Add(new Entry { Bounds = Rectangle.Invalid });
		}

		/// <summary>
		/// Main-axis extent of every group: measured groups keep their stored extent, the others follow their neighbours at
		/// the average measured group size plus the spacing.
		/// </summary>
		private void Estimate()
		{
			if (estimated) return;
			estimated = true;

			int groups = (count + boundsPerGroup - 1) / boundsPerGroup;
			groupMin = new float[groups];
			groupMax = new float[groups];
			var known = new bool[groups];
			knownBounds = Rectangle.Invalid;
			firstKnown = lastKnown = -1;

			for (int i = 0, n = System.Math.Min(entries.Count, count); i < n; i++)
			{
				var b = entries[i].Bounds;
				if (!b.IsValid) continue;
				int g = i / boundsPerGroup;
				float lo = b.GetMinEdge(orientation), hi = b.GetMaxEdge(orientation);
				groupMin[g] = known[g] ? System.Math.Min(groupMin[g], lo) : lo;
				groupMax[g] = known[g] ? System.Math.Max(groupMax[g], hi) : hi;
				known[g] = true;
				knownBounds = knownBounds.Union(b);
				if (firstKnown < 0) firstKnown = i;
				lastKnown = i;
			}

			float total = 0;
			int measured = 0;
			for (int g = 0; g < groups; g++)
			{
				if (!known[g]) continue;
				total += groupMax[g] - groupMin[g];
				measured++;
			}
			float average = measured > 0 ? total / measured : 0;

			int first = Array.IndexOf(known, true);
			if (first < 0)
			{
				for (int g = 0; g < groups; g++) groupMin[g] = groupMax[g] = ViewMin;
				return;
			}
			for (int g = first - 1; g >= 0; g--)
			{
				groupMax[g] = groupMin[g + 1] - spacing;
				groupMin[g] = groupMax[g] - average;
			}
			for (int g = first + 1; g < groups; g++)
			{
				if (known[g]) continue;
				groupMin[g] = groupMax[g - 1] + spacing;
				groupMax[g] = groupMin[g] + average;
			}
		}
	}
}
