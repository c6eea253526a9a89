/*
 * Planar geometry helpers for linework: angle-range tests, projecting a point onto a line, arc
 * bounding boxes and arc membership, segment intersection and overlap, plus swap helpers, small
 * enums and structs, and an entity factory. Every method is static and keeps no state between
 * calls. arc_bounding_rectangle asks point_on_arc about each of the circle's four axis-extreme
 * points, and point_on_arc builds its answer from calc. LinesAreCoincidentAndOverlap measures
 * lengths with Distance and projects endpoints with LineClosestPoint.
 */
using System;
using System.Collections.Generic;
using SVxConverter.NFF.Linework;

namespace SVxConverter.NFF.Utils
{
    public static partial class NFFUtils
    {


        public static bool BetweenAngle(double x1, double x2, double x3)
        {
            // Tolerance that lets x2 sit slightly outside the range and still count as between.
            double eps = 1e-6;

            // Orders the bounds so the test below is x1 ≤ x2 ≤ x3 whichever order the caller
            // passed them in.
            if (x1 > x3)
                NFFUtils.Swap(ref x3, ref x1);

            bool result = x1 - eps <= x2 && x2 <= x3 + eps;

            // Handles ranges that pass 2π by shifting both bounds down one turn, and returns that
            // result directly. Example: bounds 5.5 and 7.0 with x2 = 0.3 fail first, then become
            // -0.783 and 0.717, which contain 0.3. When this branch runs, the x1 < 0 shift below
            // is not tried.
            if (!result && x3 > 2 * Math.PI)
            {
                x3 -= 2 * Math.PI;
                x1 -= 2 * Math.PI;

                return x1 - eps <= x2 && x2 <= x3 + eps;
            }

            // Handles ranges that start below zero by shifting both bounds up one turn.
            if (!result && x1 < 0)
            {
                x3 += 2 * Math.PI;
                x1 += 2 * Math.PI;

                result = x1 - eps <= x2 && x2 <= x3 + eps;
            }

            return result;
        } // BetweenAngle()

        public static double Distance(double x0, double y0, double x1, double y1)
        {
            return Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
        }

        public static void LineClosestPoint(double ptx, double pty, double x0, double y0,
            double x1, double y1, out double x, out double y, out double Chainage, out double Offset)
        {
            // Distance from the point to the far end of the line, used in the law of cosines
            // below.
            double AC;  // distance from pt to right end of the line
            double BA = Distance(x0, y0, x1, y1);
            double CB = Distance(x0, y0, ptx, pty);  // distance from pt to left end of the line
            double cos_ABC;

            // A line shorter than 1e-8 gives the start point, chainage 0 and an unsigned offset,
            // which also avoids dividing by BA below.
            if (BA < 1e-8)
            {
                x = x0;
                y = y0;
                Chainage = 0;
                Offset = CB;
                return;
            }

            AC = Distance(x1, y1, ptx, pty);
            if (CB < 1e-8)
            {
                Chainage = 0;
            }
            else
            {
                // Law of cosines at the start point, so Chainage = CB·cos is the signed projection
                // length. It is not clamped, so it can be negative or longer than BA, and the
                // result point can lie beyond either end.
                cos_ABC = (CB * CB + BA * BA - AC * AC) / (2 * CB * BA);
                Chainage = CB * cos_ABC;
            }

            // Walks Chainage along the unit direction. Example: line (0,0)-(10,0) and point (3,4)
            // give CB 5, AC √65, cos 0.6, Chainage 3, point (3,0) and offset 4.
            x = x0 + Chainage / BA * (x1 - x0);
            y = y0 + Chainage / BA * (y1 - y0);

            Offset = Distance(x, y, ptx, pty);

            /* Compute side: force direction of x0y0*xy to match x0y0*pxpy */
            if ((y1 - y0) * (ptx - x0) + (x0 - x1) * (pty - y0) < 0)
                Offset = -Offset;
        } // LineClosestPoint()


        // Bounding Rechteck eines Bogens berechen
        //  (x1, y1), (x2, y2)     Bogenanfang und -Endpunkt
        //  (cx, cy)               Bogen-Mittelpunkt
        //  clockwise              bei Bogenverlauf im Uhrzeigersinn
        //  ClockwiseCoordSystem   Richtungssinn des Koordinatensystems
        //  -> (xa, ya), (xb, yb)  Koordinaten des Bounding-Rechtecks
        public static void arc_bounding_rectangle(
            double x1, double y1, double x2, double y2, double cx, double cy, bool clockwise, bool ClockwiseCoordSystem,
            out double xa, out double ya, out double xb, out double yb)
        {
            // The radius is taken from the start point only, so the end point is assumed to lie on
            // the same circle.
            double radius = Math.Sqrt(Math.Pow(x1 - cx, 2.0) + Math.Pow(y1 - cy, 2.0));

            // Starts from the box spanned by the two endpoints; each axis-extreme circle point
            // that lies on the arc then widens one side.
            if (x1 <= x2)
            {
                xa = x1;
                xb = x2;
            }
            else
            {
                xb = x1;
                xa = x2;
            }

            ya = y1;
            yb = y1;
            if (y2 < y1)
                ya = y2;
            else
                yb = y2;

            if (point_on_arc(x1, y1, x2, y2, cx, cy, clockwise, ClockwiseCoordSystem, cx + radius, cy))
                xb = cx + radius;

            if (point_on_arc(x1, y1, x2, y2, cx, cy, clockwise, ClockwiseCoordSystem, cx - radius, cy))
                xa = cx - radius;

            if (point_on_arc(x1, y1, x2, y2, cx, cy, clockwise, ClockwiseCoordSystem, cx, cy + radius))
                yb = cy + radius;

            if (point_on_arc(x1, y1, x2, y2, cx, cy, clockwise, ClockwiseCoordSystem, cx, cy - radius))
                ya = cy - radius;
        }


