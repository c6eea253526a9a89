/*
 * Holds the fixed values used when producing NFF files: configuration key names, grid sizes,
 * eight-character file magic strings, file and storage names, bit flags and version bounds. Four
 * settings are mutable statics rather than constants: surface grid size, linework grid size,
 * maximum arc radius and arc decomposition tolerance. The static constructor gives them defaults,
 * so they are usable before Init is called. Init then replaces them with caller values clamped to
 * the configured limits. NFFFileVersionDesc turns a file version into display text.
 */
using System;
using SVxConverter.NFF.Utils;

namespace SVxConverter.NFF.Types
{
  public static class NFFConstants
  {
    /// <summary>
    /// Close to the float maximum (about 3.4E38), so it lies far outside any real cross slope
    /// value.
    /// </summary>
    public const float kNFFNullCrossSlopeValue = 1E38f;

    //  Configuration keys...
    public const String rkNFFSurfaceGridSize             = "NFFSurfaceGridSize";
    public const String rkNFFLineworkGridSize            = "NFFLineworkGridSize";
    public const String rkNFFMaxSVLLineworkArcRadius     = "NFFMaxSVLLineworkArcRadius";
    public const String rkNFFSVLArcDecompositionTolerance= "NFFSVLArcDecompositionTolerance";

    public const Int32 kNFFMinSurfaceGridSize            =     25;  // 25 m is the smallest grid the NFF API (and the AddTerrainExe) can use.
    public const Int32 kNFFMinLineworkGridSize           =     25;  // The smallest linework grid accommodated by the NFF API (and AddTerrainExe.)

    public const Int32 kNFFDefaultDefaultGridSize        =    100; // The default default NFF API (and AddTerrainExe) surface and linework grid size, used only if don't know otherwise.
    public const Int32 kNFFDefaultSurfaceGridSize        =     50; // The default NFF API surface but not linework grid size.
    public const Int32 kNFFDefaultLineworkGridSize       =    100; // The default NFF API linework grid grid size. This ought to be the same as the AddTerrainExe defauit...

    /// <summary>
    /// Seeded by the static constructor with 50 and 100, then overwritten by Init.
    /// </summary>
    public static Int32 kNFFSurfaceGridSize;
    public static Int32 kNFFLineworkGridSize;

    /// <summary>
    /// The kNFFSiteMapLineworkGridSize constant specifies a grid size that will result in only a single grid.
    /// </summary>
    public const Int32 kNFFSiteMapLineworkGridSize       = 65000;

    /// <summary>
    /// Stays below 65535 (kNFFNullEdgeIndex, the largest unsigned 16-bit value), so no entry index
    /// can equal the null edge index.
    /// </summary>
    public const Int32 kNFFMaxSurfaceGridCellEntryCount  = 65500;  // To prevent any chance of index overflow...

    public const Int32 kNFFNullEdgeIndex = 65535;

    /// <summary>
    /// The edges are numbered clockwise, starting from the top.
    /// </summary>
    public const Int32 kNFFGridTopEdge    = 0;
    public const Int32 kNFFGridRightEdge  = 1;
    public const Int32 kNFFGridBottomEdge = 2;
    public const Int32 kNFFGridLeftEdge   = 3;

    /// <summary>
    /// Each magic string is exactly kTNFFMagicNumberArraySize (8) characters long.
    /// </summary>
    public const  String kNFFSurfaceFileMajicNumber       = "TRMSRFCE";
    public const  String kNFFLineworkFileMajicNumber      = "TRMLINES";
    public const  String kNFFIndexFileMajicNumber         = "TRMINDEX";

    public const  String kNFFIndexFileName                = "Index.tdx";
    public const  String kNFFIndexStorageName             = "Header";
    public const  String kNFFVersionStorageName           = "Version";

    public const  String kNFFPagedSurfaceFileExtension    = ".SVD";
    public const  String kNFFPagedLineworkFileExtension   = ".SVL";

    public const  String kNFFLineworkFileExtension        = ".LWK";
    public const  String kNFFSurfaceFileExtension         = ".TSF";

    public const  Boolean kNFFOutputEnabled = true;

    public const  String kNFFCompoundDocumentIndexStream  = "Index";

    public const  String kNFF3DLinesGridCellName          = "3d-all";

    public const NFFUtils.NFFColours kNFFTINBoundaryColour   = NFFUtils.NFFColours.DarkGrey;
    public const NFFUtils.NFFColours kNFFRoadAlignmentColour = NFFUtils.NFFColours.Black;

    /// <summary>
    /// The guidance ID flags are distinct powers of two, so they can be OR-ed together; for
    /// example, stationing plus elevation gives 5.
    /// </summary>
    public const int kNFFGuidanceIDHasStationing  =  1;
    public const int kNFFGuidanceIDHasStationRange=  2;
    public const int kNFFGuidanceIDHasElevation   =  4;
    public const int kNFFGuidanceIDHasCrossSlope  =  8;

    /// <summary>
    /// The bit positions here differ from the guidance ID flags above (elevation is 0x01 here but 4
    /// there), so the two flag sets cannot be swapped for each other.
    /// </summary>
    public const Byte kNFFElementHeaderHasElevation        = 0x01;
    public const Byte kNFFElementHeaderHasStationing       = 0x02;
    public const Byte kNFFElementHeaderHasGuidanceID       = 0x04;
    public const Byte kNFFElementHeaderHasCrossSlope       = 0x08;

