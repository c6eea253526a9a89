/*
 * Stores one grid cell's triangulated surface and converts it to and from the packed NFF surface
 * format. Triangles are first gathered in a list. ConstructTTMFromTriangleList then builds the TIN
 * model and its neighbour links, which SaveToNFFStreamImplementation relies on to find shared
 * edges. Saving writes a header, origin-relative vertices, edges, per-triangle edge indexes and,
 * for each of the four grid edges, the ordered triangles that cross it. Loading reads the same
 * layout back, rebuilds each triangle from two of its edges, corrects its winding and then links
 * the model.
 */
namespace SVxConverter.NFF {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using TTMLib;
    using TTMLib.TriStore;
    using Types;
    using Utils;

    public class TNFFGridSurfaceFile : TNFFGridFile {
        /// <summary>
        /// Per-triangle scratch record used while saving. It holds the triangle's packed edge
        /// indexes and, in matching slots, each edge's vertex indexes, and it is filled one slot at
        /// a time with UsedEdgeCount as the fill level.
        /// </summary>
        internal class TNFFSurfaceRunTime {
            public byte UsedEdgeCount;
            public TNFFSurfaceTriangle Triangle = new TNFFSurfaceTriangle();
            public TNFFEdgeRunTime[] EdgeData = new TNFFEdgeRunTime[3];
        }

        /// <summary>
        /// Vertex indexes of one edge, given as positions in the TTM vertex enumeration used when
        /// saving.
        /// </summary>
        internal struct TNFFEdgeRunTime {
            public int StartVertex;
            public int EndVertex;
        }

        /// <summary>
        /// Orders triangle list positions by centroid. The axis order depends on the owner's
        /// freverseTriangles flag, which must be set before sorting.
        /// </summary>
        private class TAscendingSurfaceTriangleSorter : IComparer<UInt16> {
            public TNFFGridSurfaceFile Owner;

            public TAscendingSurfaceTriangleSorter(TNFFGridSurfaceFile AOwner) {
                Owner = AOwner;
            }

            /// <summary>
            /// With the flag set it compares X then Y, otherwise Y then X. For example, with the
            /// flag clear, centroid (5,1) sorts before (2,3) because Y 1 &lt; 3.
            /// </summary>
            public int Compare(UInt16 item1, UInt16 item2) {
                if (item1 == item2)
                    return 0;
                TXYZ p1 = Owner.FTriangleList[item1].Centroid;
                TXYZ p2 = Owner.FTriangleList[item2].Centroid;
                int result;
                if (Owner.freverseTriangles)
                    result = p1.X.Value.CompareTo(p2.X.Value);
                else
                    result = p1.Y.Value.CompareTo(p2.Y.Value);
                if (result != 0)
                    return result;
                if (Owner.freverseTriangles)
                    return p1.Y.Value.CompareTo(p2.Y.Value);
                return p1.X.Value.CompareTo(p2.X.Value);
            }
        }

        /// <summary>
        /// Upper bound, 2^30, accepted for the edge count read from a file.
        /// </summary>
        private const int CellDataLimit = 1073741824;
        private ushort FNumberOfEdges;
        private string FCellName;
        /// <summary>
        /// Set for each grid edge by CalcPackedFormatTriangleEdgeIndexes and read by the sorter
        /// during that call's sort.
        /// </summary>
        private bool freverseTriangles;

        /// <summary>
        /// Raw triangles gathered before ConstructTTMFromTriangleList, which empties the list once
        /// the model is built.
        /// </summary>
        internal List<object> SurfaceTriangles {
            get { return FSurfaceTriangles; }
        }

        internal void AddToTriangleList(TTTMTriangle triangle) {
            FSurfaceTriangles.Add(triangle);
        }

