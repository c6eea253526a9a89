namespace SVxConverter.NFF {
    using System.Collections.Generic;
    using System.IO;
    using Types;

    /// <summary>
    /// The surface files of a grid cell.
    /// </summary>
    public class TNFFGridSurfaceFileList : List<TNFFGridSurfaceFile> {
        public static TNFFGridSurfaceFileList Create() {
            return new TNFFGridSurfaceFileList();
        }

        /// <summary>
        /// Saves each surface file as its own stream, named from the cell's file name
        /// (path, "{x}X{y}.nff") and the surface index: "{x}X{y}X{surface}.TTM".
        /// </summary>
        internal void SaveToFiles(string path, int GridIndexX, int GridIndexY, int MinX, int MinY, TNFFFileVersions version) {
            foreach (TNFFGridSurfaceFile surfaceFile in this)
                surfaceFile.SaveToNFFStream(Path.GetFileNameWithoutExtension(path) + "X" + surfaceFile.SurfaceIndex + TNFFFile._TTM_FILE_NAME_S_, MinX, MinY);
        }

        internal void DumpToText(TTextDumpStream stream, int MinX, int MinY) {
            foreach (TNFFGridSurfaceFile surfaceFile in this) {
                TNFFGrid grid = (TNFFGrid) surfaceFile.Owner;
                surfaceFile.GridCellFileName(grid.GridIndexX, grid.GridIndexY);
                surfaceFile.DumpToTextImplementation(stream, MinX, MinY);
            }
        }
    }
}
