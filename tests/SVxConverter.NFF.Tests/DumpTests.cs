/*
 * Tests that an NFF file's content survives being saved and loaded, and that the text dump shows
 * it. The helpers run DumpToText into a memory stream and split the UTF-8 text into lines. They
 * then locate lines by their trimmed text and compare indents to check nesting. The tests cover
 * grid cells holding linework and a surface, surface and reference surface lists written and read
 * back through one stream, and the Gestalt XML island, including its refusal of another island's
 * element.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SVxConverter.NFF;
using SVxConverter.NFF.Linework;
using SVxConverter.NFF.Types;
using SVxConverter.NFF.XML;
using TTMLib;
using Xunit;

namespace SVxConverter.NFF.Tests
{
    public class DumpTests
    {
        /// <summary>
        /// The memory stream is read only after the using block has disposed the dump; a trailing
        /// '\r' is trimmed so both line-ending styles compare equal.
        /// </summary>
        private static string[] Dump(TNFFFile file)
        {
            MemoryStream text = new MemoryStream();
            using (TTextDumpStream dump = TTextDumpStream.Create(text))
                file.DumpToText(dump);
            return Encoding.UTF8.GetString(text.ToArray()).Split('\n').Select(line => line.TrimEnd('\r')).ToArray();
        }

        /// <summary>
        /// The number of leading whitespace characters; the tests compare indents only against each
        /// other, never as absolute values.
        /// </summary>
        private static int Indent(string line) => line.Length - line.TrimStart().Length;

        // The index of the first line after From that reads Text once its indent is removed.
        private static int Find(string[] lines, string text, int from = 0) =>
            Array.FindIndex(lines, from, line => line.Trim() == text);

        [Fact]
        public void LoadedFileDumpShowsItsCellsEntitiesAndSurfaces()
        {
            TNFFSVDRoadingFile file = TNFFSVDRoadingFile.Create();
            TNFFLineworkLineEntity line = TNFFLineworkLineEntity.Create(1, 50, 50, 10, 80, 60, 20);
            line.Is3D = true;
            file.Grids.GridCells(0, 0).AddLineworkEntity(line);
            file.Grids.GridCells(0, 0).AddLineworkEntity(TNFFLineworkTextEntity.Create(3, 30, 90, 0, "Kerb", 0.5, 2.5, "Arial", 0, 0, 30, 90, 40, 92.5));
            file.Grids.GridCells(1, 0).AddLineworkEntity(TNFFLineworkPointEntity.Create(2, 150, 20, null));
            // All triangles from SurfaceTests.BuildTin go into cell (1, 0) with 1 as the second
            // argument; the dump below expects that surface file to be named _1_0_1.TTM.
            foreach (TTTMTriangle triangle in SurfaceTests.BuildTin(100, 0, 2, 2).Triangles)
                file.Grids.GridCells(1, 0).AddTriangle(triangle, 1);

            // The file is read into a fresh instance, so the dump shows only what survived the
            // save.
            string[] lines = Dump(NFFFileHelper.SaveAndLoad(file, TNFFSVDRoadingFile.Create()));

            int firstCell = Find(lines, "TNFFGrid"), secondCell = Find(lines, "TNFFGrid", firstCell + 1);
            Assert.True(firstCell > 0 && secondCell > firstCell);
            foreach (int cell in new[] { firstCell, secondCell })
            {
                // Each cell's heading is followed by its Min and Max lines, with identical values
                // for both cells.
                Assert.Equal(new[] { "Min: 0, 0", "Max: 1000000, 1000000" }, lines.Skip(cell + 1).Take(2).Select(l => l.Trim()));
                // The larger indent shows the extent lines are nested under their cell.
                Assert.True(Indent(lines[cell + 1]) > Indent(lines[cell]));
            }
            int lineEntity = Find(lines, "TNFFLineworkLineEntity", firstCell);
            // The expected numbers are ten thousand times the inputs: X 50 becomes 500000 and Z 10
            // becomes 100000; the later point at X 150 in cell (1, 0) is expected as 500000, like
            // X 50 in cell (0, 0).
            Assert.Equal(new[] { "Color: 1", "500000, 500000", "Z: 100000", "800000, 600000", "Z: 200000" },
                lines.Skip(lineEntity + 1).Take(5).Select(l => l.Trim()));
            // Three levels are checked: entity details sit under the entity, which sits deeper
            // than the cell's extent lines.
            Assert.True(Indent(lines[lineEntity + 1]) > Indent(lines[lineEntity]) && Indent(lines[lineEntity]) > Indent(lines[firstCell + 1]));
            // This fails unless some line after the line entity reads "Orientation: 0.5".
            Assert.True(Find(lines, "Orientation: 0.5", lineEntity) > lineEntity);
            int point = Find(lines, "TNFFLineworkPointEntity", secondCell);
            Assert.Equal(new[] { "Color: 2", "500000, 200000" }, lines.Skip(point + 1).Take(2).Select(l => l.Trim()));
            int surface = Find(lines, "TNFFGridSurfaceFile: \"_1_0_1.TTM\"", secondCell);
            // The surface file is dumped inside the second cell, ahead of that cell's point
            // entity.
            Assert.True(surface > secondCell && surface < point);
            Assert.Equal("Various counts: 0, 4, 2, 4", lines[surface + 2].Trim());
        }

        [Fact]
        public void SurfaceListsComeBackFromTheirStreamsAndAreDumped()
        {
            TNFFSiteBackgroundFile file = TNFFSiteBackgroundFile.Create(TNFFFileVersions.nffVersion1_6);
            file.Surfaces.Add(TNFFSurface.Create(file, "Existing", 7, -1, 0));
            file.Surfaces.Add(TNFFSurface.Create(file, "Design", -1, 7, 1));
            file.Surfaces.Add(TNFFSurface.Create(file, "Subgrade", -1, 8, 2));
            foreach (var (id, name, offset) in new[] { (1, "Base", -0.25), (2, "Top", 0.125) })
            {
                TNFFNamedVerticalOffset verticalOffset = TNFFNamedVerticalOffset.Create();
                (verticalOffset.ID, verticalOffset.Name, verticalOffset.Offset) = (id, name, offset);
                file.ReferenceSurfaces.Add(verticalOffset);
            }
            // An ID of -1 takes the next after the highest: Existing keeps 7, Design gets 8 and
            // Subgrade 9, and the dump shows Subgrade's reference surface ID as 8.
            Assert.Equal(new[] { 7, 8, 9 }, file.Surfaces.Select(s => s.ID));
            MemoryStream stream = new MemoryStream();
            file.Surfaces.SaveToStream(stream);
            file.ReferenceSurfaces.SaveToStream(stream);
            // Both lists share one stream back to back and are read from position 0 in the same
            // order, so each load must consume exactly the bytes its save wrote.
            stream.Position = 0;

            TNFFSiteBackgroundFile loaded = TNFFSiteBackgroundFile.Create(TNFFFileVersions.nffVersion1_6);
            loaded.Surfaces.LoadFromStream(stream);
            loaded.ReferenceSurfaces.LoadFromStream(stream);

            Assert.Equal(file.Surfaces.Select(s => (s.Name, s.ID, s.ReferenceSurfaceID, s.Flags)), loaded.Surfaces.Select(s => (s.Name, s.ID, s.ReferenceSurfaceID, s.Flags)));
            Assert.Equal(file.ReferenceSurfaces.Select(o => (o.ID, o.Name, o.Offset)), loaded.ReferenceSurfaces.Select(o => (o.ID, o.Name, o.Offset)));
            // Locate matches names regardless of case: "DESIGN" finds Design and "top" finds Top.
            Assert.Equal(8, loaded.Surfaces.Locate("DESIGN").ID);
            Assert.Equal(2, loaded.ReferenceSurfaces.Locate("top").ID);
            string[] lines = Dump(loaded);
            Assert.Contains("TNFFSurface :: ID = 9; RSID = 8 :: Name = Subgrade; Flags = 2", lines.Select(l => l.Trim()));
            Assert.Contains("TNFFNamedVerticalOffset :: ID = 1; Offset = -0.25; Name = Base", lines.Select(l => l.Trim()));
            // Exactly three surface lines and two offset lines show that nothing was duplicated.
            Assert.Equal(3, lines.Count(l => l.Contains("TNFFSurface ::")));
            Assert.Equal(2, lines.Count(l => l.Contains("TNFFNamedVerticalOffset ::")));
        }

        [Fact]
        public void GestaltIslandComesBackFromXML()
        {
            TNFFGestaltDataIsland gestalt = TNFFGestaltDataIsland.Create();
            (gestalt.ProgramIdentity, gestalt.UserIdentity, gestalt.MachineIdentity) = ("Converter 2.1", "surveyor", "office-pc");
            (gestalt.RegisteredOrganization, gestalt.RegisteredOwner) = ("Roads Ltd", "J. Smith");
            gestalt.DataTypeSource = TNFFGestaltDataTypeSource.gdtsLinework;
            gestalt.MemCheckPerformed = true;
            (gestalt.MemCheckFTPServerActive, gestalt.MemCheckMemoryUse, gestalt.MemCheckMemoryCap) = (true, 1200, 4096);
            (gestalt.MemCheckMCPlatform, gestalt.MemCheckMCSystem, gestalt.MemCheckMCVersion) = ("arm", "controller", "3.4");

            XElement xml = gestalt.SaveToXML();
            TNFFGestaltDataIsland loaded = TNFFGestaltDataIsland.Create();
            Assert.True(loaded.LoadFromXML(xml));

            // All the values are gathered into one tuple so that a single Equal compares every
            // field.
            Func<TNFFGestaltDataIsland, object> values = g => (g.ProgramIdentity, g.UserIdentity, g.MachineIdentity, g.RegisteredOrganization,
                g.RegisteredOwner, g.DataTypeSource, g.MemCheckPerformed, g.MemCheckFTPServerActive, g.MemCheckMemoryUse, g.MemCheckMemoryCap,
                (g.MemCheckMCPlatform, g.MemCheckMCSystem, g.MemCheckMCVersion));
            Assert.Equal(values(gestalt), values(loaded));

            gestalt.MemCheckPerformed = false;
            xml = gestalt.SaveToXML();
            // With MemCheckPerformed false, the memory check values are not written, so this
            // attribute is absent.
            Assert.Null(xml.Attribute("memcheck_memory_use"));
            // The data source is written as its text from kNFFGestaltDataTypeSourceNames.
            Assert.Equal("linework", xml.Attribute("data_typesource").Value);

            // Renaming the element after the instructions island makes the Gestalt island's name
            // check fail, so LoadFromXML returns false.
            xml.Name = TNFFInstructionsDataIsland.Create().Name;
            Assert.False(TNFFGestaltDataIsland.Create().LoadFromXML(xml));
        }
    }
}
