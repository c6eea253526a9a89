/*
 * An arc linework entity that always holds its points clockwise from (X1, Y1) to (X2, Y2) about
 * (CX, CY); Create swaps the end points of an anticlockwise arc, and WasClockWise records the
 * sense it was given. The angle and radius methods work from this held order. There are two stream
 * forms that both end with one arc flags byte. The NFF form writes the guidable header and then
 * the start, end and centre as coordinates relative to the origin, each followed by an elevation
 * only when the entity is 3D. The plain form writes the base fields and then all three points with
 * their Z values.
 */
using System;
using System.IO;
using SVxConverter.NFF.Types;
using SVxConverter.NFF.Utils;
using TTMLib;

namespace SVxConverter.NFF.Linework
{
    // An arc, held clockwise from (X1, Y1) to (X2, Y2) about (CX, CY); WasClockWise keeps the
    // sense in which it was created.
    public class TNFFLineworkArcEntity : TNFFGuidableLineworkEntity
    {
        /// <summary>
        /// These are bit values within the arc flags byte; for example, a clockwise arc with
        /// SingleArcEdgePoint set writes 0x03.
        /// </summary>
        private const byte kArcWasClockWise = 0x01;
        private const byte kArcSingleArcEdgePoint = 0x02;

        public double X1, Y1, X2, Y2, CX, CY;
        /// <summary>
        /// The end elevations are nullable, while the centre's is not; an NFF load without
        /// elevations sets CZ to 0.
        /// </summary>
        public double? Z1, Z2;
        public double CZ;
        public bool WasClockWise;
        public bool SingleArcEdgePoint;

        protected TNFFLineworkArcEntity() : base()
        {
            // The element type is the type byte that both save forms write first, value 4 for an
            // arc.
            FElementType = TNFFLineWorkElementType.kNFFLineWorkArcElement;
        }

        // An arc that is not clockwise is held from its end point to its start point.
        public static TNFFLineworkArcEntity Create(int AColour, double AX1, double AY1, double? AZ1, double AX2, double AY2, double? AZ2,
            double ACX, double ACY, double ACZ, bool AClockWise, bool ASingleArcEdgePoint)
        {
            TNFFLineworkArcEntity Result = new TNFFLineworkArcEntity
            {
                Colour = AColour,
                CX = ACX,
                CY = ACY,
                CZ = ACZ,
                WasClockWise = AClockWise,
                SingleArcEdgePoint = ASingleArcEdgePoint
            };
            // Example: the arc from (1270, 2050) to (1230, 2090) about (1230, 2050) is passed with
            // AClockWise false, so it is held from (1230, 2090) to (1270, 2050).
            if (AClockWise)
            {
                Result.X1 = AX1; Result.Y1 = AY1; Result.Z1 = AZ1;
                Result.X2 = AX2; Result.Y2 = AY2; Result.Z2 = AZ2;
            }
            else
            {
                Result.X1 = AX2; Result.Y1 = AY2; Result.Z1 = AZ2;
                Result.X2 = AX1; Result.Y2 = AY1; Result.Z2 = AZ1;
            }
            return Result;
        }

        // The angles (0 to 2 PI, anticlockwise from the X axis) of the held start and end points.
        public void GetStartEndAnglesRadius(out double StartAngle, out double EndAngle, out double Radius)
        {
            // Atan2 returns values from -PI to PI, which Mod2PI moves into the 0 to 2 PI range.
            // For the example arc, the start (1230, 2090) gives PI/2 and the end (1270, 2050)
            // gives 0.
            StartAngle = NFFUtils.Mod2PI(Math.Atan2(Y1 - CY, X1 - CX));
            EndAngle = NFFUtils.Mod2PI(Math.Atan2(Y2 - CY, X2 - CX));
            // The radius is measured from the start point only.
            Radius = NFFUtils.HyPot(X1 - CX, Y1 - CY);
        }

        // The clockwise sweep from start to end, signed as NFFUtils.CalcIncludedAngle signs it.
        public double IncludedAngle()
        {
            GetStartEndAnglesRadius(out double StartAngle, out double EndAngle, out double Radius);
            return NFFUtils.CalcIncludedAngle(StartAngle, EndAngle);
        }

        public override void Assign(TNFFLineWorkEntity Entity)
        {
            base.Assign(Entity);
            // All geometry and both arc flags are copied, and the Z values keep their null state.
            TNFFLineworkArcEntity Source = Entity as TNFFLineworkArcEntity;
            X1 = Source.X1; Y1 = Source.Y1; Z1 = Source.Z1;
            X2 = Source.X2; Y2 = Source.Y2; Z2 = Source.Z2;
            CX = Source.CX; CY = Source.CY; CZ = Source.CZ;
            WasClockWise = Source.WasClockWise;
            SingleArcEdgePoint = Source.SingleArcEdgePoint;
        }

