/*
 * Reads and writes coordinate data in binary streams through StreamHelper. Integer-encoded
 * ordinates are decoded and can be shifted by an origin, while XY and XYZ values are plain
 * doubles. Cross slopes use a sentinel that means no value. The non-nullable overloads call the
 * nullable ones and then reject null X or Y. The file also finds the XY extents of a triangle list
 * and collects circle angles whose points fall inside those extents and within an angle range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SVxConverter.NFF.Types;
using TTMLib;

namespace SVxConverter.NFF.Utils
{
    public static partial class NFFUtils
    {
        /// <summary>
        /// Throws ArgumentNullException if either decoded ordinate is null, so callers always get
        /// concrete values.
        /// </summary>
        public static void ReadCoordFromStream(Stream stream, out double X, out double Y, double? OriginX, double? OriginY)
        {
            double? outX;
            double? outY;
            ReadCoordFromStream(stream, out outX, out outY, OriginX, OriginY);
            if (outX == null) { throw new ArgumentNullException("X", "X cannot be NULL"); }
            if (outY == null) { throw new ArgumentNullException("X", "Y cannot be NULL"); }
            X = (double)outX;
            Y = (double)outY;
        }

        /// <summary>
        /// X is read before Y, so this order must match the stream layout. The origin is added only
        /// when both the decoded value and the origin are non-null. A null origin leaves the value
        /// unshifted, and a null decoded value stays null.
        /// </summary>
        public static void ReadCoordFromStream(Stream stream, out double? X, out double? Y, double? OriginX, double? OriginY)
        {
            int IntegerX = StreamHelper.ReadIntegerFromStream(stream);

            double? pX;
            double? pY;

            pX = ConvertIntegerOrdinateToRealOrdinate(IntegerX);
            pY = ConvertIntegerOrdinateToRealOrdinate(StreamHelper.ReadIntegerFromStream(stream));

            if (pX != null && OriginX != null)
                pX += OriginX;

            if (pY != null && OriginY != null)
                pY += OriginY;

            X = pX;
            Y = pY;

        }

        /// <summary>
        /// Reads left then right as singles. A value equal to kNFFNullCrossSlopeValue, or a null
        /// read, becomes null; any other value is widened to double.
        /// </summary>
        public static void ReadCrossSlopeInformationFromStream(Stream stream, out double? LeftCrossSlope, out double? RightCrossSlope)
        {
            float? lc, rc;
            lc = StreamHelper.ReadSingleFromStream(stream);
            rc = StreamHelper.ReadSingleFromStream(stream);

            LeftCrossSlope = (lc == NFFConstants.kNFFNullCrossSlopeValue ? null : (lc == null ? null : (double?)lc));
            RightCrossSlope = (rc == NFFConstants.kNFFNullCrossSlopeValue ? null : (rc == null ? null : (double?)rc));
        }

        public static void ReadXYZFromStream(Stream stream, out double X, out double Y, out double? Z)
        {
            double? outX;
            double? outY;
            ReadXYZFromStream(stream, out outX, out outY, out Z);
            if (outX == null) { throw new ArgumentNullException("X", "X cannot be NULL"); }
            if (outY == null) { throw new ArgumentNullException("X", "Y cannot be NULL"); }
            X = (double)outX;
            Y = (double)outY;
        }

        public static void ReadXYFromStream(Stream stream, out double X, out double Y)
        {
            double? outX;
            double? outY;
            ReadXYFromStream(stream, out outX, out outY);
            if (outX == null) { throw new ArgumentNullException("X", "X cannot be NULL"); }
            if (outY == null) { throw new ArgumentNullException("X", "Y cannot be NULL"); }
            X = (double)outX;
            Y = (double)outY;
        }

        /// <summary>
        /// Unlike ReadCoordFromStream, these are raw doubles with no integer decoding and no origin
        /// shift.
        /// </summary>
        public static void ReadXYZFromStream(Stream stream, out double? X, out double? Y, out double? z)
        {
            X = StreamHelper.ReadDoubleFromStream(stream);
            Y = StreamHelper.ReadDoubleFromStream(stream);
            z = StreamHelper.ReadDoubleFromStream(stream);
        }

        public static void ReadXYFromStream(Stream stream, out double? X, out double? Y)
        {
            X = StreamHelper.ReadDoubleFromStream(stream);
            Y = StreamHelper.ReadDoubleFromStream(stream);
        }

        /// <summary>
        /// Writes in the same X, Y, Z order that ReadXYZFromStream reads.
        /// </summary>
        public static void WriteXYZToStream(Stream stream, double? X, double? Y, double? Z)
        {
            StreamHelper.WriteDoubleToStream(stream, X);
            StreamHelper.WriteDoubleToStream(stream, Y);
            StreamHelper.WriteDoubleToStream(stream, Z);
        }

        public static void WriteXYToStream(Stream stream, double? X, double? Y)
        {
            StreamHelper.WriteDoubleToStream(stream, X);
            StreamHelper.WriteDoubleToStream(stream, Y);
        }

        /// <summary>
        /// The stream holds the min corner and then the max corner, both shifted by the same
        /// origin. A null decoded value makes its cast throw InvalidOperationException.
        /// </summary>
        public static void ReadRectFromStream(Stream stream, out double MinX, out double MinY, out double MaxX, out double MaxY, double? OriginX, double? OriginY)
        {
            double? pminX, pminY, pmaxX, pmaxY;
            ReadCoordFromStream(stream, out pminX, out pminY, OriginX, OriginY);
            ReadCoordFromStream(stream, out pmaxX, out pmaxY, OriginX, OriginY);
            MinX = (double)pminX;
            MaxX = (double)pmaxX;
            MinY = (double)pminY;
            MaxY = (double)pmaxY;
        }

        /// <summary>
        /// Decodes a single value the same way as coordinate ordinates, with no origin shift.
        /// </summary>
        public static double? ReadFixedPoint32FromStream(Stream stream)
        {
            return ConvertIntegerOrdinateToRealOrdinate(StreamHelper.ReadInteger(stream, 4));
        }

        public static void CalculateTriListExtents(List<TTTMTriangle> TriangleList, out double tlMinX, out double tlMinY, out double tlMaxX, out double tlMaxY)
        {
            // The bounds start at plus or minus 1e10, so the first vertex replaces them. For an
            // empty list the result stays inverted: min 1e10, max -1e10.
            tlMinX = 10000000000; double X, Y;
            int TriCounter; int VertexCounter; TTTMTriangle T;
            tlMinY = 10000000000; tlMaxX = -10000000000; tlMaxY = -10000000000;
            TriCounter = 0;
            while (TriCounter < TriangleList.Count)
            {
                VertexCounter = 0;
                T = TriangleList[TriCounter];
                while (VertexCounter < 3)
                {
                    // Checks all three vertices of each triangle against the running bounds.
                    X = T.GetVertex(VertexCounter).X; Y = T.GetVertex(VertexCounter).Y;
                    if (tlMinX > X) { tlMinX = X; }
                    if (tlMinY > Y) { tlMinY = Y; }
                    if (tlMaxX < X) { tlMaxX = X; }
                    if (tlMaxY < Y) { tlMaxY = Y; }
                    VertexCounter++;
                }
                TriCounter++;
            }
        }

        /// <summary>
        /// Adds 2π until the value is non-negative and not below Start, then keeps it only if
        /// BetweenAngle accepts it. For example, Start π/2 and Value -π/4 becomes 7π/4.
        /// </summary>
        private static void NormalizeAngle(List<double> Angles, double Start, double Finish, double Value)
        {
            while (Value < 0)
                Value += Math.PI * 2;

            while (Value < Start)
                Value += Math.PI * 2;

            if (BetweenAngle(Start, Value, Finish))
            {
                Angles.Add(Value);
            }
        }

        private static void AddSection(List<TSection> Sections, double Start, double End)
        {
            Sections.Add(new TSection() { StartAngle = Start, EndAngle = End });
        }

        private static void SortAngles(List<double> Angles)
        {
            Angles.Sort();
        }

        /// <summary>
        /// Both bounds are inclusive, as in the double overload.
        /// </summary>
        public static bool InRange(int value, int minVal, int maxValue)
        {
            if (value < minVal) return false;
            if (value > maxValue) return false;
            return true;
        }

        public static bool InRange(double aProbe, double aMin, double aMax)
        {
            return (aProbe >= aMin && aProbe <= aMax);
        }

        private static bool InRange(double aProbeX, double aProbeY, double aMinX, double aMaxX, double aMinY, double aMaxY)
        {
            return InRange(aProbeX, aMinX, aMaxX) && InRange(aProbeY, aMinY, aMaxY);
        }

        /// <summary>
        /// CircleX and CircleY give the point at aAngle on a circle or ellipse around the centre.
        /// </summary>
        private static double CircleX(double aCentreX, double aRadius, double aAngle)
        {
            return aCentreX + Math.Cos(aAngle) * aRadius;
        }

        private static double CircleY(double aCentreY, double aRadius, double aAngle)
        {
            return aCentreY + Math.Sin(aAngle) * aRadius;
        }
        /// <summary>
        /// Finds the angles where the curve's X equals Match and adds those whose Y lies within
        /// TLMinY..TLMaxY and whose angle lies in the Start..End range.
        /// </summary>
        private static void AddExtentAngles(List<double> AngleExtents, double StartAngle, double EndAngle, double CentreX, double CentreY, double RadiusX, double RadiusY,
            double TLMinX, double TLMaxX, double TLMinY, double TLMaxY, double Match, out double MatchAngle)
        {

            // Acos needs an argument in -1..1, so Match must lie within CentreX plus or minus
            // RadiusX.
            if (InRange(Match, CentreX - RadiusX, CentreX + RadiusX))
            {
                // The X suggests we may find suitable angles at its extents.

                MatchAngle = Math.Acos((Match - CentreX) / RadiusX);

                // For example, CentreX 0, RadiusX 10 and Match 5 give acos(0.5) = π/3. The point's
                // Y is CentreY + RadiusY·sin(π/3).
                if (InRange(CircleY(CentreY, RadiusY, MatchAngle), TLMinY, TLMaxY))
                {
                    NormalizeAngle(AngleExtents, StartAngle, EndAngle, MatchAngle);
                }

                // Acos returns a value in 0..π, so the negated angle gives the other point with
                // the same X, mirrored below CentreY. MatchAngle is returned holding this negated
                // value.
                MatchAngle = -MatchAngle;
                if (InRange(CircleY(CentreY, RadiusY, MatchAngle), TLMinY, TLMaxY))
                {
                    NormalizeAngle(AngleExtents, StartAngle, EndAngle, MatchAngle);
                }
            }
            else
            {
                // The out parameter must be assigned, and 0 signals that there is no match.
                MatchAngle = 0;
            }
        }
    }
}