        /// <summary>
        /// Adds the current edge number (NEdges, which the caller increments afterwards) to the
        /// next free edge slot of the triangle at index, and records the edge's vertices alongside
        /// it. A face of UInt16.MaxValue marks a side with no neighbour, so nothing is recorded for
        /// it. When neighbour links are mutual, each side is visited once and assigned to both
        /// faces, so each triangle fills exactly three slots.
        /// </summary>
        private void AssignPackedFormatTriangleEdgeIndexes(TNFFSurfaceGridFileHeader AFileHeader, int index, int startVertex, int endVertex, TNFFSurfaceRunTime[] runTimeData) {
            //V1.2 - guard against references to an invalid edge
            if (index == UInt16.MaxValue)
                return;
            TNFFSurfaceRunTime triangleData = runTimeData[index];
            triangleData.UsedEdgeCount++;
            triangleData.Triangle.Edge[triangleData.UsedEdgeCount - 1] = AFileHeader.NEdges;
            triangleData.EdgeData[triangleData.UsedEdgeCount - 1].StartVertex = startVertex;
            triangleData.EdgeData[triangleData.UsedEdgeCount - 1].EndVertex = endVertex;
        }

        /// <summary>
        /// Finds the triangles whose sides intersect the given grid edge, using coordinates from
        /// the owning grid, and writes their list positions and their number into
        /// facesIntersectingEdge and count. The hits are then sorted by centroid, and each position
        /// is replaced by the triangle's Tag minus one, the face index used in the file. The array
        /// is sized to the triangle count, so count cannot exceed its length.
        /// </summary>
        private void CalcPackedFormatTriangleEdgeIndexes(List<TTTMTriangle> triangleList, int edge, ref UInt16 count, UInt16[] facesIntersectingEdge) {
            count = 0;
            (Owner as TNFFGrid).EdgeCoordinates(edge, out double edgeStartX, out double edgeStartY,
                out double edgeEndX, out double edgeEndY);
            for (int I = 0; I < triangleList.Count; I++) {
                TTTMTriangle triangle = triangleList[I];
                bool crossesEdge = false;
                // A single intersecting side is enough to include the triangle, so the loop stops
                // at the first hit.
                for (int J = 0; J < 3; J++) {
                    TTriVertex vertexStart = triangle.GetVertex(J);
                    TTriVertex vertexEnd = triangle.GetVertex((J + 1) % 3);
                    if (NFFUtils.LinesIntersect(edgeStartX, edgeStartY, edgeEndX, edgeEndY,
                            vertexStart.X, vertexStart.Y, vertexEnd.X, vertexEnd.Y,
                            out double intersectionX, out double intersectionY, true, out bool colinear)) {
                        crossesEdge = true;
                        break;
                    }
                }
                if (crossesEdge) {
                    facesIntersectingEdge[count] = (UInt16) I;
                    count++;
                }
            }
            if (count > 0) {
                // Top and bottom edges sort by centroid X first and the others by centroid Y
                // first; the sorter reads this field.
                freverseTriangles = edge == NFFConstants.kNFFGridTopEdge || edge == NFFConstants.kNFFGridBottomEdge;
                System.Array.Sort(facesIntersectingEdge, 0, count, new TAscendingSurfaceTriangleSorter(this));
                for (int I = 0; I < count; I++) {
                    facesIntersectingEdge[I] = (UInt16) (triangleList[facesIntersectingEdge[I]].Tag - 1);
                }
            }
        }

        /// <summary>
        /// Checks file-supplied indexes before they are used, so bad data raises a format exception
        /// rather than an array index error.
        /// </summary>
        private static void CheckIndex(long index, int count) {
            if (index < 0 || index >= count)
                throw new BadImageFormatException("Invalid NFF gridded surface - index out of range");
        }

        /// <summary>
        /// Swaps positions a and b in all three parallel arrays so each sort key stays paired with
        /// its edge index. EdgeData is left as is because its sums have already been read.
        /// </summary>
        private void Swap(TNFFSurfaceRunTime AData, double[] x, double[] y, int a, int b) {
            NFFUtils.Swap(ref x[a], ref x[b]);
            NFFUtils.Swap(ref AData.Triangle.Edge[a], ref AData.Triangle.Edge[b]);
            NFFUtils.Swap(ref y[a], ref y[b]);
        }

