using SVxConverter.NFF.Types;
using SVxConverter.NFF.Utils;

namespace SVxConverter.NFF
{
    /// <summary>
    /// Encapulates an NFF SiteBackground file.
    /// </summary>
    public class TNFFSiteBackgroundFile : TNFFFile
    {
        protected TNFFSiteBackgroundFile() : base()
        { }

        /// <summary>
        /// Creates an SVLFile.
        /// </summary>
        /// <param name="RequestedNFFFileVersion">Specifies the NFF version of the Site Background file.</param>
        public static TNFFSiteBackgroundFile Create(TNFFFileVersions RequestedNFFFileVersion)
        {
            return new TNFFSiteBackgroundFile
                    {
                        NFFFileType = TNFFFileType.nffSVLFile,
                        FileVersion = RequestedNFFFileVersion,
                        GridSize = NFFConstants.kNFFSiteMapLineworkGridSize
                    };
        }

        /// <summary>
        /// Creates an SVLFile.
        /// </summary>
        /// <param name="RequestedNFFFileVersion">Specifies the NFF version of the Site Background file.</param>
        /// <param name="gridSize">Specifies the GridSize field of the file.</param>
        public static TNFFSiteBackgroundFile Create(TNFFFileVersions RequestedNFFFileVersion, int gridSize)
        {
            return new TNFFSiteBackgroundFile
                {
                    NFFFileType = TNFFFileType.nffSVLFile,
                    FileVersion = RequestedNFFFileVersion,
                    GridSize = gridSize
                };
        }

        /// <summary>
        /// Calculates a valid grid origin point from an extents.
        /// </summary>
        public override bool CalcGridOrigin(double MinX, double MinY, double MaxX, double MaxY)
        {
            if (!NFFUtils.NFFValidExtentRange(MinX, MinY, MaxX, MaxY))
            {
                return false;
            }
            
            Initialize(MinX, MinY, 100);
            return true;
        }
    }
}
