using System;
using System.IO;
using System.Linq;
using SVxConverter.NFF.Types;
using SVxConverter.NFF.Utils;
using TTMLib;

namespace SVxConverter.NFF.Linework
{
    public class TNFFLineworkPolygonEntity : TNFFLineworkPolyLineEntity
    {
        private int FFillColour;
        private const int kPolygonConcave = 1;
        private const int kPolygonConvex = 2;
        private const int kPolygonDegenerate = 3;
        
        /// <summary>
        /// Copies the base polyline state and then the fill colour. The argument must be a
        /// TNFFLineworkPolygonEntity, because the cast result is dereferenced directly.
        /// </summary>
        public override void Assign(TNFFLineWorkEntity Entity)
        {
            base.Assign(Entity);
            FillColour = (Entity as TNFFLineworkPolygonEntity).FillColour;
        }

        public int FillColour
        {
            get { return FFillColour; }
            set { FFillColour = value; }
        }

        /// <summary>
        /// A new polygon starts with fill colour 1 and tags itself with the polygon element type,
        /// so it is identified as a polygon rather than a polyline.
        /// </summary>
        protected TNFFLineworkPolygonEntity()
            : base()
        {
            FFillColour = 1;
            FElementType = TNFFLineWorkElementType.kNFFLineWorkPolygonElement;
        }

        /// <summary>
        /// Writes a readable dump in this order: colours, bounding rectangle, vertex count, then
        /// each vertex. The finally block restores the indent even if a write throws, so later
        /// entries in the dump stay aligned.
        /// </summary>
        public override void DumpToText(TTextDumpStream stream, double OriginX, double OriginY)
        {
            TNFFBoundingBox BoundingBox = new TNFFBoundingBox();
            int Index = 0;
            TNFFLineworkPolyLineVertexEntity Vertex = null;
            stream.WriteLine(this.GetType().Name);
            stream.Indent();
            try
            {
                stream.WriteColour(Colour);
                stream.WriteColour(FillColour);
                BoundingBox = this.BoundingBox();
                stream.WriteRect(BoundingBox.MinX, BoundingBox.MinY, BoundingBox.MaxX, BoundingBox.MaxY, OriginX, OriginY);
                stream.WriteLine(string.Format(NFFStrConsts.SCountSFmt, Vertices.Count));
                Index = 0;
                if (Index < Vertices.Count)
                {
                    do
                    {
                        Vertex = Vertices[Index];
                        stream.WriteCoord(Vertex.X, Vertex.Y, OriginX, OriginY);
                        if (Is3D)
                            stream.WriteElevation(Vertex.Z);
                        if (IsCrossSloped)
                            stream.WriteCrossSlopeInformation(Vertex.LeftCrossSlope, Vertex.RightCrossSlope);
                        Index++;
                    } while (Index < Vertices.Count);
                }
            }
            finally
            {
                stream.Unindent();
            }
        }

        /// <summary>
        /// Field order must match LoadFromNFFStream. The guidance ID is written only when it is not
        /// -1, while the reader relies on its HasGuidanceID argument to know whether to expect it.
        /// </summary>
        public override void SaveToNFFStream(Stream stream, double OriginX, double OriginY, TNFFFileVersions FileVersion)
        {
            TNFFBoundingBox boundingBox = new TNFFBoundingBox();
            int Index = 0;
            TNFFLineworkPolyLineVertexEntity vertex = null;
            SaveHeaderToNFFStream(stream, FileVersion);
            if (GuidanceID != -1)
                StreamHelper.WriteWordToStream(stream, (ushort)GuidanceID);
            // The reader consumes this constant byte without keeping it.
            StreamHelper.WriteByteToStream(stream, (byte)1);
            NFFUtils.WriteColourToStream(stream, (byte)Colour);
            NFFUtils.WriteColourToStream(stream, (byte)FillColour);
            StreamHelper.WriteByteToStream(stream, EntityFlags);
            boundingBox = BoundingBox();
            NFFUtils.WriteRectToStream(stream, boundingBox.MinX, boundingBox.MinY, boundingBox.MaxX, boundingBox.MaxY, OriginX, OriginY);
            // The vertex count is cast to a 16-bit word, so counts above 65535 wrap.
            StreamHelper.WriteWordToStream(stream, (ushort)Vertices.Count);
            Index = 0;
            if (Index < Vertices.Count)
            {
                do
                {
                    vertex = Vertices[Index];
                    NFFUtils.WriteCoordToStream(stream, vertex.X, vertex.Y, OriginX, OriginY);
                    if (Is3D)
                        NFFUtils.WriteElevationToStream(stream, vertex.Z);
                    // Cross slopes depend on the target file version, not only on IsCrossSloped as
                    // in the text dump.
                    if (WritesCrossSlopesToNFFStream(FileVersion))
                        NFFUtils.WriteCrossSlopeInformationToStream(stream, vertex.LeftCrossSlope, vertex.RightCrossSlope);
                    Index++;
                } while (Index < Vertices.Count);
            }
        }

