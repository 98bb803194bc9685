/*
 * Builds a textured triangle mesh that follows a Catenary2D rope. OnStart loads the texture into
 * the material, sizes one mesh part for six vertices per shape, and can spawn knot objects at both
 * rope ends. UpdateMesh then rewrites every vertex before each render. Fade animates the
 * material's "Fade" parameter over world time, and CatenaryCutter awaits it before destroying the
 * rope.
 */
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Game.Components
{
    public class CatenaryRenderer : MeshComponent
    {
        private struct Vertex
        {
            [VertexPosition]
            public Vector3 Position;
            [VertexTexture(0)]
            public Vector2 Texture;
        }

        [FileName("Texture path", "*.png;*.tga")]
        public string TextureFile { get; set; }
        public string TextureColorParamName { get; set; }
        public Catenary2D Source { get; set; }
        public string KnotTemplate { get; set; }
        /// <summary>
        /// Averages only the first two rope points, so it needs at least two. For example, (0,0)
        /// and (2,4) give (1,2).
        /// </summary>
        public Vector2 HalfwayRopePoint
        {
            get
            {
                return (Source.Points[0] + Source.Points[1]) / 2;
            }
        }

        /// <summary>
        /// Stays null until OnStart runs, and UpdateMesh does nothing while it is null.
        /// </summary>
        private MeshPart<Vertex> part = null;
        private Texture texture = null;

        public float Z
        {
            get;
            set;
        }  = 0;

        public override void OnStart()
        {
            base.OnStart();
            ClearParts();

            // A null Source yields zero shapes and therefore an empty mesh part.
            var shapeCount = Source?.GetShapeCount() ?? 0;

            Material material = GetComponent<MaterialComponent>().Material;

            if (material != null)
            {
                texture = Texture.FromFile(TextureFile);

                if (texture != null)
                {
                    material.GetParameter(TextureColorParamName).SetValue(texture);
                }
            }


            // Each shape gets two unindexed triangles, so ten shapes give 60 vertices and 20
            // primitives.
            part = AddPart<Vertex>(PrimitiveType.TriangleList, shapeCount * 6, 0, material);

            part.PrimitiveCount = shapeCount * 2;

            if (!string.IsNullOrEmpty(KnotTemplate))
            {
                SetupKnot();
            }
            UpdateMesh();
        }

        protected override void OnDestroy()
        {
            // Releases the texture loaded in OnStart and clears the field so it is not released
            // twice.
            texture?.DisposeOnRenderThread();
            texture = null;
        }

        public List<Vector2> GetShapeMiddlePoints()
        {
            var halfwayPoints = new List<Vector2>();

            // Here shapeIndex holds the total shape count, and shapeCount is the running index.
            for (int shapeIndex = Source.GetShapeCount(), shapeCount = 0; shapeCount < shapeIndex; shapeCount++)
            {
                var points = new List<Vector2>();
                int segmentsCount = Source.GetShapeVertexCount(shapeCount);

                for (int j = 0; j < segmentsCount; j++)
                {
                    points.Add(Source.GetShapeVertex(shapeCount, j));
                }
                // Averages the shape's vertices. A square at (0,0),(2,0),(2,2),(0,2) gives (1,1).
                var middlePoint = points.Sum() / points.Count;
                halfwayPoints.Add(middlePoint);
            }

            return halfwayPoints;
        }

        public override void OnBeforeRender(RenderInfo renderInfo)
        {
            // The mesh is rebuilt before the base render, so the drawn rope tracks the simulated
            // rope each frame.
            UpdateMesh();
            base.OnBeforeRender(renderInfo);
        }

        private void SetupKnot()
        {
            GameObject startKnot = GameObject.AddGameObjectFromFile(KnotTemplate, null, new Vector3(Source.Points[0], 0));

            GameObject endKnot = GameObject.AddGameObjectFromFile(KnotTemplate, null, new Vector3(Source.Points[Source.Points.Count - 1], 0));

            // Both knots shift 0.6 left on X. The end knot is mirrored by negating its X scale.
            startKnot.LocalPosition = new Vector3(startKnot.LocalPosition.X - 0.6f, startKnot.LocalPosition.Y, startKnot.LocalPosition.Z);
            endKnot.LocalPosition = new Vector3(endKnot.LocalPosition.X - 0.6f, endKnot.LocalPosition.Y, endKnot.LocalPosition.Z);
            endKnot.LocalScale = new Vector3(-1 * endKnot.LocalScale.X, endKnot.LocalScale.Y, endKnot.LocalScale.Z);
        }

        private void UpdateMesh()
        {
            if (part == null)
            {
                return;
            }

            // Pins the rope object at the world origin each rebuild, before its shape vertices are
            // copied into the mesh.
            Source.GameObject.WorldPosition = Vector3.Zero;

            Vertex[] vertices = new Vertex[part.VertexCount];
            Vector3 previousPointA = new Vector3();
            Vector3 previousPointB = new Vector3();

            int vertexIndex = 0;
            int shapeIndex = 0;
            // shapeIndex runs on across slices, and each slice's end is the inclusive index of its
            // last shape. Ends 2 and 5 give shapes 0–2 and then 3–5. A slice whose end is negative
            // is skipped.
            for (int sliceIndex = 0; sliceIndex < Source.GetSliceCount(); sliceIndex++)
            {
                int sliceEnd = Source.GetSliceEnd(sliceIndex);
                if (sliceEnd < 0)
                {
                    continue;
                }

                // The first shape of a slice uses its own four corners as triangles 0-1-2 and
                // 2-3-0. The UVs run (0,0), (1,0), (1,1), (0,1) around the quad.
                vertices[vertexIndex].Position = new Vector3(Source.GetShapeVertex(shapeIndex, 0), Z);
                vertices[vertexIndex].Texture = new Vector2(0, 0);

                vertices[vertexIndex + 1].Position = new Vector3(Source.GetShapeVertex(shapeIndex, 1), Z);
                vertices[vertexIndex + 1].Texture = new Vector2(1, 0);

                vertices[vertexIndex + 2].Position = new Vector3(Source.GetShapeVertex(shapeIndex, 2), Z);
                vertices[vertexIndex + 2].Texture = new Vector2(1, 1);

                vertices[vertexIndex + 3].Position = new Vector3(Source.GetShapeVertex(shapeIndex, 2), Z);
                vertices[vertexIndex + 3].Texture = new Vector2(1, 1);

                vertices[vertexIndex + 4].Position = new Vector3(Source.GetShapeVertex(shapeIndex, 3), Z);
                vertices[vertexIndex + 4].Texture = new Vector2(0, 1);

                vertices[vertexIndex + 5].Position = new Vector3(Source.GetShapeVertex(shapeIndex, 0), Z);
                vertices[vertexIndex + 5].Texture = new Vector2(0, 0);

                // Corners 1 and 2 become corners 0 and 3 of the next quad, so neighbouring quads
                // share an edge without a gap.
                previousPointA = vertices[vertexIndex + 1].Position;
                previousPointB = vertices[vertexIndex + 2].Position;
                vertexIndex += 6;
                shapeIndex++;

                while (shapeIndex <= sliceEnd)
                {
                    vertices[vertexIndex].Position = previousPointA;
                    vertices[vertexIndex].Texture = new Vector2(0, 0);

                    vertices[vertexIndex + 1].Position = new Vector3(Source.GetShapeVertex(shapeIndex, 1), Z);
                    vertices[vertexIndex + 1].Texture = new Vector2(1, 0);

                    vertices[vertexIndex + 2].Position = new Vector3(Source.GetShapeVertex(shapeIndex, 2), Z);
                    vertices[vertexIndex + 2].Texture = new Vector2(1, 1);

                    vertices[vertexIndex + 3].Position = new Vector3(Source.GetShapeVertex(shapeIndex, 2), Z);
                    vertices[vertexIndex + 3].Texture = new Vector2(1, 1);

                    vertices[vertexIndex + 4].Position = previousPointB;
                    vertices[vertexIndex + 4].Texture = new Vector2(0, 1);

                    vertices[vertexIndex + 5].Position = previousPointA;
                    vertices[vertexIndex + 5].Texture = new Vector2(0, 0);

                    previousPointA = vertices[vertexIndex + 1].Position;
                    previousPointB = vertices[vertexIndex + 2].Position;
                    vertexIndex += 6;
                    shapeIndex++;
                }
            }

            // Slots not written, for example after skipped slices, keep default zero positions.
            part.SetVertices(vertices);
            UpdateBoundingBox();
        }

        internal async Task Fade(float from, float to, Time duration, CancellationToken cancellationToken)
        {
            // The linked source cancels when either this component's token or the caller's token
            // is cancelled.
            CancellationTokenSource ct = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken, cancellationToken);

            var start = World.TotalTime;
            var end = World.TotalTime + duration;

            while (World.TotalTime < end)
            {
                ct.Token.ThrowIfCancellationRequested();
                // f is progress from 0 to 1. With a 250 ms duration and 100 ms elapsed, f is 0.4,
                // so a fade from 1 to 0 sets 0.6.
                var f = GameMathExtension.InvLerpClamped(start.Milliseconds, end.Milliseconds, World.TotalTime.Milliseconds);
                part.Material.GetParameter("Fade").SetValue(GameMath.LerpClamped(from, to, f));
                // Yields between updates, so the loop polls world time rather than blocking.
                await Task.Delay(1, ct.Token);
            }
            ct.Token.ThrowIfCancellationRequested();
            // The loop can exit short of the target, so the final value is set to exactly `to`.
            part.Material.GetParameter("Fade").SetValue(to);
        }
    }
}
