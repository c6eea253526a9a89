/*
 * Holds the contents of one square cell of a grid owned by a TNFFFile: a linework file and a list
 * of per-surface triangle files. The cell's integer extents come from the owner's origin and cell
 * size and from this cell's column and row indices, and every inclusion test and clip is made
 * against them. AddLineworkEntity clips lines, polylines, smoothed polylines, arcs and circles to
 * the cell and stores only the pieces inside, interpolating Z at each cut. Points and text are
 * stored whole when their position lies in the cell. Triangles go by surface index to a surface
 * file that is found or created on demand. Changing the grid indices through the plain setters
 * leaves the extents stale until UpdateExtents runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SVxConverter.NFF.Linework;
using SVxConverter.NFF.Types;
using SVxConverter.NFF.Utils;
using TTMLib;
using TTMLib.TriStore;

namespace SVxConverter.NFF
{
    /// <summary>
    /// Instances come only from the Create factories, because the constructor is protected.
    /// </summary>
    public class TNFFGrid
    {
        /// <summary>
        /// Receives every entity the cell keeps. Several methods read Entities.Last() right after
        /// adding, to copy Is3D onto what they just stored.
        /// </summary>
        private TNFFGridLineworkFile lineWorkGridFile;
        /// <summary>
        /// One entry per requested surface index. A surface's position in the list need not equal
        /// its SurfaceIndex; see GetSurfaceFile.
        /// </summary>
        private TNFFGridSurfaceFileList surfaceFiles;
        private int gridIndexX;
        private int gridIndexY;
        /// <summary>
        /// Integer cell bounds, written only through the properties and recomputed by
        /// UpdateExtents.
        /// </summary>
        private int minX;
        private int minY;
        private int maxX;
        private int maxY;
        private TNFFFile owner;

        public TNFFGridLineworkFile LineWorkGridFile
        {
            get => lineWorkGridFile;
            private set => lineWorkGridFile = value;
        }

        public int SurfaceFileCount => GetSurfaceFileCount();

        internal TNFFGridSurfaceFileList SurfaceFiles => surfaceFiles;

        /// <summary>
        /// Unlike the GridIndexX property setter, this also recomputes the extents, so later
        /// clipping uses the new cell.
        /// </summary>
        protected void SetGridIndexX( int value )
        {
            GridIndexX = value;
            UpdateExtents();
        }

        protected void SetGridIndexY( int value )
        {
            GridIndexY = value;
            UpdateExtents();
        }

        protected void UpdateExtents()
        {
            // Example: origin 1000, size 500 and index 3 give MinX 2500 and MaxX 3000. Cell 2 then
            // ends at 2500, so neighbouring cells share their boundary line.
            if ( Owner != null )
            {
                MinX = Owner.GridOriginX + GridIndexX * Owner.GridSize;
                MaxX = MinX + Owner.GridSize;
                MinY = Owner.GridOriginY + GridIndexY * Owner.GridSize;
                MaxY = MinY + Owner.GridSize;
            }
            else
            {
                // With no owner the cell spans the whole int range, so every inclusion test passes
                // and clipping leaves coordinates unchanged.
                MinX = int.MinValue;
                MinY = int.MinValue;
                MaxX = int.MaxValue;
                MaxY = int.MaxValue;
            }
        }

        /// <summary>
        /// Returns the surface file for SurfaceIndex, creating and appending one the first time an
        /// index is asked for, so each index gets at most one entry.
        /// </summary>
        public TNFFGridSurfaceFile GetSurfaceFile( int SurfaceIndex )
        {
            TNFFGridSurfaceFile NewGridSurface = default;

            // Fast path for when surfaces were created in index order. Example: the list holds
            // only surface 2. Asking for 0 passes the bounds test, finds SurfaceIndex 2 at
            // position 0, falls to the scan and then creates surface 0 at position 1.
            if (SurfaceIndex < surfaceFiles.Count && surfaceFiles[ SurfaceIndex ].SurfaceIndex == SurfaceIndex)
            {
                return surfaceFiles[ SurfaceIndex ];
            }

            for (int i = 0; i < surfaceFiles.Count; i++)
            {
                if (surfaceFiles[ i ].SurfaceIndex == SurfaceIndex)
                {
                    return surfaceFiles[ i ];
                }
            }

            // The new file is created with this grid as its parent and is appended, so later calls
            // find it by the scan.
            NewGridSurface = TNFFGridSurfaceFile.Create(this, SurfaceIndex);
            surfaceFiles.Add(NewGridSurface);
            return NewGridSurface;
        }

        public int GetSurfaceFileCount()
        {
            return surfaceFiles.Count;
        }

        internal void SaveToFiles( string path, TNFFFileVersions version )
        {
            // The path is joined by plain concatenation, not Path.Combine, so any separator must
            // already be at its end. MinX and MinY go with both saves.
            LineWorkGridFile.SaveToNFFStream(path + LineWorkGridFile.GridCellFileName(GridIndexX, GridIndexY), MinX, MinY);
            surfaceFiles.SaveToFiles(path, GridIndexX, GridIndexY, MinX, MinY, version);
        }

        /// <summary>
        /// These setters store the value only. Call UpdateExtents, or use
        /// SetGridIndexX/SetGridIndexY, before relying on MinX..MaxY.
        /// </summary>
        public int GridIndexX { get => gridIndexX; set => gridIndexX = value; }
        public int GridIndexY { get => gridIndexY; set => gridIndexY = value; }
        public int MinX { get => minX; set => minX = value; }
        public int MinY { get => minY; set => minY = value; }
        public int MaxX { get => maxX; set => maxX = value; }
        public int MaxY { get => maxY; set => maxY = value; }
        public TNFFFile Owner { get => owner; private set => owner = value; }

        /// <summary>
        /// Owner must be set before UpdateExtents runs. The indices are still 0 here, so the
        /// extents are first those of cell (0,0).
        /// </summary>
        protected TNFFGrid( TNFFFile AOwner )
        {
            Owner = AOwner;
            surfaceFiles = TNFFGridSurfaceFileList.Create();
            LineWorkGridFile = TNFFGridLineworkFile.Create(this);
            UpdateExtents();
        }

        public static TNFFGrid Create( TNFFFile AOwner )
        {
            return new TNFFGrid(AOwner);
        }

        public static TNFFGrid Create( TNFFFile AOwner, int AGridIndexX, int AGridIndexY )
        {
            TNFFGrid aTNFFGrid = new TNFFGrid(AOwner);

            aTNFFGrid.GridIndexX = AGridIndexX;
            aTNFFGrid.GridIndexY = AGridIndexY;

            // The indices are set through the plain properties, so one UpdateExtents call replaces
            // the cell (0,0) extents computed by the constructor.
            aTNFFGrid.UpdateExtents();

            return aTNFFGrid;
        }

        /// <summary>
        /// Inclusive on all four sides, so a point on an edge shared by two cells passes for both
        /// cells.
        /// </summary>
        public bool IncludesPoint( double X, double Y )
        {
            return (X >= MinX)
                && (X <= MaxX)
                && (Y >= MinY)
                && (Y <= MaxY);
        }

        /// <summary>
        /// Boundary points also return true here, so a point on an edge satisfies both this and
        /// IncludesPoint. It is the exact negation of IncludesPointExceptBoundary.
        /// </summary>
        public bool NotIncludesPoint( double X, double Y )
        {
            return (X <= MinX)
                || (X >= MaxX)
                || (Y <= MinY)
                || (Y >= MaxY);
        }

        public bool IncludesPointExceptBoundary( double X, double Y )
        {
            return (X > MinX)
                && (X < MaxX)
                && (Y > MinY)
                && (Y < MaxY);
        }

        /// <summary>
        /// Reports overlap between the triangle and the cell in three stages: any triangle vertex
        /// inside the cell, then any cell corner inside the triangle, then any triangle edge that
        /// clips to the cell. The first test that passes returns true.
        /// </summary>
        public bool IncludesTriangle( TTTMTriangle tri )
        {
            double x1 = tri.GetVertex(0).X;
            double Y1 = tri.GetVertex(0).Y;
            double X2 = tri.GetVertex(1).X;
            double Y2 = tri.GetVertex(1).Y;
            double X3 = tri.GetVertex(2).X;
            double Y3 = tri.GetVertex(2).Y;

            double txmin = 0;
            double tymin = 0;
            double txmax = 0;
            double tymax = 0;

            tri.GetExtents(out txmin, out tymin, out txmax, out tymax);

            // This catches triangles with a vertex in the cell, and cells whose MinX/MinY corner
            // lies in the triangle. The next three checks cover the remaining corners, so a
            // triangle wholly enclosing the cell still counts.
            if (IncludesPoint(x1, Y1) || IncludesPoint(X2, Y2) || IncludesPoint(X3, Y3) || tri.PointInTriangle(MinX, MinY))
            {
                return true;
            }
            if (tri.PointInTriangle(MinX, MaxY))
            {
                return true;
            }
            if (tri.PointInTriangle(MaxX, MinY))
            {
                return true;
            }
            if (tri.PointInTriangle(MaxX, MaxY))
            {
                return true;
            }
            // Edges are tested last to catch triangles that cross the cell with no vertex inside
            // and no cell corner inside, for example a long thin sliver passing through. The
            // clipped coordinates are discarded.
            if (ClipLineToGrid(x1, Y1, X2, Y2, out double CX1, out double CY1, out double CX2, out double CY2, out bool ZeroLengthLine))
            {
                return true;
            }
            if (ClipLineToGrid(X2, Y2, X3, Y3, out CX1, out CY1, out CX2, out CY2, out ZeroLengthLine))
            {
                return true;
            }
            if (ClipLineToGrid(X3, Y3, x1, Y1, out CX1, out CY1, out CX2, out CY2, out ZeroLengthLine))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves one endpoint onto the line a = boundary, where a and b are X and Y or, for
        /// horizontal boundaries, Y and X. It interpolates b along (a1,b1)-(a2,b2). Example:
        /// boundary 100 with (90,10)-(110,30) gives clipB = 10 + 10*20/20 = 20. When
        /// crossesBoundary is false, it returns false and leaves both outputs at 0.
        /// </summary>
        private bool ClipToBoundary( out double clipA, out double clipB, double boundary, double a1, double b1, double a2, double b2, bool crossesBoundary )
        {
            clipA = 0;
            clipB = 0;
            if (!crossesBoundary)
            {
                return false;
            }
            clipA = boundary;
            // A segment running almost along the boundary direction would divide by nearly zero,
            // so b is taken from the first point instead.
            if (Math.Abs(a2 - a1) < 0.000001)
            {
                clipB = b1;
            }
            else
            {
                clipB = b1 + (boundary - a1) * (b2 - b1) / (a2 - a1);
            }

            return true;
        }

        /// <summary>
        /// Clips a segment to the cell one side at a time: left, right, MinY, then MaxY. Each side
        /// moves at most one endpoint, and the result is false as soon as both endpoints lie beyond
        /// the same side. Interpolation always uses the original endpoints, which lie on the same
        /// line as the clipped ones. After a false result the output coordinates are not
        /// meaningful. A segment that only touches the cell can return true with a zero-length
        /// result.
        /// </summary>
        public bool ClipLineToGrid( double x1, double y1, double x2, double y2, out double cX1, out double cY1, out double cX2, out double cY2, out bool ZeroLengthLine )
        {
            bool result = true;
            cX1 = x1;
            cY1 = y1;
            cX2 = x2;
            cY2 = y2;
            // test left hand clip
            if (cX1 < MinX)
            {
                // Example: cell 0..100, segment (-50,20)-(50,60). Point 1 moves to (0,40), and
                // point 2 is left alone because it is already inside.
                result = ClipToBoundary(out cX1, out cY1, MinX, x1, y1, x2, y2, cX2 >= MinX);
            }
            else if (cX2 < MinX)
            {
                result = ClipToBoundary(out cX2, out cY2, MinX, x2, y2, x1, y1, cX1 >= MinX);
            }
            // test right hand clip
            if (result)
            {
                if (cX1 > MaxX)
                {
                    result = ClipToBoundary(out cX1, out cY1, MaxX, x1, y1, x2, y2, cX2 <= MaxX);
                }
                else if (cX2 > MaxX)
                {
                    result = ClipToBoundary(out cX2, out cY2, MaxX, x2, y2, x1, y1, cX1 <= MaxX);
                }
            }
            // test top clip
            if (result)
            {
                // Here the MinY side is the one called top. EdgeCoordinates places its top edge at
                // MaxY.
                if (cY1 < MinY)
                {
                    result = ClipToBoundary(out cY1, out cX1, MinY, y1, x1, y2, x2, cY2 >= MinY);
                }
                else if (cY2 < MinY)
                {
                    result = ClipToBoundary(out cY2, out cX2, MinY, y2, x2, y1, x1, cY1 >= MinY);
                }
            }
            // test bottom clip
            if (result)
            {
                if (cY1 > MaxY)
                {
                    result = ClipToBoundary(out cY1, out cX1, MaxY, y1, x1, y2, x2, cY2 <= MaxY);
                }
                else if (cY2 > MaxY)
                {
                    result = ClipToBoundary(out cY2, out cX2, MaxY, y2, x2, y1, x1, cY1 <= MaxY);
                }
            }
            // Judged from the unclipped endpoints, so a long segment clipped down to a point still
            // reports false here.
            ZeroLengthLine = NFFUtils.HyPot(x1 - x2, y1 - y2) < 0.001;
            return result;
        }

        /// <summary>
        /// Returns one side of the cell as a segment running from its smaller to its larger
        /// coordinate. Any index other than the four edge constants throws.
        /// </summary>
        public void EdgeCoordinates( int EdgeIndex, out double EMinX, out double EMinY, out double EMaxX, out double EMaxY )
        {
            switch (EdgeIndex)
            {
                case NFFConstants.kNFFGridTopEdge:
                    {
                        // Top Edge
                        EMinX = MinX;
                        EMinY = MaxY;
                        EMaxX = MaxX;
                        EMaxY = MaxY;
                        break;
                    }
                case NFFConstants.kNFFGridRightEdge:
                    {
                        // Right Edge
                        EMinX = MaxX;
                        EMinY = MinY;
                        EMaxX = MaxX;
                        EMaxY = MaxY;
                        break;
                    }
                case NFFConstants.kNFFGridBottomEdge:
                    {
                        // Bottom Edge
                        EMinX = MinX;
                        EMinY = MinY;
                        EMaxX = MaxX;
                        EMaxY = MinY;
                        break;
                    }
                case NFFConstants.kNFFGridLeftEdge:
                    {
                        // Left Edge
                        EMinX = MinX;
                        EMinY = MinY;
                        EMaxX = MinX;
                        EMaxY = MaxY;
                        break;
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException($"Invalid EdgeIndex {EdgeIndex} passed to TNFFGrid.EdgeCoordinates.");
                    }
            }
        }

        /// <summary>
        /// Adds the triangle to the surface's list without testing it against the cell;
        /// IncludesTriangle is a separate test.
        /// </summary>
        public void AddTriangle( TTTMTriangle Tri, int SurfaceIndex )
        {
            TNFFGridSurfaceFile gridSurfaceFile = GetSurfaceFile(SurfaceIndex);
            gridSurfaceFile.AddToTriangleList(Tri);
        }

        public void SaveSurfacesAsTTMFiles( string Location, TNFFFile.CreateFileStreamFunc createFileFunc )
        {
            string FileName;

            for (int i = 0; i < surfaceFiles.Count; i++)
            {
                // Example: indices 3 and 5 with surface 0 give grid_3_5_0.ttm under Location. Each
                // stream is disposed before the next file is created.
                FileName = System.IO.Path.Combine(Location, string.Format("grid_{0}_{1}_{2}.ttm", GridIndexX, GridIndexY, surfaceFiles[ i ].SurfaceIndex));
                using (var fileStream = createFileFunc.Invoke(FileName))
                {
                    surfaceFiles[ i ].TTM.SaveToFile(fileStream);
                }
            }
        }

        /// <summary>
        /// A surface file that exists but holds no triangles does not count, such as one created
        /// only by a GetSurfaceFile lookup.
        /// </summary>
        public bool HasData
        {
            get
            {
                if (LineWorkGridFile.Entities.Any())
                {
                    return true;
                }

                foreach (TNFFGridSurfaceFile gridSurfaceFile in surfaceFiles)
                {
                    if (gridSurfaceFile.TTM.Triangles.Any())
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public void DumpToText( TTextDumpStream stream )
        {
            stream.WriteLine("TNFFGrid", GetType().Name);
            stream.Indent();

            // Recomputed here so the dump matches the owner and indices even if they were changed
            // through the plain setters. The same MinX and MinY are then passed to the surface
            // list and the linework file.
            UpdateExtents();

            stream.WriteMinMax(MinX, MinY, MaxX, MaxY, MinX, MinY);

            surfaceFiles.DumpToText(stream, MinX, MinY);

            LineWorkGridFile.DumpToTextImplementation(stream, MinX, MinY);

            stream.Unindent();
        }

        /// <summary>
        /// Returns true when anything from the entity was stored. Points and text are stored as the
        /// original object. Lines, arcs, circles and polylines are stored as new entities built
        /// from their clipped pieces. Element types not listed here store nothing and return false.
        /// </summary>
        public bool AddLineworkEntity( TNFFLineWorkEntity entity )
        {
            bool result = false;
            double delta = 0.000001;
            switch (entity.ElementType)
            {
                case TNFFLineWorkElementType.kNFFLineWorkPointElement:
                    // Cell edges are inclusive, so a point on a shared edge is added to both
                    // neighbouring cells.
                    TNFFLineworkPointEntity pointEntity = (TNFFLineworkPointEntity)entity;

                    result = IncludesPoint(pointEntity.X.Value, pointEntity.Y.Value);
                    if (result)
                    {
                        AddEntity(entity);
                    }
                    break;
                case TNFFLineWorkElementType.kNFFLineWorkLineElement:
                    TNFFLineworkLineEntity lineEntity = (TNFFLineworkLineEntity)entity;

                    // The line's Z values are nullable. When either is missing, the clipped line
                    // gets Z 0 at both ends.
                    if (ClipLineToGridWithZ(lineEntity.X1, lineEntity.Y1, lineEntity.X2, lineEntity.Y2, lineEntity.Z1, lineEntity.Z2, out double c1, out double c2, out double c3, out double c4, out double? cZ1, out double? cZ2, out bool lineIsZeroLength))
                    {
                        // A line that only touches the cell is clipped to a point there: its piece has no length.
                        if (PointsDiffer(c1, c2, null, c3, c4, null))
                        {
                            result = true;
                            AddEntity(TNFFLineworkLineEntity.Create(lineEntity.Colour, c1, c2, cZ1, c3, c4, cZ2));
                            // Last() is the line just added, so it inherits the source entity's
                            // Is3D.
                            LineWorkGridFile.Entities.Last().Is3D = entity.Is3D;
                        }
                    }
                    break;

                case TNFFLineWorkElementType.kNFFLineWorkArcElement:
                    TNFFLineworkArcEntity arcEntity = (TNFFLineworkArcEntity)entity;

                    result = AddClippedArc(arcEntity);
                    break;

                case TNFFLineWorkElementType.kNFFLineWorkCircleElement:
                    TNFFLineworkCircleEntity circleEntity = (TNFFLineworkCircleEntity)entity;

                    result = AddClippedArc(circleEntity);
                    break;

                case TNFFLineWorkElementType.kNFFLineWorkTextElement:
                    TNFFLineworkTextEntity textEntity = (TNFFLineworkTextEntity)entity;

                    result = IncludesPoint(textEntity.X, textEntity.Y);
                    if (result)
                    {
                        AddEntity(entity);
                    }
                    break;

                case TNFFLineWorkElementType.kNFFLineWorkPolyLineElement:
                case TNFFLineWorkElementType.kNFFLineWorkPolygonElement:
                    TNFFLineworkPolyLineEntity mPolyLine = (TNFFLineworkPolyLineEntity)entity;
                    TNFFLineworkPolyLineEntity mNewPolyLine = null;
                    TNFFLineworkPolyLineVertexEntity p2 = null;
                    TNFFLineworkPolyLineVertexEntity p3;
                    // Walks each consecutive vertex pair and builds one new polyline per run of
                    // segments that stay in the cell. Example: cell 0..100 and vertices
                    // (50,50),(150,50),(150,80),(50,80). Segment 0 yields (50,50)-(100,50) and
                    // closes because it left the cell. Segment 1 misses the cell. Segment 2 yields
                    // a second polyline (100,80)-(50,80).
                    int mVC = mPolyLine.VertexCount() - 1;

                    for (int i = 0; i < mVC; i++)
                    {
                        p2 = mPolyLine.Vertices[ i ];
                        p3 = mPolyLine.Vertices[ (i + 1) % mPolyLine.VertexCount() ];

                        // A piece already under way accepts even a zero-length clipped segment. A
                        // new piece starts only on a segment with length, so a boundary touch
                        // alone creates nothing.
                        if (ClipLineToGridWithZ(p2.X, p2.Y,
                                                      p3.X, p3.Y,
                                                      p2.Z, p3.Z,
                                                      out double X1,
                                                      out double Y1,
                                                      out double X2,
                                                      out double Y2,
                                                      out double? Z1,
                                                      out double? Z2,
                                                      out bool ZeroLengthLine)
                            && (mNewPolyLine != null || PointsDiffer(X1, Y1, Z1, X2, Y2, Z2)))
                        {
                            // Both branches create the same entity type, so polygons are also
                            // stored as plain polylines. The entity is added before its vertices,
                            // and vertices appended later still reach the stored object.
                            if (mNewPolyLine == null)
                            {
                                if (entity.ElementType == TNFFLineWorkElementType.kNFFLineWorkPolygonElement)
                                {
                                    mNewPolyLine = TNFFLineworkPolyLineEntity.Create();
                                }
                                else
                                {
                                    mNewPolyLine = TNFFLineworkPolyLineEntity.Create();
                                }
                                mNewPolyLine.Colour = entity.Colour;
                                mNewPolyLine.Is3D = entity.Is3D;
                                AddEntity(mNewPolyLine);
                            }

                            // The start point is skipped when it repeats the piece's last vertex
                            // within PointsDiffer's tolerance, so shared vertices are not doubled.
                            if (mNewPolyLine.VertexCount() == 0 || PointsDiffer(mNewPolyLine.Vertices.Last().X, mNewPolyLine.Vertices.Last().Y, mNewPolyLine.Vertices.Last().Z, X1, Y1, Z1))
                            {
                                mNewPolyLine.Vertices.Add(TNFFLineworkPolyLineVertexEntity.Create(mNewPolyLine, X1, Y1, Z1));
                            }

                            // The end point is written only when the piece must close: on the
                            // final segment, or when the clipped end moved more than delta in X or
                            // Y from the original vertex because the segment left the cell.
                            // Otherwise the next segment adds that vertex as its own start.
                            if ((i == mVC - 1)
                                || (Math.Abs(X2 - p3.X) > delta)
                                || (Math.Abs(Y2 - p3.Y) > delta))
                            {
                                if (mNewPolyLine.VertexCount() > 0)
                                {
                                    if (PointsDiffer(mNewPolyLine.Vertices.Last().X, mNewPolyLine.Vertices.Last().Y, mNewPolyLine.Vertices.Last().Z, X2, Y2, Z2))
                                    {
                                        mNewPolyLine.Vertices.Add(TNFFLineworkPolyLineVertexEntity.Create(mNewPolyLine, X2, Y2, Z2));
                                    }
                                }
                                // Clearing the piece means the next segment that enters the cell
                                // starts a separate polyline instead of joining across the gap.
                                mNewPolyLine = null;
                            }
                            result = true;
                        }
                        else
                        {
                            // A segment that misses the cell ends the current piece without adding
                            // any vertex.
                            if (mNewPolyLine != null)
                            {
                                mNewPolyLine = null;
                            }
                        }
                    }
                    break;

                case TNFFLineWorkElementType.kNFFLineWorkSmoothedPolyLineElement:
                    TNFFLineworkSmoothedPolyLineEntity mSmoothedPolyLine = (TNFFLineworkSmoothedPolyLineEntity)entity;
                    TNFFLineworkSmoothedPolyLineEntity mNewSmoothedPolyLine = null;
                    TNFFLineworkSmoothedPolyLineVertexEntity p2s = null;
                    TNFFLineworkSmoothedPolyLineVertexEntity p3s;
                    int mVCs = mSmoothedPolyLine.VertexCount() - 1;

                    for (int i = 0; i < mVCs; i++)
                    {
                        p2s = mSmoothedPolyLine.Vertices[ i ];
                        p3s = mSmoothedPolyLine.Vertices[ (i + 1) % mSmoothedPolyLine.VertexCount() ];

                        if (ClipLineToGridWithZ(p2s.X, p2s.Y,
                                                      p3s.X, p3s.Y,
                                                      p2s.Z, p3s.Z,
                                                      out double X1,
                                                      out double Y1,
                                                      out double X2,
                                                      out double Y2,
                                                      out double? Z1,
                                                      out double? Z2,
                                                      out bool ZeroLengthLine)
                            && (mNewSmoothedPolyLine != null || PointsDiffer(X1, Y1, Z1, X2, Y2, Z2)))
                        {
                            if (mNewSmoothedPolyLine == null)
                            {
                                mNewSmoothedPolyLine = TNFFLineworkSmoothedPolyLineEntity.Create();
                                mNewSmoothedPolyLine.Colour = entity.Colour;
                                mNewSmoothedPolyLine.Is3D = entity.Is3D;
                                AddEntity(mNewSmoothedPolyLine);
                            }

                            if (mNewSmoothedPolyLine.VertexCount() == 0 || PointsDiffer(mNewSmoothedPolyLine.Vertices.Last().X, mNewSmoothedPolyLine.Vertices.Last().Y, mNewSmoothedPolyLine.Vertices.Last().Z, X1, Y1, Z1))
                            {
                                // The segment handed to AddSmoothedVertex is the previous original
                                // one, ending at this vertex. Its Alpha and Beta carry over only
                                // if the piece already holds that whole segment unclipped.
                                AddSmoothedVertex(mNewSmoothedPolyLine, i > 0 ? mSmoothedPolyLine.Vertices[ i - 1 ] : null, p2s, X1, Y1, Z1);
                            }

                            if ((i == mVCs - 1)
                                || (Math.Abs(X2 - p3s.X) > delta)
                                || (Math.Abs(Y2 - p3s.Y) > delta))
                            {
                                if (mNewSmoothedPolyLine.VertexCount() > 0)
                                {
                                    if (PointsDiffer(mNewSmoothedPolyLine.Vertices.Last().X, mNewSmoothedPolyLine.Vertices.Last().Y, mNewSmoothedPolyLine.Vertices.Last().Z, X2, Y2, Z2))
                                    {
                                        // Here the segment is the current one. Its shape values
                                        // carry over only when neither end of the segment was cut.
                                        AddSmoothedVertex(mNewSmoothedPolyLine, p2s, p3s, X2, Y2, Z2);
                                    }
                                }
                                mNewSmoothedPolyLine = null;
                            }
                            result = true;
                        }
                        else
                        {
                            if (mNewSmoothedPolyLine != null)
                            {
                                mNewSmoothedPolyLine = null;
                            }
                        }
                    }

                    break;
            }

            return result;
        }

        /// <summary>
        /// Clips an arc or circle to the cell as angular sections and stores each section as a
        /// circle, an arc, or a chain of lines for very large radii. Z is interpolated by distance
        /// along the original arc. Returns true if any section was stored.
        /// </summary>
        private bool AddClippedArc( TNFFLineWorkEntity arcEntity )
        {
            bool result = false;
            bool lArcFullCircle = true;
            double lArcCenterX = 0;
            double lArcCenterY = 0;
            double lArcRadius = 0;
            double lArcCenterZ = 0;
            bool lClockWise = false;
            double lArcStartAngle = 0;
            double lArcEndAngle = 0;
            double lArcLength = 0;
            double? lStartZ = null;
            double? lEndZ = null;

            double lNewArcStartZ = 0;
            double lNewArcEndZ = 0;

            TNFFLineworkArcEntity mArc = null;

            List<TSection> lSections;

            if (arcEntity is TNFFLineworkArcEntity)
            {
                mArc = (TNFFLineworkArcEntity)arcEntity;
                lArcCenterX = mArc.CX;
                lArcCenterY = mArc.CY;
                lArcCenterZ = mArc.CZ;
                // SingleArcEdgePoint is read as the full-circle flag. Full circles use the
                // circumference as the length for Z interpolation.
                lArcFullCircle = mArc.SingleArcEdgePoint;

                mArc.GetStartEndAnglesRadius(out lArcStartAngle, out lArcEndAngle, out lArcRadius);

                if (!lArcFullCircle)
                {
                    // Arc length is the included angle times the radius. Example: π/2 with radius
                    // 20 gives about 31.4.
                    lArcLength = mArc.IncludedAngle() * lArcRadius;
                }
                else
                {
                    lArcLength = 2 * Math.PI * lArcRadius;
                }

                lClockWise = mArc.WasClockWise;
                lStartZ = mArc.Z1;
                lEndZ = mArc.Z2;
            }
            else
            {
                TNFFLineworkCircleEntity mCircle = (TNFFLineworkCircleEntity)arcEntity;
                // A circle has zero start and end angles, is treated as clockwise, and has a
                // constant Z: its centre Z, or 0 when that is null.
                lArcStartAngle = lArcEndAngle = 0.0;
                lArcCenterX = mCircle.X;
                lArcCenterY = mCircle.Y;
                lArcRadius = mCircle.Radius;
                lArcCenterZ = mCircle.Z.HasValue ? mCircle.Z.Value : 0;
                lArcLength = 2 * Math.PI * lArcRadius;
                lStartZ = lEndZ = lArcCenterZ;
                lClockWise = true;
            }

            // If no sections come back, the loop never runs and false is returned with nothing
            // added.
            lSections = NFFUtils.ClipArcToRect(lArcCenterX, lArcCenterY, lArcRadius, lArcRadius, lArcStartAngle, lArcEndAngle, MinX, MinY, MaxX, MaxY, true);

            for (int i = 0; i < lSections.Count; i++)
            {
                // Angles become points by passing π/2 minus the angle, with the Y and X arguments
                // in swapped order. The decomposition below uses the same form, so its vertices
                // fall on the same arc.
                NFFUtils.ComputePolarPoint(lArcCenterY, lArcCenterX, out double Y2, out double X2, Math.PI / 2 - lSections[ i ].EndAngle, lArcRadius);
                NFFUtils.ComputePolarPoint(lArcCenterY, lArcCenterX, out double Y1, out double X1, Math.PI / 2 - lSections[ i ].StartAngle, lArcRadius);
                if (lStartZ != null && lEndZ != null)
                {
                    // Distance along the arc from the original start to each section end: included
                    // angle times radius.
                    double lAngle1 = NFFUtils.CalcIncludedAngle(lArcStartAngle, lSections[ i ].StartAngle) * lArcRadius;
                    double lAngle2 = NFFUtils.CalcIncludedAngle(lArcStartAngle, lSections[ i ].EndAngle) * lArcRadius;

                    // A zero arc length would divide by zero, so the distance is used unscaled.
                    // With radius 0 it is 0, and Z stays at the start value.
                    if (lArcLength == 0)
                    {
                        lNewArcStartZ = lStartZ.Value + (lAngle1 * (lEndZ.Value - lStartZ.Value));
                        lNewArcEndZ = lStartZ.Value + (lAngle2 * (lEndZ.Value - lStartZ.Value));
                    }
                    else
                    {
                        // Example: length 100, section from 25 to 75 along the arc, Z from 10 to
                        // 30. The section gets Z 15 at its start and 25 at its end.
                        lNewArcStartZ = lStartZ.Value + ((lAngle1 / lArcLength) * (lEndZ.Value - lStartZ.Value));
                        lNewArcEndZ = lStartZ.Value + ((lAngle2 / lArcLength) * (lEndZ.Value - lStartZ.Value));
                    }
                }
                else
                {
                    lNewArcStartZ = 0;
                    lNewArcEndZ = 0;
                }

                // A zero radius fails this test and reaches the arc branch instead.
                if (lArcFullCircle && lSections[ i ].StartAngle == lSections[ i ].EndAngle && lArcRadius > 0)
                {
                    // The arc spans this whole grid cell, so pass out a full circle instead of an arc.
                    AddEntity(TNFFLineworkCircleEntity.Create(arcEntity.Colour, lArcCenterX, lArcCenterY, lArcCenterZ, lArcRadius));
                }
                else if (lArcRadius > NFFConstants.kNFFMaxSVLLineworkArcRadius)
                {
                    // decompose huge radius arcs to linestrings
                    double z = lArcRadius - NFFConstants.kNFFSVLArcDecompositionTolerance;
                    // This is the step angle whose chord strays from the arc by exactly the
                    // tolerance, since sagitta = r(1 − cos(θ/2)). Each line segment therefore
                    // stays within the tolerance of the true arc.
                    double lAngularResolution = 2 * Math.Acos(z / lArcRadius);
                    double lIncAngle = NFFUtils.CalcIncludedAngle(lSections[ i ].StartAngle, lSections[ i ].EndAngle);
                    double lI;

                    int lNumSegs;
                    try
                    {
                        // Example: an included angle of 0.01 with a resolution of 0.003 gives 3 +
                        // 1 = 4 segments of 0.0025 each. If the calculation throws, 100 segments
                        // are used.
                        lNumSegs = (int)(Math.Abs(lIncAngle) / lAngularResolution) + 1;
                    }
                    catch
                    {
                        lNumSegs = 100;
                    }

                    // This also covers a zero included angle, which always gives one segment. The
                    // per-segment Z formula below therefore never divides by a zero angle.
                    if (lNumSegs == 1)
                    {
                        //Special handling. Surprisingly, the arc was not 'huge' after all because the angles was very small.
                        // So just add a straight line segment instead.
                        AddEntity(TNFFLineworkLineEntity.Create(arcEntity.Colour, X1, Y1, lNewArcStartZ, X2, Y2, lNewArcEndZ));
                    }
                    else
                    {
                        lI = lIncAngle / lNumSegs;

                        for (int lSegment = 0; lSegment < lNumSegs; lSegment++)
                        {
                            double lX1, lY1, lX2, lY2;
                            double lZ, lZ2;

                            NFFUtils.ComputePolarPoint(lArcCenterY, lArcCenterX, out lY1, out lX1, Math.PI / 2 - (lSections[ i ].StartAngle + (lSegment * lI)), lArcRadius);
                            NFFUtils.ComputePolarPoint(lArcCenterY, lArcCenterX, out lY2, out lX2, Math.PI / 2 - (lSections[ i ].StartAngle + ((lSegment + 1) * lI)), lArcRadius);
                            // Z moves linearly with the angle between the section's start and end
                            // Z values.
                            lZ = lNewArcStartZ + (((lSegment * lI) / lIncAngle) * (lNewArcEndZ - lNewArcStartZ));
                            lZ2 = lNewArcStartZ + ((((lSegment + 1) * lI) / lIncAngle) * (lNewArcEndZ - lNewArcStartZ));

                            // The first and last segments use the exact section endpoints and Z
                            // values computed above. The chain then meets neighbouring pieces at
                            // the same points rather than at recomputed ones.
                            if (lSegment == 0)
                            {
                                AddEntity(TNFFLineworkLineEntity.Create(arcEntity.Colour, X1, Y1, lNewArcStartZ, lX2, lY2, lZ2));
                            }
                            else if (lSegment == (lNumSegs - 1))
                            {
                                AddEntity(TNFFLineworkLineEntity.Create(arcEntity.Colour, lX1, lY1, lZ, X2, Y2, lNewArcEndZ));
                            }
                            else
                            {
                                AddEntity(TNFFLineworkLineEntity.Create(arcEntity.Colour, lX1, lY1, lZ, lX2, lY2, lZ2));
                            }
                        }
                    }
                }
                else
                {
                    // A counter-clockwise section is stored from its end point to its start point,
                    // with the Z values swapped to match.
                    AddEntity(lClockWise
                        ? TNFFLineworkArcEntity.Create(arcEntity.Colour, X1, Y1, lNewArcStartZ, X2, Y2, lNewArcEndZ,
                            lArcCenterX, lArcCenterY, lArcCenterZ, lClockWise,
                            false)
                        : TNFFLineworkArcEntity.Create(arcEntity.Colour, X2, Y2, lNewArcEndZ, X1, Y1, lNewArcStartZ,
                            lArcCenterX, lArcCenterY, lArcCenterZ, lClockWise,
                            false));
                }

                // Last() is the most recently added entity, which for a decomposed arc is its
                // final line segment.
                LineWorkGridFile.Entities.Last().Is3D = arcEntity.Is3D;
                result = true;
            }

            return result;
        }

        private bool PointsDiffer( double x1, double y1, double? z1, double x2, double y2, double? z2 )
        {
            // Points differ when they are at least 0.001 apart in XY, or else when both Z values
            // are present and differ by more than 0.001. Example: (0,0,5) and (0.0005,0,5.002)
            // differ only through Z.
            bool result = NFFUtils.HyPot(x1 - x2, y1 - y2) >= 0.001;
            if (result)
            {
                return true;
            }
            if (z2 != null && z1 != null)
            {
                return Math.Abs(z2.Value - z1.Value) > 0.001;
            }
            return false;
        }

        // A vertex's Alpha and Beta shape the segment that ends at it: a clipped piece keeps them where
        // that whole segment, from SegmentStart to SegmentEnd, runs from the piece's last vertex to this one.
        private void AddSmoothedVertex( TNFFLineworkSmoothedPolyLineEntity polyLine, TNFFLineworkSmoothedPolyLineVertexEntity SegmentStart, TNFFLineworkSmoothedPolyLineVertexEntity SegmentEnd, double X, double Y, double? Z )
        {
            TNFFLineworkSmoothedPolyLineVertexEntity vertex = TNFFLineworkSmoothedPolyLineVertexEntity.Create(polyLine, X, Y, Z);
            // Because of the VertexCount check, the first vertex of a piece never takes Alpha and
            // Beta and keeps the values it was created with.
            if (SegmentStart != null && polyLine.VertexCount() > 0
                && !PointsDiffer(polyLine.Vertices.Last().X, polyLine.Vertices.Last().Y, polyLine.Vertices.Last().Z, SegmentStart.X, SegmentStart.Y, SegmentStart.Z)
                && !PointsDiffer(X, Y, Z, SegmentEnd.X, SegmentEnd.Y, SegmentEnd.Z))
            {
                vertex.Alpha = SegmentEnd.Alpha;
                vertex.Beta = SegmentEnd.Beta;
            }
            polyLine.Vertices.Add(vertex);
        }

        private void AddEntity( TNFFLineWorkEntity entity )
        {
            LineWorkGridFile.Entities.Add(entity);
        }

        /// <summary>
        /// Clips like ClipLineToGrid, then gives each clipped end a Z in proportion to its XY
        /// distance from the original start. Example: (0,0,10)-(200,0,30) clipped at X 100 gives d3
        /// = 100 and d1 = 200, so cZ2 = 10 + 0.5 × 20 = 20. When clipping fails, both Z outputs are
        /// null.
        /// </summary>
        private bool ClipLineToGridWithZ( double x1, double y1, double x2, double y2, double? z1, double? z2, out double cX1, out double cY1, out double cX2, out double cY2, out double? cZ1, out double? cZ2, out bool zeroLengthLine )
        {
            bool result = false;
            double d1, d2, d3;
            double? d4;

            cZ1 = null;
            cZ2 = null;
            result = ClipLineToGrid(x1, y1, x2, y2, out cX1, out cY1, out cX2, out cY2, out zeroLengthLine);
            if (!result)
            {
                return result;
            }

            // A missing Z at either end yields 0 at both clipped ends rather than null.
            if (z1 == null || z2 == null)
            {
                cZ1 = 0;
                cZ2 = 0;
                return result;
            }

            // Original endpoints closer than 0.001 would make d1 nearly zero, so the Z values pass
            // through unchanged.
            if (zeroLengthLine)
            {
                cZ1 = z1;
                cZ2 = z2;
                return result;
            }

            d1 = Math.Sqrt(NFFUtils.Sqr(x2 - x1) + NFFUtils.Sqr(y2 - y1));
            d2 = Math.Sqrt(NFFUtils.Sqr(x1 - cX1) + NFFUtils.Sqr(y1 - cY1));
            d3 = Math.Sqrt(NFFUtils.Sqr(x1 - cX2) + NFFUtils.Sqr(y1 - cY2));
            d4 = (d2 / d1) * (z2 - z1);
            cZ1 = z1 + d4;

            d4 = (d3 / d1) * (z2 - z1);
            cZ2 = z1 + d4;

            return result;
        }
    }
}