        /// <summary>
        /// Vertices are appended to the existing list, not replacing it. Whether each vertex has an
        /// elevation or cross slopes comes from HeaderFlags, which must already be set before this
        /// call.
        /// </summary>
        public override void LoadFromNFFStream(Stream stream, double? OriginX, double? OriginY, bool HasGuidanceID, TNFFFileVersions FileVersion)
        {
            int VertexCount = 0;
            double AX, AY;
            double MinX, MinY, MaxX, MaxY;
            double? AZ, LeftCrossSlope, RightCrossSlope;
            int Index;
            if (HasGuidanceID)
            {
                GuidanceID = StreamHelper.ReadWordFromStream(stream);
            }
            StreamHelper.ReadByteFromStream(stream);
            Colour = NFFUtils.ReadColourFromStream(stream);
            FFillColour = NFFUtils.ReadColourFromStream(stream);
            EntityFlags = StreamHelper.ReadByteFromStream(stream);
            // Reads the stored bounding rectangle so the stream position lines up with the vertex
            // data that follows.
            NFFUtils.ReadRectFromStream(stream, out MinX, out MinY, out MaxX, out MaxY, OriginX, OriginY);
            VertexCount = StreamHelper.ReadWordFromStream(stream);
            Index = 0;
            if (Index < VertexCount)
            {
                do
                {
                    NFFUtils.ReadCoordFromStream(stream, out AX, out AY, OriginX, OriginY);
                    if ((HeaderFlags & NFFConstants.kNFFElementHeaderHasElevation) != 0)
                        AZ = NFFUtils.ReadFixedPoint32FromStream(stream);
                    else
                        AZ = null;
                    if ((HeaderFlags & NFFConstants.kNFFElementHeaderHasCrossSlope) != 0)
                        NFFUtils.ReadCrossSlopeInformationFromStream(stream, out LeftCrossSlope, out RightCrossSlope);
                    else
                    {
                        LeftCrossSlope = null;
                        RightCrossSlope = null;
                    }
                    // Each vertex gets its cross slopes and parent set after creation. Absent
                    // values stay null.
                    Vertices.Add(TNFFLineworkPolyLineVertexEntity.Create(this, AX, AY, AZ, null));
                    Vertices.Last().LeftCrossSlope = LeftCrossSlope;
                    Vertices.Last().RightCrossSlope = RightCrossSlope;
                    Vertices.Last().Parent = this;
                    Index++;
                } while (Index < VertexCount);
            }
        }

        /// <summary>
        /// The fill colour follows the base fields, so LoadFromStream must read it in the same
        /// position.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            StreamHelper.WriteIntegerToStream(stream, FFillColour);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            FFillColour = StreamHelper.ReadIntegerFromStream(stream);
        }

