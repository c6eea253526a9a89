/*
 * Holds axis-aligned bounding boxes with nullable edges and helpers that build, merge and grow
 * them. It also keeps two lookup tables for linework entity kinds. Merging treats a missing box as
 * empty, but growing and merging read every edge, so those edges must all be set.
 */
using System;
using TTMLib;

namespace SVxConverter.NFF.Linework
{
    /// <summary>
    /// Each edge is nullable, so a default instance has all four edges null and cannot be merged or
    /// extended until they are set.
    /// </summary>
    public struct TNFFBoundingBox
    {
        public double? MinX, MinY, MaxX, MaxY;

        public TNFFBoundingBox(double? minX, double? minY, double? maxX, double? maxY)
        {
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
        }
    }

    public static class NFFLinework
    {
        /// <summary>
        /// Returns the smallest box covering both, e.g. (0,0,5,5) with (3,-2,8,4) gives (0,-2,8,5);
        /// a null box yields the other one unchanged.
        /// </summary>
        public static TNFFBoundingBox? AddNFFBoundingBoxes(TNFFBoundingBox? BBox1, TNFFBoundingBox? BBox2)
        {
            if (BBox1 == null)
            {
                return BBox2;
            }

            if (BBox2 == null)
            {
                return BBox1;
            }

            // Both boxes are non-null here, and reading .Value throws InvalidOperationException if
            // any of their eight edges is null.
            return new TNFFBoundingBox(
                Math.Min(BBox1.Value.MinX.Value, BBox2.Value.MinX.Value),
                Math.Min(BBox1.Value.MinY.Value, BBox2.Value.MinY.Value),
                Math.Max(BBox1.Value.MaxX.Value, BBox2.Value.MaxX.Value),
                Math.Max(BBox1.Value.MaxY.Value, BBox2.Value.MaxY.Value));
        }

        public static TNFFBoundingBox NFFBoundingBox(double minX, double minY, double maxX, double maxY)
        {
            TNFFBoundingBox result = new TNFFBoundingBox();

            result.MinX = minX;
            result.MinY = minY;
            result.MaxX = maxX;
            result.MaxY = maxY;

            return result;
        }

        /// <summary>
        /// Returns a new box grown just enough to contain point (X,Y), e.g. (0,0,5,5) with (7,-1)
        /// gives (0,-1,7,5); all four edges of BBox must be set.
        /// </summary>
        public static TNFFBoundingBox ExtendBoundingBox(TNFFBoundingBox BBox, double X, double Y)
        {
            TNFFBoundingBox result = new TNFFBoundingBox();

            result.MaxX = Math.Max(BBox.MaxX.Value, X);
            result.MinX = Math.Min(BBox.MinX.Value, X);
            result.MaxY = Math.Max(BBox.MaxY.Value, Y);
            result.MinY = Math.Min(BBox.MinY.Value, Y);

            return result;
        }

        /// <summary>
        /// Entity types in a fixed order that an index selects.
        /// </summary>
        public static readonly Type[] NFFLineWorkEntityTypeClass = new Type[]
        {
            typeof(TNFFLineworkLineEntity),
            typeof(TNFFLineworkPolyLineEntity),
            typeof(TNFFLineworkPolygonEntity),
            typeof(TNFFLineworkSmoothedPolyLineEntity),
            typeof(TNFFLineworkArcEntity),
            typeof(TNFFLineworkPointEntity),
            typeof(TNFFLineworkTextEntity),
            typeof(TNFFLineworkCircleEntity)
        };

        /// <summary>
        /// Display names matching the type table by index, with one extra trailing "Unknown" entry,
        /// so it holds nine names against eight types.
        /// </summary>
        public static readonly string[] NFFLineWorkEntityTypeNames = new string[]
        {
            "Line",
            "Polyline",
            "Polygon",
            "Smoothed Polyline",
            "Arc",
            "Point",
            "Text",
            "Circle",
            "Unknown"
        };
    }
}
