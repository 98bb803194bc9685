/*
 * Produces triangle geometry from a force field's 2D colliders and raises OnChanged whenever that
 * geometry may have changed. The constructor subscribes to the game object's component add and
 * remove events and to the shape-change event of each Collider2D already present. After that,
 * added colliders are hooked and removed ones unhooked, and each of these events raises OnChanged.
 * VerticesOfTriangles is lazy: it re-reads the colliders and the calculation mode on every
 * enumeration. Dispose must be called to detach the handlers, and it unhooks only the colliders
 * still attached at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Scripts;
using Ixtarex.Engine;

namespace Game.Utils
{
    public class ForceFieldEditorHelper : IDisposable
    {
        /// <summary>
        /// Carries no data; subscribers are expected to re-enumerate VerticesOfTriangles to get the
        /// new geometry.
        /// </summary>
        public event Action OnChanged;
        private readonly ForceField forceField;
        /// <summary>
        /// Every three consecutive vertices form one triangle. Strength is 1.0 everywhere except
        /// the top edge in ApproximateOnTop mode, where it is 0.5.
        /// </summary>
        public IEnumerable<Vertex> VerticesOfTriangles
        {
            get
            {
                foreach (var collider2D in forceField.GetComponents<Collider2D>())
                {
                    switch (forceField.DisplacementCalculationMethod)
                    {
                        // Fan-triangulates each shape from its vertex 0, so a shape with n
                        // vertices yields n - 2 triangles; a 4-vertex box gives (0,1,2) and
                        // (0,2,3).
                        case ForceField.DisplacementCalculationMethodType.None:
                            var shapeCount = collider2D.GetShapeCount();
                            foreach (var index in Enumerable.Range(0, shapeCount))
                            {
                                var shapeVertexCount = collider2D.GetShapeVertexCount(index);
                                var iterations = shapeVertexCount - 2;
                                // The loop variable _ is the fan step and is used as the vertex
                                // index offset.
                                foreach (var _ in Enumerable.Range(0, iterations))
                                {
                                    yield return new Vertex {Position = collider2D.GetShapeVertex(index, 0), Strength = 1.0f};
                                    yield return new Vertex {Position = collider2D.GetShapeVertex(index, _ + 1), Strength = 1.0f};
                                    yield return new Vertex {Position = collider2D.GetShapeVertex(index, _ + 2), Strength = 1.0f};
                                }
                            }

                            break;
                        // Splits the box into a 3.75-unit-deep top band and the lower body, each
                        // drawn as two triangles. For offset (0,0) and size (2,10), halfSize is
                        // (1,5), so the band spans y 5 to 1.25 and the body spans y 1.25 to -5.
                        case ForceField.DisplacementCalculationMethodType.ApproximateOnTop:
                            var boxCollider2D = collider2D as BoxCollider2D;
                            // The rotation check is an exact equality, so any rotation at all
                            // drops this collider. Shorter boxes are skipped because the band
                            // would extend below the box.
                            if (boxCollider2D != null && forceField.GameObject.WorldRotation == Quaternion.Identity && boxCollider2D.Size.Y >= 3.75f)
                            {
                                var offset = boxCollider2D.Offset;
                                var halfSize = boxCollider2D.Size * 0.5f;

                                // The two band triangles run from 0.5 strength along the top edge
                                // to 1.0 along the band's lower edge, which gives the band a
                                // strength gradient.
                                yield return new Vertex {Position = new Vector2(offset.X - halfSize.X, offset.Y + halfSize.Y), Strength = 0.5f};
                                yield return new Vertex {Position = new Vector2(offset.X - halfSize.X, offset.Y + halfSize.Y - 3.75f), Strength = 1.0f};
                                yield return new Vertex {Position = new Vector2(offset.X + halfSize.X, offset.Y + halfSize.Y - 3.75f), Strength = 1.0f};

                                yield return new Vertex {Position = new Vector2(offset.X - halfSize.X, offset.Y + halfSize.Y), Strength = 0.5f};
                                yield return new Vertex {Position = new Vector2(offset.X + halfSize.X, offset.Y + halfSize.Y - 3.75f), Strength = 1.0f};
                                yield return new Vertex {Position = new Vector2(offset.X + halfSize.X, offset.Y + halfSize.Y), Strength = 0.5f};

                                // The two body triangles fill the rest of the box at uniform full
                                // strength.
                                yield return new Vertex {Position = new Vector2(offset.X - halfSize.X, offset.Y + halfSize.Y - 3.75f), Strength = 1.0f};
                                yield return new Vertex {Position = new Vector2(offset.X - halfSize.X, offset.Y - halfSize.Y), Strength = 1.0f};
                                yield return new Vertex {Position = new Vector2(offset.X + halfSize.X, offset.Y - halfSize.Y), Strength = 1.0f};

                                yield return new Vertex {Position = new Vector2(offset.X - halfSize.X, offset.Y + halfSize.Y - 3.75f), Strength = 1.0f};
                                yield return new Vertex {Position = new Vector2(offset.X + halfSize.X, offset.Y - halfSize.Y), Strength = 1.0f};
                                yield return new Vertex {Position = new Vector2(offset.X + halfSize.X, offset.Y + halfSize.Y - 3.75f), Strength = 1.0f};
                            }

                            break;
                    }
                }
            }
        }

        public ForceFieldEditorHelper(ForceField forceField)
        {
            this.forceField = forceField;
            // These handlers keep the shape-change subscriptions in step with colliders that are
            // added or removed after construction.
            forceField.GameObject.ComponentAdded += ComponentAdded;
            forceField.GameObject.ComponentRemoved += ComponentRemoved;
            foreach (var collisionCollider2D in forceField.GetComponents<Collider2D>())
            {
                collisionCollider2D.OnShapeChanged += ShapeChanged;
            }
        }

        private void ShapeChanged()
        {
            OnChanged?.Invoke();
        }

        /// <summary>
        /// Non-collider components are ignored and do not raise OnChanged.
        /// </summary>
        private void ComponentAdded(object sender, ComponentListItemArgs args)
        {
            if (args.Component is Collider2D collisionCollider2D)
            {
                collisionCollider2D.OnShapeChanged += ShapeChanged;
                OnChanged?.Invoke();
            }
        }

        private void ComponentRemoved(object sender, ComponentListItemArgs args)
        {
            if (args.Component is Collider2D collisionCollider2D)
            {
                collisionCollider2D.OnShapeChanged -= ShapeChanged;
                OnChanged?.Invoke();
            }
        }

        /// <summary>
        /// Colliders already removed were unhooked by ComponentRemoved, so looping only over
        /// current colliders leaves no shape handler behind for them.
        /// </summary>
        public void Dispose()
        {
            foreach (var collisionCollider2D in forceField.GetComponents<Collider2D>())
            {
                collisionCollider2D.OnShapeChanged -= ShapeChanged;
            }

            forceField.GameObject.ComponentAdded -= ComponentAdded;
            forceField.GameObject.ComponentRemoved -= ComponentRemoved;
        }

        public struct Vertex
        {
            public Vector2 Position { get; set; }
            public float Strength { get; set; }
        }
    }
}
