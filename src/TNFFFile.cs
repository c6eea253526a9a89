using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SVxConverter.NFF.Linework;
using SVxConverter.NFF.Types;
using SVxConverter.NFF.Utils;
using SVxConverter.NFF.XML;
using TTMLib;

namespace SVxConverter.NFF
{
    /// <summary>
    /// The base of the NFF file kinds. All its streams go into one file: the header stream
    /// (TNFFIndexFileHeader, the surface lists, the named guidance IDs, the guidance alignments
    /// and the Gestalt island), one stream per grid cell file, then the directory of streams
    /// (TNFFStreamInfoList), whose offset is the file's last four bytes.
    /// </summary>
    public abstract class TNFFFile
    {
        // Stream names that TNFFGridList.LoadGridFile parses back into grid cells: "{x}X{y}.NFF"
        // for a cell's linework and "{x}X{y}X{surface}.TTM" for its surfaces.
        internal const string _LINEWORK_FILENAME_ = "LINEWORK.NFF";
        internal const string _DATA_FILE_NAME_S_ = NFFConstants.kNFF3DLinesGridCellName;
        internal const string _TTM_FILE_NAME_S_ = ".TTM";
        internal const string _TTM_FILE_NAME_G_ = ".NFF";
        internal const string _DATA_FILE_NAME_PREFIXES_ = "-0123456789";

        public delegate Stream CreateFileStreamFunc(string FileName);
        public delegate Stream OpenFileStreamFunc(string FileName);

        /// <summary>
        /// What SaveToFile needs to create the file.
        /// </summary>
        public class SaveInfo
        {
            public CreateFileStreamFunc CreateFileStream;
        }

        public TNFFFileType NFFFileType { get; set; }
        public TNFFFileVersions FileVersion { get; set; }
        public int GridSize { get; set; }
        public int GridOriginX { get; set; }
        public int GridOriginY { get; set; }

        public TNFFStreamInfoList StreamList { get; } = TNFFStreamInfoList.Create();
        public Stream FileStorage { get; private set; }
        public TNFFErrorStatus LastError { get; private set; }

        public TNFFGridList Grids { get; }
        public TNFFSurfaceList Surfaces { get; }
        public TNFFVerticalOffsetList ReferenceSurfaces { get; } = TNFFVerticalOffsetList.Create();
        public TNFFGestaltDataIsland Gestalt { get; } = TNFFGestaltDataIsland.Create();
        public TNFFGuidableAlignmentEntityList GuidanceAlignments { get; }
        public TNFFNamedGuidanceIDList NamedGuidanceIDs { get; } = new TNFFNamedGuidanceIDList();

        protected TNFFFile()
        {
            Grids = TNFFGridList.Create(this);
            Surfaces = TNFFSurfaceList.Create(this);
            GuidanceAlignments = new TNFFGuidableAlignmentEntityList(this);
        }

        /// <summary>
        /// Sets the grid origin to the extents' minimum, rounded down to a multiple of RoundTo.
        /// </summary>
        public void Initialize(double MinX, double MinY, int RoundTo)
        {
            GridOriginX = (int)(Math.Floor(MinX / RoundTo) * RoundTo);
            GridOriginY = (int)(Math.Floor(MinY / RoundTo) * RoundTo);
        }

        /// <summary>
        /// Calculates a grid origin from an extents, rounded down to a multiple of the grid size.
        /// </summary>
        public virtual bool CalcGridOrigin(double MinX, double MinY, double MaxX, double MaxY)
        {
            if (!NFFUtils.NFFValidExtentRange(MinX, MinY, MaxX, MaxY))
            {
                return false;
            }

            Initialize(MinX, MinY, GridSize);
            return true;
        }

        // Gives an alignment that has no guidance ID the next free one.
        internal virtual void GuidableAlignmentEntityRegistered(TNFFGuidableAlignmentEntity Entity)
        {
            if (Entity.GuidanceID == -1)
            {
                Entity.GuidanceID = GuidanceAlignments.Max(alignment => alignment.GuidanceID) + 1;
            }
        }

        internal virtual bool ValidateGestalt()
        {
            return true;
        }