        /// <summary>
        /// Classifies the polygon by the signs of the cross products of successive edge pairs.
        /// Negative cross products set bit 1 and positive ones set bit 2. Once both bits are set
        /// the polygon is concave. If only one bit is ever set it is convex, and if all products
        /// are zero it is degenerate.
        /// </summary>
        private int PolygonOrientation(TNFFLineworkPolygonEntity Polygon)
        {
            int a = 0, b = 0, i = 0;
            double d = 0.0;
            byte flag = 0;
            int count = Polygon.Vertices.Count - 1;
            i = 0;
            if (i < Polygon.Vertices.Count)
            {
                do
                {
                    // Indices wrap modulo one less than the vertex count. With 5 vertices, i=3
                    // gives a=0, b=1 and i=4 gives a=1, b=2.
                    a = (i + 1) % count;
                    b = (i + 2) % count;
                    d = (Polygon.Vertices[a].X - Polygon.Vertices[i].X) * (Polygon.Vertices[b].Y - Polygon.Vertices[a].Y);
                    d -= (Polygon.Vertices[a].Y - Polygon.Vertices[i].Y) * (Polygon.Vertices[b].X - Polygon.Vertices[a].X);
                    if (d < 0.0)
                        flag |= 1;
                    else if (d > 0.0)
                        flag |= 2;
                    if (flag == 3)
                        return kPolygonConcave;
                    i++;
                } while (i < Polygon.Vertices.Count);
            }
            if (flag != 0)
                return kPolygonConvex;
            else
                return kPolygonDegenerate;
        }

        /// <summary>
        /// Decides reversal only for three or more vertices. A degenerate polygon is never
        /// reversed.
        /// </summary>
        private bool PolygonNeedsReversal(TNFFLineworkPolygonEntity Polygon)
        {
            int pol;
            double Area = 0;
            double X0 = 0, X1 = 0, X2 = 0;
            double Y0 = 0, Y1 = 0, Y2 = 0;
            int count;
            bool IsConvex = false;
            bool IsConcave = false;
            if (Polygon.Vertices.Count >= 3)
            {
                pol = PolygonOrientation(Polygon);
                switch (pol)
                {
                    case kPolygonConcave:
                        IsConcave = true;
                        break;
                    case kPolygonConvex:
                        IsConvex = true;
                        break;
                }
                if (IsConvex)
                {
                    X0 = Polygon.Vertices[0].X;
                    X1 = Polygon.Vertices[1].X;
                    X2 = Polygon.Vertices[2].X;
                    Y0 = Polygon.Vertices[0].Y;
                    Y1 = Polygon.Vertices[1].Y;
                    Y2 = Polygon.Vertices[2].Y;
                    // For a convex polygon the turn at the first three vertices fixes the winding.
                    // With (0,0),(1,1),(1,0) the value is (-1)(-1)-(-1)(0)=1, so the polygon is
                    // reversed. With (0,0),(1,0),(1,1) it is -1, so the polygon is kept. A zero
                    // value also triggers reversal.
                    if ((X0 - X1) * (Y2 - Y1) - (Y0 - Y1) * (X2 - X1) >= 0.0)
                        return true;
                }
                else if (IsConcave)
                {
                    // A concave polygon uses the shoelace signed area, wrapping from the last
                    // vertex back to the first. A negative area means reversal.
                    count = Polygon.Vertices.Count;
                    for (int i = 0; i < count; i++)
                    {
                        int j = (i + 1) % count;
                        Area += Polygon.Vertices[i].X * Polygon.Vertices[j].Y;
                        Area -= Polygon.Vertices[i].Y * Polygon.Vertices[j].X;
                    }
                    Area /= 2.0;
                    if (Area < 0.0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// After this call the vertex order gives a non-negative convex turn or a non-negative
        /// shoelace area, in the same sense as PolygonNeedsReversal.
        /// </summary>
        public void EnsurePolygonClockwise()
        {
            bool Reverse = PolygonNeedsReversal(this);
            if (Reverse)
            {
                int i = 0;
                int j = Vertices.Count - 1;
                // Swaps pairs from both ends toward the middle to reverse the list in place. With
                // an odd count, the middle vertex stays put.
                while (i < j)
                {
                    NFFUtils.Exchange(Vertices, i, j);
                    i++;
                    j--;
                }
            }
        }
    }
}
