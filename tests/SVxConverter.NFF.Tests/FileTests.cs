/*
 * Round-trips whole NFF files through disk and checks what comes back: version, grid size and
 * origin, which cells hold data, the linework in each cell, cell surface streams, guidance
 * alignments, gestalt and surfaces. Each test builds a file in memory, then saves and reloads it
 * through NFFFileHelper, which writes into a fresh temporary folder. A file saved at an old
 * version throws NotSupportedException on load. Text, empty or too-short input makes Load return
 * false instead.
 */
using System;
using System.IO;
using System.Linq;
using SVxConverter.NFF;
using SVxConverter.NFF.Linework;
using SVxConverter.NFF.Types;
using SVxConverter.NFF.XML;
using Xunit;

namespace SVxConverter.NFF.Tests
{
    public class FileTests
    {
        /// <summary>
        /// Offers the entity to cells (0, 0), (1, 0) and (2, 0) and ignores what AddLineworkEntity
        /// returns, so each cell keeps only what it accepts; the test later tells the cells apart
        /// through HasData.
        /// </summary>
        private static void AddToCells(TNFFFile file, TNFFLineWorkEntity entity)
        {
            for (int i = 0; i < 3; i++)
                file.Grids.GridCells(i, 0).AddLineworkEntity(entity);
        }

        [Fact]
        public void PavingFileWithLineworkSavesAndLoads()
        {
            TNFFSVLPavingFile file = TNFFSVLPavingFile.Create();
            // The later assertion expects an origin of (1000, 2000), each minimum floored to a
            // multiple of 100, so with the paving grid size of 100 the extents cover x cells 0 to
            // 2, the three cells AddToCells offers to.
            Assert.True(file.CalcGridOrigin(1020.4, 2055.9, 1290.0, 2140.0));
            // With origin 1000, this line runs from x 1050 to 1150 and so crosses the edge at x
            // 1100 into cell 1; the point at 1210.5 lies in cell 2 and the text at 1030 lies in
            // cell 0.
            TNFFLineworkLineEntity line = TNFFLineworkLineEntity.Create(1, 1050, 2050, 10, 1150, 2080, 20);
            line.Is3D = true;
            AddToCells(file, line);
            TNFFLineworkPointEntity point = TNFFLineworkPointEntity.Create(2, 1210.5, 2075.25, 5);
            point.Is3D = true;
            AddToCells(file, point);
            AddToCells(file, TNFFLineworkTextEntity.Create(3, 1030, 2090, 0, "Kerb", 0.5, 2.5, "Arial", TFontStyles.fsBold,
                TNFFLineworkTextEntity.TNFFTextAlignment.kNFFTextBaseLineLeft, 1030, 2090, 1040, 2092.5));

            // The target is created at version 1.2, so the FileVersion check below shows that the
            // version is read from the file and not kept from the target.
            TNFFSVLPavingFile loaded = NFFFileHelper.SaveAndLoad(file, TNFFSVLPavingFile.Create(TNFFFileVersions.nffVersion1_2));

            Assert.Equal((file.FileVersion, file.GridSize, 1000, 2000), (loaded.FileVersion, loaded.GridSize, loaded.GridOriginX, loaded.GridOriginY));
            // Only saved cells with data are compared. All of them have index Y 0, so ordering by
            // X lines up saved and loaded cells.
            var saved = file.Grids.Where(grid => grid.HasData).OrderBy(grid => grid.GridIndexX).ToList();
            var cells = loaded.Grids.OrderBy(grid => grid.GridIndexX).ToList();
            Assert.Equal(saved.Select(grid => (grid.GridIndexX, grid.GridIndexY)), cells.Select(grid => (grid.GridIndexX, grid.GridIndexY)));
            for (int i = 0; i < cells.Count; i++)
            {
                var expected = saved[i].LineWorkGridFile.Entities;
                var actual = cells[i].LineWorkGridFile.Entities;
                // Checks the type and colour of the whole list in order before comparing
                // coordinates entity by entity.
                Assert.Equal(expected.Select(e => (e.ElementType, e.Colour)), actual.Select(e => (e.ElementType, e.Colour)));
                for (int j = 0; j < actual.Count; j++)
                    Assert.Equal(Coordinates(expected[j]), Coordinates(actual[j]), (a, b) => Math.Abs((a ?? -1) - (b ?? -1)) < 0.0001);
            }
        }

