/*
 * Checks that triangle surfaces stored per grid cell survive saving and loading, and reads the
 * saved bytes to test the cell surface stream layout. BuildTin makes a regular TIN, and
 * SavedTinFile spreads its triangles over a 3 x 2 block of cells of a roading file, then saves and
 * reloads it. The tests compare triangles per cell and check the stored per-edge crossing counts
 * against triangles crossing each edge. They also corrupt a stream to make the load throw
 * BadImageFormatException, and export each cell's surface as a TTM file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SVxConverter.NFF;
using SVxConverter.NFF.Utils;
using TTMLib;
using Xunit;

namespace SVxConverter.NFF.Tests
{
    public class SurfaceTests
    {
        // A TIN of Columns x Rows points 100 apart from (X0, Y0), each square split into two triangles.
        internal static TBrimetoTINModel BuildTin(double X0, double Y0, int Columns, int Rows)
        {
            TBrimetoTINModel tin = TBrimetoTINModel.Create();
            // Each point gets its own height. For example, (i, j) = (1, 2) gets 10 + 0.12345 +
            // 1.08642 = 11.20987.
            TTTMVertex Vertex(int i, int j) => tin.Vertices.AddPoint(X0 + 100 * i, Y0 + 100 * j, 10 + 0.12345 * i + 0.54321 * j);
            // The point search is set up over the full extent before any point is added.
            tin.Vertices.InitPointSearch(X0, Y0, X0 + 100 * Columns, Y0 + 100 * Rows, Columns * Rows);
            // Stopping at Columns - 1 and Rows - 1 gives (Columns - 1) * (Rows - 1) squares and
            // twice as many triangles. A 4 x 3 TIN gives 6 squares and 12 triangles.
            for (int i = 0; i < Columns - 1; i++)
                for (int j = 0; j < Rows - 1; j++)
                {
                    tin.Triangles.AddTriangle(Vertex(i, j), Vertex(i + 1, j), Vertex(i + 1, j + 1));
                    tin.Triangles.AddTriangle(Vertex(i, j), Vertex(i + 1, j + 1), Vertex(i, j + 1));
                }
            // Links are built once all triangles are in place.
            tin.BuildTriangleLinks();
            return tin;
        }

        // A roading file whose surface 1 is the 4 x 3 point TIN over (0, 0)-(300, 200), saved and loaded.
        private static (TNFFSVDRoadingFile built, TNFFSVDRoadingFile loaded, string fileName) SavedTinFile()
        {
            TNFFSVDRoadingFile file = TNFFSVDRoadingFile.Create();
            // Each triangle is offered to all six cells, and IncludesTriangle decides which of
            // them take it.
            foreach (TTTMTriangle triangle in BuildTin(0, 0, 4, 3).Triangles)
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 2; j++)
                        if (file.Grids.GridCells(i, j).IncludesTriangle(triangle))
                            file.Grids.GridCells(i, j).AddTriangle(triangle, 1);
            string fileName = Path.Combine(NFFFileHelper.NewFolder(), "tin.svd");
            Assert.Equal(TNFFErrorStatus.nffErrorNone, NFFFileHelper.Save(file, fileName));
            TNFFSVDRoadingFile loaded = TNFFSVDRoadingFile.Create();
            Assert.True(NFFFileHelper.Load(loaded, fileName));
            return (file, loaded, fileName);
        }

        /// <summary>
        /// Builds an order-free form of a TIN: each triangle's vertices as sorted text, with Z
        /// rounded to 4 places, then the triangles sorted, so neither vertex order nor triangle
        /// order affects the comparison.
        /// </summary>
        private static IEnumerable<string> Triangles(TBrimetoTINModel tin) =>
            tin.Triangles.Select(t => string.Join(" ", Enumerable.Range(0, 3).Select(t.GetVertex)
                .Select(v => $"{v.X},{v.Y},{Math.Round(v.Z, 4)}").OrderBy(s => s, StringComparer.Ordinal))).OrderBy(s => s, StringComparer.Ordinal);

        [Fact]
        public void CellTrianglesSaveAndLoad()
        {
            var (built, loaded, _) = SavedTinFile();

            Assert.Equal(6, loaded.Grids.Count);
            foreach (TNFFGrid cell in loaded.Grids)
            {
                TNFFGridSurfaceFile surface = cell.GetSurfaceFile(1);
                Assert.Equal(1, surface.SurfaceIndex);
                Assert.NotEmpty(surface.TTM.Triangles);
                Assert.Equal(Triangles(built.Grids.GridCells(cell.GridIndexX, cell.GridIndexY).GetSurfaceFile(1).TTM), Triangles(surface.TTM));
            }
        }

        /// <summary>
        /// Finds the byte offset in the saved file of the stream for cell (x, y), surface 1.
        /// </summary>
        private static long SurfaceStreamOffset(TNFFFile loaded, int x, int y) => loaded.StreamList.Locate($"{x}X{y}X1.TTM").Offset;

        [Fact]
        public void BoundaryTriangleCountsAreTheTrianglesCrossingEachEdge()
        {
            var (_, loaded, fileName) = SavedTinFile();
            byte[] bytes = File.ReadAllBytes(fileName);

            foreach (TNFFGrid cell in loaded.Grids)
            {
                long offset = SurfaceStreamOffset(loaded, cell.GridIndexX, cell.GridIndexY);
                for (int edge = 0; edge < 4; edge++)
                {
                    cell.EdgeCoordinates(edge, out double x1, out double y1, out double x2, out double y2);
                    // Counts the triangles that have any side crossing this edge of the cell.
                    int crossing = cell.GetSurfaceFile(1).TTM.Triangles.Count(t => Enumerable.Range(0, 3).Any(j =>
                        NFFUtils.LinesIntersect(x1, y1, x2, y2, t.GetVertex(j).X, t.GetVertex(j).Y, t.GetVertex((j + 1) % 3).X,
                            t.GetVertex((j + 1) % 3).Y, out _, out _, true, out _)));
                    // The stream header holds four 16-bit counts from byte 18, one per edge; edge
                    // 2, for example, is read at offset + 22.
                    Assert.Equal(crossing, BitConverter.ToUInt16(bytes, (int)offset + 18 + 2 * edge));
                }
            }
        }

        [Fact]
        public void CorruptCellSurfaceStreamsAreRefused()
        {
            var (_, loaded, fileName) = SavedTinFile();
            int offset = (int)SurfaceStreamOffset(loaded, 1, 1);
            byte[] bytes = File.ReadAllBytes(fileName);

            byte[] badMagic = (byte[])bytes.Clone();
            // Overwrites the stream's first byte.
            badMagic[offset] = (byte)'X';
            File.WriteAllBytes(fileName, badMagic);
            Assert.Throws<BadImageFormatException>(() => NFFFileHelper.Load(TNFFSVDRoadingFile.Create(), fileName));

            // The first triangle's second edge index, past the header (34 bytes), vertices (20 each) and edges (8 each).
            int vertices = BitConverter.ToUInt16(bytes, offset + 12), edges = BitConverter.ToUInt16(bytes, offset + 14);
            byte[] badEdge = (byte[])bytes.Clone();
            // Writing the edge count itself gives an index one past the last edge, which is out of
            // range.
            BitConverter.GetBytes((ushort)edges).CopyTo(badEdge, offset + 34 + 20 * vertices + 8 * edges + 2);
            File.WriteAllBytes(fileName, badEdge);
            Assert.Throws<BadImageFormatException>(() => NFFFileHelper.Load(TNFFSVDRoadingFile.Create(), fileName));
        }

        [Fact]
        public void CellSurfacesExportAsTTMFiles()
        {
            // The saved file: each cell's TTM is built, and no cell gains a surface that it does not hold.
            var (built, _, _) = SavedTinFile();
            string folder = NFFFileHelper.NewFolder();

            // Writes one TTM file per cell into the folder.
            built.Grids.SaveSurfacesAsTTMFiles(folder, File.Create);

            // The folder holds exactly one grid_x_y_1.ttm per cell and nothing else.
            Assert.Equal(built.Grids.Select(cell => $"grid_{cell.GridIndexX}_{cell.GridIndexY}_1.ttm").Order(),
                Directory.GetFiles(folder).Select(Path.GetFileName).Order());
            foreach (TNFFGrid cell in built.Grids)
            {
                byte[] ttm = File.ReadAllBytes(Path.Combine(folder, $"grid_{cell.GridIndexX}_{cell.GridIndexY}_1.ttm"));
                TBrimetoTINModel tin = cell.GetSurfaceFile(1).TTM;
                Assert.NotEmpty(tin.Triangles);
                // A TTM file begins with the vertex count and triangle count as Int32s, followed
                // at byte 8 by the first vertex's X as a double.
                Assert.Equal((tin.Vertices.Count, tin.Triangles.Count), (BitConverter.ToInt32(ttm, 0), BitConverter.ToInt32(ttm, 4)));
                Assert.Equal(tin.Vertices[0].X, BitConverter.ToDouble(ttm, 8));
            }
        }
    }
}
