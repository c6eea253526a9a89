/*
 * Checks how linework entities are clipped into grid cells and how entity lists serialise. The
 * clipping tests offer one entity to neighbouring cells of a paving file with grid size 100 and
 * origin (0, 0). Points and text go only to the cell that holds them; lines and the polyline kinds
 * are cut where they cross x = 100, with heights interpolated at the cut. Circles and arcs that
 * cross an edge become arcs, and an arc of too large a radius becomes a chain of lines. The
 * serialisation tests build one entity of each type, write it in the NFF form at versions 1.4 and
 * 1.6 and in the plain stream form, read it back and compare text dumps.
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
    /// Puts this class in the xUnit collection named after NFFConstants, so it does not run in
    /// parallel with other classes in that collection.
    /// </summary>
    [Collection(nameof(NFFConstants))]
    public class LineworkTests
    {
        // Grid size 100, origin (0, 0).
        private readonly TNFFSVLPavingFile File = TNFFSVLPavingFile.Create();

        /// <summary>
        /// Returns the entity list of cell (x, y) in the shared file.
        /// </summary>
        private TNFFLineWorkEntityList Cell(int x, int y) => File.Grids.GridCells(x, y).LineWorkGridFile.Entities;

        /// <summary>
        /// Compares to 4 decimal places. A null height makes .Value throw
        /// InvalidOperationException, so a lost height fails the test.
        /// </summary>
        private static void AssertNear(double expected, double? actual) => Assert.Equal(expected, actual.Value, 4);

        [Fact]
        public void PointAndTextGoIntoTheCellTheyLieIn()
        {
            TNFFLineworkPointEntity point = TNFFLineworkPointEntity.Create(1, 50, 50, null);
            // (50, 50) lies in cell (0, 0), which spans 0 to 100 on each axis.
            Assert.True(File.Grids.GridCells(0, 0).AddLineworkEntity(point));
            // A cell that does not contain the point refuses it and stays empty.
            Assert.False(File.Grids.GridCells(1, 0).AddLineworkEntity(point));
            // Assert.Same shows that the cell holds the very instance that was added.
            Assert.Same(point, Assert.Single(Cell(0, 0)));
            Assert.Empty(Cell(1, 0));

            // The text's insertion point (150, 20) lies in cell (1, 0), so only that cell accepts
            // it.
            TNFFLineworkTextEntity text = TNFFLineworkTextEntity.Create(1, 150, 20, 0, "A", 0, 1, "Arial", 0, 0, 150, 20, 151, 21);
            Assert.False(File.Grids.GridCells(0, 0).AddLineworkEntity(text));
            Assert.True(File.Grids.GridCells(1, 0).AddLineworkEntity(text));
            Assert.Same(text, Assert.Single(Cell(1, 0)));
        }

        [Fact]
        public void LineIsSplitAtTheCellEdgeWithItsHeights()
        {
            // The line crosses x = 100 halfway along, so both pieces meet at (100, 50) with height
            // 10 + (20 - 10) * 0.5 = 15.
            TNFFLineworkLineEntity line = TNFFLineworkLineEntity.Create(1, 50, 50, 10, 150, 50, 20);
            line.Is3D = true;
            Assert.True(File.Grids.GridCells(0, 0).AddLineworkEntity(line));
            Assert.True(File.Grids.GridCells(1, 0).AddLineworkEntity(line));

            var first = (TNFFLineworkLineEntity)Assert.Single(Cell(0, 0));
            var second = (TNFFLineworkLineEntity)Assert.Single(Cell(1, 0));
            Assert.Equal(new double?[] { 50, 50, 10, 100, 50, 15 }, new[] { first.X1, first.Y1, first.Z1, first.X2, first.Y2, first.Z2 });
            Assert.Equal(new double?[] { 100, 50, 15, 150, 50, 20 }, new[] { second.X1, second.Y1, second.Z1, second.X2, second.Y2, second.Z2 });
            Assert.True(first.Is3D && second.Is3D);
        }

        /// <summary>
        /// Lists vertex triples for both polyline kinds. Any other type throws, so the test fails
        /// if a cut returns an unexpected type.
        /// </summary>
        private static IEnumerable<(double X, double Y, double? Z)> Points(TNFFLineWorkEntity entity) => entity switch
        {
            TNFFLineworkPolyLineEntity polyLine => polyLine.Vertices.Select(v => (v.X, v.Y, v.Z)),
            TNFFLineworkSmoothedPolyLineEntity smoothed => smoothed.Vertices.Select(v => (v.X, v.Y, v.Z)),
            _ => throw new ArgumentException(entity.GetType().Name)
        };

        [Fact]
        public void PolylinesAreCutIntoPiecesThatEndOnTheCellEdge()
        {
            // The segment from (80, 50, 2) to (120, 60, 3) crosses x = 100 at its midpoint, so the
            // cut point is (100, 55, 2.5). That point ends the first piece and starts the second.
            double[,] points = { { 20, 50, 1 }, { 80, 50, 2 }, { 120, 60, 3 }, { 180, 60, 4 } };
            TNFFLineworkPolyLineEntity polyLine = TNFFLineworkPolyLineEntity.Create();
            var polygon = (TNFFLineworkPolygonEntity)NFFUtils.CreateLineworkEntity(TNFFLineWorkElementType.kNFFLineWorkPolygonElement);
            TNFFLineworkSmoothedPolyLineEntity smoothed = TNFFLineworkSmoothedPolyLineEntity.Create();
            for (int i = 0; i < 4; i++)
            {
                polyLine.Vertices.Add(TNFFLineworkPolyLineVertexEntity.Create(polyLine, points[i, 0], points[i, 1], points[i, 2]));
                polygon.Vertices.Add(TNFFLineworkPolyLineVertexEntity.Create(polygon, points[i, 0], points[i, 1], points[i, 2]));
                smoothed.Vertices.Add(TNFFLineworkSmoothedPolyLineVertexEntity.Create(smoothed, points[i, 0], points[i, 1], points[i, 2]));
                // Vertex i gets Alpha and Beta of i / 10: 0, 0.1, 0.2 and 0.3.
                smoothed.Vertices[i].Alpha = smoothed.Vertices[i].Beta = i / 10.0;
            }

            foreach (TNFFLineWorkEntity entity in new TNFFLineWorkEntity[] { polyLine, polygon, smoothed })
            {
                // A fresh file for each shape keeps the cells empty before each shape is added.
                TNFFSVLPavingFile file = TNFFSVLPavingFile.Create();
                entity.Is3D = true;
                Assert.True(file.Grids.GridCells(0, 0).AddLineworkEntity(entity));
                Assert.True(file.Grids.GridCells(1, 0).AddLineworkEntity(entity));

                var first = Assert.Single(file.Grids.GridCells(0, 0).LineWorkGridFile.Entities);
                var second = Assert.Single(file.Grids.GridCells(1, 0).LineWorkGridFile.Entities);
                // A piece is a smoothed polyline exactly when its source is one.
                Assert.Equal(entity is TNFFLineworkSmoothedPolyLineEntity, first is TNFFLineworkSmoothedPolyLineEntity);
                Assert.Equal(new (double, double, double?)[] { (20, 50, 1), (80, 50, 2), (100, 55, 2.5) }, Points(first));
                Assert.Equal(new (double, double, double?)[] { (100, 55, 2.5), (120, 60, 3), (180, 60, 4) }, Points(second));
                Assert.True(first.Is3D && second.Is3D);
                // A vertex keeps the smoothing of a whole segment that ends at it; a segment cut at the edge has none.
                if (entity == smoothed)
                {
                    // In the first piece, (80, 50) ends the whole segment from (20, 50) and keeps
                    // Alpha 0.1. The first vertex has no segment ending at it, and the cut point
                    // ends a cut segment. In the second piece, only (180, 60) ends a whole segment
                    // and keeps Beta 0.3.
                    Assert.Equal(new double?[] { null, 0.1, null }, ((TNFFLineworkSmoothedPolyLineEntity)first).Vertices.Select(v => v.Alpha));
                    Assert.Equal(new double?[] { null, null, 0.3 }, ((TNFFLineworkSmoothedPolyLineEntity)second).Vertices.Select(v => v.Beta));
                }
            }
        }

        [Fact]
        public void CircleInsideACellComesOutWholeWithItsHeight()
        {
            TNFFLineworkCircleEntity circle = TNFFLineworkCircleEntity.Create(2, 50, 40, 7, 10);
            circle.Is3D = true;

            // The circle's extent is x 40 to 60 and y 30 to 50, wholly inside cell (0, 0), so it
            // stays a single circle.
            Assert.True(File.Grids.GridCells(0, 0).AddLineworkEntity(circle));

            var added = (TNFFLineworkCircleEntity)Assert.Single(Cell(0, 0));
            Assert.Equal((50.0, 40.0, (double?)7.0, 10.0, true), (added.X, added.Y, added.Z, added.Radius, added.Is3D));
        }

        [Fact]
        public void CircleAcrossACellEdgeIsCutIntoArcs()
        {
            // The edge x = 100 cuts the circle about (95, 50) of radius 10 at 60 degrees either side of east.
            foreach (TNFFLineWorkEntity circle in new TNFFLineWorkEntity[] { TNFFLineworkCircleEntity.Create(2, 95, 50, null, 10),
                TNFFLineworkArcEntity.Create(2, 105, 50, null, 105, 50, null, 95, 50, 0, true, true) })
            {
                // A fresh file for each shape. The second shape is an arc with both ends at (105,
                // 50) about the same centre, and it is cut the same way as the circle.
                TNFFSVLPavingFile file = TNFFSVLPavingFile.Create();
                Assert.True(file.Grids.GridCells(0, 0).AddLineworkEntity(circle));
                Assert.True(file.Grids.GridCells(1, 0).AddLineworkEntity(circle));

                var west = (TNFFLineworkArcEntity)Assert.Single(file.Grids.GridCells(0, 0).LineWorkGridFile.Entities);
                var east = (TNFFLineworkArcEntity)Assert.Single(file.Grids.GridCells(1, 0).LineWorkGridFile.Entities);
                // The east piece spans the 120 degrees between the cut points and the west piece
                // the other 240. Both are negative, because pieces are held clockwise.
                foreach (var (arc, degrees) in new[] { (west, -240), (east, -120) })
                {
                    Assert.Equal((95.0, 50.0, false), (arc.CX, arc.CY, arc.SingleArcEdgePoint));
                    Assert.Equal(degrees * Math.PI / 180, arc.IncludedAngle(), 6);
                    // The cut points are at y = 50 ± 10 sin 60° = 50 ± 8.660254. The ends are
                    // sorted because which end is point 1 is not asserted.
                    Assert.Equal(new[] { 41.339746, 58.660254 }, new[] { arc.Y1, arc.Y2 }.Order().Select(y => Math.Round(y, 6)));
                    // Both ends lie on the edge: x = 95 + 10 cos 60° = 100.
                    Assert.Equal((100.0, 100.0), (Math.Round(arc.X1, 6), Math.Round(arc.X2, 6)));
                }
            }
        }

        [Fact]
        public void CircleThatTouchesTheCellEdgesIsHeldOnceByThatCellAlone()
        {
            // Centred at (50, 50) with radius 50, the circle touches all four edges of cell (0, 0)
            // without crossing them.
            TNFFLineworkCircleEntity circle = TNFFLineworkCircleEntity.Create(2, 50, 50, null, 50);
            Assert.True(File.Grids.GridCells(0, 0).AddLineworkEntity(circle));
            Assert.IsType<TNFFLineworkCircleEntity>(Assert.Single(Cell(0, 0)));
            foreach (var (x, y) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
            {
                // None of the four neighbours accepts it, so touching an edge does not count as
                // crossing it.
                Assert.False(File.Grids.GridCells(x, y).AddLineworkEntity(circle));
                Assert.Empty(Cell(x, y));
            }
        }

        [Fact]
        public void ArcAcrossACellEdgeIsCutInItsOriginalSenseWithItsHeights()
        {
            // Anticlockwise about (100, 10) from (140, 10) at height 10 over the top, (100, 50), to (60, 10) at height 20.
            TNFFLineworkArcEntity arc = TNFFLineworkArcEntity.Create(1, 140, 10, 10, 60, 10, 20, 100, 10, 0, false, false);
            // Is3D must be set for the end heights to be carried into the pieces.
            arc.Is3D = true;
            Assert.True(File.Grids.GridCells(0, 0).AddLineworkEntity(arc));
            Assert.True(File.Grids.GridCells(1, 0).AddLineworkEntity(arc));

            var left = (TNFFLineworkArcEntity)Assert.Single(Cell(0, 0));
            var right = (TNFFLineworkArcEntity)Assert.Single(Cell(1, 0));
            // Both pieces keep the sense of the original anticlockwise arc.
            Assert.False(left.WasClockWise || right.WasClockWise);
            // Held clockwise, so the original sense runs from point 2 to point 1.
            foreach (var (expected, actual) in new[] { ((140.0, 10.0, 10.0), (right.X2, right.Y2, right.Z2)),
                                                       ((100.0, 50.0, 15.0), (right.X1, right.Y1, right.Z1)),
                                                       ((100.0, 50.0, 15.0), (left.X2, left.Y2, left.Z2)),
                                                       ((60.0, 10.0, 20.0), (left.X1, left.Y1, left.Z1)) })
            {
                // The cut at (100, 50) is half way round the arc, so its height is 10 + (20 - 10)
                // / 2 = 15.
                AssertNear(expected.Item1, actual.Item1);
                AssertNear(expected.Item2, actual.Item2);
                AssertNear(expected.Item3, actual.Item3);
            }
            // The right piece turns a quarter circle from (140, 10) to (100, 50), giving -π/2 in
            // the clockwise-held form.
            Assert.Equal(-Math.PI / 2, right.IncludedAngle(), 6);
        }

        [Fact]
        public void ArcOfAHugeRadiusComesOutAsLinesWithinTheTolerance()
        {
            // The centre sits radius below (50, 50), so the arc bulges upwards through (50, 50),
            // just over the largest arc radius allowed. Y gives the arc's height above x.
            double radius = NFFConstants.kNFFMaxSVLLineworkArcRadius + 1000, cx = 50, cy = 50 - radius;
            double Y(double x) => cy + Math.Sqrt(radius * radius - (x - cx) * (x - cx));
            // Both ends, at x 0.5 and 99.5, lie inside cell (0, 0).
            TNFFLineworkArcEntity arc = TNFFLineworkArcEntity.Create(1, 0.5, Y(0.5), 0, 99.5, Y(99.5), 0, cx, cy, 0, true, false);

            Assert.True(File.Grids.GridCells(0, 0).AddLineworkEntity(arc));

            // Cast throws if any piece is not a line, so the arc must come out as lines only.
            var lines = Cell(0, 0).Cast<TNFFLineworkLineEntity>().ToList();
            Assert.True(lines.Count > 2);
            AssertNear(0.5, lines[0].X1);
            AssertNear(99.5, lines.Last().X2);
            for (int i = 0; i < lines.Count; i++)
            {
                if (i > 0)
                    Assert.Equal((lines[i - 1].X2, lines[i - 1].Y2), (lines[i].X1, lines[i].Y1));
                double midX = (lines[i].X1 + lines[i].X2) / 2, midY = (lines[i].Y1 + lines[i].Y2) / 2;
                // The arc bulges upwards, so each chord's midpoint lies below it, by no more than
                // the decomposition tolerance.
                Assert.InRange(Y(midX) - midY, 0, NFFConstants.kNFFSVLArcDecompositionTolerance);
            }
        }

        // One entity of each type, with heights, a guidance ID and cross slopes where asked.
        private static TNFFLineWorkEntityList AllTypes(bool CrossSloped)
        {
            TNFFLineWorkEntityList list = TNFFLineWorkEntityList.Create();
            TNFFLineworkLineEntity line = TNFFLineworkLineEntity.Create(1, 10.5, 20.25, 3.5, 40, 60.125, 4.75);
            // Cross slopes are set on the line, the circle and every polyline and polygon vertex.
            // IsCrossSloped is set later, from the argument, on guidable entities only.
            line.StartLeftCrossSlope = 0.02f; line.StartRightCrossSlope = -0.03f; line.EndLeftCrossSlope = 0.04f; line.EndRightCrossSlope = -0.05f;
            TNFFLineworkCircleEntity circle = TNFFLineworkCircleEntity.Create(3, 50, 50, 2.5, 12.5);
            circle.LeftCrossSlope = 0.01f; circle.RightCrossSlope = -0.01f;
            TNFFLineworkPolyLineEntity polyLine = TNFFLineworkPolyLineEntity.Create();
            var polygon = (TNFFLineworkPolygonEntity)NFFUtils.CreateLineworkEntity(TNFFLineWorkElementType.kNFFLineWorkPolygonElement);
            polyLine.Colour = 2;
            polygon.Colour = 3;
            polygon.FillColour = 5;
            TNFFLineworkSmoothedPolyLineEntity smoothed = TNFFLineworkSmoothedPolyLineEntity.Create();
            smoothed.Colour = 4;
            // For example, the vertex (11.5, 2.0) gets Alpha 0.115 and Beta -0.02.
            foreach (var (x, y, z) in new[] { (1.0, 2.0, 3.0), (11.5, 2.0, 3.25), (11.5, 12.5, 4.0) })
            {
                polyLine.Vertices.Add(TNFFLineworkPolyLineVertexEntity.Create(polyLine, x, y, z));
                polyLine.Vertices.Last().LeftCrossSlope = 0.015f;
                polyLine.Vertices.Last().RightCrossSlope = -0.025f;
                polygon.Vertices.Add(TNFFLineworkPolyLineVertexEntity.Create(polygon, x, y, z));
                polygon.Vertices.Last().LeftCrossSlope = 0.035f;
                polygon.Vertices.Last().RightCrossSlope = -0.045f;
                smoothed.Vertices.Add(TNFFLineworkSmoothedPolyLineVertexEntity.Create(smoothed, x, y, z));
                smoothed.Vertices.Last().Alpha = x / 100;
                smoothed.Vertices.Last().Beta = -y / 100;
            }
            // The order is fixed, so index 3 is the smoothed polyline that the plain-form test
            // reads back.
            var entities = new List<TNFFLineWorkEntity>
            {
                line, polyLine, polygon, smoothed,
                TNFFLineworkArcEntity.Create(4, 60, 50, 1.25, 50, 60, 2.5, 50, 50, 1.5, false, false),
                TNFFLineworkPointEntity.Create(6, 70.25, 80.5, 9.75),
                TNFFLineworkTextEntity.Create(7, 30, 40, 0, "Kerb line", 0.5, 2.5, "Times New Roman", TFontStyles.fsBold | TFontStyles.fsUnderline,
                    TNFFLineworkTextEntity.TNFFTextAlignment.kNFFTextMiddleCenter, 30, 40, 45.5, 42.5),
                circle
            };
            for (int i = 0; i < entities.Count; i++)
            {
                entities[i].Is3D = true;
                if (entities[i] is TNFFGuidableLineworkEntity guidable)
                {
                    // Guidance IDs come from list position: the line gets 100 and the circle, at
                    // index 7, gets 107 if it is guidable.
                    guidable.GuidanceID = 100 + i;
                    guidable.IsCrossSloped = CrossSloped;
                }
                list.Add(entities[i]);
            }
            return list;
        }

        private static string Dump(TNFFLineWorkEntityList list)
        {
            // The dump closes the MemoryStream when disposed, but MemoryStream.ToArray still works
            // on a closed stream.
            MemoryStream text = new MemoryStream();
            using (TTextDumpStream dump = TTextDumpStream.Create(text))
                list.DumpToText(dump, 0, 0);
            // Appends each entity's header flags, guidance ID and fill colour to the text dump.
            // The as casts leave a field empty for entities without it.
            return System.Text.Encoding.UTF8.GetString(text.ToArray()) + string.Join(",", list.Select(e =>
                $"{e.HeaderFlags}/{(e as TNFFGuidableLineworkEntity)?.GuidanceID}/{(e as TNFFLineworkPolygonEntity)?.FillColour}"));
        }

        [Theory]
        [InlineData(TNFFFileVersions.nffVersion1_4)]
        [InlineData(TNFFFileVersions.nffVersion1_6)]
        public void EachTypeComesBackFromTheNFFForm(TNFFFileVersions version)
        {
            TNFFLineWorkEntityList entities = AllTypes(true);
            MemoryStream stream = new MemoryStream();
            // The same two numbers and version are passed to the load below.
            entities.SaveToNFFStream(stream, 1000, 2000, version);
            // The stream must be rewound before it is read back.
            stream.Position = 0;

            TNFFLineWorkEntityList loaded = TNFFLineWorkEntityList.Create();
            loaded.LoadFromNFFStream(stream, (int)stream.Length, 1000, 2000, version);

            Assert.Equal(entities.Select(e => e.GetType()), loaded.Select(e => e.GetType()));
            // Cross slopes are written from version 1.5 on.
            Assert.Equal(Dump(AllTypes(version >= TNFFFileVersions.nffVersion1_5)), Dump(loaded));
        }

        [Fact]
        public void EachTypeComesBackFromThePlainStreamForm()
        {
            TNFFLineWorkEntityList entities = AllTypes(false);
            MemoryStream stream = new MemoryStream();
            // The plain form takes no version or numbers, and the list is built without cross
            // slopes.
            entities.SaveToStream(stream);
            stream.Position = 0;

            TNFFLineWorkEntityList loaded = TNFFLineWorkEntityList.Create();
            loaded.LoadFromStream(stream);

            Assert.Equal(entities.Select(e => e.GetType()), loaded.Select(e => e.GetType()));
            Assert.Equal(Dump(entities), Dump(loaded));
            // Alpha and Beta of the smoothed polyline are also compared directly, as pairs.
            Assert.Equal(((TNFFLineworkSmoothedPolyLineEntity)entities[3]).Vertices.Select(v => (v.Alpha, v.Beta)),
                         ((TNFFLineworkSmoothedPolyLineEntity)loaded[3]).Vertices.Select(v => (v.Alpha, v.Beta)));
        }
    }
}
