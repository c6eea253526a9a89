using SVxConverter.NFF.Linework;
using SVxConverter.NFF.Types;
using System;
using System.Linq;
using TTMLib.TriStore;
using TTMLib;

namespace SVxConverter.NFF.Utils
{
    public static partial class NFFUtils
    {
        #region Computation and Geometry Methods

        /// <summary>
        /// Computes the Down and Out values for a given point
        /// </summary>
        /// <param name="bProjectionMustBetweenPoints">
        /// if set, then will return false if the point won't project to between the points.  
        /// Post it's checking, px, py will contain the orthogonal projection of the point to the line
        /// </param>
        public static bool ComputeDownAndOut(
                double p1x, double p1y, double? p1z,
                double p2x, double p2y, double? p2z,
                double x, double y, double? z,
                out double dDown, out double dOut, out double? dElev,
                out double px, out double py, bool bProjectionMustBetweenPoints)
        {
            double brng;
            double t;
            double pt;

            // dElev comes from the endpoint elevations only and is left null when VerticalDistance
            // reports failure.
            bool z_ok = VerticalDistance(p1z, p2z, out dElev);
            if (!z_ok)
                dElev = null;

            // A null azimuth means a degenerate segment, so every output is zeroed and the point
            // is rejected.
            double? azim = Azimuth(p1x, p1y, p2x, p2y);
            if (!azim.HasValue)
            {
                px = py = dOut = dDown = 0;
                dElev = null;
                return false;
            }
            double angle = azim.Value;

            // Bearing perpendicular to the segment, used to drop the point onto the line.
            brng = Mod2PI(angle + (Math.PI / 2));
            LineXLine(p1x, p1y, angle, x, y, brng, out px, out py);
            double d1 = Inverse(p1x, p1y, px, py);
            double d2 = Inverse(px, py, p2x, p2y);
            double d3 = Inverse(p1x, p1y, p2x, p2y);
            // Projection lies between the endpoints only when the two part lengths add up to the
            // whole segment length, within XY_TOL.
            if (bProjectionMustBetweenPoints && Math.Abs(d1 + d2 - d3) > XY_TOL)
            {
                px = py = dOut = dDown = 0;
                dElev = null;
                return false;
            }

            dDown = d1;
            dOut = Inverse(px, py, x, y);
            // The side test signs the offset, so a point on side 0 gets a negative dOut.
            if (GetSideOfLine(x, y, p1x, p1y, p2x, p2y) == 0)
                dOut = -dOut;
            // Builds a line through p1 perpendicular to the segment, 1000 units long. Testing the
            // point against it gives a negative dDown when the projection falls behind p1.
            Traverse2D(p1x, p1y, brng, 1000, out t, out pt);
            if (GetSideOfLine(x, y, p1x, p1y, t, pt) == 0)
                dDown = -dDown;
            return true;
        }

        /// <summary>
        /// Computes the point at the given distance and angle from a start point
        /// </summary>
        internal static void ComputePolarPointNullable(double X, double Y, out double? NewX, out double? NewY, double Angle, double Distance)
        {
            double nx;
            double ny;
            ComputePolarPoint(X, Y, out nx, out ny, Angle, Distance);
            NewX = nx;
            NewY = ny;
        }

        /// <summary>
        /// Computes the point at the given distance and angle from a start point
        /// </summary>
        internal static void ComputePolarPoint(double X, double Y, out double NewX, out double NewY, double Angle, double Distance)
        {
            NewX = X + Distance * Math.Cos(Angle);
            NewY = Y + Distance * Math.Sin(Angle);
        }

        /// <summary>
        /// Computes the bearing and the distance from the first point to the second point
        /// </summary>
        internal static void ComputeBearingAndDistanceNullable(double X1, double Y1, double X2, double Y2, out double? Bearing, out double? Distance)
        {
            double brg;
            double dist;
            ComputeBearingAndDistance(X1, Y1, X2, Y2, out brg, out dist);
            Bearing = brg;
            Distance = dist;
        }