        private static bool calc(byte side, double a, double b, bool clockwise, bool ClockwiseCoordSystem)
        {
            // Equal values always count as true. Otherwise the bool chain is evaluated left to
            // right: (a > b) is compared with side, and that result with whether the arc and
            // coordinate-system directions agree.
            return (a > b) == (side != 0) == (clockwise == ClockwiseCoordSystem) || a == b;
        }


        /* Check if the point (int_x, int_y) is on the arc */
        // (x1, y1), (x2, y2)    Bogenanfang und -Endpunkt
        // (cx, cy)              Bogen-Mittelpunkt
        // clockwise             bei Bogenverlauf im Uhrzeigersinn
        // ClockwiseCoordSystem  Richtungssinn des Koordinatensystems
        // (int_x, int_y)        zu prüfender Schnittpunkt!
        public static bool point_on_arc(double x1, double y1, double x2, double y2, double cx, double cy,
            bool clockwise, bool ClockwiseCoordSystem, double int_x, double int_y)
        {
            // Each flag is 1 when the x coordinate lies left of the centre, splitting the circle
            // into two halves.
            byte b = (int_x < cx) ? (byte)1 : (byte)0;
            byte b1 = (x1 < cx) ? (byte)1 : (byte)0;
            byte b2 = (x2 < cx) ? (byte)1 : (byte)0;

            // Both ends are in the same half. If the point is in that half too, its y ordering
            // against both ends must agree with the ends' own ordering. If the point is in the
            // other half, only the ends' ordering decides.
            if (b1 == b2)
            {
                if (b == b1)
                    return calc(b, int_y, y1, clockwise, ClockwiseCoordSystem)
                        ==
                        calc(b, int_y, y2, clockwise, ClockwiseCoordSystem)
                        ==
                        calc(b1, y1, y2, clockwise, ClockwiseCoordSystem);
                else
                    return calc(b1, y1, y2, clockwise, ClockwiseCoordSystem);
            } // if (b1 == b2)

            // The ends are in different halves, so the point is compared by y with the end that
            // shares its half. With y2 the arguments are reversed.
            if (b == b1)
                return calc(b, int_y, y1, clockwise, ClockwiseCoordSystem);

            return calc(b, y2, int_y, clockwise, ClockwiseCoordSystem);
        } // point_on_arc()


        public static bool LinesIntersect(
            double line1StartX, double line1StartY, double line1EndX, double line1EndY,
            double line2StartX, double line2StartY, double line2EndX, double line2EndY,
            out double PositionX, out double PositionY, bool considerEnds, out bool LinesAreColinear)  // considerEnds - gibt es einen Schnittpunkt, wenn der Schnittpunkt an ein Endpunkt liegt? denn ziemlich unwahrscheinlich
        {
            double k1, k2, nenner, s, t;

            LinesAreColinear = false;

            k1 = line2StartY - line1StartY;
            k2 = line2StartX - line1StartX;
            // Cross product of the two directions. Near zero means the lines are parallel, and
            // LinesAreColinear is then set whether or not they share a line.
            nenner = (line2EndX - line2StartX) * (line1EndY - line1StartY) -
                (line2EndY - line2StartY) * (line1EndX - line1StartX);

            if (Math.Abs(nenner) <= 1e-10)
            {
                PositionY = PositionX = 0;
                LinesAreColinear = true;
                return false;
            }

            nenner = 1.0 / nenner;
            s = ((line2EndX - line2StartX) * k1 - (line2EndY - line2StartY) * k2) * nenner;
            t = ((line1EndX - line1StartX) * k1 - (line1EndY - line1StartY) * k2) * nenner;

            // With considerEnds, parameters in [0,1] count, ends included. Without it, hits within
            // 1e-10 of either end of either segment are rejected.
            if ((considerEnds && (s < 0 || s > 1.0 || t < 0 || t > 1.0))
               || (!considerEnds && ((s <= 1e-10 || s >= 0.9999999999) || (t <= 1e-10 || t >= 0.9999999999))))
            {
                PositionY = PositionX = 0;
                return false;
            }

            PositionX = line1StartX + (line1EndX - line1StartX) * s;
            PositionY = line1StartY + (line1EndY - line1StartY) * s;
            return true;
        } // LinesIntersect()