        /// <summary>
        /// For text, only the insertion point and two extent values are compared. Any other type
        /// throws, so an unhandled entity fails the test instead of passing.
        /// </summary>
        private static double?[] Coordinates(TNFFLineWorkEntity entity) => entity switch
        {
            TNFFLineworkLineEntity line => new double?[] { line.X1, line.Y1, line.Z1, line.X2, line.Y2, line.Z2 },
            TNFFLineworkPointEntity point => new double?[] { point.X, point.Y, point.Z },
            TNFFLineworkTextEntity text => new double?[] { text.X, text.Y, text.extMinX, text.extMaxY },
            _ => throw new ArgumentException(entity.GetType().Name)
        };

        [Fact]
        public void CellStreamsComeBackToTheirCell()
        {
            TNFFSVDRoadingFile file = TNFFSVDRoadingFile.Create();
            TNFFGrid cell = file.Grids.GridCells(2, 3);
            Assert.True(cell.AddLineworkEntity(TNFFLineworkPointEntity.Create(1, 250, 350, null)));
            // A 2 x 2 point TIN is one 100-unit square split into two triangles. Both are added to
            // the cell as surface 1 without an IncludesTriangle check.
            var tin = SurfaceTests.BuildTin(200, 300, 2, 2);
            foreach (var triangle in tin.Triangles)
                cell.AddTriangle(triangle, 1);

            TNFFSVDRoadingFile loaded = NFFFileHelper.SaveAndLoad(file, TNFFSVDRoadingFile.Create());

            // Only the one cell that was written comes back, with its indices (2, 3) kept.
            TNFFGrid loadedCell = Assert.Single(loaded.Grids);
            Assert.Equal((2, 3), (loadedCell.GridIndexX, loadedCell.GridIndexY));
            Assert.Single(loadedCell.LineWorkGridFile.Entities);
            Assert.Equal(1, loadedCell.GetSurfaceFile(1).SurfaceIndex);
            Assert.Equal(1, loadedCell.SurfaceFileCount);
            Assert.Equal(tin.Triangles.Count, loadedCell.GetSurfaceFile(1).TTM.Triangles.Count);
        }

        [Fact]
        public void RoadingFileKeepsItsAlignmentsGestaltAndSurfaces()
        {
            TNFFSVDRoadingFile file = TNFFSVDRoadingFile.Create();
            // Alignment 4 is named as a profile and carries nffGHFIsAProfile; alignment 5 is named
            // unknown and carries no flags.
            file.NamedGuidanceIDs.Add(new TNFFNamedGuidanceID { GuidanceID = 4, GuidanceAlignmentType = TNFFGuidanceAlignmentType.nffProfileAlignment });
            file.NamedGuidanceIDs.Add(new TNFFNamedGuidanceID { GuidanceID = 5, GuidanceAlignmentType = TNFFGuidanceAlignmentType.nffUnknownAlignment });
            file.GuidanceAlignments.Add(new TNFFGuidableAlignmentEntity { GuidanceID = 4, HeaderFlags = TNFFGuidanceHeaderFlags.nffGHFIsAProfile });
            file.GuidanceAlignments.Add(new TNFFGuidableAlignmentEntity { GuidanceID = 5 });
            file.Surfaces.Add(TNFFSurface.Create(file, "Design"));
            file.Surfaces.Add(TNFFSurface.Create(file, "Subgrade"));
            string fileName = Path.Combine(NFFFileHelper.NewFolder(), "road.svd");

            Assert.Equal(TNFFErrorStatus.nffErrorNone, NFFFileHelper.Save(file, fileName));
            // Saving leaves the in-memory flags at 1 and 0, although the paving load below shows
            // the file holds 1 for both.
            Assert.Equal(new byte[] { 1, 0 }, file.GuidanceAlignments.Select(a => a.HeaderFlags));

            // A paving file loads what was saved, as it was saved.
            TNFFSVLPavingFile asSaved = TNFFSVLPavingFile.Create();
            Assert.True(NFFFileHelper.Load(asSaved, fileName));
            Assert.Equal(new byte[] { 1, 1 }, asSaved.GuidanceAlignments.Select(a => a.HeaderFlags));

            TNFFSVDRoadingFile loaded = TNFFSVDRoadingFile.Create();
            // The source is set to unknown first, so the gdtsRoad check below proves that Load
            // sets it.
            loaded.Gestalt.DataTypeSource = TNFFGestaltDataTypeSource.gdtsUnknown;
            Assert.True(NFFFileHelper.Load(loaded, fileName));
            // Alignment 5 loads with flags 0, not the 1 stored in the file, so a roading load does
            // not keep the stored flags as they are; alignment 4 keeps 1.
            Assert.Equal(new[] { (4, 1), (5, 0) }, loaded.GuidanceAlignments.Select(a => (a.GuidanceID, (int)a.HeaderFlags)));
            Assert.Equal(TNFFGestaltDataTypeSource.gdtsRoad, loaded.Gestalt.DataTypeSource);
            // Surfaces come back in their saved order, with IDs 0 and 1.
            Assert.Equal(new[] { ("Design", 0), ("Subgrade", 1) }, loaded.Surfaces.Select(s => (s.Name, s.ID)));
        }

