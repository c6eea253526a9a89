// Stand-in for the TIN model library (TTMLib): the TIN model, its vertices and triangles,
// with the members that SVxConverter.NFF calls.
using System;
using System.Collections.Generic;
using System.IO;
using TTMLib.TriStore;

namespace TTMLib
{
    public class TTTMVertex : TTriVertex
    {
        public static TTTMVertex Create(double x, double y, double z) => new TTTMVertex { X = x, Y = y, Z = z };
    }

    public class TTTMTriangle : TTriStoreObject
    {
        private readonly TTTMVertex[] FVertices;

        // Neighbours[i] shares the side from vertex i to vertex i + 1; null on the model's edge.
        public readonly TTTMTriangle[] Neighbours = new TTTMTriangle[3];

        public TTTMTriangle(TTTMVertex v1, TTTMVertex v2, TTTMVertex v3)
        {
            FVertices = new[] { v1, v2, v3 };
        }

        public TTriVertex GetVertex(int index) => FVertices[index];

        public void GetExtents(out double minX, out double minY, out double maxX, out double maxY)
        {
            minX = Math.Min(FVertices[0].X, Math.Min(FVertices[1].X, FVertices[2].X));
            minY = Math.Min(FVertices[0].Y, Math.Min(FVertices[1].Y, FVertices[2].Y));
            maxX = Math.Max(FVertices[0].X, Math.Max(FVertices[1].X, FVertices[2].X));
            maxY = Math.Max(FVertices[0].Y, Math.Max(FVertices[1].Y, FVertices[2].Y));
        }

        // True where (x, y) lies inside the triangle or on one of its sides.
        public bool PointInTriangle(double x, double y)
        {
            bool hasNegative = false, hasPositive = false;
            for (int i = 0; i < 3; i++)
            {
                TTriVertex a = FVertices[i], b = FVertices[(i + 1) % 3];
                double turn = (b.X - a.X) * (y - a.Y) - (b.Y - a.Y) * (x - a.X);
                hasNegative |= turn < 0;
                hasPositive |= turn > 0;
            }
            return !(hasNegative && hasPositive);
        }

        public TXYZ Centroid => new TXYZ((FVertices[0].X + FVertices[1].X + FVertices[2].X) / 3,
                                         (FVertices[0].Y + FVertices[1].Y + FVertices[2].Y) / 3,
                                         (FVertices[0].Z + FVertices[1].Z + FVertices[2].Z) / 3);
    }

    public class TTTMVertices : List<TTTMVertex>
    {
        private Dictionary<(double, double), TTTMVertex> FPointSearch = new Dictionary<(double, double), TTTMVertex>();

        public void InitPointSearch(double minX, double minY, double maxX, double maxY, int count)
        {
            FPointSearch = new Dictionary<(double, double), TTTMVertex>(count);
            foreach (TTTMVertex vertex in this)
                FPointSearch[(vertex.X, vertex.Y)] = vertex;
        }

        // Answers the vertex already at (x, y), else adds a new one there.
        public TTTMVertex AddPoint(double x, double y, double z)
        {
            if (!FPointSearch.TryGetValue((x, y), out TTTMVertex vertex))
            {
                vertex = TTTMVertex.Create(x, y, z);
                Add(vertex);
                FPointSearch.Add((x, y), vertex);
            }
            return vertex;
        }
    }

    public class TTTMTriangles : List<TTTMTriangle>
    {
        public TTTMTriangle AddTriangle(TTTMVertex v1, TTTMVertex v2, TTTMVertex v3)
        {
            TTTMTriangle triangle = new TTTMTriangle(v1, v2, v3);
            Add(triangle);
            return triangle;
        }
    }

    public class TBrimetoTINModel
    {
        public TTTMVertices Vertices { get; } = new TTTMVertices();
        public TTTMTriangles Triangles { get; } = new TTTMTriangles();

        // The triangles on the model's edge, one entry for each side that has no neighbour.
        public List<TTTMTriangle> Edges { get; } = new List<TTTMTriangle>();

        // The vertices from which searches of the model start; none until a caller adds them.
        public List<TTTMVertex> StartPoints { get; } = new List<TTTMVertex>();

        public string ModelName { get; set; } = string.Empty;
        public double CoordinateResolution { get; set; }
        public double ElevationResolution { get; set; }

        public static TBrimetoTINModel Create() => new TBrimetoTINModel();

        // Tags each triangle with its index + 1 and links the triangles that share a side.
        public void BuildTriangleLinks()
        {
            var sides = new Dictionary<(TTTMVertex, TTTMVertex), (TTTMTriangle, int)>();
            Edges.Clear();
            for (int i = 0; i < Triangles.Count; i++)
            {
                TTTMTriangle triangle = Triangles[i];
                triangle.Tag = i + 1;
                for (int side = 0; side < 3; side++)
                {
                    var start = (TTTMVertex)triangle.GetVertex(side);
                    var end = (TTTMVertex)triangle.GetVertex((side + 1) % 3);
                    if (sides.Remove((end, start), out var other) || sides.Remove((start, end), out other))
                    {
                        triangle.Neighbours[side] = other.Item1;
                        other.Item1.Neighbours[other.Item2] = triangle;
                    }
                    else
                        sides.Add((start, end), (triangle, side));
                }
            }
            foreach (var side in sides.Values)
                Edges.Add(side.Item1);
        }

        // Layout: vertex count, triangle count, each vertex's X, Y, Z, then each triangle's three
        // vertex indexes.
        public void SaveToFile(Stream stream)
        {
            var indexes = new Dictionary<TTTMVertex, int>();
            stream.WriteIntegerToStream(Vertices.Count);
            stream.WriteIntegerToStream(Triangles.Count);
            foreach (TTTMVertex vertex in Vertices)
            {
                indexes.Add(vertex, indexes.Count);
                stream.WriteDoubleToStream(vertex.X);
                stream.WriteDoubleToStream(vertex.Y);
                stream.WriteDoubleToStream(vertex.Z);
            }
            foreach (TTTMTriangle triangle in Triangles)
                for (int i = 0; i < 3; i++)
                    stream.WriteIntegerToStream(indexes[(TTTMVertex)triangle.GetVertex(i)]);
        }
    }
}
