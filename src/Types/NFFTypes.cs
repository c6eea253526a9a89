/*
 * Shared small types: decomposition vertex positions, extent directions, font style bits
 * combinable in one byte, and an arc section's start and end angles.
 */
using System;

namespace SVxConverter.NFF.Types
{
    public enum TDecompositionVertexLocation
    {
        dvlFirst,
        dvlIntermediate,
        dvlLast
    }

    public enum ExtentType
    {
        Horizontal,
        Vertical
    }

    [Flags]
    public enum TFontStyles : byte
    {
        fsBold = 0x01,
        fsItalic = 0x02,
        fsUnderline = 0x04,
        fsStrikeOut = 0x08
    }

    public struct TSection
    {
        public double StartAngle;
        public double EndAngle;
    }
}
