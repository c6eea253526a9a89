/*
 * A polyline linework entity and the vertex type it holds. Each vertex has a coordinate, an
 * optional elevation, a chainage, left and right cross slopes, and a parent entity. The NFF form
 * writes the guidable header, a bounding box recomputed from the vertices, a 16-bit vertex count,
 * and then each coordinate, adding elevations and cross slopes as the header flags and file
 * version allow. The plain form writes the base fields and leaves the vertices to the list's own
 * SaveToStream. VertexBoundingBox is shared with the smoothed polyline, so both compute their box
 * the same way.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SVxConverter.NFF.Types;
using SVxConverter.NFF.Utils;
using TTMLib;

namespace SVxConverter.NFF.Linework
{
    public class TNFFLineworkPolyLineVertexEntity
    {
        public double X;
        public double Y;
        public double? Z;
        /// <summary>
        /// The chainage is carried only by the plain stream form and Assign; the NFF form does not
        /// write it.
        /// </summary>
        public double? Chainage;
        public double? LeftCrossSlope;
        public double? RightCrossSlope;
        public TNFFLineWorkEntity Parent;

        public static TNFFLineworkPolyLineVertexEntity Create(TNFFLineWorkEntity AParent)
        {
            return new TNFFLineworkPolyLineVertexEntity { Parent = AParent };
        }

        public static TNFFLineworkPolyLineVertexEntity Create(TNFFLineWorkEntity AParent, double AX, double AY, double? AZ)
        {
            return new TNFFLineworkPolyLineVertexEntity { Parent = AParent, X = AX, Y = AY, Z = AZ };
        }

        public static TNFFLineworkPolyLineVertexEntity Create(TNFFLineWorkEntity AParent, double AX, double AY, double? AZ, double? AChainage)
        {
            return new TNFFLineworkPolyLineVertexEntity { Parent = AParent, X = AX, Y = AY, Z = AZ, Chainage = AChainage };
        }

        /// <summary>
        /// The plain order is XYZ, chainage, left slope and right slope, and LoadFromStream reads
        /// in that same order; the smoothed vertex appends Alpha and Beta after these.
        /// </summary>
        public virtual void SaveToStream(Stream stream)
        {
            NFFUtils.WriteXYZToStream(stream, X, Y, Z);
            StreamHelper.WriteDoubleToStream(stream, Chainage);
            StreamHelper.WriteDoubleToStream(stream, LeftCrossSlope);
            StreamHelper.WriteDoubleToStream(stream, RightCrossSlope);
        }

        public virtual void LoadFromStream(Stream stream)
        {
            NFFUtils.ReadXYZFromStream(stream, out X, out Y, out Z);
            Chainage = StreamHelper.ReadDoubleFromStream(stream);
            LeftCrossSlope = StreamHelper.ReadDoubleFromStream(stream);
            RightCrossSlope = StreamHelper.ReadDoubleFromStream(stream);
        }
    }

    // A polyline; its NFF and plain stream forms are the polygon's without the fill colour.
    public class TNFFLineworkPolyLineEntity : TNFFGuidableLineworkEntity
    {
        public TNFFLineworkPolyLineVertexEntityList Vertices { get; } = TNFFLineworkPolyLineVertexEntityList.Create();

        protected TNFFLineworkPolyLineEntity() : base()
        {
            FElementType = TNFFLineWorkElementType.kNFFLineWorkPolyLineElement;
            // The vertex list is told which polyline owns it.
            Vertices.Parent = this;
        }

        public static TNFFLineworkPolyLineEntity Create()
        {
            return new TNFFLineworkPolyLineEntity();
        }

        public int VertexCount()
        {
            return Vertices.Count;
        }

        public override void Assign(TNFFLineWorkEntity Entity)
        {
            base.Assign(Entity);
            // New vertex objects owned by this polyline are built, so the source's vertex objects
            // are not shared.
            Vertices.Clear();
            foreach (TNFFLineworkPolyLineVertexEntity Source in (Entity as TNFFLineworkPolyLineEntity).Vertices)
            {
                Vertices.Add(TNFFLineworkPolyLineVertexEntity.Create(this, Source.X, Source.Y, Source.Z, Source.Chainage));
                // Create does not take cross slopes, so they are set on the vertex just added.
                Vertices.Last().LeftCrossSlope = Source.LeftCrossSlope;
                Vertices.Last().RightCrossSlope = Source.RightCrossSlope;
            }
        }

        public override void DumpToText(TTextDumpStream stream, double OriginX, double OriginY)
        {
            stream.WriteLine(GetType().Name);
            stream.Indent();
            try
            {
                stream.WriteColour(Colour);
                // The dumped box is recomputed from the vertices, the same way the NFF form
                // computes it.
                TNFFBoundingBox Box = BoundingBox();
                stream.WriteRect(Box.MinX, Box.MinY, Box.MaxX, Box.MaxY, OriginX, OriginY);
                stream.WriteLine(string.Format(NFFStrConsts.SCountSFmt, Vertices.Count));
                foreach (TNFFLineworkPolyLineVertexEntity Vertex in Vertices)
                {
                    stream.WriteCoord(Vertex.X, Vertex.Y, OriginX, OriginY);
                    if (Is3D)
                        stream.WriteElevation(Vertex.Z);
                    // The dump shows cross slopes whenever IsCrossSloped is set, even for data
                    // that an NFF save before version 1.5 would leave out.
                    if (IsCrossSloped)
                        stream.WriteCrossSlopeInformation(Vertex.LeftCrossSlope, Vertex.RightCrossSlope);
                }
            }
            finally
            {
                stream.Unindent();
            }
        }

        public override void SaveToNFFStream(Stream stream, double OriginX, double OriginY, TNFFFileVersions FileVersion)
        {
            SaveGuidableHeaderToNFFStream(stream, FileVersion);
            TNFFBoundingBox Box = BoundingBox();
            NFFUtils.WriteRectToStream(stream, Box.MinX, Box.MinY, Box.MaxX, Box.MaxY, OriginX, OriginY);
            // The count is written as a 16-bit word, so a count above 65535 keeps only its low 16
            // bits; for example, 65536 is written as 0.
            StreamHelper.WriteWordToStream(stream, (ushort)Vertices.Count);
            foreach (TNFFLineworkPolyLineVertexEntity Vertex in Vertices)
            {
                NFFUtils.WriteCoordToStream(stream, Vertex.X, Vertex.Y, OriginX, OriginY);
                if (Is3D)
                    NFFUtils.WriteElevationToStream(stream, Vertex.Z);
                // Cross slopes are written only when the entity is cross sloped and the file
                // version is 1.5 or later.
                if (WritesCrossSlopesToNFFStream(FileVersion))
                    NFFUtils.WriteCrossSlopeInformationToStream(stream, Vertex.LeftCrossSlope, Vertex.RightCrossSlope);
            }
        }

        public override void LoadFromNFFStream(Stream stream, double? OriginX, double? OriginY, bool HasGuidanceID, TNFFFileVersions FileVersion)
        {
            LoadGuidableHeaderFromNFFStream(stream, HasGuidanceID);
            // The stored box is read only to move past it; BoundingBox always recomputes the box
            // from the vertices.
            NFFUtils.ReadRectFromStream(stream, out double MinX, out double MinY, out double MaxX, out double MaxY, OriginX, OriginY);
            int Count = StreamHelper.ReadWordFromStream(stream);
            for (int i = 0; i < Count; i++)
            {
                TNFFLineworkPolyLineVertexEntity Vertex = TNFFLineworkPolyLineVertexEntity.Create(this);
                NFFUtils.ReadCoordFromStream(stream, out Vertex.X, out Vertex.Y, OriginX, OriginY);
                // HeaderFlags, set before this call, decide which optional values each vertex has,
                // and these must match what the writer emitted.
                if ((HeaderFlags & NFFConstants.kNFFElementHeaderHasElevation) != 0)
                    Vertex.Z = NFFUtils.ReadFixedPoint32FromStream(stream);
                if ((HeaderFlags & NFFConstants.kNFFElementHeaderHasCrossSlope) != 0)
                    NFFUtils.ReadCrossSlopeInformationFromStream(stream, out Vertex.LeftCrossSlope, out Vertex.RightCrossSlope);
                Vertices.Add(Vertex);
            }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // After the base fields and the guidance ID, the vertex list writes itself.
            Vertices.SaveToStream(stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            Vertices.LoadFromStream(stream);
        }

        public override TNFFBoundingBox BoundingBox()
        {
            return VertexBoundingBox(Vertices);
        }

        // The bounding box of the vertices; an empty one where there are none.
        internal static TNFFBoundingBox VertexBoundingBox(IEnumerable<TNFFLineworkPolyLineVertexEntity> Vertices)
        {
            // The box starts as null, so the first vertex sets it and each later vertex extends
            // it. For the example's edge vertices, the box runs from (1030, 2120) to (1250, 2170).
            TNFFBoundingBox? Result = null;
            foreach (TNFFLineworkPolyLineVertexEntity Vertex in Vertices)
                Result = Result == null ? NFFLinework.NFFBoundingBox(Vertex.X, Vertex.Y, Vertex.X, Vertex.Y)
                                        : NFFLinework.ExtendBoundingBox(Result.Value, Vertex.X, Vertex.Y);
            // A polyline with no vertices gets a default box.
            return Result ?? new TNFFBoundingBox();
        }

        public override bool HasValidHeight()
        {
            // All returns true for an empty list, so a polyline with no vertices counts as having
            // a valid height.
            return ControlFlag_NullHeightAllowed || Vertices.All(Vertex => Vertex.Z != null);
        }
    }
}
