// Stand-in for Unity's UIElements mesh generation (MeshGenerationContext, MeshWriteData, Vertex, Painter2D): calls are recorded, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct Vertex
    {
        public static readonly float nearZ = -1f;

        public Vector3 position;
        public Color32 tint;
        public Vector2 uv;
    }

    public class MeshWriteData
    {
        Vertex[] m_Vertices;
        ushort[] m_Indices;
        int m_NextVertex;
        int m_NextIndex;

        internal MeshWriteData(int vertexCount, int indexCount)
        {
            m_Vertices = new Vertex[vertexCount];
            m_Indices = new ushort[indexCount];
        }

        public int vertexCount => m_Vertices.Length;
        public int indexCount => m_Indices.Length;
        /// <summary>
        /// Always the whole unit square here, and Allocate ignores its texture; in Unity this is
        /// the rectangle that holds the allocated texture, into which vertex UVs must be mapped.
        /// </summary>
        public Rect uvRegion => new Rect(0, 0, 1, 1);

        public IReadOnlyList<Vertex> vertices => m_Vertices;
        public IReadOnlyList<ushort> indices => m_Indices;

        public void SetNextVertex(Vertex vertex)
        {
            if (m_NextVertex >= m_Vertices.Length)
                throw new ArgumentOutOfRangeException(nameof(vertex), "More vertices were written than allocated");
            m_Vertices[m_NextVertex++] = vertex;
        }

        public void SetNextIndex(ushort index)
        {
            if (m_NextIndex >= m_Indices.Length)
                throw new ArgumentOutOfRangeException(nameof(index), "More indices were written than allocated");
            m_Indices[m_NextIndex++] = index;
        }

        public void SetAllVertices(Vertex[] vertices)
        {
            if (vertices.Length != m_Vertices.Length)
                throw new ArgumentException("Vertex count does not match the allocation");
            vertices.CopyTo(m_Vertices, 0);
            m_NextVertex = vertices.Length;
        }

        public void SetAllIndices(ushort[] indices)
        {
            if (indices.Length != m_Indices.Length)
                throw new ArgumentException("Index count does not match the allocation");
            indices.CopyTo(m_Indices, 0);
            m_NextIndex = indices.Length;
        }
    }

    public class MeshGenerationContext
    {
        Painter2D m_Painter2D;
        readonly List<MeshWriteData> m_Meshes = new List<MeshWriteData>();

        internal MeshGenerationContext(VisualElement visualElement) => this.visualElement = visualElement;

        public VisualElement visualElement { get; }

        public Painter2D painter2D => m_Painter2D ??= new Painter2D();

        /// <summary>The meshes allocated in this pass (recorded, not drawn).</summary>
        public IReadOnlyList<MeshWriteData> meshes => m_Meshes;

        public MeshWriteData Allocate(int vertexCount, int indexCount, Texture texture = null)
        {
            if (vertexCount < 0 || indexCount < 0)
                throw new ArgumentOutOfRangeException(nameof(vertexCount));
            var data = new MeshWriteData(vertexCount, indexCount);
            m_Meshes.Add(data);
            return data;
        }
    }

    public enum LineJoin { Miter = 0, Bevel = 1, Round = 2 }
    public enum LineCap { Butt = 0, Round = 1 }
    public enum FillRule { NonZero = 0, OddEven = 1 }
    public enum ArcDirection { Clockwise = 0, CounterClockwise = 1 }

    /// <summary>Records the path commands it is given; nothing is tessellated or drawn.</summary>
    public class Painter2D : IDisposable
    {
        readonly List<string> m_Commands = new List<string>();

        public Painter2D()
        {
            lineWidth = 1f;
            strokeColor = Color.black;
            fillColor = Color.white;
            lineJoin = LineJoin.Miter;
            lineCap = LineCap.Butt;
            miterLimit = 10f;
        }

        public float lineWidth { get; set; }
        public Color strokeColor { get; set; }
        public Gradient strokeGradient { get; set; }
        public Color fillColor { get; set; }
        public LineJoin lineJoin { get; set; }
        public LineCap lineCap { get; set; }
        public float miterLimit { get; set; }

        /// <summary>The commands recorded so far.</summary>
        public IReadOnlyList<string> commands => m_Commands;

        public void Clear() => m_Commands.Clear();
        public void BeginPath() => m_Commands.Add("BeginPath");
        public void ClosePath() => m_Commands.Add("ClosePath");
        public void MoveTo(Vector2 pos) => m_Commands.Add($"MoveTo {pos}");
        public void LineTo(Vector2 pos) => m_Commands.Add($"LineTo {pos}");
        public void ArcTo(Vector2 p1, Vector2 p2, float radius) => m_Commands.Add($"ArcTo {p1} {p2} {radius}");
        public void Arc(Vector2 center, float radius, Angle startAngle, Angle endAngle, ArcDirection direction = ArcDirection.Clockwise) =>
            m_Commands.Add($"Arc {center} {radius} {startAngle.ToDegrees()} {endAngle.ToDegrees()} {direction}");
        public void BezierCurveTo(Vector2 p1, Vector2 p2, Vector2 p3) => m_Commands.Add($"BezierCurveTo {p1} {p2} {p3}");
        public void QuadraticCurveTo(Vector2 p1, Vector2 p2) => m_Commands.Add($"QuadraticCurveTo {p1} {p2}");
        public void Stroke() => m_Commands.Add("Stroke");
        public void Fill(FillRule fillRule = FillRule.NonZero) => m_Commands.Add($"Fill {fillRule}");
        public void Dispose() { }
    }
}
