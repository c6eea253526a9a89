/*
 * A smoothed polyline entity and its vertex type, which adds Alpha and Beta to the polyline
 * vertex. The vertices are kept in a plain list, and each one is given this entity as its parent
 * when created. The NFF form writes the guidable header, a 16-bit count, and then each vertex's
 * coordinate, its elevation when 3D, and Alpha and Beta as doubles. Unlike the polyline's NFF
 * form, it has no bounding box and no cross slopes. The plain form writes a 32-bit count followed
 * by each vertex's own fields. The bounding box and height check reuse the polyline's rules.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SVxConverter.NFF.Types;
using SVxConverter.NFF.Utils;
using TTMLib;

namespace SVxConverter.NFF.Linework
{
    // A vertex of a smoothed polyline; Alpha and Beta shape the segment that ends at it.
    public class TNFFLineworkSmoothedPolyLineVertexEntity : TNFFLineworkPolyLineVertexEntity
    {
        public double? Alpha;
        public double? Beta;

        /// <summary>
        /// The new keyword hides the base Create so that this one returns the smoothed vertex type;
        /// no chainage is set.
        /// </summary>
        public static new TNFFLineworkSmoothedPolyLineVertexEntity Create(TNFFLineWorkEntity AParent, double AX, double AY, double? AZ)
        {
            return new TNFFLineworkSmoothedPolyLineVertexEntity { Parent = AParent, X = AX, Y = AY, Z = AZ };
        }

        public override void SaveToStream(Stream stream)
        {
            // Alpha and Beta follow the base vertex's XYZ, chainage and cross slopes, and
            // LoadFromStream reads them in the same order.
            base.SaveToStream(stream);
            StreamHelper.WriteDoubleToStream(stream, Alpha);
            StreamHelper.WriteDoubleToStream(stream, Beta);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            Alpha = StreamHelper.ReadDoubleFromStream(stream);
            Beta = StreamHelper.ReadDoubleFromStream(stream);
        }
    }

    public class TNFFLineworkSmoothedPolyLineEntity : TNFFGuidableLineworkEntity
    {
        public List<TNFFLineworkSmoothedPolyLineVertexEntity> Vertices { get; } = new List<TNFFLineworkSmoothedPolyLineVertexEntity>();

        protected TNFFLineworkSmoothedPolyLineEntity() : base()
        {
            FElementType = TNFFLineWorkElementType.kNFFLineWorkSmoothedPolyLineElement;
        }

        public static TNFFLineworkSmoothedPolyLineEntity Create()
        {
            return new TNFFLineworkSmoothedPolyLineEntity();
        }

        public int VertexCount()
        {
            return Vertices.Count;
        }

        public override void Assign(TNFFLineWorkEntity Entity)
        {
            base.Assign(Entity);
            Vertices.Clear();
            foreach (TNFFLineworkSmoothedPolyLineVertexEntity Source in (Entity as TNFFLineworkSmoothedPolyLineEntity).Vertices)
            {
                // Only X, Y, Z, Alpha and Beta are carried over into new vertices owned by this
                // entity.
                TNFFLineworkSmoothedPolyLineVertexEntity Vertex = TNFFLineworkSmoothedPolyLineVertexEntity.Create(this, Source.X, Source.Y, Source.Z);
                Vertex.Alpha = Source.Alpha;
                Vertex.Beta = Source.Beta;
                Vertices.Add(Vertex);
            }
        }

        public override void DumpToText(TTextDumpStream stream, double OriginX, double OriginY)
        {
            stream.WriteLine(GetType().Name);
            stream.Indent();
            try
            {
                stream.WriteColour(Colour);
                // Unlike the polyline's dump, this one writes no bounding box.
                stream.WriteLine(string.Format(NFFStrConsts.SCountSFmt, Vertices.Count));
                foreach (TNFFLineworkSmoothedPolyLineVertexEntity Vertex in Vertices)
                {
                    stream.WriteCoord(Vertex.X, Vertex.Y, OriginX, OriginY);
                    if (Is3D)
                        stream.WriteElevation(Vertex.Z);
                    stream.WriteLine("Alpha: {0}, Beta: {1}", Vertex.Alpha, Vertex.Beta);
                }
            }
            finally
            {
                stream.Unindent();
            }
        }

        // Each vertex: its coordinate, its elevation when 3D, then Alpha and Beta.
        public override void SaveToNFFStream(Stream stream, double OriginX, double OriginY, TNFFFileVersions FileVersion)
        {
            SaveGuidableHeaderToNFFStream(stream, FileVersion);
            // The count follows the header directly; no bounding box comes before it, which
            // differs from the polyline's NFF form.
            StreamHelper.WriteWordToStream(stream, (ushort)Vertices.Count);
            foreach (TNFFLineworkSmoothedPolyLineVertexEntity Vertex in Vertices)
            {
                NFFUtils.WriteCoordToStream(stream, Vertex.X, Vertex.Y, OriginX, OriginY);
                if (Is3D)
                    NFFUtils.WriteElevationToStream(stream, Vertex.Z);
                // Alpha and Beta are written for every vertex, whether or not the entity is 3D.
                StreamHelper.WriteDoubleToStream(stream, Vertex.Alpha);
                StreamHelper.WriteDoubleToStream(stream, Vertex.Beta);
            }
        }

        public override void LoadFromNFFStream(Stream stream, double? OriginX, double? OriginY, bool HasGuidanceID, TNFFFileVersions FileVersion)
        {
            LoadGuidableHeaderFromNFFStream(stream, HasGuidanceID);
            int Count = StreamHelper.ReadWordFromStream(stream);
            for (int i = 0; i < Count; i++)
            {
                NFFUtils.ReadCoordFromStream(stream, out double X, out double Y, OriginX, OriginY);
                // The vertex starts with a null Z, which stays null unless the elevation flag is
                // set.
                TNFFLineworkSmoothedPolyLineVertexEntity Vertex = TNFFLineworkSmoothedPolyLineVertexEntity.Create(this, X, Y, null);
                if ((HeaderFlags & NFFConstants.kNFFElementHeaderHasElevation) != 0)
                    Vertex.Z = NFFUtils.ReadFixedPoint32FromStream(stream);
                Vertex.Alpha = StreamHelper.ReadDoubleFromStream(stream);
                Vertex.Beta = StreamHelper.ReadDoubleFromStream(stream);
                Vertices.Add(Vertex);
            }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // The plain form stores the count as a 32-bit integer, while the NFF form uses a
            // 16-bit word.
            StreamHelper.WriteIntegerToStream(stream, Vertices.Count);
            foreach (TNFFLineworkSmoothedPolyLineVertexEntity Vertex in Vertices)
                Vertex.SaveToStream(stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            int Count = StreamHelper.ReadIntegerFromStream(stream);
            for (int i = 0; i < Count; i++)
            {
                // LoadFromStream overwrites every field that Create set, including X, Y and Z.
                TNFFLineworkSmoothedPolyLineVertexEntity Vertex = TNFFLineworkSmoothedPolyLineVertexEntity.Create(this, 0, 0, null);
                Vertex.LoadFromStream(stream);
                Vertices.Add(Vertex);
            }
        }

        public override TNFFBoundingBox BoundingBox()
        {
            // A list of smoothed vertices can be passed as an enumerable of polyline vertices,
            // because the smoothed vertex derives from it and IEnumerable is covariant.
            return TNFFLineworkPolyLineEntity.VertexBoundingBox(Vertices);
        }

        public override bool HasValidHeight()
        {
            // An empty vertex list passes this check, because All returns true when there is
            // nothing to test.
            return ControlFlag_NullHeightAllowed || Vertices.All(Vertex => Vertex.Z != null);
        }
    }
}
