using System;
using System.IO;
using SVxConverter.NFF.Types;
using SVxConverter.NFF.Utils;
using TTMLib;

namespace SVxConverter.NFF.Linework
{
    // In the order of NFFLinework.NFFLineWorkEntityTypeClass; the value is the element's type byte.
    public enum TNFFLineWorkElementType : byte
    {
        kNFFLineWorkLineElement = 0,
        kNFFLineWorkPolyLineElement = 1,
        kNFFLineWorkPolygonElement = 2,
        kNFFLineWorkSmoothedPolyLineElement = 3,
        kNFFLineWorkArcElement = 4,
        kNFFLineWorkPointElement = 5,
        kNFFLineWorkTextElement = 6,
        kNFFLineWorkCircleElement = 7,
        kNFFLineworkEndElement = 8
    }

    // The base of every linework entity.
    public abstract class TNFFLineWorkEntity
    {
        protected TNFFLineWorkElementType FElementType;

        public int Colour;

        // The NFFConstants.kNFFElementHeaderHas* bits of the element's header.
        public byte HeaderFlags;

        public byte EntityFlags;

        public bool ControlFlag_NullHeightAllowed;

        public TNFFLineWorkElementType ElementType => FElementType;

        public bool Is3D
        {
            get => (HeaderFlags & NFFConstants.kNFFElementHeaderHasElevation) != 0;
            set => SetHeaderFlag(NFFConstants.kNFFElementHeaderHasElevation, value);
        }

        public bool IsCrossSloped
        {
            get => (HeaderFlags & NFFConstants.kNFFElementHeaderHasCrossSlope) != 0;
            set => SetHeaderFlag(NFFConstants.kNFFElementHeaderHasCrossSlope, value);
        }

        protected void SetHeaderFlag(byte flag, bool value)
        {
            HeaderFlags = value ? (byte)(HeaderFlags | flag) : (byte)(HeaderFlags & ~flag);
        }

        public virtual void Assign(TNFFLineWorkEntity Entity)
        {
            Colour = Entity.Colour;
            HeaderFlags = Entity.HeaderFlags;
            EntityFlags = Entity.EntityFlags;
            ControlFlag_NullHeightAllowed = Entity.ControlFlag_NullHeightAllowed;
        }

        public abstract void DumpToText(TTextDumpStream stream, double OriginX, double OriginY);

        public abstract void SaveToNFFStream(Stream stream, double OriginX, double OriginY, TNFFFileVersions FileVersion);

        public abstract void LoadFromNFFStream(Stream stream, double? OriginX, double? OriginY, bool HasGuidanceID, TNFFFileVersions FileVersion);

        // Writes the type byte first: TNFFLineWorkEntityList.LoadFromStream reads it, then lets
        // the entity read it again.
        public virtual void SaveToStream(Stream stream)
        {
            StreamHelper.WriteByteToStream(stream, (byte)FElementType);
            StreamHelper.WriteIntegerToStream(stream, Colour);
            StreamHelper.WriteByteToStream(stream, HeaderFlags);
            StreamHelper.WriteByteToStream(stream, EntityFlags);
        }

        public virtual void LoadFromStream(Stream stream)
        {
            FElementType = (TNFFLineWorkElementType)StreamHelper.ReadByteFromStream(stream);
            Colour = StreamHelper.ReadIntegerFromStream(stream);
            HeaderFlags = StreamHelper.ReadByteFromStream(stream);
            EntityFlags = StreamHelper.ReadByteFromStream(stream);
        }

        public abstract TNFFBoundingBox BoundingBox();

        public abstract bool HasValidHeight();

