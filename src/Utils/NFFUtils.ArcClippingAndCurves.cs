using System;
using System.Collections.Generic;
using System.Linq;


using SVxConverter.NFF.Types;

using TTMLib;


namespace SVxConverter.NFF.Utils
{
    //helper/utility routines, mainly used for dealing with numeric/curve stuff and NFF <-> SVx conversion
    public static partial class NFFUtils
    {
        //helper routine for clarity:
        private static void HandleClipping(List<double> retValArr, double aStartAngle, double aEndAngle,
            double aCenterX, double aCenterY, double aRadiusX, double aRadiusY, double aMinX, double aMaxX,
            double aYValue, out double unknownAngleForYValue)
        {
            if (InRange(aYValue, aCenterY - aRadiusY, aCenterY + aRadiusY))
            {
                unknownAngleForYValue = Math.Asin((aYValue - aCenterY) / aRadiusY);
            }
            else
            {
                // The horizontal line misses the ellipse, so there is no crossing. The zero
                // written out here is not a real angle, and callers ignore it.
                unknownAngleForYValue = 0;
                return;
            }

            if (InRange(CircleX(aCenterX, aRadiusX, unknownAngleForYValue), aMinX, aMaxX))
            {
                NormalizeAngle(retValArr, aStartAngle, aEndAngle, unknownAngleForYValue);
            }

            // Asin only gives angles in [-PI/2, PI/2]. The other angle with the same sine, PI
            // minus it, covers the left half of the ellipse, so both are tested against the X
            // range.
            unknownAngleForYValue = Math.PI - unknownAngleForYValue;
            if (InRange(CircleX(aCenterX, aRadiusX, unknownAngleForYValue), aMinX, aMaxX))
            {
                NormalizeAngle(retValArr, aStartAngle, aEndAngle, unknownAngleForYValue);
            }
        }

        //"Clips" an arc to a rectangle. that is, returns the sections of the arc which are within
        //the rectangle (this is done for "Bounding Boxes" of arcs)
        public static List<TSection> ClipArcToRect(double aCenterX,
            double aCenterY, double aRadiusX, double aRadiusY, double aStartAngle,
            double aEndAngle, double aMinX, double aMinY, double aMaxX, double aMaxY)
        {
            return ClipArcToRect(aCenterX, aCenterY, aRadiusX, aRadiusY, aStartAngle, aEndAngle, aMinX, aMinY, aMaxX,
                aMaxY, false);
        }

