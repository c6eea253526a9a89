/*
 * Holds a circle as a centre X/Y, an optional elevation Z, a radius and an optional pair of cross
 * slopes, and moves it between memory, a text dump and two binary layouts. The NFF layout writes
 * the header, then an optional guidance word, a constant byte, colour, flags, the centre against
 * the origin, then elevation and cross slopes only when needed, and the radius as a float. Loading
 * reads the same order and uses the header flags to decide which optional parts are present. The
 * other stream layout writes the base data, then raw XYZ and a double radius.
 */
using System;
using System.IO;
using SVxConverter.NFF.Types;
using SVxConverter.NFF.Utils;
using TTMLib;

namespace SVxConverter.NFF.Linework
{
    public class TNFFLineworkCircleEntity : TNFFGuidableLineworkEntity
    // Circles have a center and a radius
    {
        /// <summary>
        /// Callers use Create or CreateEmpty to get instances. The element type is set here so the
        /// header identifies the element as a circle, and both cross slopes start null.
        /// </summary>
        protected TNFFLineworkCircleEntity() : base()
        {
            FElementType = TNFFLineWorkElementType.kNFFLineWorkCircleElement;
            LeftCrossSlope = null;
            RightCrossSlope = null;
        }

        // Factory methods

        public static TNFFLineworkCircleEntity Create(int AColour, double AX, double AY, double? AZ, double ARadius) =>
            new TNFFLineworkCircleEntity
            {
                Colour = AColour,
                X = AX, Y = AY, Z = AZ,
                Radius = ARadius
            };

        internal static TNFFLineworkCircleEntity CreateEmpty() => new TNFFLineworkCircleEntity();

        // TNFFLineWorkEntity

        public override void Assign(TNFFLineWorkEntity Entity)
        {
            base.Assign(Entity);
            // The as cast yields null for a non-circle, so the reads below then throw; Entity must
            // be a circle.
            TNFFLineworkCircleEntity circleEntity = Entity as TNFFLineworkCircleEntity;
            X = circleEntity.X;
            Y = circleEntity.Y;
            Z = circleEntity.Z;
            Radius = circleEntity.Radius;
            LeftCrossSlope = circleEntity.LeftCrossSlope;
            RightCrossSlope = circleEntity.RightCrossSlope;
        }

        public override void
        DumpToText
        (
            TTextDumpStream stream,
            double OriginX,
            double OriginY
        )
        {
            stream.WriteLine(this.GetType().Name);
            stream.Indent();
            // The finally keeps Indent and Unindent paired even if a write throws.
            try
            {
                stream.WriteColour(Colour);
                stream.WriteCoord(X, Y, OriginX, OriginY);
                if (Is3D)
                {
                    stream.WriteElevation(Z);
                }

                if (IsCrossSloped)
                {
                    stream.WriteCrossSlopeInformation(LeftCrossSlope, RightCrossSlope);
                }

                stream.WriteLine($"Radius={Radius}");
            }
            finally
            {
                stream.Unindent();
            }
        }

        public override void SaveToNFFStream
        (
            Stream stream,
            double OriginX,
            double OriginY,
            TNFFFileVersions FileVersion
        )
        {
            SaveHeaderToNFFStream(stream, FileVersion);
            // -1 marks that there is no guidance ID; otherwise the ID goes out as a 16-bit word
            // right after the header.
            if (GuidanceID != -1)
            {
                StreamHelper.WriteWordToStream(stream, (ushort)GuidanceID);
            }

            StreamHelper.WriteByteToStream(stream, 1);
            NFFUtils.WriteColourToStream(stream, (byte)Colour);
            StreamHelper.WriteByteToStream(stream, EntityFlags);
            NFFUtils.WriteCoordToStream(stream, X, Y, OriginX, OriginY);
            if (Is3D)
            {
                NFFUtils.WriteElevationToStream(stream, Z);
            }

            if (WritesCrossSlopesToNFFStream(FileVersion))
            {
                NFFUtils.WriteCrossSlopeInformationToStream(stream, LeftCrossSlope, RightCrossSlope);
            }

            // The radius is narrowed to single precision here, so a round trip through NFF can
            // change it slightly, e.g. 0.1 comes back as about 0.100000001.
            StreamHelper.WriteSingleToStream(stream, (float)Radius);
        }

        public override void LoadFromNFFStream
        (
            Stream stream,
            double? OriginX,
            double? OriginY,
            bool HasGuidanceID,
            TNFFFileVersions FileVersion
        )
        {
            // HasGuidanceID must match whether the saving side wrote the guidance word, or every
            // later field is read from the wrong offset.
            if (HasGuidanceID)
            {
                GuidanceID = StreamHelper.ReadWordFromStream(stream);
            }

            StreamHelper.ReadByteFromStream(stream);
            Colour = NFFUtils.ReadColourFromStream(stream);
            EntityFlags = StreamHelper.ReadByteFromStream(stream);
            // .Value throws if either origin is null, so both origins are required here despite
            // the nullable parameters.
            NFFUtils.ReadCoordFromStream(stream, out X, out Y, OriginX.Value, OriginY.Value);
            // HeaderFlags must already hold this element's header flags before the call, because
            // elevation and cross slope presence are decided from them rather than from the
            // stream.
            if ((HeaderFlags & NFFConstants.kNFFElementHeaderHasElevation) != 0)
            {
                Z = NFFUtils.ReadFixedPoint32FromStream(stream);
            }
            else
            {
                Z = null;
            }

            if ((HeaderFlags & NFFConstants.kNFFElementHeaderHasCrossSlope) != 0)
            {
                NFFUtils.ReadCrossSlopeInformationFromStream(stream, out LeftCrossSlope, out RightCrossSlope);
            }
            else
            {
                LeftCrossSlope = null;
                RightCrossSlope = null;
            }

            Radius = StreamHelper.ReadSingleFromStream(stream).Value;
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            NFFUtils.WriteXYZToStream(stream, X, Y, Z);
            StreamHelper.WriteDoubleToStream(stream, Radius);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            NFFUtils.ReadXYZFromStream(stream, out X, out Y, out Z);
            Radius = StreamHelper.ReadDoubleFromStream(stream).Value;
        }

        /// <summary>
        /// The result is the planar square around the circle with Z ignored, e.g. centre (10,5) and
        /// radius 2 give (8,3)-(12,7).
        /// </summary>
        public override TNFFBoundingBox BoundingBox() => new TNFFBoundingBox(X - Radius, Y - Radius, X + Radius, Y + Radius);

        public override bool HasValidHeight() =>
            ControlFlag_NullHeightAllowed || Z != null;

        // TNFFLineworkEntity

        public override double? GetStartCrossSlope() => LeftCrossSlope;

        /// <summary>
        /// A circle carries one slope, so its end is the same as its start.
        /// </summary>
        public override double? GetEndCrossSlope() => GetStartCrossSlope();

        /// <summary>
        /// The right slope is stored as the negation of the left, e.g. 0.02 gives left 0.02 and
        /// right -0.02.
        /// </summary>
        public override void SetStartCrossSlope(double Value)
        {
            LeftCrossSlope = Value;
            RightCrossSlope = -Value;
        }

        public override void SetEndCrossSlope(double Value) => SetStartCrossSlope(Value);

        /// <summary>
        /// This is the circumference, e.g. a radius of 1 gives about 6.283.
        /// </summary>
        public override double ElementLength() => Math.PI * 2 * Radius;

        // Fields

        public double X;
        public double Y;
        /// <summary>
        /// A null Z leaves the circle without elevation, which HasValidHeight rejects unless null
        /// heights are allowed.
        /// </summary>
        public double? Z;
        public double Radius;
        public double? LeftCrossSlope;
        public double? RightCrossSlope;
    }
}
