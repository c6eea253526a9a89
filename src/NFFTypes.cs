/*
 * Enumerations and constants of the NFF format: numbered file versions with aliases that share
 * their values, file types, error statuses, guidance alignment kinds, the header flag bit that
 * marks a profile alignment, and a count format string.
 */
using System;

namespace SVxConverter.NFF
{
    /// <summary>
    /// The NFF file versions; the code compares them by their order, 1.0 being 0.
    /// </summary>
    public enum TNFFFileVersions
    {
        nffVersion1_0 = 0,
        nffVersion1_1 = 1,
        nffVersion1_2 = 2,
        nffVersion1_3 = 3,
        nffVersion1_4 = 4,
        nffVersion1_5 = 5,
        nffVersion1_6 = 6,
        nffVersion_Undefined = 7,

        /// <summary>
        /// These aliases share values with numbered versions, so nffVersion32 equals nffVersion1_4
        /// (4), and a switch cannot list both as cases.
        /// </summary>
        nffVersion1X = nffVersion1_0,
        nffVersion20 = nffVersion1_1,
        nffvBase = nffVersion1_2,
        nffVersion32 = nffVersion1_4
    }

    public enum TNFFFileType
    {
        nffSVDFile,
        nffSVLFile
    }

    public enum TNFFErrorStatus
    {
        nffErrorNone = 0,
        nffErrorInvalidGestalt
    }

    public enum TNFFGuidanceAlignmentType
    {
        nffUnknownAlignment,
        nffProfileAlignment
    }

    // The bits of TNFFGuidableAlignmentEntity.HeaderFlags.
    public static class TNFFGuidanceHeaderFlags
    {
        public static readonly byte nffGHFIsAProfile = 0x01;
    }

    public static class NFFStrConsts
    {
        public const string SCountSFmt = "Count: {0}";
    }
}
