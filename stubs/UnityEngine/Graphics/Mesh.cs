// Stand-in for the engine's Mesh: a plain holder of vertex data and indices (no GPU upload). Bounds and
// normals are computed from the data as the engine does.
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = Array.Empty<Vector3>();
        private Vector3[] m_Normals = Array.Empty<Vector3>();
        private Vector2[] m_UV = Array.Empty<Vector2>();
        private Vector2[] m_UV2 = Array.Empty<Vector2>();
        private Color[] m_Colors = Array.Empty<Color>();
        private int[] m_Indices = Array.Empty<int>();
        private MeshTopology m_Topology = MeshTopology.Triangles;
        private Bounds m_Bounds;

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                m_Vertices = value == null ? Array.Empty<Vector3>() : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get => (Vector3[])m_Normals.Clone();
            set => m_Normals = value == null ? Array.Empty<Vector3>() : (Vector3[])value.Clone();
        }

        public Vector2[] uv
        {
            get => (Vector2[])m_UV.Clone();
            set => m_UV = value == null ? Array.Empty<Vector2>() : (Vector2[])value.Clone();
        }

        public Vector2[] uv2
        {
            get => (Vector2[])m_UV2.Clone();
            set => m_UV2 = value == null ? Array.Empty<Vector2>() : (Vector2[])value.Clone();
        }

        public Color[] colors
        {
            get => (Color[])m_Colors.Clone();
            set => m_Colors = value == null ? Array.Empty<Color>() : (Color[])value.Clone();
        }

        public int[] triangles
        {
            get => m_Topology == MeshTopology.Triangles ? (int[])m_Indices.Clone() : Array.Empty<int>();
            set => SetIndices(value, MeshTopology.Triangles, 0);
        }

        public int vertexCount => m_Vertices.Length;

        public Bounds bounds
        {
            get => m_Bounds;
            set => m_Bounds = value;
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            int[] copy = indices == null ? Array.Empty<int>() : (int[])indices.Clone();
            foreach (int index in copy)
            {
                if (index < 0 || index >= m_Vertices.Length)
                {
                    throw new ArgumentException("Mesh.SetIndices: index " + index + " is out of bounds of " + m_Vertices.Length + " vertices.");
                }
            }
            m_Indices = copy;
            m_Topology = topology;
        }

        public int[] GetIndices(int submesh)
        {
            return (int[])m_Indices.Clone();
        }

        public MeshTopology GetTopology(int submesh)
        {
            return m_Topology;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = default;
                return;
            }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            for (int i = 1; i < m_Vertices.Length; i++)
            {
                b.Encapsulate(m_Vertices[i]);
            }
            m_Bounds = b;
        }

        // The data copied into the caller's lists (cleared first), as the engine's list overloads do.
        public void GetVertices(System.Collections.Generic.List<Vector3> vertices) => CopyInto(m_Vertices, vertices);

        public void GetNormals(System.Collections.Generic.List<Vector3> normals) => CopyInto(m_Normals, normals);

        public void GetUVs(int channel, System.Collections.Generic.List<Vector2> uvs) => CopyInto(channel == 0 ? m_UV : channel == 1 ? m_UV2 : Array.Empty<Vector2>(), uvs);

        public void GetColors(System.Collections.Generic.List<Color> colors) => CopyInto(m_Colors, colors);

        public void GetTriangles(System.Collections.Generic.List<int> triangles, int submesh) => CopyInto(m_Topology == MeshTopology.Triangles ? m_Indices : Array.Empty<int>(), triangles);

        private static void CopyInto<T>(T[] source, System.Collections.Generic.List<T> target)
        {
            target.Clear();
            target.AddRange(source);
        }

        // Area-weighted vertex normals from the triangles.
        public void RecalculateNormals()
        {
            Vector3[] result = new Vector3[m_Vertices.Length];
            if (m_Topology == MeshTopology.Triangles)
            {
                for (int i = 0; i + 2 < m_Indices.Length; i += 3)
                {
                    int a = m_Indices[i], b = m_Indices[i + 1], c = m_Indices[i + 2];
                    Vector3 n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    result[a] += n;
                    result[b] += n;
                    result[c] += n;
                }
            }
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = result[i].normalized;
            }
            m_Normals = result;
        }

        internal override void ResetAfterCloneStandIn()
        {
            m_Vertices = (Vector3[])m_Vertices.Clone();
            m_Normals = (Vector3[])m_Normals.Clone();
            m_UV = (Vector2[])m_UV.Clone();
            m_Colors = (Color[])m_Colors.Clone();
            m_Indices = (int[])m_Indices.Clone();
        }
    }
}