        /// <summary>
        /// Reorders a triangle's three edge indexes by edge midpoint: ascending sum of endpoint X
        /// values, with ties broken by the sum of Y values. For example, X sums 10, 4, 7 become 4,
        /// 10, 7 after the (0,1) swap and 4, 7, 10 after the (1,2) swap.
        /// </summary>
        private void AssignEdgeVertices(TNFFSurfaceRunTime AData) {
            double[] SortableCoordinates = new double[3];
            double[] y = new double[3];
            for (int J = 0; J <= 2; J++) {
                SortableCoordinates[J] = TTM.Vertices[AData.EdgeData[J].StartVertex].X +
                                         TTM.Vertices[AData.EdgeData[J].EndVertex].X;
                y[J] = TTM.Vertices[AData.EdgeData[J].StartVertex].Y + TTM.Vertices[AData.EdgeData[J].EndVertex].Y;
            }

            for (int I = 0; I <= 2; I++) {
                for (int J = I + 1; J <= 2; J++) {
                    // A swap settles this pair, so the Y tie-break is skipped.
                    if (SortableCoordinates[I] > SortableCoordinates[J]) {
                        Swap(AData, SortableCoordinates, y, I, J);
                        continue;
                    }

                    if (SortableCoordinates[I] != SortableCoordinates[J])
                        continue;
                    if (y[I] > y[J]) {
                        Swap(AData, SortableCoordinates, y, I, J);
                    }
                }
            }
        }


        private List<object> FSurfaceTriangles = new List<object>();

        private List<TTTMTriangle> FTriangleList = new List<TTTMTriangle>();
        /// <summary>
        /// Instances come from the Create overloads. SurfaceIndex starts at 0 and the cell name
        /// stays empty until GridCellFileName(x, y) is called.
        /// </summary>
        private TNFFGridSurfaceFile(TNFFGrid AOwner) : base(AOwner) {
            TTM = TBrimetoTINModel.Create();

            SurfaceIndex = 0;
            FCellName = string.Empty;
            //V1.2 - pre-allocate if possible
            FSurfaceTriangles.Capacity = 100;
        }

        /// <summary>
        /// Create a surface file instance
        /// </summary>
        /// <param name="AOwner"></param>
        /// <returns></returns>
        public static TNFFGridSurfaceFile Create(TNFFGrid AOwner) {
            return new TNFFGridSurfaceFile(AOwner);
        }

        /// <summary>
        /// Create a surface file instance
        /// </summary>
        /// <param name="AOwner"></param>
        /// <param name="ASurfaceIndex"></param>
        /// <returns></returns>
        public static TNFFGridSurfaceFile Create(TNFFGrid AOwner, int ASurfaceIndex) {
            return new TNFFGridSurfaceFile(AOwner)
                {
                    SurfaceIndex = ASurfaceIndex
                };
        }


        public TBrimetoTINModel TTM { get; private set; }
        private int FSurfaceIndex;

        public int SurfaceIndex {
            get { return FSurfaceIndex; }
            set { FSurfaceIndex = value; }
        }

        /// <summary>
        /// Determines if saving the file needs to be done
        /// </summary>
        public override bool DataToSave {
            // Only the built model counts, so triangles still waiting in SurfaceTriangles leave
            // this false until ConstructTTMFromTriangleList runs.
            get { return TTM.Triangles.Any(); }
        }

        /// <summary>
        /// Returns the name of the TTM cell file
        /// </summary>
        /// <returns></returns>
        public override string GridCellFileName() {
            return string.Empty;
        }

        /// <summary>
        /// Returns the name of the TTM cell file
        /// </summary>
        /// <param name="GridIndexX">The grid X index </param>
        /// <param name="GridIndexY">The grid Y index </param>
        /// <returns></returns>
        public override string GridCellFileName(int GridIndexX, int GridIndexY) {
            // Also stores the name for DumpToTextImplementation. For example, cell (3, 5) of
            // surface 2 gives "_3_5_2.TTM".
            return FCellName = string.Format("_{0}_{1}_{2}.TTM", GridIndexX, GridIndexY, SurfaceIndex);
        }