    /// <summary>
    /// These sit in bits 0x20 to 0x80, above the four element header bits, so the two groups never
    /// overlap when combined.
    /// </summary>
    public const Int32 kNFFHasHeight                       = 0x20;
    public const Int32 kNFFHasStationing                   = 0x40;
    public const Int32 kNFFHasGuidanceID                   = 0x80;

    public const Int32 kNFFSurfaceIsRoadCutSurface    = 0x01;
    public const Int32 kNFFSurfaceIsRoadFillSurface   = 0x02;

    public const Int32 kNFFPolygonElementIsFilled     = 0x02;

    public const Int32 kNFFLineworkHasElevations      = 0x01;
    public const Int32 kNFFLineworkRepresentsAvoidanceZones = 0x02;
    /// <summary>
    /// Seeded with 100000 and 0.002 by the static constructor; Init clamps replacement values into
    /// the bounds below.
    /// </summary>
    public static Double kNFFMaxSVLLineworkArcRadius;
    public static Double kNFFSVLArcDecompositionTolerance;

    public const Int32    kNFFMinConfigurableArcDecompositionRadius    =    100; // metres
    public const Int32    kNFFMaxConfigurableArcDecompositionRadius    = 200000; // metres
    public const Double   kNFFMinConfigurableArcDecompositionTolerance =  0.001; //metres
    public const Int32    kNFFMaxConfigurableArcDecompositionTolerance =     10; //metres

    /// <summary>
    /// The first and last real versions bracket the known range, 1.0 to 1.6.
    /// </summary>
    public const  TNFFFileVersions TNFFFirstRealFileVersion = TNFFFileVersions.nffVersion1_0;

    /// <summary>
    /// To simplify specification of known versions we now provide an end-bracket for the last version we ever really used.
    /// </summary>
    public const TNFFFileVersions TNFFLastRealFileVersion = TNFFFileVersions.nffVersion1_6;

    public const int kTNFFMagicNumberArraySize = 8;

    /// <summary>
    /// The text style flags are separate bits and can be combined.
    /// </summary>
    public const  Byte kNFFtsUnderlined       = 0x01;
    public const  Byte kNFFtsBold             = 0x02;
    public const  Byte kNFFtsStrikeout        = 0x04;
    public const  Byte kNFFtsItalic           = 0x08;

    public const TNFFFileVersions kNFFCurrentfileVersion = TNFFFileVersions.nffVersion1_6;

    /// <summary>
    /// Runs before the first access to the class, so the mutable settings hold defaults even if
    /// Init is never called.
    /// </summary>
    static NFFConstants()
    {
      kNFFSurfaceGridSize   = kNFFDefaultSurfaceGridSize;
      kNFFLineworkGridSize  = kNFFDefaultLineworkGridSize;
      kNFFMaxSVLLineworkArcRadius = 100000;
      kNFFSVLArcDecompositionTolerance = 0.002;
    }

    /// <summary>
    /// Grid sizes get only a lower bound of 25, so 10 becomes 25 while 500 stays 500. The radius is
    /// clamped to 100 to 200000, so 500000 becomes 200000. The tolerance is clamped to 0.001 to 10,
    /// so 0.0005 becomes 0.001. The float arguments widen to double.
    /// </summary>
    public static void Init(int surfaceGridSize, int lineworkGridSize, float maxSVLLineworkArcRadius, float arcDecompositionTolerance)
    {
      kNFFSurfaceGridSize   = Math.Max(kNFFMinSurfaceGridSize, surfaceGridSize);
      kNFFLineworkGridSize  = Math.Max(kNFFMinLineworkGridSize, lineworkGridSize);
      kNFFMaxSVLLineworkArcRadius = Math.Min(kNFFMaxConfigurableArcDecompositionRadius,
                                                        Math.Max(kNFFMinConfigurableArcDecompositionRadius, maxSVLLineworkArcRadius));
      kNFFSVLArcDecompositionTolerance = Math.Min(kNFFMaxConfigurableArcDecompositionTolerance,
                                              Math.Max(kNFFMinConfigurableArcDecompositionTolerance, arcDecompositionTolerance));
    }

    /// <summary>
    /// Version 1.0 gets a different label from the others, and any value not listed gives "Unknown
    /// Version".
    /// </summary>
    public static string NFFFileVersionDesc(TNFFFileVersions version)
    {
      switch (version)
      {
        case TNFFFileVersions.nffVersion1_0:
          return "Open Design 1.0";
        case TNFFFileVersions.nffVersion1_1:
          return "TRM NFF Version 1.1";
        case TNFFFileVersions.nffVersion1_2:
          return "TRM NFF Version 1.2";
        case TNFFFileVersions.nffVersion1_3:
          return "TRM NFF Version 1.3";
        case TNFFFileVersions.nffVersion1_4:
          return "TRM NFF Version 1.4";
        case TNFFFileVersions.nffVersion1_5:
          return "TRM NFF Version 1.5";
        case TNFFFileVersions.nffVersion1_6:
          return "TRM NFF Version 1.6";
        default:
          return "Unknown Version";
      }
    }
  }
}
