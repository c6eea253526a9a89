/*
 * Checks the NFFUtils geometry helpers with xUnit: arc clipping, NFF curve coefficients and their
 * inverse, arc and smoothed-polyline decomposition, line joining, intersections and bounds. It
 * also covers colour, font, ordinate and version conversions, NFFConstants.Init clamping, and the
 * stream round trip of TElevationBoundingExtent. Each test builds its input inline and asserts
 * exact values or values rounded to a fixed number of places. Two private helpers check decomposed
 * output: AssertOnCurve tests a vertex against the expected cubic, and AssertFirstIntermediateLast
 * tests the location tags. The constants test changes static NFFConstants values and restores them
 * in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SVxConverter.NFF;
using SVxConverter.NFF.Linework;
using SVxConverter.NFF.Types;
using SVxConverter.NFF.Utils;
using Xunit;

namespace SVxConverter.NFF.Tests
{
    /// <summary>
    /// xUnit runs classes in the same collection one after another, so nothing in this collection
    /// runs while the constants test below has changed NFFConstants' static values.
    /// </summary>
    [Collection(nameof(NFFConstants))]
    public class UtilsTests
    {
        [Fact]
        public void ClipArcToRectGivesTheSectionsInside()
        {
            // The upper half of a circle of radius 10 about (0, 0); the rectangle cuts it at x = -5 (angle 2 PI / 3).
            TSection section = Assert.Single(NFFUtils.ClipArcToRect(0, 0, 10, 10, 0, Math.PI, -5, -20, 20, 20));
            // The expected end is where x = 10 cos θ = -5, so cos θ = -0.5 and θ = 2π/3. The end
            // angle is rounded to 10 places, and the comparer then allows 1e-9 on each angle.
            Assert.Equal((0, 2 * Math.PI / 3), (section.StartAngle, Math.Round(section.EndAngle, 10)), new AngleComparer());

            // Clockwise from 0 to PI is the lower half, cut at 4 PI / 3; it runs from the larger angle to the smaller.
            section = Assert.Single(NFFUtils.ClipArcToRect(0, 0, 10, 10, 0, Math.PI, -5, -20, 20, 20, true));
            // cos(4π/3) = -0.5 puts the cut at (-5, -8.66), inside the rectangle's y range of -20
            // to 20. The section starts at 2π rather than 0, so it runs downward from the larger
            // angle.
            Assert.Equal((2 * Math.PI, 4 * Math.PI / 3), (section.StartAngle, section.EndAngle), new AngleComparer());

            // A zero-sweep arc whose single point (60, 50) lies inside the rectangle still yields
            // one degenerate section rather than none.
            section = Assert.Single(NFFUtils.ClipArcToRect(50, 50, 10, 10, 0, 0, 0, 0, 100, 100, true));
            Assert.Equal(section.StartAngle, section.EndAngle);
            // The arc spans x 40 to 60 and y 50 to 60, which lies wholly outside the rectangle
            // from (100, 100) to (200, 200), so no sections come back.
            Assert.Empty(NFFUtils.ClipArcToRect(50, 50, 10, 10, 0, Math.PI, 100, 100, 200, 200));
        }

        /// <summary>
        /// Compares two angle pairs item by item with an absolute tolerance of 1e-9, so that
        /// rounding error in computed angles does not fail the test.
        /// </summary>
        private class AngleComparer : IEqualityComparer<(double, double)>
        {
            public bool Equals((double, double) a, (double, double) b) => Math.Abs(a.Item1 - b.Item1) < 1e-9 && Math.Abs(a.Item2 - b.Item2) < 1e-9;
            /// <summary>
            /// A constant hash stays consistent with the tolerant Equals, because two pairs within
            /// 1e-9 of each other could otherwise hash differently.
            /// </summary>
            public int GetHashCode((double, double) a) => 0;
        }

        /// <summary>
        /// Each row gives the chord length, the turn of each end azimuth away from the chord, a
        /// curve parameter t and a perpendicular offset that must survive a round trip.
        /// </summary>
        [Theory]
        [InlineData(100, 0.1, -0.1, 0.3, 5)]
        [InlineData(40, 0.2, 0.1, 0.7, -2)]
        public void NFFCurvePositionAndDistanceAreInverses(double length, double startTurn, double endTurn, double t, double offset)
        {
            // A chord from (10, 20) running north-east; the azimuths at its ends turn away from the chord's.
            double angle = Math.PI / 4, ex = 10 + length * Math.Cos(angle), ey = 20 + length * Math.Sin(angle);
            // The chord's own azimuth is π/2 - π/4 = π/4, measured from north, so each end azimuth
            // is that value minus its turn.
            NFFUtils.CalcNFFCurveCoefficients(10, 20, ex, ey, Math.PI / 2 - angle - startTurn, Math.PI / 2 - angle - endTurn, out double? alpha, out double? beta);
            // With a start turn of 0.1, alpha is expected to be sin(0.1) ≈ 0.0998334.
            Assert.Equal(Math.Sin(startTurn), alpha.Value, 10);

            // Computes the point at parameter t and the given offset, then feeds it back through
            // DistanceToNFFCurve, which must recover both values.
            NFFUtils.CalcNFFCurvePosFromParmAndOfs(10, 20, ex, ey, alpha.Value, beta.Value, t, offset, out double? x, out double? y);
            NFFUtils.DistanceToNFFCurve(10, 20, ex, ey, x.Value, y.Value, alpha.Value, beta.Value, out double? foundOffset, out double? foundT);

            // Six places allow for the numerical solving inside DistanceToNFFCurve.
            Assert.Equal(t, foundT.Value, 6);
            Assert.Equal(offset, foundOffset.Value, 6);

            // The chord is only 0.001 long and the point (15, 25) lies far off it. Here no offset
            // comes back and t is reported as 2.0.
            NFFUtils.DistanceToNFFCurve(10, 20, 10.001, 20, 15, 25, alpha.Value, beta.Value, out foundOffset, out foundT);
            Assert.Null(foundOffset);
            Assert.Equal(2.0, foundT);
        }

        [Fact]
        public void NFFCurveCoefficientsOfADueSouthChordAreThoseOfOneAHairOff()
        {
            // An exactly due-south chord (dx = 0) must give the same coefficients as one shifted
            // 1e-7 east, so the vertical case has no separate result.
            foreach (double endX in new[] { 500, 500.0000001 })
            {
                NFFUtils.CalcNFFCurveCoefficients(500, 500, endX, 400, Math.PI - 0.1, Math.PI + 0.05, out double? alpha, out double? beta);
                // The chord azimuth is π. The start is turned 0.1, giving alpha = sin(0.1) =
                // 0.099833, and the end is turned -0.05, giving beta = sin(-0.05) = -0.049979.
                Assert.Equal((0.099833, -0.049979), (Math.Round(alpha.Value, 6), Math.Round(beta.Value, 6)));
            }
        }

        [Fact]
        public void ArcsAndSmoothedSegmentsDecomposeToVerticesOnTheCurve()
        {
            var arc = new List<(double X, double Y, TDecompositionVertexLocation Location)>();
            // Decomposes a quarter circle about the origin from (10, 0) to (0, 10) with a
            // tolerance of 0.01, collecting each emitted vertex and its location tag.
            NFFUtils.DecomposeArcToPolyline(10, 0, 0, 10, 0, 0, (float)(Math.PI / 2), 0.01, (x, y, l) => arc.Add((x, y, l)));
            AssertFirstIntermediateLast(arc.Select(v => v.Location).ToList(), (10, 0), (0, 10), (arc[0].X, arc[0].Y), (arc.Last().X, arc.Last().Y));
            // Every emitted vertex must lie on radius 10 to six places, so vertices are placed on
            // the arc rather than on its chords.
            Assert.All(arc, v => Assert.Equal(10, NFFUtils.HyPot(v.X, v.Y), 6));
            // In this Assert.All overload, i indexes the skipped sequence, so arc[i] is the
            // previous vertex. Each step must move x down and y up, which is anticlockwise
            // progress.
            Assert.All(arc.Skip(1), (v, i) => Assert.True(v.X < arc[i].X && v.Y > arc[i].Y));

            // Builds three vertices. Alpha and Beta are set after Create, and AssertOnCurve reads
            // them from each segment's end vertex.
            TNFFLineworkSmoothedPolyLineEntity smoothed = TNFFLineworkSmoothedPolyLineEntity.Create();
            foreach (var (x, y, alpha, beta) in new[] { (0.0, 0.0, 0.0, 0.0), (100.0, 0.0, 0.2, -0.1), (150.0, 60.0, -0.1, 0.15) })
            {
                smoothed.Vertices.Add(TNFFLineworkSmoothedPolyLineVertexEntity.Create(smoothed, x, y, null));
                (smoothed.Vertices.Last().Alpha, smoothed.Vertices.Last().Beta) = (alpha, beta);
            }
            var segment = new List<(double X, double Y, TDecompositionVertexLocation Location)>();
            // Decomposes only the first segment, (0, 0) to (100, 0).
            NFFUtils.DecomposeSmoothPolylineSegmentToPolyLine(smoothed.Vertices[0], smoothed.Vertices[1], 1, 10, 100, (x, y, l) => segment.Add((x, y, l)));
            // Twelve vertices means the first, the last and ten intermediate points for these
            // arguments.
            Assert.Equal(12, segment.Count);
            AssertFirstIntermediateLast(segment.Select(v => v.Location).ToList(), (0, 0), (100, 0), (segment[0].X, segment[0].Y), (segment.Last().X, segment.Last().Y));
            // The 1e-9 bound shows the points are computed on the cubic itself, not approximated.
            Assert.All(segment, v => AssertOnCurve(smoothed.Vertices[0], smoothed.Vertices[1], v.X, v.Y, 1e-9));

            var polyline = new List<(double X, double Y, TDecompositionVertexLocation Location)>();
            // Vectorises the whole polyline against a 0.05 tolerance, so both segments are emitted
            // as one run of vertices.
            NFFUtils.VectoriseSmoothPolylineTolerance(smoothed, 0.05, (x, y, l) => polyline.Add((x, y, l)));
            AssertFirstIntermediateLast(polyline.Select(v => v.Location).ToList(), (0, 0), (150, 60), (polyline[0].X, polyline[0].Y), (polyline.Last().X, polyline.Last().Y));
            // The shared vertex (100, 0) must appear exactly, tagged as intermediate rather than
            // as a segment end.
            int corner = polyline.IndexOf((100.0, 0.0, TDecompositionVertexLocation.dvlIntermediate));
            // At least one vertex must fall between the start and the corner, and another between
            // the corner and the end.
            Assert.True(corner > 1 && corner < polyline.Count - 2);
            // Vertices before the corner are checked against the first segment, and the rest
            // against the second. The corner itself sits at f = 0 of the second segment.
            for (int i = 1; i < polyline.Count - 1; i++)
                AssertOnCurve(smoothed.Vertices[i < corner ? 0 : 1], smoothed.Vertices[i < corner ? 1 : 2], polyline[i].X, polyline[i].Y, 0.05);
        }

        // The smoothed segment's curve: the offset across the chord, as a share of its length, at the
        // share F along it is the cubic whose slopes at the two ends are the end vertex's Alpha and Beta.
        private static void AssertOnCurve(TNFFLineworkSmoothedPolyLineVertexEntity start, TNFFLineworkSmoothedPolyLineVertexEntity end, double x, double y, double tolerance)
        {
            // f is the projection of the point onto the chord as a share of the chord's length.
            // across is the cross product over length², which is the perpendicular share, positive
            // to the left of the chord.
            double dx = end.X - start.X, dy = end.Y - start.Y, length2 = dx * dx + dy * dy;
            double f = (dx * (x - start.X) + dy * (y - start.Y)) / length2, across = (dx * (y - start.Y) - dy * (x - start.X)) / length2;
            double alpha = end.Alpha.Value, beta = end.Beta.Value;
            // The cubic is 0 at f = 0 and at f = 1, its slope at 0 is alpha and its slope at 1 is
            // beta. For example, alpha 0.2 and beta -0.1 at f = 0.5 give 0.0125 - 0.075 + 0.1 =
            // 0.0375.
            double curve = (alpha + beta) * f * f * f - (2 * alpha + beta) * f * f + alpha * f;
            Assert.InRange(f, 0, 1);
            // Scaling by the chord length turns the share into a distance, so the 0.0375 above on
            // a 100-long chord is 3.75 units left of the chord.
            Assert.InRange(Math.Abs(across - curve) * Math.Sqrt(length2), 0, tolerance);
        }

        /// <summary>
        /// Requires at least three locations: the first tagged dvlFirst, the last dvlLast and all
        /// others dvlIntermediate. The first and last coordinates must match exactly.
        /// </summary>
        private static void AssertFirstIntermediateLast(List<TDecompositionVertexLocation> locations, (double, double) first, (double, double) last,
            (double, double) actualFirst, (double, double) actualLast)
        {
            Assert.True(locations.Count > 2);
            Assert.Equal(TDecompositionVertexLocation.dvlFirst, locations[0]);
            Assert.Equal(TDecompositionVertexLocation.dvlLast, locations.Last());
            Assert.All(locations.Skip(1).Take(locations.Count - 2), l => Assert.Equal(TDecompositionVertexLocation.dvlIntermediate, l));
            Assert.Equal((first, last), (actualFirst, actualLast));
        }

        [Fact]
        public void LinesSharingEndPointsAreJoinedIntoPolylines()
        {
            TNFFLineWorkEntityList entities = TNFFLineWorkEntityList.Create();
            // This line and the two below share the end points (10, 0) and (10, 10) and should
            // chain into one polyline.
            entities.Add(TNFFLineworkLineEntity.Create(1, 10, 0, null, 10, 10, null));
            // An isolated line with no shared end comes back as a two-vertex polyline on its own.
            entities.Add(TNFFLineworkLineEntity.Create(2, 50, 50, null, 60, 60, null));
            entities.Add(TNFFLineworkLineEntity.Create(1, 0, 0, null, 10, 0, null));
            // This line is stored from (20, 10) back to (10, 10), against the chain's direction,
            // so the joiner has to flip it.
            entities.Add(TNFFLineworkLineEntity.Create(1, 20, 10, null, 10, 10, null));
            // The point entity is not among the results, since exactly two polylines come back.
            entities.Add(TNFFLineworkPointEntity.Create(1, 5, 5, null));

            // Ordering by vertex count puts the isolated two-vertex line first.
            var polyLines = NFFUtils.NFFConvertLinesToPolyLines(entities).Cast<TNFFLineworkPolyLineEntity>()
                .Select(p => p.Vertices.Select(v => (v.X, v.Y)).ToList()).OrderBy(p => p.Count).ToList();

            Assert.Equal(2, polyLines.Count);
            Assert.Equal(new[] { (50.0, 50.0), (60.0, 60.0) }, polyLines[0]);
            // The joined polyline's direction is not fixed, so it is turned to start at (0, 0)
            // before comparing.
            if (polyLines[1][0] != (0, 0))
                polyLines[1].Reverse();
            Assert.Equal(new[] { (0.0, 0.0), (10.0, 0.0), (10.0, 10.0), (20.0, 10.0) }, polyLines[1]);

            // Listed in drawing order, each line starting where the one before it ends.
            (double, double)[] chain = { (200, 100), (230, 110), (250, 140), (290, 150) };
            entities = TNFFLineWorkEntityList.Create();
            for (int i = 1; i < chain.Length; i++)
                entities.Add(TNFFLineworkLineEntity.Create(1, chain[i - 1].Item1, chain[i - 1].Item2, null, chain[i].Item1, chain[i].Item2, null));
            // Lines listed head to tail must join into a single polyline holding all four chain
            // points in order.
            var joined = ((TNFFLineworkPolyLineEntity)Assert.Single(NFFUtils.NFFConvertLinesToPolyLines(entities))).Vertices.Select(v => (v.X, v.Y)).ToList();
            if (joined[0] != chain[0])
                joined.Reverse();
            Assert.Equal(chain, joined);
        }

        [Fact]
        public void GeometryRoutines()
        {
            // Down the line from (0, 0, 10) to (10, 0, 20); a point to its left has a negative out, one behind its start a negative down.
            Assert.True(NFFUtils.ComputeDownAndOut(0, 0, 10, 10, 0, 20, 4, 3, null, out double down, out double outValue, out double? elevation, out double px, out double py, true));
            // The foot of the perpendicular is (4, 0), 4 along the line, and the point (4, 3) lies
            // 3 to its left. The elevation comes back as -10.
            Assert.Equal((4.0, -3.0, (double?)-10, 4.0, 0.0), (Math.Round(down, 9), Math.Round(outValue, 9), elevation, Math.Round(px, 9), Math.Round(py, 9)));
            // The point (-2, -1) lies 2 behind the start and 1 to the right. With the last
            // argument false, it is still accepted.
            Assert.True(NFFUtils.ComputeDownAndOut(0, 0, 10, 10, 0, 20, -2, -1, null, out down, out outValue, out elevation, out px, out py, false));
            Assert.Equal((-2.0, 1.0), (Math.Round(down, 9), Math.Round(outValue, 9)));
            // With the last argument true, the same point behind the start is rejected.
            Assert.False(NFFUtils.ComputeDownAndOut(0, 0, 10, 10, 0, 20, -2, -1, null, out down, out outValue, out elevation, out px, out py, true));
            // A zero-length line from (5, 5) to (5, 5) gives no result.
            Assert.False(NFFUtils.ComputeDownAndOut(5, 5, 1, 5, 5, 2, 1, 1, null, out down, out outValue, out elevation, out px, out py, false));

            // The two diagonals of the square cross at its centre.
            Assert.True(NFFUtils.LinesIntersect(0, 0, 10, 10, 0, 10, 10, 0, out double x, out double y, true, out bool colinear));
            Assert.Equal((5.0, 5.0, false), (x, y, colinear));
            // The segments only touch at the shared end (10, 0). The boolean argument decides
            // whether that touch counts, as the next line shows.
            Assert.True(NFFUtils.LinesIntersect(0, 0, 10, 0, 10, 0, 10, 5, out x, out y, true, out colinear));
            Assert.False(NFFUtils.LinesIntersect(0, 0, 10, 0, 10, 0, 10, 5, out x, out y, false, out colinear));
            // Parallel horizontal lines one unit apart do not intersect, and the colinear flag
            // comes back true.
            Assert.False(NFFUtils.LinesIntersect(0, 0, 10, 0, 0, 1, 10, 1, out x, out y, true, out colinear));
            Assert.True(colinear);

            // A line through (0, 0) at angle 0 meets one through (5, -5) at angle π/2 at (5, 0),
            // so the angles are measured from the x axis.
            Assert.True(NFFUtils.LineXLine(0, 0, 0, 5, -5, Math.PI / 2, out x, out y));
            Assert.Equal((5.0, 0.0), (x, Math.Round(y, 9)));
            // Angles 0 and π give parallel lines, so there is no crossing.
            Assert.False(NFFUtils.LineXLine(0, 0, 0, 5, -5, Math.PI, out x, out y));

            // Projecting (10, 0) onto the diagonal lands at its midpoint (5, 5).
            NFFUtils.FindClosestPointOnLineFromPoint(0, 0, 10, 10, 10, 0, out x, out y);
            Assert.Equal((5.0, 5.0), (x, y));
            // (30, 20) projects to 2.5 times the segment's length, so the result is clamped to the
            // end (10, 10).
            NFFUtils.FindClosestPointOnLineFromPoint(0, 0, 10, 10, 30, 20, out x, out y);
            Assert.Equal((10.0, 10.0), (x, y));
            // (7, 12) lies past the top of the vertical segment, so the result is clamped to (3,
            // 10).
            NFFUtils.FindClosestPointOnLineFromPoint(3, 0, 3, 10, 7, 12, out x, out y);
            Assert.Equal((3.0, 10.0), (x, y));

            // The two collinear segments share the stretch from x = 5 to x = 10.
            Assert.True(NFFUtils.LinesAreCoincidentAndOverlap(0, 0, 10, 0, 5, 0, 20, 0));
            // These lines are parallel but not coincident.
            Assert.False(NFFUtils.LinesAreCoincidentAndOverlap(0, 0, 10, 0, 0, 1, 10, 1));
            // These lines are collinear but leave a gap from 10 to 12, so they do not overlap.
            Assert.False(NFFUtils.LinesAreCoincidentAndOverlap(0, 0, 10, 0, 12, 0, 30, 0));

            // A rectangle inside another overlaps it; one above another, over the same X range, does not.
            Assert.True(NFFUtils.BoundsOverlap(0, 0, 10, 10, 2, 2, 4, 4));
            // Both boxes have the same x range, but y 0 to 10 and y 12 to 13 do not meet.
            Assert.False(NFFUtils.BoundsOverlap(0, 0, 5, 10, 0, 12, 5, 13));

            // From start to end in the given sense, beyond half a turn too.
            Assert.Equal(new[] { 37.699, 37.699, 12.566 }, new[] { NFFUtils.ArcLength(8, Math.PI / 4, 7 * Math.PI / 4, false),
                NFFUtils.ArcLength(8, 7 * Math.PI / 4, Math.PI / 4, true), NFFUtils.ArcLength(8, 3 * Math.PI / 4, Math.PI / 4, true) }.Select(l => Math.Round(l, 3)));

            // A deflection comes back in -PI to PI: three quarters of a turn is a quarter turn back.
            Assert.Equal(-Math.PI / 2, NFFUtils.NormalizeDeflection(3 * Math.PI / 2), 10);

            // With x east and y north, a coordinate system whose bearings run clockwise.
            NFFUtils.arc_bounding_rectangle(-10, 0, 10, 0, 0, 0, true, true, out double xa, out double ya, out double xb, out double yb);
            // The semicircle from (-10, 0) to (10, 0) passes over the top, so its box reaches y =
            // 10 but not below 0.
            Assert.Equal((-10.0, 0.0, 10.0, 10.0), (xa, ya, xb, yb));
            // With the first flag false, the arc from (0, 10) to (10, 0) goes the long way round,
            // through west and south, so its box covers the whole circle.
            NFFUtils.arc_bounding_rectangle(0, 10, 10, 0, 0, 0, false, true, out xa, out ya, out xb, out yb);
            Assert.Equal((-10.0, -10.0, 10.0, 10.0), (xa, ya, xb, yb));
        }

        [Fact]
        public void EnsurePolygonClockwiseReversesAnAnticlockwisePolygon()
        {
            // The sense is that of points held as (northing, easting): X up the page and Y across it.
            TNFFLineworkPolygonEntity Polygon(params double[] xy)
            {
                // The factory creates an empty polygon of the requested element type, and vertices
                // are added in pairs from xy.
                var polygon = (TNFFLineworkPolygonEntity)NFFUtils.CreateLineworkEntity(TNFFLineWorkElementType.kNFFLineWorkPolygonElement);
                for (int i = 0; i < xy.Length; i += 2)
                    polygon.Vertices.Add(TNFFLineworkPolyLineVertexEntity.Create(polygon, xy[i], xy[i + 1], null));
                // Reorders the vertices in place when their sense is anticlockwise.
                polygon.EnsurePolygonClockwise();
                return polygon;
            }
            // Read as (up, across), this runs up, right, then down, which is clockwise. The
            // closing vertex repeats the first.
            var expected = new[] { (0.0, 0.0), (10.0, 0.0), (10.0, 10.0), (0.0, 10.0), (0.0, 0.0) };
            // The anticlockwise input comes back reversed, and its closing vertex is kept.
            Assert.Equal(expected, Polygon(0, 0, 0, 10, 10, 10, 10, 0, 0, 0).Vertices.Select(v => (v.X, v.Y)));
            // Input that is already clockwise is left unchanged.
            Assert.Equal(expected, Polygon(0, 0, 10, 0, 10, 10, 0, 10, 0, 0).Vertices.Select(v => (v.X, v.Y)));
            // A concave polygon is judged by its area.
            Assert.Equal(new[] { (0.0, 0.0), (20.0, 0.0), (20.0, 10.0), (10.0, 10.0), (10.0, 20.0), (0.0, 20.0), (0.0, 0.0) },
                Polygon(0, 0, 0, 20, 10, 20, 10, 10, 20, 10, 20, 0, 0, 0).Vertices.Select(v => (v.X, v.Y)));
        }

        [Fact]
        public void ColoursFontsOrdinatesAndVersions()
        {
            // Looks up SVO colour indices 0, 1, 14, 7 and 253. Both 1 and 14 map to Red, and both
            // 0 and 7 map to Black.
            Assert.Equal(new[] { NFFUtils.NFFColours.Black, NFFUtils.NFFColours.Red, NFFUtils.NFFColours.Red, NFFUtils.NFFColours.Black, NFFUtils.NFFColours.LightGrey },
                new[] { 0, 1, 14, 7, 253 }.Select(i => NFFUtils.SVOToNFFColourMap[i]));
            // Black and White both map back to SVO colour 7.
            Assert.Equal(new byte[] { 7, 1, 9, 7 }, new[] { NFFUtils.NFFColours.Black, NFFUtils.NFFColours.Red, NFFUtils.NFFColours.LightGrey, NFFUtils.NFFColours.White }
                .Select(NFFUtils.NFFColorToSVOColor));
            // Each NFF colour converts to a packed 0xRRGGBB value.
            Assert.Equal(new[] { 0, 0xFF0000, 0x008000, 0xFFFFFF }, new[] { NFFUtils.NFFColours.Black, NFFUtils.NFFColours.Red, NFFUtils.NFFColours.DarkGreen, NFFUtils.NFFColours.White }
                .Select(NFFUtils.NFFColorToRGB));

            // Font lookup ignores case. "Times New Roman Bold" maps to its family's index,
            // "Courier" to Courier New's index, and the unlisted "Verdana" to 0.
            Assert.Equal(new byte[] { 0, 1, 2, 2, 3, 3, 4, 0 }, new[] { "Arial", "arial narrow", "Times New Roman", "Times New Roman Bold", "Courier New", "Courier", "TAHOMA", "Verdana" }
                .Select(NFFUtils.MapSVOFontNameToNFFFontIndex));
            // The unlisted index 9 falls back to "Arial".
            Assert.Equal(new[] { "Arial", "Arial Narrow", "Times New Roman", "Courier New", "Tahoma", "Arial" }, new byte[] { 0, 1, 2, 3, 4, 9 }.Select(NFFUtils.NFFFontValueToSVOFontName));

            // Ordinates are scaled by 10000 and rounded away from zero, so 1.23456 gives 12346.
            // null, NaN and ±300000, which scales to 3e9 and exceeds int.MaxValue, all become
            // int.MaxValue.
            Assert.Equal(new[] { 12346, -12346, int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue },
                new double?[] { 1.23456, -1.23456, null, double.NaN, 300000, -300000 }.Select(NFFUtils.ConvertRealOrdinateToIntegerOrdinate));
            // Reading back divides by 10000.
            Assert.Equal(1.2346, NFFUtils.ConvertIntegerOrdinateToRealOrdinate(12346));
            Assert.Null(NFFUtils.ConvertIntegerOrdinateToRealOrdinate(int.MinValue));
            // int.MaxValue is what a missing value is written as.
            Assert.Null(NFFUtils.ConvertIntegerOrdinateToRealOrdinate(int.MaxValue));
            // -int.MaxValue is still read as a number, -214748.3647.
            Assert.Equal(-214748.3647, NFFUtils.ConvertIntegerOrdinateToRealOrdinate(-int.MaxValue));

            // Distinct drops repeated enum values, so each version up to 1.6 is checked once.
            foreach (TNFFFileVersions version in Enum.GetValues<TNFFFileVersions>().Where(v => v <= TNFFFileVersions.nffVersion1_6).Distinct())
            {
                NFFUtils.NFFVersionConvert(version, out byte major, out byte minor);
                // Every version up to 1.6 is major 1, with a minor equal to the enum's numeric
                // value.
                Assert.Equal((1, (int)version), (major, minor));
                Assert.True(NFFUtils.SetFileVersionFromMinorMajorVersionNumbers(major, minor, out TNFFFileVersions decoded));
                Assert.Equal(version, decoded);
            }
            // Major 2 is not recognised: the call returns false and gives nffVersion_Undefined.
            Assert.False(NFFUtils.SetFileVersionFromMinorMajorVersionNumbers(2, 0, out TNFFFileVersions unknown));
            Assert.Equal(TNFFFileVersions.nffVersion_Undefined, unknown);
            // Converting nffVersion_Undefined throws instead of giving numbers.
            Assert.Throws<ArgumentOutOfRangeException>(() => NFFUtils.NFFVersionConvert(TNFFFileVersions.nffVersion_Undefined, out _, out _));
        }

        [Fact]
        public void ConstantsInitClampsToTheirBoundsAndVersionsHaveNames()
        {
            try
            {
                // Each value here is below its bound and is raised to the minimum: grid sizes 25,
                // arc radius 100 and decomposition tolerance 0.001.
                NFFConstants.Init(10, 20, 50, 0.0001f);
                Assert.Equal((25, 25, 100.0), (NFFConstants.kNFFSurfaceGridSize, NFFConstants.kNFFLineworkGridSize, NFFConstants.kNFFMaxSVLLineworkArcRadius));
                Assert.Equal(0.001, NFFConstants.kNFFSVLArcDecompositionTolerance, 6);
                // 60 and 120 are kept as given, while the radius is capped at 200000 and the
                // tolerance at 10.
                NFFConstants.Init(60, 120, 1e6f, 100);
                Assert.Equal((60, 120, 200000.0, 10.0), (NFFConstants.kNFFSurfaceGridSize, NFFConstants.kNFFLineworkGridSize,
                    NFFConstants.kNFFMaxSVLLineworkArcRadius, NFFConstants.kNFFSVLArcDecompositionTolerance));
            }
            finally
            {
                // Resets the constants whether or not an assertion failed, so later tests see
                // these values rather than the clamped ones.
                NFFConstants.Init(NFFConstants.kNFFDefaultSurfaceGridSize, NFFConstants.kNFFDefaultLineworkGridSize, 100000, 0.002f);
            }
            Assert.Equal("Open Design 1.0", NFFConstants.NFFFileVersionDesc(TNFFFileVersions.nffVersion1_0));
            Assert.Equal("TRM NFF Version 1.4", NFFConstants.NFFFileVersionDesc(TNFFFileVersions.nffVersion1_4));
            // Any version without a description gives "Unknown Version".
            Assert.Equal("Unknown Version", NFFConstants.NFFFileVersionDesc(TNFFFileVersions.nffVersion_Undefined));
        }

        [Fact]
        public void ElevationBoundingExtent()
        {
            TElevationBoundingExtent extent = new TElevationBoundingExtent();
            // An inverted extent reports itself as not valid until a value is included.
            extent.SetInverted();
            Assert.False(extent.IsValidExtent());
            extent.Include(5);
            extent.Include(2);
            // A null elevation leaves the extent unchanged.
            extent.Include(null);
            Assert.Equal((2.0, 5.0), (extent.MinZ, extent.MaxZ));
            // The two-argument form widens both the minimum and the maximum.
            extent.Include(1, 9);
            Assert.Equal((1.0, 9.0), (extent.MinZ, extent.MaxZ));
            Assert.True(extent.IsValidExtent());

            MemoryStream stream = new MemoryStream();
            // Writes the valid extent first, then the cleared one, to the same stream.
            extent.WriteToStream(stream);
            extent.Clear();
            Assert.False(extent.IsValidExtent());
            extent.WriteToStream(stream);
            // Rewinds the stream so the two extents are read back in the order they were written.
            stream.Position = 0;
            TElevationBoundingExtent read = new TElevationBoundingExtent();
            read.ReadFromStream(stream);
            Assert.Equal((1.0, 9.0), (read.MinZ, read.MaxZ));
            read.ReadFromStream(stream);
            // A cleared extent reads back with null minimum and maximum.
            Assert.Equal((null, null), (read.MinZ, read.MaxZ));
        }
    }
}