        public virtual void SaveToFile(string Filename, SaveInfo saveInfo, ref TNFFErrorStatus ErrorStatus)
        {
            LastError = TNFFErrorStatus.nffErrorNone;
            if (!ValidateGestalt())
            {
                LastError = TNFFErrorStatus.nffErrorInvalidGestalt;
                ErrorStatus = LastError;
                return;
            }

            Grids.ConstructSurfaceTTMs();
            StreamList.Clear();
            using (FileStorage = saveInfo.CreateFileStream(Filename))
            {
                TNFFIndexFileHeader Header = new TNFFIndexFileHeader();
                Header.MajicNumber.InitFromMagicNumber(NFFConstants.kNFFIndexFileMajicNumber);
                NFFUtils.NFFVersionConvert(FileVersion, out Header.MajorVer, out Header.MinorVer);
                Header.Origin.X = GridOriginX;
                Header.Origin.Y = GridOriginY;
                Header.GridSquareSize = (ushort)GridSize;

                StreamList.Add(TNFFStreamInfo.Create(NFFConstants.kNFFIndexStorageName, (int)FileStorage.Length, 0));
                Header.WriteToStream(FileStorage);
                Surfaces.SaveToStream(FileStorage);
                ReferenceSurfaces.SaveToStream(FileStorage);
                NamedGuidanceIDs.SaveToStream(FileStorage);
                GuidanceAlignments.SaveToStream(FileStorage);
                StreamHelper.WriteWideStringToStream(FileStorage, Gestalt.SaveToXML().ToString());
                StreamList.Last.Length = (int)FileStorage.Length - StreamList.Last.Offset;

                Grids.SaveAllFiles(Filename, FileVersion);

                int DirectoryOffset = (int)FileStorage.Length;
                StreamList.SaveToStream(FileVersion, FileStorage);
                StreamHelper.WriteIntegerToStream(FileStorage, DirectoryOffset);
            }
            FileStorage = null;
            ErrorStatus = LastError;
        }

        /// <summary>
        /// Loads the file; false when the stream is not an NFF file of a known version.
        /// </summary>
        public virtual bool LoadFromFile(string Filename, OpenFileStreamFunc openFileFunc)
        {
            using (FileStorage = openFileFunc(Filename))
            {
                // A stream shorter than the header (20 bytes) and the directory's offset (4 bytes) leaves
                // the header blank, and is refused below.
                TNFFIndexFileHeader Header = new TNFFIndexFileHeader();
                if (FileStorage.Length >= 24)
                    Header.ReadFromStream(FileStorage);
                if (Header.MajicNumber.ToString() != NFFConstants.kNFFIndexFileMajicNumber
                    || !NFFUtils.SetFileVersionFromMinorMajorVersionNumbers(Header.MajorVer, Header.MinorVer, out TNFFFileVersions Version))
                {
                    FileStorage = null;
                    return false;
                }

                FileVersion = Version;
                GridOriginX = Header.Origin.X;
                GridOriginY = Header.Origin.Y;
                GridSize = Header.GridSquareSize;
                Surfaces.LoadFromStream(FileStorage);
                ReferenceSurfaces.LoadFromStream(FileStorage);
                NamedGuidanceIDs.LoadFromStream(FileStorage);
                GuidanceAlignments.LoadFromStream(FileStorage);
                Gestalt.LoadFromXML(XElement.Parse(StreamHelper.ReadWideStringFromStream(FileStorage)));

                FileStorage.Position = FileStorage.Length - 4;
                FileStorage.Position = StreamHelper.ReadIntegerFromStream(FileStorage);
                StreamList.Clear();
                StreamList.LoadFromStream(FileVersion, FileStorage);

                Grids.LoadStructureFromFile(Filename);
            }
            FileStorage = null;
            return true;
        }

        /// <summary>
        /// Writes the header's values, the surface lists and the grid cells as text.
        /// </summary>
        public void DumpToText(TTextDumpStream stream)
        {
            stream.WriteLine(string.Format("{0} :: {1}; Grid size = {2}; Grid origin = {3}, {4}", GetType().Name,
                NFFConstants.NFFFileVersionDesc(FileVersion), GridSize, GridOriginX, GridOriginY));
            stream.Indent();
            Surfaces.SaveToTextDump(stream);
            ReferenceSurfaces.DumpToText(stream);
            Grids.DumpToText(stream);
            stream.Unindent();
        }
    }
}