        /// <summary>
        /// Overload that takes the direction. A clockwise arc has its angles swapped so the sweep
        /// is counter-clockwise, then each section is flipped back so it runs from the larger angle
        /// to the smaller.
        /// </summary>
        public static List<TSection> ClipArcToRect(double aCenterX,
            double aCenterY, double aRadiusX, double aRadiusY, double aStartAngle,
            double aEndAngle, double aMinX, double aMinY, double aMaxX, double aMaxY, bool aClockwise)
        {
            List<TSection> lRetVal;

            var lRetValArr = new List<double>();

            if (aClockwise)
            {
                NFFUtils.Swap(ref aStartAngle, ref aEndAngle);
            }

            // Equal angles are a whole circle. It runs a full turn from the first of its four
            // extreme points that lies outside the rectangle, so that no section runs across its
            // start. Where all four lie inside, so does the circle: one section from the start to itself.
            if (aStartAngle == aEndAngle)
            {
                for (var lQuarter = 0; lQuarter < 4; lQuarter++)
                {
                    var lAngle = lQuarter * Math.PI / 2;
                    if (!InRange(CircleX(aCenterX, aRadiusX, lAngle), CircleY(aCenterY, aRadiusY, lAngle), aMinX, aMaxX, aMinY, aMaxY))
                    {
                        aStartAngle = lAngle;
                        aEndAngle = lAngle + Math.PI * 2;
                        break;
                    }
                }

                if (aStartAngle == aEndAngle)
                {
                    return new List<TSection> { new TSection() { StartAngle = aStartAngle, EndAngle = aEndAngle } };
                }
            }

            // Shifts both ends by a full turn so the start is non-negative while the sweep is
            // kept. An end still below the start then gets one more turn, so the sweep always runs
            // from start up to end.
            if (aStartAngle < 0)
            {
                aStartAngle += Math.PI * 2;
                aEndAngle += Math.PI * 2;
            }

            if (aEndAngle < aStartAngle)
            {
                aEndAngle += Math.PI * 2;
            }

            //only add end points which are actually IN
            if (InRange(CircleX(aCenterX, aRadiusX, aStartAngle),
                    CircleY(aCenterY, aRadiusY, aStartAngle), aMinX, aMaxX, aMinY, aMaxY))
            {
                NormalizeAngle(lRetValArr, aStartAngle, aEndAngle, aStartAngle);
            }

            if (InRange(CircleX(aCenterX, aRadiusX, aEndAngle),
                    CircleY(aCenterY, aRadiusY, aEndAngle), aMinX, aMaxX, aMinY, aMaxY))
            {
                NormalizeAngle(lRetValArr, aStartAngle, aEndAngle, aEndAngle);
            }

            // Boundaries are tested in order: left edge, bottom, right edge, top. Crossings are
            // sorted later, so the order does not matter; NormalizeAngle keeps duplicates.
            AddExtentAngles(lRetValArr, aStartAngle, aEndAngle, aCenterX, aCenterY, aRadiusX, aRadiusY, aMinX,
                aMaxX, aMinY, aMaxY, aMinX, out var UnknownAngle);
            HandleClipping(lRetValArr, aStartAngle, aEndAngle, aCenterX, aCenterY, aRadiusX, aRadiusY, aMinX, aMaxX,
                aMinY, out UnknownAngle);
            AddExtentAngles(lRetValArr, aStartAngle, aEndAngle, aCenterX, aCenterY, aRadiusX, aRadiusY, aMinX,
                aMaxX, aMinY, aMaxY, aMaxX, out UnknownAngle);
            HandleClipping(lRetValArr, aStartAngle, aEndAngle, aCenterX, aCenterY, aRadiusX, aRadiusY, aMinX, aMaxX,
                aMaxY, out UnknownAngle);

            SortAngles(lRetValArr);

            lRetVal = new List<TSection>();

            var i = 0;
            // Sorted crossings pair up as (0,1), (2,3) and so on, each pair bounding a stretch of
            // arc inside the rectangle. An odd count leaves the last angle unpaired and dropped;
            // fewer than two angles gives an empty list. A pair of equal angles is a point where
            // the arc touches an edge, and bounds no section.
            while (i < (lRetValArr.Count() - 1))
            {
                if (!NFFUtils.IsOdd(i) && lRetValArr[i] != lRetValArr[i + 1])
                {
                    if (aClockwise)
                    {
                        AddSection(lRetVal, lRetValArr[i + 1], lRetValArr[i]);
                    }
                    else
                    {
                        AddSection(lRetVal, lRetValArr[i], lRetValArr[i + 1]);
                    }
                }

                i += 1;
            }

            return lRetVal;
        }

        public static bool IsOdd(int value)
        {
            return value % 2 != 0;
        }

