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

        protected TNFFLineworkPolygonEntity()
            : base()
        {
            FFillColour = 1;
            FElementType = TNFFLineWorkElementType.kNFFLineWorkPolygonElement;
        }

        public override void DumpToText(TTextDumpStream stream, double OriginX, double OriginY)
        {
            TNFFBoundingBox BoundingBox = new TNFFBoundingBox();
            int INdex = 0;
            TNFFLineworkPolyLineVertexEntity Vertex = null;
            bool localIs3D = Is3D;
            bool localIsCrossSloped = IsCrossSloped;
            if (!localIs3D)
                Is3D = false;
            if (!localIsCrossSloped)
                IsCrossSloped = false;
            stream.WriteLine(this.GetType().Name);
            stream.Indent();
            try
            {
                stream.WriteColour(Colour);
                stream.WriteColour(FillColour);
                BoundingBox = this.BoundingBox();
                stream.WriteRect(BoundingBox.MinX, BoundingBox.MinY, BoundingBox.MaxX, BoundingBox.MaxY, OriginX, OriginY);
                stream.WriteLine(string.Format(NFFStrConsts.SCountSFmt, Vertices.Count));
                INdex = 0;
                if (INdex < Vertices.Count)
                {
                    do
                    {
                        Vertex = Vertices[INdex];
                        stream.WriteCoord(Vertex.X, Vertex.Y, OriginX, OriginY);
                        if (localIs3D)
                            stream.WriteElevation(Vertex.Z);
                        if (localIsCrossSloped)
                            stream.WriteCrossSlopeInformation(Vertex.LeftCrossSlope, Vertex.RightCrossSlope);
                        INdex++;
                    } while (INdex < Vertices.Count);
                }
            }
            finally
            {
                stream.Unindent();
            }
        }

        public override void SaveToNFFStream(Stream stream, double OriginX, double OriginY, TNFFFileVersions FileVersion)
        {
            TNFFBoundingBox boundingBox = new TNFFBoundingBox();
            int INdex = 0;
            TNFFLineworkPolyLineVertexEntity vertex = null;
            bool localIs3D = Is3D;
            bool localIsCrossSloped = IsCrossSloped;
            if (!localIs3D)
                Is3D = false;
            if (!localIsCrossSloped)
                IsCrossSloped = false;
            SaveHeaderToNFFStream(stream, FileVersion);
            if (GuidanceID != -1)
                StreamHelper.WriteWordToStream(stream, (ushort)GuidanceID);
            StreamHelper.WriteByteToStream(stream, (byte)1);
            NFFUtils.WriteColourToStream(stream, (byte)Colour);
            NFFUtils.WriteColourToStream(stream, (byte)FillColour);
            StreamHelper.WriteByteToStream(stream, EntityFlags);
            boundingBox = BoundingBox();
            NFFUtils.WriteRectToStream(stream, boundingBox.MinX, boundingBox.MinY, boundingBox.MaxX, boundingBox.MaxY, OriginX, OriginY);
            StreamHelper.WriteWordToStream(stream, (ushort)Vertices.Count);
            INdex = 0;
            if (INdex < Vertices.Count)
            {
                do
                {
                    vertex = Vertices[INdex];
                    NFFUtils.WriteCoordToStream(stream, vertex.X, vertex.Y, OriginX, OriginY);
                    if (localIs3D)
                        NFFUtils.WriteElevationToStream(stream, vertex.Z);
                    if (WritesCrossSlopesToNFFStream(FileVersion))
                        NFFUtils.WriteCrossSlopeInformationToStream(stream, vertex.LeftCrossSlope, vertex.RightCrossSlope);
                    INdex++;
                } while (INdex < Vertices.Count);
            }
        }

        public override void LoadFromNFFStream(Stream stream, double? OriginX, double? OriginY, bool HasGuidanceID, TNFFFileVersions FileVersion)
        {
            int VertexCount = 0;
            double AX, AY;
            double MinX, MinY, MaxX, MaxY;
            double? AZ, LeftCrossSlope, RightCrossSlope;
            int INdex;
            if (HasGuidanceID)
            {
                GuidanceID = StreamHelper.ReadWordFromStream(stream);
            }
            StreamHelper.ReadByteFromStream(stream);
            Colour = NFFUtils.ReadColourFromStream(stream);
            FFillColour = NFFUtils.ReadColourFromStream(stream);
            EntityFlags = StreamHelper.ReadByteFromStream(stream);
            NFFUtils.ReadRectFromStream(stream, out MinX, out MinY, out MaxX, out MaxY, OriginX, OriginY);
            VertexCount = StreamHelper.ReadWordFromStream(stream);
            INdex = 0;
            if (INdex < VertexCount)
            {
                do
                {
                    NFFUtils.ReadCoordFromStream(stream, out AX, out AY, OriginX, OriginY);
                    if ((HeaderFlags & 1) != 0)
                        AZ = NFFUtils.ReadFixedPoint32FromStream(stream);
                    else
                        AZ = null;
                    if ((HeaderFlags & 8) != 0)
                        NFFUtils.ReadCrossSlopeInformationFromStream(stream, out LeftCrossSlope, out RightCrossSlope);
                    else
                    {
                        LeftCrossSlope = null;
                        RightCrossSlope = null;
                    }
                    Vertices.Add(TNFFLineworkPolyLineVertexEntity.Create(this, AX, AY, AZ, null));
                    Vertices.Last().LeftCrossSlope = LeftCrossSlope;
                    Vertices.Last().RightCrossSlope = RightCrossSlope;
                    Vertices.Last().Parent = this;
                    INdex++;
                } while (INdex < VertexCount);
            }
        }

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

        private int PolygonOrientation(TNFFLineworkPolygonEntity kp)
        {
            int a = 0, b = 0, i = 0;
            double d = 0.0;
            byte flag = 0;
            int count = kp.Vertices.Count - 1;
            i = 0;
            if (i < kp.Vertices.Count)
            {
                do
                {
                    a = (i + 1) % count;
                    b = (i + 2) % count;
                    d = (kp.Vertices[a].X - kp.Vertices[i].X) * (kp.Vertices[b].Y - kp.Vertices[a].Y);
                    d -= (kp.Vertices[a].Y - kp.Vertices[i].Y) * (kp.Vertices[b].X - kp.Vertices[a].X);
                    if (d < 0.0)
                        flag |= 1;
                    else if (d > 0.0)
                        flag |= 2;
                    if (flag == 3)
                        return kPolygonConcave;
                    i++;
                } while (i < kp.Vertices.Count);
            }
            if (flag != 0)
                return kPolygonConvex;
            else
                return kPolygonDegenerate;
        }

        private bool PolygonNeedsReversal(TNFFLineworkPolygonEntity kq)
        {
            int pol;
            double Area = 0;
            double X0 = 0, X1 = 0, X2 = 0;
            double Y0 = 0, Y1 = 0, Y2 = 0;
            int count;
            bool IsConvex = false;
            bool IsConcave = false;
            if (kq.Vertices.Count >= 3)
            {
                pol = PolygonOrientation(kq);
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
                    X0 = kq.Vertices[0].X;
                    X1 = kq.Vertices[1].X;
                    X2 = kq.Vertices[2].X;
                    Y0 = kq.Vertices[0].Y;
                    Y1 = kq.Vertices[1].Y;
                    Y2 = kq.Vertices[2].Y;
                    if ((X0 - X1) * (Y2 - Y1) - (Y0 - Y1) * (X2 - X1) >= 0.0)
                        return true;
                }
                else if (IsConcave)
                {
                    count = kq.Vertices.Count;
                    for (int i = 0; i < count; i++)
                    {
                        int j = (i + 1) % count;
                        Area += kq.Vertices[i].X * kq.Vertices[j].Y;
                        Area -= kq.Vertices[i].Y * kq.Vertices[j].X;
                    }
                    Area /= 2.0;
                    if (Area < 0.0)
                        return true;
                }
            }
            return false;
        }

        public void EnsurePolygonClockwise()
        {
            bool Reverse = PolygonNeedsReversal(this);
            if (Reverse)
            {
                int i = 0;
                int j = Vertices.Count - 1;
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
