using System;
using SVxConverter.NFF.Linework;
using SVxConverter.NFF.Types;
using TTMLib;
namespace SVxConverter.NFF.Utils
{
    public static partial class NFFUtils
    {
        /// <summary>
        /// Emits a first vertex, optional intermediate vertices, then a last vertex through
        /// DecompCallback. A segment no longer than Minimumlength, or one whose end vertex lacks a
        /// non-zero Alpha and Beta, becomes just its two end points.
        /// </summary>
        public static void DecomposeSmoothPolylineSegmentToPolyLine(TNFFLineworkSmoothedPolyLineVertexEntity StartPt, TNFFLineworkSmoothedPolyLineVertexEntity EndPt, double Minimumlength, double MaxSegmentLength, int MaxNumSegments, TDecompositionCallback DecompCallback)
        {
            double dChord = EndPt.X - StartPt.X;
            double dNorthingDiff = EndPt.Y - StartPt.Y;
            double dDist = HyPot(dChord, dNorthingDiff);
            // Written as !(dDist > Minimumlength) so that a NaN distance also takes the short
            // straight path.
            if (!(dDist > Minimumlength))
            {
                DecompCallback(StartPt.X, StartPt.Y, TDecompositionVertexLocation.dvlFirst);
                DecompCallback(EndPt.X, EndPt.Y, TDecompositionVertexLocation.dvlLast);
                return;
            }

            // The smoothing parameters come from the end vertex only; the start vertex's Alpha and
            // Beta are not read.
            double? alpha = EndPt.Alpha;
            double? beta = EndPt.Beta;

            DecompCallback(StartPt.X, StartPt.Y, TDecompositionVertexLocation.dvlFirst);

            if (alpha != null && alpha != 0 && beta != null && beta != 0)
            {
                double R = alpha.Value + beta.Value;
                double C = R + alpha.Value;

                // One piece per whole MaxSegmentLength plus one. For example, dDist 25 with
                // MaxSegmentLength 10 gives 3 pieces and 2 intermediate vertices. A result above
                // MaxNumSegments is capped.
                int NumSegments = (int)(dDist / MaxSegmentLength) + 1;
                if (NumSegments > MaxNumSegments)
                    NumSegments = MaxNumSegments;

                // With NumSegments 3, dInc is 1/3, so the intermediate vertices sit at fractions
                // 1/3 and 2/3 along the chord.
                double dInc = 1 / (double)NumSegments;     // Fractional increment to be applied to coordinates to be interpolated

                double dFraction = dInc;
                double s;
                double b;
                // Runs from 1 to NumSegments - 1 because the first and last vertices are emitted
                // outside the loop. Fraction 1 is never evaluated here.
                for (int i = 1; i < NumSegments; i++)
                {
                    s = Sqr(dFraction);
                    // b is the offset across the chord as a multiple of the chord length. At
                    // fraction 0 it is 0, and at fraction 1 it is R - C + alpha = 0, so the curve
                    // meets both end points.
                    b = R * s * dFraction - C * s + alpha.Value * dFraction;
                    double px = StartPt.X + dChord * dFraction;
                    double py = StartPt.Y + dNorthingDiff * dFraction;
                    if (b != 0)
                    {
                        // Adds b times the chord vector rotated a quarter turn, (-dy, dx). This
                        // moves the point sideways off the straight chord.
                        px = px - dNorthingDiff * b;
                        py = py + dChord * b;
                    }
                    DecompCallback(px, py, TDecompositionVertexLocation.dvlIntermediate);
                    dFraction += dInc;
                }
            }
            DecompCallback(EndPt.X, EndPt.Y, TDecompositionVertexLocation.dvlLast);
        }