        [Fact]
        public void SiteBackgroundFileSavesAndLoadsAndRoundsItsOrigin()
        {
            TNFFSiteBackgroundFile file = TNFFSiteBackgroundFile.Create(TNFFFileVersions.nffVersion1_6, 1000);
            // The origin is floored to a multiple of 100 even with a grid size of 1000: -1250.5
            // goes down to -1300, not towards zero, and 399.9 goes to 300.
            Assert.True(file.CalcGridOrigin(-1250.5, 399.9, 3000, 4000));
            Assert.Equal((-1300, 300), (file.GridOriginX, file.GridOriginY));
            // With size 1000, cell (0, 0) spans x -1300 to -300 and y 300 to 1300, so (-1000, 500)
            // lies inside it.
            Assert.True(file.Grids.GridCells(0, 0).AddLineworkEntity(TNFFLineworkPointEntity.Create(1, -1000, 500, null)));

            // The target is created at version 1.2, so the version, size and origin checked below
            // must come from the file.
            TNFFSiteBackgroundFile loaded = NFFFileHelper.SaveAndLoad(file, TNFFSiteBackgroundFile.Create(TNFFFileVersions.nffVersion1_2));

            Assert.Equal((TNFFFileVersions.nffVersion1_6, 1000, -1300, 300), (loaded.FileVersion, loaded.GridSize, loaded.GridOriginX, loaded.GridOriginY));
            Assert.Equal(TNFFGestaltDataTypeSource.gdtsUnknown, loaded.Gestalt.DataTypeSource);
            Assert.Single(loaded.Grids.Single().LineWorkGridFile.Entities);
        }

        [Fact]
        public void OldVersionsDoNotLoad()
        {
            // Saving at version 1.1 reports no error.
            TNFFSVLPavingFile file = TNFFSVLPavingFile.Create(TNFFFileVersions.nffVersion1_1);
            file.Grids.GridCells(0, 0).AddLineworkEntity(TNFFLineworkPointEntity.Create(1, 50, 50, null));
            string fileName = Path.Combine(NFFFileHelper.NewFolder(), "old.svl");
            Assert.Equal(TNFFErrorStatus.nffErrorNone, NFFFileHelper.Save(file, fileName));

            // Loading that file throws instead of returning false.
            Assert.Throws<NotSupportedException>(() => NFFFileHelper.Load(TNFFSVLPavingFile.Create(), fileName));
        }

        [Fact]
        public void AStreamThatIsNotAnNFFFileIsRefused()
        {
            string fileName = Path.Combine(NFFFileHelper.NewFolder(), "notes.txt");
            File.WriteAllText(fileName, "These are notes about the site, not an NFF file at all.");

            // Plain text makes Load return false rather than throw.
            Assert.False(NFFFileHelper.Load(TNFFSVLPavingFile.Create(), fileName));

            // Empty, and shorter than the header.
            foreach (string text in new[] { "", "TRMINDEX" })
            {
                // Each string overwrites the same file before the load is tried.
                File.WriteAllText(fileName, text);
                Assert.False(NFFFileHelper.Load(TNFFSVLPavingFile.Create(), fileName));
            }
        }
    }
}