        /// <summary>
        /// Computes the bearing and the distance from the first point to the second point
        /// </summary>
        internal static void ComputeBearingAndDistance(double X1, double Y1, double X2, double Y2, out double Bearing, out double Distance)
        {
            double dy = Y2 - Y1;
            double dx = X2 - X1;
            Distance = Math.Sqrt(dy * dy + dx * dx);
            // Atan2(dx, dy) measures the bearing from the +Y axis, so dx=1, dy=0 gives PI/2.
            // ComputePolarPoint instead measures Angle from the +X axis through Cos for X.
            Bearing = Math.Atan2(dx, dy);
        }

        #endregion
        #region Vectorisation

        private static void VectoriseSmoothSegmentChord(
        double ATolerance,
        double DeltaX, double DeltaY, double AlphaPlusBeta, double AlphaPlusBetaPlusAlpha, double Alpha,
        TNFFLineworkSmoothedPolyLineVertexEntity PrevVertex, double StartParam, double EndParam,
        TXYZ StartPoint, TXYZ EndPoint, TDecompositionCallback DecompCallback)
        {
            // Splits the parameter range at its midpoint. Recursion stops only once the curve's
            // mid point is within ATolerance of the chord.
            double MidParam = (StartParam + EndParam) / 2.0;
            TXYZ MidArcPoint = Bezier3(DeltaX, DeltaY, AlphaPlusBeta, AlphaPlusBetaPlusAlpha, Alpha, PrevVertex, MidParam, StartPoint, EndPoint);

            if (Math.Abs(TriCalcs.GetPointOffset(StartPoint, EndPoint, MidArcPoint)) > ATolerance)
            {
                // Left half first, then the mid point, then the right half, so the callback
                // receives vertices in order along the curve.
                VectoriseSmoothSegmentChord(ATolerance, DeltaX, DeltaY, AlphaPlusBeta, AlphaPlusBetaPlusAlpha, Alpha, PrevVertex, StartParam, MidParam, StartPoint, MidArcPoint, DecompCallback);
                DecompCallback(MidArcPoint.X.Value, MidArcPoint.Y.Value, TDecompositionVertexLocation.dvlIntermediate);
                VectoriseSmoothSegmentChord(ATolerance, DeltaX, DeltaY, AlphaPlusBeta, AlphaPlusBetaPlusAlpha, Alpha, PrevVertex, MidParam, EndParam, MidArcPoint, EndPoint, DecompCallback);
            }
        }

        public static void VectoriseSmoothPolylineTolerance(TNFFLineworkSmoothedPolyLineEntity SmoothPolyline, double ATolerance, TDecompositionCallback DecompCallback)
        {
            double Alpha, Beta, AlphaPlusBeta, AlphaPlusBetaPlusAlpha, dx, dy;
            TXYZ InsertPoint, Point;

            // First() throws on an empty vertex list. Vertex starts as the last vertex, so a
            // single-vertex polyline reports the same point as first and last.
            TNFFLineworkSmoothedPolyLineVertexEntity Prev = SmoothPolyline.Vertices.First();
            TNFFLineworkSmoothedPolyLineVertexEntity Vertex = SmoothPolyline.Vertices.Last();

            DecompCallback(Prev.X, Prev.Y, TDecompositionVertexLocation.dvlFirst);

            for (int i = 0; i < SmoothPolyline.Vertices.Count - 1; i++)
            {
                Vertex = SmoothPolyline.Vertices[i + 1];
                dx = Vertex.X - Prev.X;
                dy = Vertex.Y - Prev.Y;
                // Alpha and Beta must be set on every vertex after the first, or Value throws.
                Alpha = Vertex.Alpha.Value;
                Beta = Vertex.Beta.Value;

                // When Alpha or Beta is zero the segment is emitted as a straight chord, with no
                // intermediate points.
                if (Alpha != 0 && Beta != 0)
                {
                    AlphaPlusBeta = Alpha + Beta;
                    AlphaPlusBetaPlusAlpha = AlphaPlusBeta + Alpha;
                    Point = new TXYZ((double?)Prev.X, (double?)Prev.Y, Prev.Z);
                    InsertPoint = new TXYZ((double?)Vertex.X, (double?)Vertex.Y, Vertex.Z);
                    VectoriseSmoothSegmentChord(ATolerance, dx, dy, AlphaPlusBeta, AlphaPlusBetaPlusAlpha, Alpha, Prev, 0, 1, Point, InsertPoint, DecompCallback);
                }

                // Every vertex except the final one is intermediate. The final vertex is reported
                // as dvlLast after the loop.
                if (i < SmoothPolyline.Vertices.Count - 2)
                    DecompCallback(Vertex.X, Vertex.Y, TDecompositionVertexLocation.dvlIntermediate);

                Prev = Vertex;
            }

            DecompCallback(Vertex.X, Vertex.Y, TDecompositionVertexLocation.dvlLast);
        }