        //this routine figures out the distance from the supplied curve as well as
        //the parameterization of the x and y values as a t (curve parameterization) of the curve, given
        //start and end points, the alpha, the beta, and the point to test
        public static void DistanceToNFFCurve(double CurveSegmentStartX,
            double CurveSegmentStartY, double CurveSegmentEndX, double CurveSegmentEndY,
            double PointToTestX, double PointToTestY, double Alpha, double Beta,
            out double? offset, out double? T)
        {
            double m, nv, ol, y1C;

            try
            {
                var lTemp = CurveSegmentEndX - CurveSegmentStartX;

                var d = Sqr(TTMMathUtils.HYPOT(lTemp, CurveSegmentEndY - CurveSegmentStartY));

                // 2.0 lies outside the 0..1 range of the curve parameter and marks "no projection"
                // when the segment is too short. A negative discriminant instead reports T as
                // null.
                T = 2.0;

                //if the difference between the X's  and between the Y's of the points is too small to
                //worry about:
                if (d < XY_TOL)
                {
                    offset = null;
                    return;
                }

                var lTemp2 = PointToTestX - CurveSegmentStartX;

                var lTemp3 = PointToTestY - CurveSegmentStartY;
                // lTemp4 and lTemp5 are the point's coordinates in the chord frame, scaled by 1/d,
                // d being the squared chord length, so that the chord runs from 0 to 1.
                // lTemp4 is the perpendicular (cross) part and lTemp5 the along-chord (dot) part.
                // For a chord from (0,0) to (2,0) and point (1,1), d=4, so lTemp4=0.5 and lTemp5=0.5.
                var lTemp4 = ((lTemp * lTemp3) - (CurveSegmentEndY - CurveSegmentStartY) * lTemp2) / d;

                var lTemp5 = (lTemp * lTemp2 + (CurveSegmentEndY - CurveSegmentStartY) * lTemp3) / d;

                // A point lying on the chord line is projected straight onto its own along-chord
                // position. This also avoids dividing by lTemp4 below.
                if (Math.Abs(lTemp4) < 0.00000001)
                {
                    y1C = lTemp5;
                }
                else if (Math.Abs(Alpha + Beta) < 0.00000001)
                {
                    y1C = (lTemp4 * Alpha + lTemp5) / (2 * lTemp4 * Alpha + 1);
                }
                else
                {
                    double a;
                    var va = -3 * (Alpha + Beta);
                    var b = 1 / lTemp4 + 4 * Alpha + 2 * Beta;
                    m = -(Alpha + lTemp5 / lTemp4);
                    var d1 = b * b - 4 * va * m;
                    if (d1 < 0)
                    {
                        offset = null;
                        T = null;
                        return;
                    }
                    else if (lTemp4 < 0)
                    {
                        // Picks the quadratic root by which side of the chord the point is on, so
                        // the root chosen matches the side the curve bulges toward.
                        a = (-b - Math.Sqrt(d1)) / (2 * va);
                    }
                    else
                    {
                        a = (-b + Math.Sqrt(d1)) / (2 * va);
                    }

                    y1C = a;
                }

                offset = Math.Sqrt(lTemp4 * lTemp4 + (lTemp5 - y1C) * (lTemp5 - y1C));

                ol = Alpha * y1C;
                nv = Sqr(y1C);
                ol -= (2 * Alpha + Beta) * nv;
                ol += (Alpha + Beta) * nv * y1C;

                // The sign of offset follows the side of the chord, with points where lTemp4 > 0
                // coming out negative. It is then scaled by the chord length, the square root of d.
                if (lTemp4 > 0)
                {
                    offset = -(offset - ol);
                }
                else
                {
                    offset = offset + ol;
                }

                offset = offset * Math.Sqrt(d);
                T = y1C;
            }
            catch (ArithmeticException)
            {
                offset = null;
                T = 2;
            }
        }

        //given the starting and ending points and the "In" (azimuth at start) and "out" (azimuth at end),
        //this routine will calculate the Alpha and Beta for the curve
        public static void CalcNFFCurveCoefficients(double CurveSegmentStartX, double CurveSegmentStartY,
            double CurveSegmentEndX, double CurveSegmentEndY, double AzimuthAtStart, double AzimuthAtEnd,
            out double? Alpha, out double? Beta)
        {
            double d, f, v;

            var x = CurveSegmentEndX - CurveSegmentStartX;
            // When the X difference is close to zero, f is set to the chord's azimuth straight,
            // 0 due north or PI due south, rather than the PI/2-minus-atan2 azimuth of the chord.
            if (Math.Abs(x) < 5.4E-20)
            {
                f = CurveSegmentEndY < CurveSegmentStartY ? Math.PI : 0;
            }
            else
            {
                f = (Math.PI / 2) - Math.Atan2(CurveSegmentEndY - CurveSegmentStartY, CurveSegmentEndX - CurveSegmentStartX);
            }

            d = AzimuthAtStart - f;
            v = AzimuthAtEnd - f;
            // Each coefficient is the negated sine of the end direction measured from the chord
            // azimuth. A direction along the chord gives 0, and one 90 degrees clockwise from it
            // gives -1.
            Alpha = Math.Sin(0 - d);
            Beta = Math.Sin(0 - v);
        }

        public static void NormalizeAngles(ref double a1, ref double a2)
        {
            a1 = Mod2PI(a1);
            a2 = Mod2PI(a2);

            // When the two angles are more than half a turn apart, a turn is added to the smaller
            // one so their difference is the short way round. For example, 0.1 and 6.2 become
            // 6.383 and 6.2.
            if (Math.Abs(a1 - a2) > Math.PI)
            {
                if (a1 > a2)
                {
                    a2 = a2 + 2 * Math.PI;
                }
                else
                {
                    a1 = a1 + 2 * Math.PI;
                }
            }
        }

        //determine the length of the specified arc:
        public static double ArcLength(double radius, double startAngle, double endAngle, bool isCW)
        {
            if (isCW)
            {
                NFFUtils.Swap(ref startAngle, ref endAngle);
            }

            // The length in the given sense: with a clockwise arc's ends swapped, the sweep
            // anticlockwise from start to end, 0 to 2 PI.
            var answer = Mod2PI(endAngle - startAngle) * radius;
            return answer;
        }