        private struct ColourEntry
        {
            public NFFColours Colour;
            public byte First;
            public byte Second;

            public ColourEntry(NFFColours colour, byte first, byte second)
            {
                Colour = colour;
                First = first;
                Second = second;
            }

            /// <summary>
            /// Uses the same byte for both First and Second.
            /// </summary>
            public ColourEntry(NFFColours colour, byte value)
            : this(colour, value, value)
            {
            }

        }

        // ST_LEFT - links vom Pfad
        // ST_RIGHT - rechts vom Pfad
        // ST_ON - auf dem Pfad
        // ST_INVALID - ungültig
        public enum SideType : int
        {
            ST_LEFT = 0,
            ST_ON = 1,
            ST_RIGHT = 2,
            ST_INVALID = 3
        }

        /// <summary>
        /// Byte-backed, with implicit values running from 0 for Black to 15 for White.
        /// </summary>
        public enum NFFColours : byte
        {
            Black = 0,
            DarkRed,
            DarkGreen,
            DarkYellow,
            DarkBlue,
            DarkMagenta,
            DarkCyan,
            LightGrey,
            DarkGrey,
            Red,
            Green,
            Yellow,
            Blue,
            Magenta,
            Cyan,
            White
        }

        private struct PointD
        {
            public double X;
            public double Y;
        }

        private enum Orientation
        {
            Clockwise,
            CounterClockwise
        }

        public delegate void TDecompositionCallback(double X, double Y, SVxConverter.NFF.Types.TDecompositionVertexLocation VertexLocation);

        // Linien 1 und 2 überlagern sich (teilweise)
        public static bool LinesAreCoincidentAndOverlap(
            double X1, double Y1, double X2, double Y2, double X3, double Y3, double X4, double Y4)
        {
            double x1, x2, x3, x4, y1, y2, y3, y4, XLen, Len1, Len2;

            // Längen der Linien 1 + 2
            Len1 = Distance(X1, Y1, X2, Y2);
            Len2 = Distance(X3, Y3, X4, Y4);

            if (Len1 > Len2)         // Swap (X1,Y1 <-> X3,Y3) and (X2,Y2 <-> X4,Y4)
            {
                Swap_Double(ref X1, ref X3);
                Swap_Double(ref Y1, ref Y3);
                Swap_Double(ref X2, ref X4);
                Swap_Double(ref Y2, ref Y4);
            }

            x1 = X1;
            x2 = X2;
            x3 = X3;
            x4 = X4;
            y1 = Y1;
            y2 = Y2;
            y3 = Y3;
            y4 = Y4;

            // Projects both endpoints of the shorter line onto the infinite line through the
            // longer one, giving chainage along it and signed perpendicular offset.
            LineClosestPoint(x1, y1, x3, y3, x4, y4, out double int_x3, out double int_y3, out double len3, out double d3);
            LineClosestPoint(x2, y2, x3, y3, x4, y4, out double int_x4, out double int_y4, out double len4, out double d4);

            XLen = Distance(x3, y3, x4, y4);
            // At least one projection must fall within the longer segment's length, per InRange,
            // and both endpoints must lie within 1e-9 of its line. Parallel lines that are merely
            // close but further apart fail this test.
            if (InRange(len3, 0, XLen) || InRange(len4, 0, XLen))
            {
                if ((Math.Abs(d3) <= 1e-9) && (Math.Abs(d4) <= 1e-9))
                {
                    return true;
                }
            } // if InRange(len3, 0, XLen) or InRange(len4, 0, XLen)

            return false;
        } // LinesAreCoincidentAndOverlap(double X1, double Y1, double X2, double Y2, double X3, double Y3, double X4, double Y4)



        // Tauscht die beiden Double-Variablen

        public static void Swap_Double(ref double lhs, ref double rhs)
        {
            double temp;
            temp = lhs;
            lhs = rhs;
            rhs = temp;
        } // Swap_Double()

        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        // Swaps the items at I and J of the list.
        public static void Exchange<T>(IList<T> list, int i, int j)
        {
            T temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }

        // A new, empty entity of the element type, made through the class that
        // NFFLinework.NFFLineWorkEntityTypeClass lists for it.
        public static TNFFLineWorkEntity CreateLineworkEntity(TNFFLineWorkElementType elementType)
        {
            // The enum's integer value indexes the type table. Passing true lets Activator use a
            // non-public parameterless constructor, and the cast throws if the listed type is not
            // a TNFFLineWorkEntity.
            return (TNFFLineWorkEntity)Activator.CreateInstance(NFFLinework.NFFLineWorkEntityTypeClass[(int)elementType], true);
        }

    }

}