        #endregion

        #region Bearings and Angle Manipulation Methods

        internal static double? Mod2PINullable(double? id)
        {
            if (!id.HasValue)
                return id;

            // The % operator keeps the sign of the dividend, so negatives are shifted up, for
            // example -PI/2 becomes 3PI/2.
            double d = id.Value % (Math.PI * 2.0);
            if (d < 0.0)
                d += Math.PI * 2.0;
            return d;
        }

        public static double NormalizeDeflection(double Angle)
        {
            double? result = Mod2PINullable(Angle);

            if (!result.HasValue)
                return double.NaN;
            // Maps the angle into [-PI, PI), for example 3PI/2 becomes -PI/2.
            if (result.Value >= Math.PI)
                return result.Value - Math.PI * 2.0;
            return result.Value;
        }

        #endregion
        #region "Small Angle" and "Small Distance" Methods
 
        /// <summary>
        /// Computes the delta between two angles, which can be either a positive or a negative delta
        /// </summary>
        /// <remarks>Assumes the difference to be less than PI * 2.0 radians</remarks>
        public static double anglediff(double angle2, double angle1)
        {
            // The result stays in [0, 2PI) when both inputs are in that range. For example,
            // angle2=0.1 and angle1=6.2 give about 0.183.
            if (angle1 > angle2)
            {
                return ((Math.PI * 2.0) - angle1) + angle2;
            }
            else
                return angle2 - angle1;
        }

        /// <summary>
        /// Computes the included angle between the line from Xs, Ys to Cx, Cy and
        /// the line from Cx,Cy to Ex,Ey
        /// </summary>
        /// <returns>Angle</returns>
        public static double CalcIncludedAngle(double sx, double sy, double ex, double ey, double cx, double cy, bool ClockWise)
        {
            double from_r = Math.Atan2(sy - cy, sx - cx);
            double to_r = Math.Atan2(ey - cy, ex - cx);
            // Both directions are brought into [0, 2PI) first, because anglediff relies on that
            // range.
            clean_angle(ref from_r);
            clean_angle(ref to_r);
            double angle = anglediff(from_r, to_r);

            // Clockwise returns the negated difference. Otherwise it returns its complement to a
            // full turn, for example a difference of PI/2 gives 3PI/2.
            if (ClockWise)
                return -angle;
            return 2.0 * Math.PI - angle;
        }

        /// <summary>
        /// Computes the included angle between two provided angles
        /// </summary>
        public static double CalcIncludedAngle(double fromAngle, double toAngle, bool ClockWise = true)
        {
            double angle = anglediff(fromAngle, toAngle);
            
            if (ClockWise)
                return -angle;
            return 2.0 * Math.PI - angle;
        }

        /// <summary>
        /// Cleans the angle so that it is between two PI and zero
        /// </summary>
        public static void clean_angle(ref double radians)
        {
            radians = Mod2PI(radians);
        }

        #endregion
    }
}