        //Hypotenuse = the square root of (the square of one side plus the square of the other)
        //in other words, it gives you the hypotenuse of a triangle given 2 sides
        public static double HyPot(double x, double y)
        {
            return Math.Sqrt(x * x + y * y);
        }

        //calculates the actual position of the curve at the given T (parameterization coordinate), and
        //with the specified offset as well as the Alpha and Beta for the original curve.  "T" is the 
        //point on the curve, "offset" is the normal to it.  So, if you say T=0.0, offset=10 you'll
        //get something within 10 of the original curve's starting point, in the direction of the curve's
        //normal.
        public static void CalcNFFCurvePosFromParmAndOfs(double CurveSegmentStartX, double CurveSegmentStartY,
            double CurveSegmentEndX, double CurveSegmentEndY, double Alpha, double Beta, double t, double Offset,
            out double? x, out double? y)
        {
            var lTemp = CurveSegmentEndX - CurveSegmentStartX;
            var lTemp3 = CurveSegmentEndY - CurveSegmentStartY;
            var lTemp4 = -lTemp3;
            var lTemp5 = Sqr(t) * 3 * (Alpha + Beta) - t * 2 * (2 * Alpha + Beta) + Alpha;

            var lTemp6 = lTemp + lTemp5 * lTemp4;
            var lTemp7 = lTemp3 + lTemp5 * lTemp;
            var d = HyPot(lTemp6, lTemp7) / HyPot(lTemp, lTemp3);
            var lTemp8 = -lTemp7 / d;
            var lTemp9 = lTemp6 / d;
            // Offset is divided by the chord length to match the normalised curve terms. It is
            // negated so its sign follows the convention of DistanceToNFFCurve.
            Offset = -(Offset / HyPot(lTemp, lTemp3));

            var lTemp10 = t * Sqr(t) * (Alpha + Beta) - Sqr(t) * (2 * Alpha + Beta) + t * Alpha;
            y = CurveSegmentStartY + t * lTemp3 + (Offset + lTemp10) * lTemp9;
            x = CurveSegmentStartX + t * lTemp + (Offset + lTemp10) * lTemp8;
        }

        //this routine takes two bytes representing the "Major and Minor" revision numbers
        //of an NFF file and sets the appropriate TNFFFileVersions value (returns false if the
        //version is unknown)

        public static bool SetFileVersionFromMinorMajorVersionNumbers(byte MajorVer, byte MinorVer,
            out TNFFFileVersions fileVersion)
        {
            // MAKEWORD takes the low byte first, so major 1 and minor 3 give 0x103. Only 1.0
            // through 1.6 are recognised.
            var lVerNum = StreamHelper.MAKEWORD(MinorVer, MajorVer);
            switch (lVerNum)
            {
                case 0x100:
                    fileVersion = TNFFFileVersions.nffVersion1_0;
                    return true;
                case 0x101:
                    fileVersion = TNFFFileVersions.nffVersion1_1;
                    return true;
                case 0x102:
                    fileVersion = TNFFFileVersions.nffVersion1_2;
                    return true;
                case 0x103:
                    fileVersion = TNFFFileVersions.nffVersion1_3;
                    return true;
                case 0x104:
                    fileVersion = TNFFFileVersions.nffVersion1_4;
                    return true;
                case 0x105:
                    fileVersion = TNFFFileVersions.nffVersion1_5;
                    return true;
                case 0x106:
                    fileVersion = TNFFFileVersions.nffVersion1_6;
                    return true;
                default:
                    fileVersion = TNFFFileVersions.nffVersion_Undefined;
                    return false;
            }
        }

        //returns just the filename (e.g. Foo.bar) of a path (e.g. c:\foo\bar\foo.bar):
        public static string GetFileNameForPath(string path)
        {
            // Only backslashes separate parts, so a path using '/' comes back whole. Blank parts
            // are dropped, so a trailing backslash still yields the last name. A path made only of
            // separators leaves an empty array, and the index below then throws.
            var lTokens = path.Split('\\');
            var lFilteredTokens = lTokens.Where(token => !String.IsNullOrWhiteSpace(token)).ToArray();

            return lFilteredTokens[lFilteredTokens.Count() - 1];
        }
    }
}