        /// <summary>
        /// Constructs the TTM from the list of surface triangles
        /// </summary>
        public void ConstructTTMFromTriangleList() {
            double extMinX;
            double extMinY;
            double extMaxX;
            double extMaxY;
            // With no gathered triangles, the model is left unchanged.
            if (!FSurfaceTriangles.Any())
                return;
            NFFUtils.CalculateTriListExtents(FSurfaceTriangles.Cast<TTTMTriangle>().ToList(), out extMinX, out extMinY,
                out extMaxX, out extMaxY);
            // The point search is set up over the triangles' extent and sized for three corners
            // per triangle before any AddPoint call.
            TTM.Vertices.InitPointSearch(extMinX, extMinY, extMaxX, extMaxY, (3 * FSurfaceTriangles.Count));
            int I;
            for (I = 0; I < FSurfaceTriangles.Count; I++) {
                TTTMTriangle triangle = FSurfaceTriangles[I] as TTTMTriangle;
                TTM.Triangles.AddTriangle(
                    TTM.Vertices.AddPoint(
                        triangle.GetVertex(0).X, triangle.GetVertex(0).Y, triangle.GetVertex(0).Z),
                    TTM.Vertices.AddPoint(
                        triangle.GetVertex(1).X, triangle.GetVertex(1).Y, triangle.GetVertex(1).Z),
                    TTM.Vertices.AddPoint(
                        triangle.GetVertex(2).X, triangle.GetVertex(2).Y, triangle.GetVertex(2).Z));
            }

            // The neighbour links built here are what SaveToNFFStreamImplementation uses to find
            // shared edges.
            TTM.BuildTriangleLinks();

            // Cleared so that a later call does not add the same triangles again.
            FSurfaceTriangles.Clear();
        }

        public override bool IsSurfaceFile {
            get { return true; }
        }