        public override void DumpToText(TTextDumpStream stream, double OriginX, double OriginY)
        {
            stream.WriteLine(GetType().Name);
            stream.Indent();
            try
            {
                stream.WriteColour(Colour);
                stream.WriteCoord(X1, Y1, OriginX, OriginY);
                // Elevations are written only when the entity is 3D; the centre's elevation is
                // never dumped.
                if (Is3D)
                    stream.WriteElevation(Z1);
                stream.WriteCoord(X2, Y2, OriginX, OriginY);
                if (Is3D)
                    stream.WriteElevation(Z2);
                stream.WriteCoord(CX, CY, OriginX, OriginY, "Centre:");
                stream.WriteLine(string.Format("ClockWise: {0}", WasClockWise));
            }
            finally
            {
                stream.Unindent();
            }
        }

        public override void SaveToNFFStream(Stream stream, double OriginX, double OriginY, TNFFFileVersions FileVersion)
        {
            // The field order here, start, end and centre, each with an elevation when 3D, and
            // then the flags byte, is the order that LoadFromNFFStream reads back.
            SaveGuidableHeaderToNFFStream(stream, FileVersion);
            NFFUtils.WriteCoordToStream(stream, X1, Y1, OriginX, OriginY);
            if (Is3D)
                NFFUtils.WriteElevationToStream(stream, Z1);
            NFFUtils.WriteCoordToStream(stream, X2, Y2, OriginX, OriginY);
            if (Is3D)
                NFFUtils.WriteElevationToStream(stream, Z2);
            NFFUtils.WriteCoordToStream(stream, CX, CY, OriginX, OriginY);
            // The centre elevation is written only for 3D arcs, which matches the HasZ read on
            // load.
            if (Is3D)
                NFFUtils.WriteElevationToStream(stream, CZ);
            WriteArcFlagsToStream(stream);
        }

        public override void LoadFromNFFStream(Stream stream, double? OriginX, double? OriginY, bool HasGuidanceID, TNFFFileVersions FileVersion)
        {
            LoadGuidableHeaderFromNFFStream(stream, HasGuidanceID);
            // HeaderFlags must already hold the element's flags when this is called, because the
            // header read above does not read them.
            bool HasZ = (HeaderFlags & NFFConstants.kNFFElementHeaderHasElevation) != 0;
            NFFUtils.ReadCoordFromStream(stream, out X1, out Y1, OriginX, OriginY);
            // Without the elevation flag, the end points are left with null heights.
            Z1 = HasZ ? NFFUtils.ReadFixedPoint32FromStream(stream) : null;
            NFFUtils.ReadCoordFromStream(stream, out X2, out Y2, OriginX, OriginY);
            Z2 = HasZ ? NFFUtils.ReadFixedPoint32FromStream(stream) : null;
            NFFUtils.ReadCoordFromStream(stream, out CX, out CY, OriginX, OriginY);
            CZ = HasZ ? NFFUtils.ReadFixedPoint32FromStream(stream).Value : 0;
            ReadArcFlagsFromStream(stream);
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // The plain form writes all three points with their Z values whether or not the entity
            // is 3D.
            NFFUtils.WriteXYZToStream(stream, X1, Y1, Z1);
            NFFUtils.WriteXYZToStream(stream, X2, Y2, Z2);
            NFFUtils.WriteXYZToStream(stream, CX, CY, CZ);
            WriteArcFlagsToStream(stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            NFFUtils.ReadXYZFromStream(stream, out X1, out Y1, out Z1);
            NFFUtils.ReadXYZFromStream(stream, out X2, out Y2, out Z2);
            NFFUtils.ReadXYZFromStream(stream, out CX, out CY, out double? CentreZ);
            CZ = CentreZ.Value;
            ReadArcFlagsFromStream(stream);
        }

        // The byte that both stream forms end with: the arc's sense and its SingleArcEdgePoint.
        private void WriteArcFlagsToStream(Stream stream)
        {
            // An anticlockwise arc with no single edge point writes 0x00.
            StreamHelper.WriteByteToStream(stream, (byte)((WasClockWise ? kArcWasClockWise : 0) | (SingleArcEdgePoint ? kArcSingleArcEdgePoint : 0)));
        }

        private void ReadArcFlagsFromStream(Stream stream)
        {
            byte ArcFlags = StreamHelper.ReadByteFromStream(stream);
            WasClockWise = (ArcFlags & kArcWasClockWise) != 0;
            SingleArcEdgePoint = (ArcFlags & kArcSingleArcEdgePoint) != 0;
        }

        public override TNFFBoundingBox BoundingBox()
        {
            NFFUtils.arc_bounding_rectangle(X1, Y1, X2, Y2, CX, CY, true, true, out double MinX, out double MinY, out double MaxX, out double MaxY);
            return new TNFFBoundingBox(MinX, MinY, MaxX, MaxY);
        }

        public override bool HasValidHeight()
        {
            // Only the two end elevations are checked, since CZ cannot be null.
            return ControlFlag_NullHeightAllowed || (Z1 != null && Z2 != null);
        }
    }
}
