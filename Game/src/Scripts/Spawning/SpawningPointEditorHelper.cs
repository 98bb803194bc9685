using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Scripts.Spawning
{
	/// <summary>
	/// Usage of this class is prohibited outside <see cref="SpawningPoint"/>.
	/// </summary>
	public class SpawningPointEditorHelper : IDisposable
	{
		private readonly SpawningPoint spawningPoint;

		/// <summary>
		/// Triggered when <see cref="SpawningPoint"/>'s polygon shape has changed.
		/// </summary>
		public event Action OnChanged;

		/// <summary>
		/// Use only for editor-time debugging.
		/// </summary>
		public IEnumerable<Vertex> VerticesOfTriangles
		{
			get
			{
				var collider = spawningPoint.Collider;

				int shapeCount = collider.GetShapeCount();
				foreach (int i in Enumerable.Range(0, shapeCount))
				{
					int vertexCount = collider.GetShapeVertexCount(i);
					// Each shape is split as a fan from its vertex 0, giving vertexCount - 2
					// triangles; a five-vertex shape yields three triangles, nine vertices.
					int triangleCount = vertexCount - 2;
					// A shape with fewer than three vertices gives a zero or negative count, which
					// Enumerable.Range rejects with an exception.
					foreach (int j in Enumerable.Range(0, triangleCount))
					{
						// Vertices come in groups of three, one group per triangle, so consumers
						// read them in that order.
						yield return new Vertex
						{
							Position = collider.GetShapeVertex(i, 0)
						};
						yield return new Vertex
						{
							Position = collider.GetShapeVertex(i, j + 1)
						};
						yield return new Vertex
						{
							Position = collider.GetShapeVertex(i, j + 2)
						};
					}
				}
			}
		}

		public SpawningPointEditorHelper(SpawningPoint spawningPoint)
		{
			this.spawningPoint = spawningPoint;
			// Subscribes for the helper's lifetime; Dispose must run to drop this handler from the
			// collider.
			spawningPoint.Collider.OnShapeChanged += ShapeChanged;
		}

		private void ShapeChanged()
		{
			OnChanged?.Invoke();
		}

		public void Dispose()
		{
			spawningPoint.Collider.OnShapeChanged -= ShapeChanged;
		}

		public struct Vertex
		{
			/// <summary>
			/// World position.
			/// </summary>
			public Ixtarex.Engine.Vector2 Position { get; set; }
		}
	}
}
