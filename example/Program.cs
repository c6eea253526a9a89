// The short example: builds a linework file and a surface file into the folder given, loads
// each back into a new instance and prints its text dump.
using System;
using System.IO;
using SVxConverter.NFF;
using SVxConverter.NFF.Linework;
using SVxConverter.NFF.Types;
using TTMLib;

// Exactly one argument, the output folder, is accepted; anything else prints the usage line and
// exits with code 1.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <folder>");
    return 1;
}
// CreateDirectory returns the folder whether or not it already existed, so FullName gives an
// absolute path to save into.
string folder = Directory.CreateDirectory(args[0]).FullName;

// Linework: a 3D line across two cells, an arc, a circle, a polyline and a text.
TNFFSVLPavingFile paving = TNFFSVLPavingFile.Create();
// The extent passed, x 1020 to 1290 and y 2010 to 2190, covers every linework coordinate created
// below.
paving.CalcGridOrigin(1020, 2010, 1290, 2190);
TNFFLineworkLineEntity kerb = TNFFLineworkLineEntity.Create(1, 1050, 2050, 10.5, 1180, 2080, 11.25);
// Setting Is3D sets the elevation header flag, so the kerb's two heights are written; the other
// entities stay 2D.
kerb.Is3D = true;
TNFFLineworkPolyLineEntity edge = TNFFLineworkPolyLineEntity.Create();
edge.Colour = 5;
// Each vertex is created with a null Z, which the unset elevation flag allows.
foreach (var (x, y) in new[] { (1030.0, 2120.0), (1090.0, 2150.0), (1160.0, 2130.0), (1250.0, 2170.0) })
    edge.Vertices.Add(TNFFLineworkPolyLineVertexEntity.Create(edge, x, y, null));
// The arc is passed as anticlockwise, so Create holds it from (1230, 2090) to (1270, 2050), a
// quarter circle of radius 40 about (1230, 2050).
TNFFLineWorkEntity[] linework =
{
    kerb,
    edge,
    TNFFLineworkArcEntity.Create(2, 1270, 2050, null, 1230, 2090, null, 1230, 2050, 0, false, false),
    TNFFLineworkCircleEntity.Create(3, 1150, 2160, null, 5),
    TNFFLineworkTextEntity.Create(4, 1040, 2180, 0, "Paving start", 0, 2, "Arial", 0, 0, 1040, 2180, 1060, 2182)
};
// The same entity objects are added to each of the six cells with i from 0 to 2 and j from 0 to 1.
foreach (TNFFLineWorkEntity entity in linework)
    for (int i = 0; i < 3; i++)
        for (int j = 0; j < 2; j++)
            paving.Grids.GridCells(i, j).AddLineworkEntity(entity);

// Surfaces: a small TIN of 3 x 3 points, 50 apart, as surface 0.
TNFFSVDRoadingFile roading = TNFFSVDRoadingFile.Create();
// This surface is index 0, the index that AddTriangle is given below.
roading.Surfaces.Add(TNFFSurface.Create(roading, "Design"));
TBrimetoTINModel tin = TBrimetoTINModel.Create();
tin.Vertices.InitPointSearch(0, 0, 100, 100, 9);
for (int i = 0; i < 2; i++)
    for (int j = 0; j < 2; j++)
    {
        // A grid point (x, y) lies at (50x, 50y) with height 100 + x + 0.5y; for example, Point(2,
        // 1) is (100, 50, 102.5).
        TTTMVertex Point(int x, int y) => tin.Vertices.AddPoint(50 * x, 50 * y, 100 + x + 0.5 * y);
        // Each of the 2 x 2 squares is split along its diagonal from (i, j) to (i + 1, j + 1),
        // which gives 8 triangles.
        tin.Triangles.AddTriangle(Point(i, j), Point(i + 1, j), Point(i + 1, j + 1));
        tin.Triangles.AddTriangle(Point(i, j), Point(i + 1, j + 1), Point(i, j + 1));
    }
// Only the triangles that cell (0, 0) reports as included are added to it.
foreach (TTTMTriangle triangle in tin.Triangles)
    if (roading.Grids.GridCells(0, 0).IncludesTriangle(triangle))
        roading.Grids.GridCells(0, 0).AddTriangle(triangle, 0);

// Each saved file is paired with its file name and a new, empty instance of the same type to load
// into.
foreach (var (file, name, loaded) in new (TNFFFile, string, TNFFFile)[]
{
    (paving, "paving.svl", TNFFSVLPavingFile.Create()),
    (roading, "roading.svd", TNFFSVDRoadingFile.Create())
})
{
    string fileName = Path.Combine(folder, name);
    TNFFErrorStatus status = TNFFErrorStatus.nffErrorNone;
    file.SaveToFile(fileName, new TNFFFile.SaveInfo { CreateFileStream = File.Create }, ref status);
    // The load is tried only when the save reported no error; either failure ends the run with
    // code 1.
    if (status != TNFFErrorStatus.nffErrorNone || !loaded.LoadFromFile(fileName, File.OpenRead))
    {
        Console.Error.WriteLine($"{fileName} did not save and load ({status})");
        return 1;
    }
    Console.WriteLine($"== {fileName}");
    // The using block disposes the dump stream after each file's text has been written.
    using (TTextDumpStream dump = TTextDumpStream.Create(Console.OpenStandardOutput()))
        loaded.DumpToText(dump);
}
return 0;
