// Stand-in for the Ixtarex engine's MeshComponent and MeshPart (headless: parts, materials and bounds kept, nothing drawn; native engine library absent).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ixtarex.Engine
{
    public abstract class MeshPart
    {
        public PrimitiveType PrimitiveType { get; set; }
        public int VertexCount { get; protected set; }
        public int IndexCount { get; protected set; }
        public int PrimitiveCount { get; set; }
        public Material Material { get; set; }
        public abstract IEnumerable<Vector3> Positions { get; }
    }

    public class MeshPart<T> : MeshPart where T : struct
    {
        static readonly FieldInfo positionField = typeof(T).GetField("Position", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

        T[] vertices;
        int[] indices;

        public MeshPart(PrimitiveType primitiveType, int vertexCount, int indexCount, Material material)
        {
            PrimitiveType = primitiveType;
            VertexCount = vertexCount;
            IndexCount = indexCount;
            Material = material;
            vertices = new T[vertexCount];
            indices = new int[indexCount];
        }

        public T[] Vertices => vertices;
        public int[] Indices => indices;

        public void SetVertices(T[] data) { vertices = (T[])data.Clone(); VertexCount = data.Length; }
        public void SetIndices(int[] data) { indices = (int[])data.Clone(); IndexCount = data.Length; }
        public void SetIndices(ushort[] data) { indices = data.Select(i => (int)i).ToArray(); IndexCount = data.Length; }

        public override IEnumerable<Vector3> Positions =>
            positionField == null || positionField.FieldType != typeof(Vector3) ? Enumerable.Empty<Vector3>() : vertices.Select(v => (Vector3)positionField.GetValue(v));
    }

    public class MeshComponent : SceneNodeComponent, IMaterialProvider, IBounded
    {
        readonly List<MeshPart> parts = new List<MeshPart>();
        readonly List<Material> materials = new List<Material>();
        readonly Dictionary<string, bool> techniqueModifiers = new Dictionary<string, bool>();

        public string Name { get; private set; }
        public int RenderingLayer { get; set; }
        public bool AllowImplicitBoundingBoxUpdate { get; set; } = true;
        public SceneNodeCullMode CullMode { get; set; }
        public IReadOnlyList<MeshPart> Parts => parts;
        public IEnumerable<Material> Materials => materials.Concat(parts.Select(p => p.Material)).Where(m => m != null).Distinct();
        public AxisBox3 LocalBoundingBox { get; protected set; }

        public override AxisBox3 WorldBoundingBox
        {
            get
            {
                var box = LocalBoundingBox;
                if (GameObject == null || box.IsEmpty)
                    return box;
                var corners = new List<Vector3>();
                for (int i = 0; i < 8; i++)
                    corners.Add(GameObject.ObjectToWorld(new Vector3((i & 1) == 0 ? box.MinEdge.X : box.MaxEdge.X, (i & 2) == 0 ? box.MinEdge.Y : box.MaxEdge.Y, (i & 4) == 0 ? box.MinEdge.Z : box.MaxEdge.Z)));
                return AxisBox3.FromPoints(corners);
            }
        }


        public MeshPart<T> AddPart<T>(PrimitiveType primitiveType, int vertexCount, int indexCount, Material material) where T : struct
        {
            var part = new MeshPart<T>(primitiveType, vertexCount, indexCount, material);
            parts.Add(part);
            return part;
        }

        public void ClearParts() => parts.Clear();

        public void UpdateBoundingBox() => LocalBoundingBox = AxisBox3.FromPoints(parts.SelectMany(p => p.Positions));

        public void SetTechniqueModifierEnable(string name, bool enabled)
        {
            techniqueModifiers[name] = enabled;
            foreach (var m in Materials)
                m.SetTechniqueModifierEnabled(name, enabled);
        }

        public bool GetTechniqueModifierEnable(string name) => techniqueModifiers.TryGetValue(name, out var e) && e;
    }
}
