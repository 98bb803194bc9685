/*
 * Builds collision and rendering geometry for a level from the SvgComponent outlines on the same
 * GameObject. Each closed outline gets a closed ground-layer EdgeCollider2D and RigidBody2D, a
 * textured rim band mesh under a "LevelEdge" child and a triangulated fill mesh under a "Shape"
 * child. Open outlines get a ConveyorBeltLine and are left out. Colliders use pathPoints and
 * meshes use visualPoints, both passed through ValidatePoints first. Activation rebuilds
 * everything, points the global SvgLoaderComponent at the level's SVG file, and subscribes to SVG
 * reloads and SVG property changes so an edit rebuilds only the geometry it affects; deactivation
 * removes those subscriptions. Materials and textures load on create, reload when the file
 * properties change and are disposed on the render thread on destroy, while the rim objects and
 * the DottedLine objects found at start can be faded toward a color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Scripts.Stages;
using Game.Utils;
using Game.Utils.Triangulator;
using static Ixtarex.Engine.Color;

namespace Game.Components
{
    public class LevelEdgeMeshGenerator : Component
    {
        private string meshMaterialFile = "Shaders/Engine/Sprite.bdae";
        private string edgeTextureFile = "Textures/Board/board_rim.tga";
        private string bgTextureFile = "Textures/Board/board_bg.tga";
        /// <summary>
        /// Used instead of meshMaterialFile for the rim's MaterialComponent on every platform
        /// except iOS. It has no property, so it is never reloaded.
        /// </summary>
        private string boardEdgeShader = "Shaders/BoardEdge.bdae";
        /// <summary>
        /// Full width of the rim band. Before smoothing, each rim offset is a normal of exactly
        /// this length.
        /// </summary>
        private float edgeWidth = 1.0f;
        /// <summary>
        /// Number of times FindAndCorrectIntersectingSegments runs per rim rebuild. Zero or a
        /// negative value skips smoothing even when FixIntersectingNormals is true.
        /// </summary>
        private int smoothPasses = 1;

        /// <summary>
        /// Name given to both generated meshes, the rim and the fill.
        /// </summary>
        private const string generatedMeshName = "GeneratedMesh";

        /// <summary>
        /// World Z for the rim child and for the fill child. Different values put the two meshes at
        /// separate depths, while their vertices themselves all have Z 0.
        /// </summary>
        private const float levelEdgeZ = 1f;
        private const float shapeZ = -3f;

        /// <summary>
        /// The Range attribute only annotates the property. The setter stores any value, and the
        /// property name passed to NotifySet is what LevelEdgeMeshGenerator_PropertyChanged
        /// switches on to rebuild.
        /// </summary>
        [Range(0.5f, 4)]
        public float EdgeWidth
        {
            get => edgeWidth;
            set => NotifySet(ref edgeWidth, value, nameof(EdgeWidth));
        }

        /// <summary>
        /// Changing this reloads all three materials and both textures, then rebuilds. On iOS it is
        /// also the rim's MaterialComponent file.
        /// </summary>
        [FileName("Material", "*.bdae")]
        public string MeshMaterialFile
        {
            get => meshMaterialFile;
            set => NotifySet(ref meshMaterialFile, value, nameof(MeshMaterialFile));
        }

        [FileName("Texture path", "*.png;*.tga")]
        public string EdgeTextureFile
        {
            get => edgeTextureFile;
            set => NotifySet(ref edgeTextureFile, value, nameof(EdgeTextureFile));
        }

        [FileName("Texture path", "*.png;*.tga")]
        public string BgTextureFile
        {
            get => bgTextureFile;
            set => NotifySet(ref bgTextureFile, value, nameof(BgTextureFile));
        }

        /// <summary>
        /// Fill children from the latest rebuild. Only SaveMeshes replaces this list.
        /// </summary>
        [TemplateIgnore(true)]
        private List<GameObject> LevelShapeObjects { get; set; } = new List<GameObject>();

        [TemplateIgnore(true)]
        private List<GameObject> LevelEdgeObjects { get; set; } = new List<GameObject>();

        /// <summary>
        /// Builds a new list on every read, with fill objects first and rim objects after them.
        /// </summary>
        public List<GameObject> LevelPartObjects => LevelShapeObjects.Concat(LevelEdgeObjects).ToList();


        /// <summary>
        /// Only rim objects are darkenable. Returning a copy keeps callers from altering the stored
        /// list.
        /// </summary>
        public List<GameObject> DarkenableObjects => LevelEdgeObjects.ToList();

        /// <summary>
        /// Collected once in OnStart and null before that, so the darkening helpers must not run
        /// earlier.
        /// </summary>
        public List<GameObject> DottedLines { get; private set; }

        public int SmoothPasses
        {
            get => smoothPasses;
            set => NotifySet(ref smoothPasses, value, nameof(SmoothPasses));
        }

        /// <summary>
        /// When false, the rim offsets stay exactly as the corner bisectors produce them.
        /// </summary>
        public bool FixIntersectingNormals { get; set; } = true;
        /// <summary>
        /// Enables the extra checks against the point two steps ahead in
        /// CheckForIntersectingNormals. It also stops the detection loop one index short of a full
        /// wrap.
        /// </summary>
        public bool UsingThreeIntersection { get; set; } = false;

        /// <summary>
        /// Three techniques of the same material file: the rim uses Alpha, the fill normally uses
        /// StencilTest and an overlapping fill uses StencilMask.
        /// </summary>
        private Material edgeMeshMaterial;
        private Material shapeMeshMaterial;
        private Material stencilShapeMeshMaterial;
        private Texture edgeTexture;
        private Texture bgTexture;

        /// <summary>
        /// Subscribes first so later property edits trigger reloads. Materials load before textures
        /// because LoadTexture binds the textures into those materials.
        /// </summary>
        protected override void OnCreate()
        {
            PropertyChanged += LevelEdgeMeshGenerator_PropertyChanged;

            LoadMaterial();
            LoadTexture();
        }

        /// <summary>
        /// Each resource is disposed on the render thread and then set to null, so a second destroy
        /// skips them.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            edgeTexture?.DisposeOnRenderThread();
            edgeTexture = null;

            bgTexture?.DisposeOnRenderThread();
            bgTexture = null;

            edgeMeshMaterial?.DisposeOnRenderThread();
            edgeMeshMaterial = null;
            shapeMeshMaterial?.DisposeOnRenderThread();
            shapeMeshMaterial = null;
            stencilShapeMeshMaterial?.DisposeOnRenderThread();
            stencilShapeMeshMaterial = null;

            PropertyChanged -= LevelEdgeMeshGenerator_PropertyChanged;
        }

        public override void OnStart()
        {
            // Takes a snapshot of the DottedLine objects active in the current world at start.
            // Lines created later are not affected by the darkening helpers.
            DottedLines = World.EnumerateActiveComponents<DottedLine>(ComponentGroupOptions.InCurrentWorld)
                .Select(x => x.GameObject)
                .ToList();
        }

        public override void OnActivate()
        {
            // Geometry is built before the loader is wired up, so the level has colliders and
            // meshes even when no SvgLoaderComponent exists.
            GenerateMeshesAndColliders();

            SvgLoaderComponent svgLoader = World.GetGlobalComponent<SvgLoaderComponent>();

            if (svgLoader != null)
            {
                svgLoader.OnSvgReloaded += GenerateMeshesAndColliders;
                // Example: "Levels/World1/A.level" becomes "Levels_SVG/World1/A.svg". Replace
                // changes every occurrence of each substring, not just the first.
                svgLoader.SvgFile = World.CurrentLevelPath.Replace("Levels/", "Levels_SVG/").Replace(".level", ".svg");
            }

            // Only the SVGs present at activation are subscribed. OnDeactivate removes the handler
            // from the SVGs present at that time.
            foreach (SvgComponent svg in GameObject.AllComponents.OfType<SvgComponent>())
            {
                svg.PropertyChanged += Svg_PropertyChanged;
            }
        }

        public override void OnDeactivate()
        {
            SvgLoaderComponent svgLoader = World.GetGlobalComponent<SvgLoaderComponent>();

            if (svgLoader != null)
            {
                svgLoader.OnSvgReloaded -= GenerateMeshesAndColliders;
            }

            foreach (SvgComponent svg in GameObject.AllComponents.OfType<SvgComponent>())
            {
                svg.PropertyChanged -= Svg_PropertyChanged;
            }
        }

        /// <summary>
        /// Both builds receive the same deferred LINQ query. It is evaluated once for the colliders
        /// and again for the meshes, adding conveyor lines each time.
        /// </summary>
        private void GenerateMeshesAndColliders()
        {
            IEnumerable<SvgComponent> preparedSvgs = GetAllSvgPreparedToPointGeneration();
            GenerateColliders(preparedSvgs);
            GenerateMeshes(preparedSvgs);
        }

        /// <summary>
        /// Used when only an SVG's path quality changes, since that affects pathPoints alone.
        /// </summary>
        private void GenerateColliders()
        {
            IEnumerable<SvgComponent> preparedSvgs = GetAllSvgPreparedToPointGeneration();
            GenerateColliders(preparedSvgs);
        }

        /// <summary>
        /// Used when only an SVG's visual quality changes, since that affects visualPoints alone.
        /// </summary>
        private void GenerateMeshes()
        {
            IEnumerable<SvgComponent> preparedSvgs = GetAllSvgPreparedToPointGeneration();
            GenerateMeshes(preparedSvgs);
        }

        /// <summary>
        /// Open outlines receive a ConveyorBeltLine first. The filter then drops every SVG that
        /// carries one, including SVGs that already had one.
        /// </summary>
        private IEnumerable<SvgComponent> GetAllSvgPreparedToPointGeneration()
        {
            IEnumerable<SvgComponent> svgs = GetAllSvg();
            AddConveyorBeltLines(svgs);
            return svgs.Where(HasNoConveyorBeltLine);
        }

        private IEnumerable<SvgComponent> GetAllSvg() => GameObject.AllComponents.OfType<SvgComponent>();

        private void AddConveyorBeltLines(IEnumerable<SvgComponent> svgs)
        {
            svgs.Where(s => s.IsNotClosed)
                .ForEach(component => component.GameObject.GetOrAddComponent<ConveyorBeltLine>());
        }

        private bool HasNoConveyorBeltLine(Component component)
        {
            return component.GetComponent<ConveyorBeltLine>() == null;
        }

        /// <summary>
        /// Each SVG's validated path points become its collider outline.
        /// </summary>
        private void GenerateColliders(IEnumerable<SvgComponent> allSvg)
        {
            foreach (SvgComponent svg in allSvg)
            {
                List<Vector2> points = ValidatePoints(svg.pathPoints, svg.ReversePathPoints);

                GenerateCollider(svg, points);
            }
        }

        /// <summary>
        /// The rim and the fill are built from the same validated visual points, so they share one
        /// outline. SaveMeshes publishes both lists together.
        /// </summary>
        private void GenerateMeshes(IEnumerable<SvgComponent> allSvg)
        {
            List<GameObject> edgeObjects = new List<GameObject>();
            List<GameObject> shapeObjects = new List<GameObject>();

            foreach (SvgComponent svg in allSvg)
            {
                List<Vector2> points = ValidatePoints(svg.visualPoints, svg.ReversePathPoints);

                GameObject edgeObject = GenerateMesh(svg, points);
                edgeObjects.Add(edgeObject);

                GameObject shapeObject = GenerateLevelShapeMesh(svg, points.ToArray());
                shapeObjects.Add(shapeObject);
            }

            SaveMeshes(edgeObjects, shapeObjects);
        }

        /// <summary>
        /// Drops a repeated closing point, so the wrap-around indexing in GenerateMesh does not get
        /// a zero-length segment, then optionally flips the winding. Example: [A, B, C, A] becomes
        /// [A, B, C], or [C, B, A] when reversed. Empty and single-point input is copied unchanged
        /// apart from the reversal.
        /// </summary>
        private List<Vector2> ValidatePoints(IReadOnlyList<Vector2> points, bool reversePoints)
        {
            var list = new List<Vector2>(points);
            if (list.Count > 1 && list[0] == list[list.Count - 1])
            {
                list.RemoveAt(list.Count - 1);
            }

            if (reversePoints)
            {
                list.Reverse();
            }

            return list;
        }

        /// <summary>
        /// Without a global StagedCamera, the new objects are still built in the scene, but
        /// LevelEdgeObjects and LevelShapeObjects keep their previous contents.
        /// </summary>
        private void SaveMeshes(List<GameObject> edgeObjects, List<GameObject> shapeObjects)
        {
            StagedCamera stagedCamera = World.GetGlobalComponent<StagedCamera>();

            if (stagedCamera != null)
            {
                LevelEdgeObjects = edgeObjects;
                LevelShapeObjects = shapeObjects;
            }
        }

        /// <summary>
        /// Reuses existing components, so a rebuild only overwrites points and settings.
        /// ClosedShape joins the last point back to the first, so the closing duplicate removed by
        /// ValidatePoints is not needed.
        /// </summary>
        private void GenerateCollider(SvgComponent svg, List<Vector2> points)
        {
            EdgeCollider2D collider = svg.GameObject.GetComponent<EdgeCollider2D>() ??
                                      svg.GameObject.AddComponent<EdgeCollider2D>();
            collider.CanSave = false;
            collider.ClosedShape = true;
            collider.Points = points;
            collider.CollisionLayer = CollisionLayer.GroundLayer;

            RigidBody2D rigidBody = svg.GameObject.GetComponent<RigidBody2D>() ??
                                    svg.GameObject.AddComponent<RigidBody2D>();
            rigidBody.CanSave = false;
        }

        /// <summary>
        /// Builds the rim as a band with two triangles per outline segment. The band lies between
        /// each outline point and its offset point, which is the point minus its normal. The
        /// LevelEdge child is reused and its mesh parts are cleared first.
        /// </summary>
        private GameObject GenerateMesh(SvgComponent svg, List<Vector2> pointList)
        {
            GameObject edge = svg.GameObject.GetChildByName("LevelEdge", false) ??
                              svg.GameObject.AddGameObject(null, "LevelEdge");
            edge.CanSave = false;
            // The child sits at the world origin. The SVG's world position enters through the
            // vertices instead, as parentPosition below.
            edge.WorldPosition = Vector3.Zero.WithZ(levelEdgeZ);
            edge.CompensatePerspectiveProjection();

            MeshComponent mesh = edge.GetComponent<MeshComponent>() ?? edge.AddComponent<MeshComponent>();
            edge.SetRenderingLayer(SetRenderingLayerComponent.RenderingLayer.Background.ToInt());
            mesh.SetName(generatedMeshName);
            mesh.ClearParts();

            List<Vector2> normalList = new List<Vector2>();
            List<Vector2> updatedPointList = new List<Vector2>();

            // Inverse of this GameObject's world scale. Example: a scale of 2 gives 0.5, so an
            // outline point (4, 6) is used as (2, 3).
            var scale = Vector2.One / new Vector2(GameObject.WorldTransform.Scale);

            // calculate normals
            for (int i = 0; i < pointList.Count; i++)
            {
                // Neighbours wrap around. With four points, i = 0 takes index 3 as its
                // predecessor, and i = 3 takes indices 0 and 1 as its successors.
                Vector2 antecedentCurrentPoint = pointList[(i > 0 ? i : pointList.Count) - 1];
                Vector2 currentPoint = pointList[i];
                Vector2 subsequentCurrentPoint = pointList[(i + 1) % pointList.Count];
                Vector2 subsequentSubsequentPoint = pointList[(i + 2) % pointList.Count];

                //correct the scale with the shape transform scale
                antecedentCurrentPoint *= scale;
                currentPoint *= scale;
                subsequentCurrentPoint *= scale;
                subsequentSubsequentPoint *= scale;

                //form two segments with at least two points in common
                Vector2 outerSegment = (subsequentCurrentPoint - currentPoint).GetNormalized();
                Vector2 innerSegment = (currentPoint - antecedentCurrentPoint).GetNormalized();

                // Averaging the perpendiculars of the two segments gives the corner bisector. At a
                // right-angle corner it lies 45 degrees between them, and multiplying by EdgeWidth
                // fixes its length at the rim width.
                Vector2 normal = ((outerSegment.Perpendicular + innerSegment.Perpendicular) / 2).GetNormalized() * EdgeWidth;

                //form the corresponding edge line segment
                Vector2 start = antecedentCurrentPoint +
                                innerSegment.Perpendicular.GetNormalized() * (EdgeWidth / 2f);
                Vector2 end = currentPoint + innerSegment.Perpendicular.GetNormalized() * (EdgeWidth / 2f);
                Line2 edgeLine = new Line2(start, end);
                // The stored points are the scaled ones, so the rim mesh is built in the corrected
                // scale.
                updatedPointList.Add(currentPoint);
                normalList.Add(normal);
            }

            if (FixIntersectingNormals)
            {
                // Each pass reads the normals written by the previous pass.
                for (int i = 0; i < smoothPasses; i++)
                {
                    FindAndCorrectIntersectingSegments(updatedPointList, normalList, smoothPasses);
                }
            }

            // Outline points are relative to the SVG object, so adding its world position places
            // the rim in world space.
            Vector2 parentPosition = new Vector2(svg.GameObject.WorldPosition);
            Vector2[] vertexPositions = new Vector2[pointList.Count * 12];
            int counter = 0;
            for (int i = 0; i < pointList.Count; i++)
            {
                int next = (i + 1) % pointList.Count;

                // For segment i to next, the first triangle is (P[i], P[next] − N[next], P[next])
                // and the second is (P[next] − N[next], P[i], P[i] − N[i]). Together they form a
                // quad between the outline and the offset line. GetVerticesWithUV relies on this
                // six-vertex order.
                vertexPositions[counter++] = parentPosition + updatedPointList[i];
                vertexPositions[counter++] = parentPosition + updatedPointList[next] - normalList[next];
                vertexPositions[counter++] = parentPosition + updatedPointList[next];
                vertexPositions[counter++] = parentPosition + updatedPointList[next] - normalList[next];
                vertexPositions[counter++] = parentPosition + updatedPointList[i];
                vertexPositions[counter++] = parentPosition + updatedPointList[i] - normalList[i];
            }

            Vertex[] vertices = GetVerticesWithUV(vertexPositions);

            // The list is not indexed: every three consecutive vertices form one triangle.
            MeshPart<Vertex> meshPart = mesh.AddPart<Vertex>(PrimitiveType.TriangleList, vertices.Length, 0, edgeMeshMaterial);
            meshPart.SetVertices(vertices);
            meshPart.PrimitiveCount = vertices.Length / 3;
            mesh.UpdateBoundingBox();

            // add material
            if (edge.GetComponent<MaterialComponent>() == null)
            {
                MaterialComponent materialComponent = edge.AddComponent<MaterialComponent>();
                // The material file is chosen only when the MaterialComponent is first added;
                // later rebuilds keep the existing component and bind the current edge texture.
                materialComponent.FileName =
                    PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS ? meshMaterialFile : boardEdgeShader;
                edge.SetFadeToColorEnabled(true);
            }
            // Runs on every rebuild, so a reloaded edgeTexture replaces the texture bound earlier.
            edge.GetComponent<MaterialComponent>().Material.GetParameter("DiffuseTexture").SetValue(edgeTexture);

            return edge;
        }

        /// <summary>
        /// Fills the outline with a triangulated mesh under the reused Shape child. The vertices
        /// keep the input order, so the indices from Triangulator address them directly.
        /// </summary>
        private GameObject GenerateLevelShapeMesh(SvgComponent svg, Vector2[] points)
        {
            GameObject shape = svg.GameObject.GetChildByName("Shape", false) ??
                               svg.GameObject.AddGameObject(null, "Shape");
            shape.CanSave = false;
            shape.WorldPosition = Vector3.Zero.WithZ(shapeZ);
            shape.CompensatePerspectiveProjection();

            MeshComponent mesh = shape.GetComponent<MeshComponent>() ?? shape.AddComponent<MeshComponent>();
            mesh.RenderingLayer = SetRenderingLayerComponent.RenderingLayer.Background.ToInt();
            mesh.SetName(generatedMeshName);
            mesh.ClearParts();

            int[] indices = Triangulator.Triangulate(points, svg.IsInnerShape);

            // An empty index array leaves the cleared mesh with no parts, so nothing is drawn for
            // that outline.
            if (indices.Length == 0)
            {
                return shape;
            }

            Vector2 parentPosition = new Vector2(svg.GameObject.WorldPosition);

            Vertex[] vertices = new Vertex[points.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = new Vertex()
                {
                    Position = new Vector3(points[i] + parentPosition, 0),
                    Texture = new Vector2(0, 0)
                };
            }

            var shapeMaterial = shapeMeshMaterial;
            if (IsUsingStencilMask(svg))
            {
                shapeMaterial = stencilShapeMeshMaterial;
                shape.RenderLayers = "-1";
            }

            MeshPart<Vertex> meshPart =
                mesh.AddPart<Vertex>(PrimitiveType.TriangleList, vertices.Length, indices.Length, shapeMaterial);
            meshPart.SetIndices(indices);
            meshPart.SetVertices(vertices);
            meshPart.PrimitiveCount = indices.Length / 3;
            mesh.UpdateBoundingBox();

            return shape;
        }

        /// <summary>
        /// Returns true as soon as any path point of svg lies inside the path polygon of another
        /// SVG on this object. Open outlines are not used as containing polygons. The test uses
        /// pathPoints, not the visual points the fill is built from.
        /// </summary>
        private bool IsUsingStencilMask(SvgComponent svg)
        {
            //filter out the svgs that represent conveyor belts
            foreach (SvgComponent svgComponent in GameObject.AllComponents.OfType<SvgComponent>()
                .Where(x => x.GetComponent<ConveyorBeltLine>() == null))
            {
                if (svg == svgComponent) continue;
                foreach (Vector2 point in svg.pathPoints)
                {
                    if (point.IsPointInsidePolygon(svgComponent.pathPoints))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// This method modifies the points and normals lists to make sure that no segments of the mesh intersect
        /// Uses the Circle Intersection algorithm to calculate the new intersection points for all intersecting segments
        /// </summary>
        private void FindAndCorrectIntersectingSegments(
            List<Vector2> points, List<Vector2> normals, int passes = 1)
        {
            // Step 1: collect index i when the offset segment of point i crosses that of point i +
            // 1, with extra checks against point i + 2 in three-point mode.
            List<int> intersectIndexList = new List<int>();
            // Example: with 10 points, i runs from 0 to 9, or from 0 to 8 in three-point mode.
            int indexOffset = UsingThreeIntersection ? points.Count - 1 : points.Count;
            for (int i = 0; i < indexOffset; i++)
            {
                Vector2? intersectPosition = CheckForIntersectingNormals(points[i], normals[i],
                    points[(i + 1) % points.Count], normals[(i + 1) % points.Count],
                    points[(i + 2) % points.Count], normals[(i + 2) % points.Count]);
                if (intersectPosition != null)
                {
                    intersectIndexList.Add(i);
                }
            }

            // Step 2: group runs of consecutive indices. Example: [2, 3, 4, 7] gives one run [2,
            // 3, 4], keyed by its position 0 in the list, while 7 stays single. Runs do not
            // continue from the last index back to 0.
            Dictionary<int, List<int>> consecutiveIntersections = new Dictionary<int, List<int>>();
            // Both branches advance i, so the loop header has no increment.
            for (int i = 0; i < intersectIndexList.Count - 1;)
            {
                if (intersectIndexList[i] + 1 == intersectIndexList[i + 1])
                {
                    int consecutiveIndex = i;
                    consecutiveIntersections.Add(i, new List<int> {intersectIndexList[i]});
                    i++;
                    while (i < intersectIndexList.Count && intersectIndexList[i] == intersectIndexList[i - 1] + 1)
                    {
                        consecutiveIntersections[consecutiveIndex].Add(intersectIndexList[i]);
                        i++;
                    }
                }
                else
                {
                    i++;
                }
            }

            // Step 3: for each pair in a run, the circles centred on the two points, with the
            // normal lengths as radii, meet in up to two points. The point nearest the current
            // offset end is kept, and all kept points in the run are averaged.
            foreach (List<int> indexList in consecutiveIntersections.Values)
            {
                List<Vector2> positionList = new List<Vector2>();
                foreach (int i in indexList)
                {
                    List<Vector2> result = FindCircleIntersections(points[i], normals[i],
                        points[(i + 1) % points.Count], normals[(i + 1) % points.Count]);
                    // A pair whose circles do not meet adds nothing, and the run can still use the
                    // other pairs.
                    if (result.Count == 0)
                    {
                        continue;
                    }

                    var intersectPosition = result.MinByOrDefault(pt =>
                        Vector2.Distance(points[i] - normals[i], pt));
                    positionList.Add(intersectPosition);
                }

                if (positionList.Count == 0)
                {
                    continue;
                }

                // Every point in the run, and the point after its last index, gets a normal that
                // reaches this shared average. Their offset ends therefore merge into one vertex,
                // and the normal lengths change to the distances to that average.
                Vector2 averageIntersection = positionList.Sum() / positionList.Count;
                foreach (int index in indexList)
                {
                    normals[index] = points[index] - averageIntersection;
                    normals[(index + 1) % points.Count] =
                        points[(index + 1) % points.Count] - averageIntersection;
                }
            }

            // Step 4: indices already handled in a run are removed, so only single crossings
            // remain.
            intersectIndexList.RemoveAll(value => consecutiveIntersections.Values
                .SelectMany(indexList => indexList).Contains(value));

            // A single crossing moves both offset ends of the pair to the chosen circle
            // intersection. That point lies at the original normal lengths from both points, so
            // the rim width is kept.
            foreach (int i in intersectIndexList)
            {
                List<Vector2> result = FindCircleIntersections(
                    points[i], normals[i], points[(i + 1) % points.Count],
                    normals[(i + 1) % points.Count]);
                // If the circles do not meet, this pair keeps its normals.
                if (result.Count == 0)
                {
                    continue;
                }

                var intersectPosition =
                    result.MinByOrDefault(pt => Vector2.Distance(points[i] - normals[i], pt));
                normals[i] = points[i] - intersectPosition;
                normals[(i + 1) % points.Count] =
                    points[(i + 1) % points.Count] - intersectPosition;
            }
        }

        /// <summary>
        /// Assigns u = 1 to outline vertices and u = 0 to offset vertices, so u runs across the
        /// rim's width. v is set by a vertex's position within its triangle, and the second
        /// triangle of each quad uses the flipped pattern. Expects the six-vertex order written in
        /// GenerateMesh.
        /// </summary>
        private Vertex[] GetVerticesWithUV(Vector2[] vertexPositions)
        {
            Vertex[] vertices = new Vertex[vertexPositions.Length];

            // add UV
            for (int i = 0; i < vertices.Length; i += 3)
            {
                for (int j = i; j < i + 3; j++)
                {
                    float u, v;
                    // i % 6 is 0 for the first triangle of a quad and 3 for the second.
                    if (i % 6 < 3)
                    {
                        u = (j % 3) == 1 ? 0 : 1;
                        v = (j % 3) < 2 ? 0 : 1;
                    }
                    else
                    {
                        u = (j % 3) == 1 ? 1 : 0;
                        v = (j % 3) < 2 ? 1 : 0;
                    }

                    vertices[j] = new Vertex()
                    {
                        Position = new Vector3(vertexPositions[j], 0),
                        Texture = new Vector2(u, v)
                    };
                }
            }

            return vertices;
        }

        /// <summary>
        /// This method returns a list of intersection points between two circles.
        /// It can either return no values, one value (if the two received circles are just tangent
        /// to each other) or two values
        /// </summary>
        /// <param name="point1">The position of the first circle</param>
        /// <param name="side1">The radius of the first circle</param>
        /// <param name="point2">The position of the second circle</param>
        /// <param name="side2">The radius of the second circle</param>
        /// <returns>A list of intersection points</returns>
        private List<Vector2> FindCircleIntersections(Vector2 point1, Vector2 side1,
            Vector2 point2, Vector2 side2)
        {
            List<Vector2> returnList = new List<Vector2>();
            // The radii are the lengths of the normal vectors passed in.
            float d = Vector2.Distance(point1, point2);
            float r0 = side1.Length;
            float r1 = side2.Length;

            // When the else branch is reached, d is never zero: d = 0 is caught either by the
            // contained-circle test or by the equal-radius test. The tangent check below uses
            // exact float equality, so nearly tangent circles return two close points.
            if (d > r0 + r1)
            {
            } // No Intersection
            else if (d < GameMath.Abs(r0 - r1))
            {
            } // No intersection, one circle might be inside the other
            else if (d == 0 && r0 == r1)
            {
            } // Circles have the same center, there are infinite intersection points
            else
            {
                // Example: centres (0, 0) and (6, 0) with radii 5 and 5 give d = 6, a = (25 − 25 +
                // 36) / 12 = 3 and h = sqrt(25 − 9) = 4. The foot point is (3, 0), result1 is (3,
                // −4) and result2 is (3, 4).
                float a = (GameMath.Pow2(r0) - GameMath.Pow2(r1) + GameMath.Pow2(d)) / (2 * d);
                float h = GameMath.Sqrt(GameMath.Pow2(r0) - GameMath.Pow2(a));

                Vector2 dist = point1 + a * (point2 - point1) / d;
                Vector2 result1 = new Vector2((dist.X + h * (point2.Y - point1.Y) / d),
                    (dist.Y - h * (point2.X - point1.X) / d));
                Vector2 result2 = new Vector2(dist.X - h * (point2.Y - point1.Y) / d,
                    dist.Y + h * (point2.X - point1.X) / d);

                // result1 and result2 are the intersection points

                if (d == r0 + r1)
                {
                    returnList.Add(result1);
                } // One circle is the tangent of the other (touching in one point)
                else
                {
                    returnList.Add(result1);
                    returnList.Add(result2);
                }
            }

            return returnList;
        }

        /// <summary>
        /// This method checks if the normals of two segments that share a point intersect
        /// </summary>
        private Vector2? CheckForIntersectingNormals(Vector2 currentPoint, Vector2 currentNormal,
            Vector2 nextPoint, Vector2 nextNormal, Vector2 afterNextPoint, Vector2 afterNextNormal)
        {
            // Each normal is treated as a line from its point to the offset end, which is the
            // point minus the normal.
            Line2 currentLine = new Line2(currentPoint, currentPoint - currentNormal);
            Line2 nextLine = new Line2(nextPoint, nextPoint - nextNormal);
            Line2 afterNextLine = new Line2(afterNextPoint, afterNextPoint - afterNextNormal);

            Vector2 intersectPoint = currentLine.Intersect(nextLine);
            Vector2 afterNextIntersectPoint = currentLine.Intersect(afterNextLine);

            // A NaN coordinate in either intersection returns null. This applies in every mode, so
            // the after-next line must also intersect even when three-point checks are off.
            if (float.IsNaN(intersectPoint.X) || float.IsNaN(intersectPoint.Y) ||
                float.IsNaN(afterNextIntersectPoint.X) || float.IsNaN(afterNextIntersectPoint.Y))
            {
                return null;
            }

            var checkForThreeIntersection = UsingThreeIntersection &&
                                            (Vector2.Distance(nextPoint, afterNextIntersectPoint) < nextNormal.Length ||
                                             Vector2.Distance(afterNextPoint, afterNextIntersectPoint) <
                                             afterNextNormal.Length);
            var checkAfterWithDoubleIntersection = UsingThreeIntersection &&
                                                   Vector2.Distance(afterNextIntersectPoint, nextLine.End) <
                                                   nextNormal.Length;
            var checkNextWithDoubleIntersection = UsingThreeIntersection &&
                                                  Vector2.Distance(afterNextIntersectPoint, afterNextLine.End) <
                                                  afterNextNormal.Length;
            // A crossing counts when it lies within a normal's length of either start point and
            // within each normal's length of that line's End. Three-point mode relaxes each test
            // with the after-next intersection. Example: points (0, 0) and (2, 0) with normals
            // (−2, −4) and (2, −4) meet at (1, 2), about 2.24 from every start and end, which is
            // less than 4.47, so the method returns (1, 2).
            bool currentLineIntersect = Vector2.Distance(currentPoint, intersectPoint) < currentNormal.Length ||
                                        Vector2.Distance(nextPoint, intersectPoint) < nextNormal.Length ||
                                        checkForThreeIntersection;
            bool currentLineIntersectWithDouble = Vector2.Distance(intersectPoint, currentLine.End) <
                                                  currentNormal.Length || checkAfterWithDoubleIntersection;
            bool nextLineIntersectWithDouble = Vector2.Distance(intersectPoint, nextLine.End) < nextNormal.Length ||
                                               checkNextWithDoubleIntersection;

            if (currentLineIntersect && currentLineIntersectWithDouble && nextLineIntersectWithDouble)
            {
                return intersectPoint;
            }

            return null;
        }

        /// <summary>
        /// Path quality changes only the colliders and visual quality changes only the meshes.
        /// Reversal and the inner-shape flag rebuild both.
        /// </summary>
        private void Svg_PropertyChanged(Component sender, string propertyName)
        {
            switch (propertyName)
            {
                case nameof(SvgComponent.PathQuality):
                    GenerateColliders();
                    break;
                case nameof(SvgComponent.VisualQuality):
                    GenerateMeshes();
                    break;
                case nameof(SvgComponent.ReversePathPoints):
                case nameof(SvgComponent.IsInnerShape):
                    GenerateMeshesAndColliders();
                    break;
            }
        }

        /// <summary>
        /// A material file change reloads the materials before the textures, because LoadTexture
        /// binds textures into the new materials. A texture file change keeps the existing
        /// materials.
        /// </summary>
        private void LevelEdgeMeshGenerator_PropertyChanged(Component sender, string propertyName)
        {
            switch (propertyName)
            {
                case nameof(SmoothPasses):
                case nameof(EdgeWidth):
                    GenerateMeshesAndColliders();
                    break;
                case nameof(MeshMaterialFile):
                    LoadMaterial();
                    LoadTexture();
                    GenerateMeshesAndColliders();
                    break;
                case nameof(EdgeTextureFile):
                case nameof(BgTextureFile):
                    LoadTexture();
                    GenerateMeshesAndColliders();
                    break;
            }
        }

        /// <summary>
        /// With an empty file name, the previously loaded materials stay in use.
        /// </summary>
        private void LoadMaterial()
        {
            if (!string.IsNullOrEmpty(MeshMaterialFile))
            {
                edgeMeshMaterial = Material.FromFile(MeshMaterialFile, "Alpha");
                shapeMeshMaterial = Material.FromFile(MeshMaterialFile, "StencilTest");
                stencilShapeMeshMaterial = Material.FromFile(MeshMaterialFile, "StencilMask");
            }
        }

        /// <summary>
        /// Materials must exist before textures can be bound, so they are loaded first when
        /// missing. Each new texture is loaded and bound before the old one is disposed on the
        /// render thread, so the materials switch over before the old texture is released.
        /// </summary>
        private void LoadTexture()
        {
            if (string.IsNullOrEmpty(MeshMaterialFile))
            {
                return;
            }

            if (edgeMeshMaterial == null)
            {
                LoadMaterial();
            }

            if (!string.IsNullOrEmpty(EdgeTextureFile))
            {
                Texture oldEdgeTexture = edgeTexture;
                edgeTexture = Texture.FromFile(EdgeTextureFile);

                if (edgeTexture != null)
                {
                    edgeTexture.Filter = TextureFilter.Linear;
                    edgeTexture.WrapMode = TextureWrap.Clamp;
                    edgeMeshMaterial.GetParameter("BaseColor").SetValue(edgeTexture);
                }

                oldEdgeTexture?.DisposeOnRenderThread();
            }

            if (!string.IsNullOrEmpty(BgTextureFile))
            {
                Texture oldBgTexture = bgTexture;
                bgTexture = Texture.FromFile(BgTextureFile);

                if (bgTexture != null)
                {
                    bgTexture.Filter = TextureFilter.Linear;
                    bgTexture.WrapMode = TextureWrap.Clamp;
                    shapeMeshMaterial.GetParameter("BaseColor").SetValue(bgTexture);
                    stencilShapeMeshMaterial.GetParameter("BaseColor").SetValue(bgTexture);
                }

                oldBgTexture?.DisposeOnRenderThread();
            }
        }

        #region Helper Methods

        /// <summary>
        /// Also covers the DottedLine objects from OnStart. Rim objects already had fade enabled
        /// when their MaterialComponent was first created.
        /// </summary>
        public void EnableLevelobjectsDarkening()
        {
            DottedLines.ForEach(x => x.SetFadeToColorEnabled(true));
            DarkenableObjects.ForEach(x => x.SetFadeToColorEnabled(true));
        }

        public void DisableLevelObjectsDarkening()
        {
            DottedLines.ForEach(x => x.SetFadeToColorEnabled(false));
            DarkenableObjects.ForEach(x => x.SetFadeToColorEnabled(false));
        }

        /// <summary>
        /// Rim objects get the color through their MaterialComponent, which GenerateMesh always
        /// adds. Dotted lines take it directly on the object.
        /// </summary>
        public void SetLevelObjectsFadeColor(Color fadeTo)
        {
            DottedLines.ForEach(x => x.SetFadeToColorShaderParam(fadeTo));
            DarkenableObjects.ForEach(x => x.GetComponent<MaterialComponent>().SetFadeToColorShaderParam(fadeTo));
        }

        #endregion

        /// <summary>
        /// Vertex layout shared by both meshes: a position whose Z is always 0, with depth coming
        /// from the child's WorldPosition, and one texture coordinate set.
        /// </summary>
        private struct Vertex
        {
            [VertexPosition]
            public Vector3 Position;

            [VertexTexture(0)]
            public Vector2 Texture;
        }
    }
}
