/*
 * Represents a single point of linework with a colour and nullable X, Y and Z coordinates, and
 * moves it between an NFF binary stream, a second stream format built on the base class's data,
 * and an indented text dump. The protected constructor marks the element type as a point, so
 * instances come from Create or NewInstance. NFF writing emits the header, an optional guidance
 * ID, colour, flags and an origin-relative coordinate, plus an elevation only when 3D. NFF reading
 * follows the same order after the header and decides on elevation from HeaderFlags.
 */
using System;
using System.IO;
using TTMLib;
using SVxConverter.NFF.Types;
using SVxConverter.NFF.Utils;

namespace SVxConverter.NFF.Linework
{
    /*
    NOT defined in NFF ICD -- as yet!
    */
    public class TNFFLineworkPointEntity : TNFFGuidableLineworkEntity
    {
        public double? X, Y;  // as per https://msdn.microsoft.com/en-us/library/1t40str4.aspx
        public double? Z;

        /// <summary>
        /// Sets only colour and coordinates; every other field keeps the values left by the
        /// protected constructor.
        /// </summary>
        public static TNFFLineworkPointEntity Create(int AColour, double? AX, double? AY, double? AZ)
        {
           return new TNFFLineworkPointEntity { Colour = AColour,
                                                X = AX,                                                
                                                Y = AY,
                                                Z = AZ } ;
       }

        /// <summary>
        /// Fixing the element type here lets the shared header code identify the element as a
        /// point.
        /// </summary>
        protected TNFFLineworkPointEntity() : base() 
        {
            FElementType = TNFFLineWorkElementType.kNFFLineWorkPointElement;   
        }

        public override void Assign(TNFFLineWorkEntity Entity)
        {
            base.Assign(Entity);
            // The as-cast gives null for an entity of another type, so these member accesses would
            // throw NullReferenceException.
            X = (Entity as TNFFLineworkPointEntity).X;
            Y = (Entity as TNFFLineworkPointEntity).Y;
            Z = (Entity as TNFFLineworkPointEntity).Z;
        }

        public override void DumpToText(TTextDumpStream stream, double OriginX, double OriginY)
        {
            stream.WriteLine(GetType().Name);
            stream.Indent();
            try
            {
                stream.WriteColour(Colour);
                // X and Y must hold values, because Nullable.Value throws
                // InvalidOperationException when empty.
                stream.WriteCoord(X.Value, Y.Value, OriginX, OriginY);
                if (Is3D)
                    stream.WriteElevation(Z);
            }
            finally
            {
                stream.Unindent();
            }
        }

        public override void SaveToNFFStream(Stream stream, double OriginX, double OriginY, TNFFFileVersions FileVersion)
        {
            SaveHeaderToNFFStream(stream, FileVersion);
            // A GuidanceID of -1 means none, so nothing is written for it; otherwise it goes out
            // as a 16-bit word.
            if (GuidanceID != -1) StreamHelper.WriteWordToStream(stream, (ushort)GuidanceID);
            NFFUtils.WriteColourToStream(stream, (byte)Colour);
            StreamHelper.WriteByteToStream(stream, EntityFlags);
            NFFUtils.WriteCoordToStream(stream, X, Y, OriginX, OriginY);
            if (Is3D)
                NFFUtils.WriteElevationToStream(stream, Z);
        }

        public override void LoadFromNFFStream(Stream stream, double? OriginX, double? OriginY, bool HasGuidanceID, TNFFFileVersions FileVersion)
        {
            // Field order must match SaveToNFFStream exactly; the header is not read in this
            // method.
            if (HasGuidanceID) GuidanceID = StreamHelper.ReadWordFromStream(stream);
            Colour = NFFUtils.ReadColourFromStream(stream);
            EntityFlags = StreamHelper.ReadByteFromStream(stream);
            NFFUtils.ReadCoordFromStream(stream, out X, out Y, OriginX.Value, OriginY.Value);
            // Elevation presence is decided by the header flag bit rather than Is3D, and without
            // it Z is left null.
            if ((HeaderFlags & NFFConstants.kNFFElementHeaderHasElevation) != 0)
                Z = NFFUtils.ReadFixedPoint32FromStream(stream);
            else
                Z = null;
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // LoadFromStream reads the three nullable coordinates back in this same order, after
            // the base data.
            NFFUtils.WriteXYZToStream(stream, X, Y, Z);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            NFFUtils.ReadXYZFromStream(stream, out X, out Y, out Z);
        }

        public override TNFFBoundingBox BoundingBox()
        {
            // A point yields a zero-size box whose minimum and maximum corners coincide.
            return new TNFFBoundingBox(X.Value, Y.Value, X.Value, Y.Value);
        }

        public override Boolean HasValidHeight()
        {
            // The height counts as valid when null heights are allowed by the control flag, even
            // if Z is null.
            return ControlFlag_NullHeightAllowed || Z.HasValue;
        }

        internal static TNFFLineWorkEntity NewInstance()
        {
            return new TNFFLineworkPointEntity();
        }

    }
}