        /// <summary>
        /// Interpolates a point a proportion of the way along a smoothed segment
        /// </summary>
        /// <param name="dx">X difference between the start and end of the segment</param>
        /// <param name="dy">Y difference between the start and end of the segment</param>
        /// <param name="R">Sum of the smoothing parameters</param>
        /// <param name="C">Sum of the smoothing parameters plus alpha</param>
        /// <param name="alpha">Alpha smoothing parameter</param>
        /// <param name="p1">Start point of the segment</param>
        /// <param name="multiplier">Fraction between 0 and 1 of the way along the segment</param>
        /// <param name="param1">Unused</param>
        /// <param name="param2">Unused</param>
        /// <returns>Coordinates of the interpolated point</returns>
        private static TXYZ Bezier3(double dx, double dy, double R, double C, double alpha, TNFFLineworkSmoothedPolyLineVertexEntity p1, double multiplier, TXYZ param1, TXYZ param2)
        {
            // Same formula as the loop in DecomposeSmoothPolylineSegmentToPolyLine; the two must
            // be kept in step if either one changes.
            double s = Sqr(multiplier);
            double b = R * s * multiplier - C * s + alpha * multiplier;
            TXYZ returnVal = new TXYZ();
            returnVal.X = p1.X + dx * multiplier;
            returnVal.Y = p1.Y + dy * multiplier;
            // Height is not interpolated, so Z is always null.
            returnVal.Z = null;
            if (b != 0)
            {
                returnVal.X = returnVal.X - dy * b;
                returnVal.Y = returnVal.Y + dx * b;
            }
            return returnVal;
        }
        /// <summary>
        /// Calculates the distance between a point and a line
        /// </summary>
        /// <param name="x">X coordinate of the point to find the distance to</param>
        /// <param name="y">Y coordinate of the point to find the distance to</param>
        /// <param name="x0">X coordinate of the start of the line</param>
        /// <param name="x1">X coordinate of the end of the line</param>
        /// <param name="y0">Y coordinate of the start of the line</param>
        /// <param name="y1">Y coordinate of the end of the line</param>
        /// <returns>The closest distance between the point and the line</returns>
        public static double DistToLine(double x, double y, double x0, double y0, double x1, double y1)
        {
            double xNear;
            double yNear;
            FindClosestPointOnLineFromPoint(x0, y0, x1, y1, x, y, out xNear, out yNear);
            double dDistX = xNear - x;
            double dDistY = yNear - y;
            return Math.Sqrt(dDistX * dDistX + dDistY * dDistY);
        }
        /// <summary>
        /// Returns true if the values are the same, using the default XY_TOL to check (may have to
        /// change this tolerance to 1mm if it's used for comparing elevations
        /// </summary>
        /// <param name="v1">First value</param>
        /// <param name="v2">Second value</param>
        /// <returns>True if the values are within XY_TOL of each other</returns>
        public static bool SameValue(double? v1, double? v2)
        {
            if (v1.HasValue != v2.HasValue)
                return false;

            if (!v1.HasValue)
                return true;

            // Both values are present at this point, so .Value cannot throw.
            return SameValue(v1.Value, v2.Value, XY_TOL);
        }
        public static bool SameValue(double v1, double v2)
        {
            return SameValue(v1, v2, XY_TOL);
        }
        public static bool SameValue(double v1, double v2, double tolerance)
        {
            // A strict comparison, so a difference exactly equal to tolerance counts as different.
            return (Math.Abs(v1 - v2) < tolerance);
        }
        public static bool IsZeroDistance(double distance)
        {
            return (Math.Abs(distance) < XY_TOL);
        }
        /// <summary>
        /// Calculates the closest point on a line to a point
        /// </summary>
        /// <param name="x0">X coordinate of the start of the line</param>
        /// <param name="y0">Y coordinate of the start of the line</param>
        /// <param name="x1">X coordinate of the end of the line</param>
        /// <param name="y1">Y coordinate of the end of the line</param>
        /// <param name="x">X coordinate of the point to find the closest point on the line to</param>
        /// <param name="y">Y coordinate of the point to find the closest point on the line to</param>
        /// <param name="xNear">X coordinate of the closest point on the line</param>
        /// <param name="yNear">Y coordinate of the closest point on the line</param>
        public static void FindClosestPointOnLineFromPoint(double x0, double y0, double x1, double y1, double x, double y, out double xNear, out double yNear)
        {
            // Handle point or vertical line cases
            if (IsZeroDistance(x1 - x0) && IsZeroDistance(y1 - y0)) { xNear = x0; yNear = y0; return; }
            // A near-vertical line would make the slope m below blow up, so it is handled
            // separately. The result is clamped to the segment's Y range.
            if (IsZeroDistance(x1 - x0))
            {
                xNear = x0;
                if (y > y0 && y > y1)
                    yNear = Math.Max(y0, y1);
                else if (y < y0 && y < y1)
                    yNear = Math.Min(y0, y1);
                else
                    yNear = y;
                return;
            }
            // Handle horizontal line cases
            if (IsZeroDistance(y1 - y0))
            {
                yNear = y0;
                if (x > x0 && x > x1)
                    xNear = Math.Max(x0, x1);
                else if (x < x0 && x < x1)
                    xNear = Math.Min(x0, x1);
                else
                    xNear = x;
            }
            else
            {
                // Reached only when both dx and dy exceed XY_TOL, so m is finite and non-zero,
                // which the division by m in the next two lines relies on.
                double m = (y0 - y1) / (x0 - x1);
                double c = (y1 - m * x1);   // Equation of line is y = m*x+c (hz line y = y0, vert line x = x0) 
                // c2 is the intercept of the perpendicular through (x, y), whose slope is -1/m.
                // xNear is where that perpendicular meets y = m*x + c.
                double c2 = (y + x / m);
                xNear = (c2 - c) / (1 / m + m);
                // Clamps to the nearer end of the segment by X alone, so the result lies on the
                // segment rather than on the infinite line.
                if ((xNear > x0 && xNear > x1) || xNear < x0 && xNear < x1)
                {   // the nearest point is an end point
                    if (xNear > x0 && xNear > x1)
                        xNear = Math.Max(x0, x1);
                    else
                        xNear = Math.Min(x0, x1);
                }
                yNear = m * xNear + c;
            }
        }
        /// <summary>
        /// Finds the line intersection point between one line plus azimuth and another
        /// </summary>
        /// <param name="p1x">X coordinate of the start of the first line</param>
        /// <param name="p1y">Y coordinate of the start of the first line</param>
        /// <param name="az1">Azimuth (direction) of the first line in radians</param>
        /// <param name="p2x">X coordinate of the start of the second line</param>
        /// <param name="p2y">Y coordinate of the start of the second line</param>
        /// <param name="az2">Azimuth (direction) of the second line in radians</param>
        /// <param name="x">X coordinate of the intersection</param>
        /// <param name="y">Y coordinate of the intersection</param>
        /// <returns>True if the lines intersect</returns>
        public static bool LineXLine(double p1x, double p1y, double az1, double p2x, double p2y, double az2, out double x, out double y)
        {
            double c, s, t, dx, dy;
            double zero_tolerance = (double)1e-8;
            s = Math.Sin(az1);
            c = Math.Cos(az1);
            double v, w, denom;
            w = Math.Sin(az2);
            v = Math.Cos(az2);
            // The denominator is the sine of the angle between the two directions. Near zero means
            // the lines are parallel or coincident, and in that case the output is reported as (0,
            // 0) with false.
            denom = v * s - c * w;
            if (denom > -zero_tolerance && denom < zero_tolerance)
            {
                x = 0;
                y = 0;
                return false;
            }
            dx = p2x - p1x;
            dy = p2y - p1y;

            // t is the signed distance along the first line from p1, so the intersection may lie
            // behind p1.
            t = (v * dy - w * dx) / denom;
            x = p1x + c * t;
            y = p1y + s * t;
            return true;
        }
        /// <summary>
        /// Finds the vertical distance between two points
        /// </summary>
        public static bool VerticalDistance(double? p1z, double? p2z, out double? dz)
        {
            if (p1z is null || p2z is null)
            {
                dz = null;
                return false;
            }
            // dz is p1 minus p2, so it is positive when the first point is higher.
            dz = p1z - p2z;
            return true;
        }
        public static double? Azimuth(double p1x, double p1y, double p2x, double p2y)
        {
            double? dAzimuth;
            // Gives null when the two points coincide exactly.
            Inverse(p1x, p1y, p2x, p2y, out dAzimuth);
            return dAzimuth;
        }
        public static double Inverse(double p1x, double p1y, double p2x, double p2y)
        {
            // Only the length is returned, so the order of the points does not matter here.
            double dx = p1x - p2x;
            double dy = p1y - p2y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Calculate the inverse (distance and azimuth) between two points
        /// </summary>
        /// <returns>Distance</returns>
        public static double Inverse(double p1x, double p1y, double p2x, double p2y, out double? dAzimuth)
        {
            double dx;
            double dy;
            return Inverse(p1x, p1y, p2x, p2y, out dAzimuth, out dx, out dy);
        }
        /// <summary>
        /// Calculates the difference between two X and Y coordinates, and finds the distance and azimuth of the line between them
        /// </summary>
        public static double Inverse(double p1x, double p1y, double p2x, double p2y, out double? dAzimuth, out double dx, out double dy)
        {
            dx = p2x - p1x;
            dy = p2y - p1y;

            double dist = Math.Sqrt(dx * dx + dy * dy);
            // An exact zero test, not a tolerance check: points a tiny distance apart still get an
            // azimuth.
            if (dist == 0)
            {
                dAzimuth = null;
                return 0;
            }
            // Atan2(dy, dx) measures the angle from the +X axis counter-clockwise, in the range
            // -PI to PI. Pass it through Mod2PI if 0 to 2 PI is needed. Traverse2D uses the same
            // convention.
            dAzimuth = Math.Atan2(dy, dx);
            return dist;
        }
        /// <summary>
        /// Returns the given value in the range of 0 - 2 PI
        /// </summary>
        /// <param name="x">Value to adjust</param>
        /// <returns>Value in the range of 0 - 2 PI</returns>
        public static double Mod2PI(double x)
        {
            // C# % keeps the sign of the dividend, so a negative input stays negative and is
            // shifted up below. For example, -PI/2 becomes 3PI/2.
            x %= 2 * Math.PI;
            if (x < 0)
                x += 2 * Math.PI;
            return x;
        }
        public static double? Mod2PI(double? x)
        {
            if (x == null)
                return null;
            else
                return Mod2PI(x.Value);
        }
        /// <summary>
        /// Finds the cross product of 3 Cartesian points AB and AC
        /// </summary>
        /// <param name="Ax">X coordinate of point A</param>
        /// <param name="Ay">Y coordinate of point A</param>
        /// <param name="Cx">X coordinate of point C</param>
        /// <param name="Cy">Y coordinate of point C</param>
        /// <param name="Bx">X coordinate of point B</param>
        /// <param name="By">Y coordinate of point B</param>
        /// <returns>Cross product of AB x AC</returns>
        public static double CrossProduct(double Ax, double Ay,
                           double Cx, double Cy,
                           double Bx, double By)
        {
            // Despite the parameter names, this is (A - C) x (B - C), the cross product taken
            // about point C.
            return (Ax - Cx) * (By - Cy) - (Ay - Cy) * (Bx - Cx);
        }
        /// <summary>
        /// Determines which side of the line (p1x, p1y) - (p2x, p2y) the point (x, y) lies on
        /// </summary>
        /// <param name="x">X coordinate of the point to find the side of</param>
        /// <param name="y">Y coordinate of the point to find the side of</param>
        /// <param name="p1x">X coordinate of the start of the line, facing towards p2</param>
        /// <param name="p1y">Y coordinate of the start of the line, facing towards p2</param>
        /// <param name="p2x">X coordinate of the end of the line</param>
        /// <param name="p2y">Y coordinate of the end of the line</param>
        /// <returns>ST_LEFT, ST_RIGHT or ST_ON</returns>
        public static SideType GetSideOfLine(double x, double y, double p1x, double p1y, double p2x, double p2y)
        {
            // Computes (p2 - p1) x (pt - p1). A positive value means the point is
            // counter-clockwise of the direction p1 to p2, which is the left side when X is east
            // and Y is north.
            double c = CrossProduct(p2x, p2y, p1x, p1y, x, y);
            // The XY_TOL threshold here is applied to an area-like product, not to a distance, so
            // the ON band widens as the line gets longer.
            if (IsZeroDistance(c)) return SideType.ST_ON;   // 0
            if (c > 0) return SideType.ST_LEFT;     // Positive
            return SideType.ST_RIGHT;       // Negative
        }
        /// <summary>
        /// Moves a point a certain distance in a certain direction
        /// </summary>
        /// <param name="x">X coordinate of the start of the line</param>
        /// <param name="y">Y coordinate of the start of the line</param>
        /// <param name="dAzimuth">Azimuth (direction) of the line in radians</param>
        /// <param name="dDist">Distance to move the point</param>
        /// <param name="newX">Resulting X coordinate of the point after moving</param>
        /// <param name="newY">Resulting Y coordinate of the point</param>
        public static void Traverse2D(double x, double y, double? dAzimuth, double dDist, out double newX, out double newY)
        {
            // A null azimuth, such as the one Inverse returns for coincident points, leaves the
            // point where it is.
            if (dAzimuth == null) { newX = x; newY = y; return; }

            double dx;
            double dy;
            dx = dDist * Math.Cos(dAzimuth.Value);
            dy = dDist * Math.Sin(dAzimuth.Value);

            // Snaps cosine and sine round-off to zero so that moves along the axes give exact
            // coordinates.
            if (IsZeroDistance(dx))
                dx = 0;
            if (IsZeroDistance(dy))
                dy = 0;

            newX = x + dx;
            newY = y + dy;
        }
    }
}