        // The type byte that TNFFLineWorkEntityList.LoadFromNFFStream reads: before version 1.5
        // the elevation, stationing and guidance ID flags share it, from 1.5 on a flags byte follows.
        protected void SaveHeaderToNFFStream(Stream stream, TNFFFileVersions FileVersion)
        {
            if (FileVersion < TNFFFileVersions.nffVersion1_5)
            {
                int TypeByte = (byte)FElementType;
                if ((HeaderFlags & NFFConstants.kNFFElementHeaderHasElevation) != 0)
                    TypeByte |= NFFConstants.kNFFHasHeight;
                if ((HeaderFlags & NFFConstants.kNFFElementHeaderHasStationing) != 0)
                    TypeByte |= NFFConstants.kNFFHasStationing;
                if ((HeaderFlags & NFFConstants.kNFFElementHeaderHasGuidanceID) != 0)
                    TypeByte |= NFFConstants.kNFFHasGuidanceID;
                StreamHelper.WriteByteToStream(stream, (byte)TypeByte);
            }
            else
            {
                StreamHelper.WriteByteToStream(stream, (byte)FElementType);
                StreamHelper.WriteByteToStream(stream, HeaderFlags);
            }
        }

        // Whether the NFF form holds cross slopes: there is no cross-slope flag before version 1.5.
        protected bool WritesCrossSlopesToNFFStream(TNFFFileVersions FileVersion)
        {
            return IsCrossSloped && FileVersion >= TNFFFileVersions.nffVersion1_5;
        }
    }

    // The base of the entities that can carry a guidance ID.
    public abstract class TNFFGuidableLineworkEntity : TNFFLineWorkEntity
    {
        private int FGuidanceID = -1;

        // -1 when the entity has none; the header's guidance ID flag follows it.
        public int GuidanceID
        {
            get => FGuidanceID;
            set
            {
                FGuidanceID = value;
                SetHeaderFlag(NFFConstants.kNFFElementHeaderHasGuidanceID, value != -1);
            }
        }

        public override void Assign(TNFFLineWorkEntity Entity)
        {
            base.Assign(Entity);
            GuidanceID = (Entity as TNFFGuidableLineworkEntity).GuidanceID;
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            StreamHelper.WriteIntegerToStream(stream, GuidanceID);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            GuidanceID = StreamHelper.ReadIntegerFromStream(stream);
        }

        // What the NFF forms of the arc, polyline and smoothed polyline begin with: the header, the
        // guidance ID where there is one, a byte 1, the colour and the entity flags.
        protected void SaveGuidableHeaderToNFFStream(Stream stream, TNFFFileVersions FileVersion)
        {
            SaveHeaderToNFFStream(stream, FileVersion);
            if (GuidanceID != -1)
                StreamHelper.WriteWordToStream(stream, (ushort)GuidanceID);
            StreamHelper.WriteByteToStream(stream, (byte)1);
            NFFUtils.WriteColourToStream(stream, (byte)Colour);
            StreamHelper.WriteByteToStream(stream, EntityFlags);
        }

        protected void LoadGuidableHeaderFromNFFStream(Stream stream, bool HasGuidanceID)
        {
            if (HasGuidanceID)
                GuidanceID = StreamHelper.ReadWordFromStream(stream);
            StreamHelper.ReadByteFromStream(stream);
            Colour = NFFUtils.ReadColourFromStream(stream);
            EntityFlags = StreamHelper.ReadByteFromStream(stream);
        }

        // The entities that have these override them.
        public virtual TXYZ GetStartPoint() => throw new NotSupportedException();
        public virtual TXYZ GetEndPoint() => throw new NotSupportedException();
        public virtual void SetStartPoint(TXYZ Value) => throw new NotSupportedException();
        public virtual void SetEndPoint(TXYZ Value) => throw new NotSupportedException();
        public virtual double? GetStartCrossSlope() => throw new NotSupportedException();
        public virtual double? GetEndCrossSlope() => throw new NotSupportedException();
        public virtual void SetStartCrossSlope(double Value) => throw new NotSupportedException();
        public virtual void SetEndCrossSlope(double Value) => throw new NotSupportedException();
        public virtual void Reverse() => throw new NotSupportedException();
        public virtual double ElementLength() => throw new NotSupportedException();
    }

    // A guidance alignment of an NFF file (TNFFFile.GuidanceAlignments).
    public class TNFFGuidableAlignmentEntity
    {
        public int GuidanceID = -1;

        // The TNFFGuidanceHeaderFlags of the alignment.
        public byte HeaderFlags;
    }
}