        /// <summary>
        /// Saves the TTM in the packed cell form: the header, the vertices relative to the origin,
        /// the edges, the triangles (three edge indexes each), then each grid edge's boundary triangles.
        /// </summary>
        internal override void SaveToNFFStreamImplementation(Stream stream, int xOffset, int yOffset) {
            TNFFSurfaceGridFileHeader fileHeader = new TNFFSurfaceGridFileHeader();
            fileHeader.MajicNumber.InitFromMagicNumber(NFFConstants.kNFFSurfaceFileMajicNumber);
            NFFUtils.NFFVersionConvert(OwnerNFFFile.FileVersion, out fileHeader.MajorVer, out fileHeader.MinorVer);
            fileHeader.SurfaceID = (ushort) SurfaceIndex;
            // The header stores these counts as 16-bit values.
            fileHeader.NVertices = (ushort) TTM.Vertices.Count;
            fileHeader.NTriangles = (ushort) TTM.Triangles.Count;
            // Vertices are written relative to this origin.
            fileHeader.Origin.X = xOffset;
            fileHeader.Origin.Y = yOffset;

            // Maps each vertex to its position in enumeration order, which is also the order the
            // vertices are written below, so edge vertex indexes match the file.
            Dictionary<TTTMVertex, int> vertexIndexes = new Dictionary<TTTMVertex, int>();
            foreach (TTTMVertex ttmVertex in TTM.Vertices)
                vertexIndexes.Add(ttmVertex, vertexIndexes.Count);

            // Each side shared by two triangles is one edge, recorded on both faces.
            TNFFSurfaceRunTime[] runTimeData = TTM.Triangles.Select(t => new TNFFSurfaceRunTime()).ToArray();
            List<TNFFSurfaceEdge> edges = new List<TNFFSurfaceEdge>();
            for (int I = 0; I < TTM.Triangles.Count; I++) {
                TTTMTriangle triangle = TTM.Triangles[I];
                for (int J = 0; J < 3; J++) {
                    TTTMTriangle neighbour = triangle.Neighbours[J];
                    // A side whose neighbour has a lower index was already emitted when that
                    // neighbour was processed. Tag minus one serves as a triangle's index here.
                    if (neighbour != null && neighbour.Tag - 1 < I)
                        continue;
                    // UInt16.MaxValue marks an open boundary side that has no right face.
                    ushort rightFace = neighbour == null ? UInt16.MaxValue : (ushort) (neighbour.Tag - 1);
                    int startVertex = vertexIndexes[(TTTMVertex) triangle.GetVertex(J)];
                    int endVertex = vertexIndexes[(TTTMVertex) triangle.GetVertex((J + 1) % 3)];
                    edges.Add(new TNFFSurfaceEdge {
                        StartVertex = (ushort) startVertex, EndVertex = (ushort) endVertex, LeftFace = (ushort) I, RightFace = rightFace
                    });
                    AssignPackedFormatTriangleEdgeIndexes(fileHeader, I, startVertex, endVertex, runTimeData);
                    AssignPackedFormatTriangleEdgeIndexes(fileHeader, rightFace, startVertex, endVertex, runTimeData);
                    fileHeader.NEdges++;
                }
            }
            // Puts each triangle's edge slots in midpoint order before the triangles are written.
            foreach (TNFFSurfaceRunTime triangleData in runTimeData)
                AssignEdgeVertices(triangleData);

            // Kept in a field so the centroid sorter can reach the triangles.
            FTriangleList = TTM.Triangles.ToList();
            UInt16[][] boundaryTriangles = new UInt16[4][];
            // Each of grid edges 0 to 3 gets its own list. The header counts are filled here
            // because the header is written before the data.
            for (int edge = 0; edge < 4; edge++) {
                boundaryTriangles[edge] = new UInt16[FTriangleList.Count];
                CalcPackedFormatTriangleEdgeIndexes(FTriangleList, edge, ref fileHeader.NBoundaryTris[edge], boundaryTriangles[edge]);
            }

            // The header is written only now, once NEdges and NBoundaryTris are known.
            fileHeader.WriteToStream(stream);
            TNFFSurfaceVertex vertex = new TNFFSurfaceVertex();
            foreach (TTTMVertex ttmVertex in TTM.Vertices) {
                vertex.X = ttmVertex.X - xOffset;
                vertex.Y = ttmVertex.Y - yOffset;
                // Z is stored as an integer ordinate, and loading converts it back.
                vertex.Z = NFFUtils.ConvertRealOrdinateToIntegerOrdinate(ttmVertex.Z);
                vertex.SaveToStream(stream);
            }
            foreach (TNFFSurfaceEdge edge in edges)
                edge.WriteToStream(stream);
            foreach (TNFFSurfaceRunTime triangleData in runTimeData)
                triangleData.Triangle.SaveToStream(stream);
            // Only the first NBoundaryTris entries of each list are written, as 16-bit words.
            for (int edge = 0; edge < 4; edge++)
                for (int I = 0; I < fileHeader.NBoundaryTris[edge]; I++)
                    StreamHelper.WriteWordToStream(stream, boundaryTriangles[edge][I]);
        }

        /// <summary>
        /// Reads the layout written by SaveToNFFStreamImplementation and appends its vertices and
        /// triangles to TTM.
        /// </summary>
        internal override void LoadFromNFFStreamImplementation(Stream stream, int dataPosition) {
            TNFFSurfaceGridFileHeader fileHeader = new TNFFSurfaceGridFileHeader();
            fileHeader.ReadFromStream(stream);

            // A wrong magic number stops loading before any vertex data is read.
            if (fileHeader.MajicNumber.ToString() != NFFConstants.kNFFSurfaceFileMajicNumber)
                throw new BadImageFormatException("Unrecognised format - not an NFF gridded surface");

            SurfaceIndex = fileHeader.SurfaceID;


            TNFFSurfaceVertex vertex = new TNFFSurfaceVertex();
            for (int i = 0; i < fileHeader.NVertices; i++) {
                vertex.LoadFromStream(stream);
                // Adding the origin back undoes the offset applied on save.
                TTM.Vertices.Add(TTTMVertex.Create(vertex.X + fileHeader.Origin.X,
                    vertex.Y + fileHeader.Origin.Y, NFFUtils.ConvertIntegerOrdinateToRealOrdinate(vertex.Z).Value));
            }

            long edgeCount = fileHeader.NEdges;
            // The edge count is checked against the limit before the edge array is allocated.
            if (edgeCount < 0 || edgeCount > CellDataLimit)
                throw new BadImageFormatException("Invalid NFF gridded surface - edge count out of range");

            TNFFSurfaceEdge[] surfaceEdges = new TNFFSurfaceEdge[fileHeader.NEdges];
            for (int i = 0; i < fileHeader.NEdges; i++)
                surfaceEdges[i].ReadFromStream(stream);

            TNFFSurfaceTriangle surfaceTriangle = new TNFFSurfaceTriangle();
            int f, g, h;
            for (int i = 0; i < fileHeader.NTriangles; i++) {
                surfaceTriangle.LoadFromStream(stream);
                // Only edges 1 and 2 are read, because together they name the triangle's three
                // vertices.
                CheckIndex(surfaceTriangle.Edge[1], surfaceEdges.Length);
                CheckIndex(surfaceTriangle.Edge[2], surfaceEdges.Length);
                // f and g are edge 1's ends. h is edge 2's end vertex, or its start when the end
                // is shared with edge 1. For example, with edge 1 = (4, 7), edge 2 = (7, 9) gives
                // h = 9, and edge 2 = (9, 7) ends at 7, so h = 9 comes from its start.
                f = surfaceEdges[surfaceTriangle.Edge[1]].StartVertex;
                g = surfaceEdges[surfaceTriangle.Edge[1]].EndVertex;
                h = surfaceEdges[surfaceTriangle.Edge[2]].EndVertex;
                if ((h == f) || (h == g))
                    h = surfaceEdges[surfaceTriangle.Edge[2]].StartVertex;
                CheckIndex(f, TTM.Vertices.Count);
                CheckIndex(g, TTM.Vertices.Count);
                CheckIndex(h, TTM.Vertices.Count);

                // The Z of the cross product of the three points, flattened to Z=0, gives the
                // winding. When it is negative, swapping g and h reverses the order. A null result
                // leaves the order unchanged.
                double? ZCross = TXYZ.CrossProduct(
                    new TXYZ(TTM.Vertices[f].X, TTM.Vertices[f].Y, 0.0),
                    new TXYZ(TTM.Vertices[g].X, TTM.Vertices[g].Y, 0.0),
                    new TXYZ(TTM.Vertices[h].X, TTM.Vertices[h].Y, 0.0)).Z;
                if (ZCross < 0) {
                    int hold = h;
                    h = g;
                    g = hold;
                }

                TTM.Triangles.AddTriangle(TTM.Vertices[f], TTM.Vertices[g], TTM.Vertices[h]);
            }

            // Neighbour links are rebuilt for the loaded triangles.
            TTM.BuildTriangleLinks();
        }

        /// <summary>
        /// Writes the class name and the cell name last produced by GridCellFileName. It then
        /// writes, indented, the model name and resolutions followed by the counts of start points,
        /// edges, triangles and vertices.
        /// </summary>
        internal override void DumpToTextImplementation(TTextDumpStream ADumpStream, int xOffset, int yOffset) {
            ADumpStream.WriteLine("{0}: \"{1}\"", GetType().Name, FCellName);
            ADumpStream.Indent();

            ADumpStream.WriteLine("Model: {0}, Coordinate resolution: {1}, Elevation resolution: {2}", TTM.ModelName,
                TTM.CoordinateResolution, TTM.ElevationResolution);
            ADumpStream.WriteLine("Various counts: {0}, {1}, {2}, {3}", TTM.StartPoints.Count,
                TTM.Edges.Count,
                TTM.Triangles.Count, TTM.Vertices.Count);

            ADumpStream.Unindent();
        }
    }
}
