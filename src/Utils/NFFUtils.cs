using System;
using System.IO;
using SVxConverter.NFF.Types;
using TTMLib;

namespace SVxConverter.NFF.Utils
{
    public static partial class NFFUtils
    {
        private const int su = 1 << 4;
        /// <summary>
        /// Maps the SVO colour indexes to the NFF colour indexes.
        /// </summary>
        public static NFFUtils.NFFColours[] SVOToNFFColourMap;
        /// <summary>
        /// Font index for Arial.
        /// </summary>
        public const byte kNFFFontIndexArial = 0;
        /// <summary>
        /// Font index for Arial Narrow.
        /// </summary>
        public const byte kNFFFontIndexArialNarrow = 1;
        /// <summary>
        /// Font index for Times New Roman.
        /// </summary>
        public const byte kNFFFontIndexTimes = 2;
        /// <summary>
        /// Font index for Courier New.
        /// </summary>
        public const byte kNFFFontIndexCourierNew = 3;
        /// <summary>
        /// Font index for Tahome.
        /// </summary>
        public const byte kNFFFontIndexTahome = 4;
        /// <summary>
        /// Defines the smallest ordinate value.
        /// </summary>
        public const double XY_TOL = 1.0E-04;

        /// <summary>
        /// Maps a NFF colour index to an RGB value.
        /// </summary>
        public static int NFFColorToRGB(NFFUtils.NFFColours color)
        {
            switch (color)
            {
                case NFFUtils.NFFColours.Black:
                    return 0;
                case NFFUtils.NFFColours.DarkRed:
                    return 8388608;
                case NFFUtils.NFFColours.DarkGreen:
                    return 32768;
                case NFFUtils.NFFColours.DarkYellow:
                    return 8421376;
                case NFFUtils.NFFColours.DarkBlue:
                    return 128;
                case NFFUtils.NFFColours.DarkMagenta:
                    return 8388736;
                case NFFUtils.NFFColours.DarkCyan:
                    return 32896;
                case NFFUtils.NFFColours.LightGrey:
                    return 11579568;
                case NFFUtils.NFFColours.DarkGrey:
                    return 9474192;
                case NFFUtils.NFFColours.Red:
                    return 16711680;
                case NFFUtils.NFFColours.Green:
                    return 65280;
                case NFFUtils.NFFColours.Yellow:
                    return 16776960;
                case NFFUtils.NFFColours.Blue:
                    return 255;
                case NFFUtils.NFFColours.Magenta:
                    return 16711935;
                case NFFUtils.NFFColours.Cyan:
                    return 65535;
                case NFFUtils.NFFColours.White:
                    return 16777215;
                default:
                    return 16777215;
            }
        }

        /// <summary>
        /// Converts an NFF colour index to an SVO colour index.
        /// </summary>
        public static byte NFFColorToSVOColor(NFFUtils.NFFColours color)
        {
            switch (color)
            {
                case NFFUtils.NFFColours.Black:
                    return 7;
                case NFFUtils.NFFColours.DarkRed:
                    return 15;
                case NFFUtils.NFFColours.DarkGreen:
                    return 95;
                case NFFUtils.NFFColours.DarkYellow:
                    return 55;
                case NFFUtils.NFFColours.DarkBlue:
                    return 175;
                case NFFUtils.NFFColours.DarkMagenta:
                    return 215;
                case NFFUtils.NFFColours.DarkCyan:
                    return 135;
                case NFFUtils.NFFColours.LightGrey:
                    return 9;
                case NFFUtils.NFFColours.DarkGrey:
                    return 8;
                case NFFUtils.NFFColours.Red:
                    return 1;
                case NFFUtils.NFFColours.Green:
                    return 3;
                case NFFUtils.NFFColours.Yellow:
                    return 2;
                case NFFUtils.NFFColours.Blue:
                    return 5;
                case NFFUtils.NFFColours.Magenta:
                    return 6;
                case NFFUtils.NFFColours.Cyan:
                    return 4;
                case NFFUtils.NFFColours.White:
                    return 7;
                default:
                    return 7;
            }
        }

        static NFFUtils()
        {
            NFFUtils.SVOToNFFColourMap = new NFFUtils.NFFColours[256];
            NFFUtils.FillSVOToNFFColourMap();
        }

        /// <summary>
        /// Writes an SVO colour index to an NFF file.
        /// </summary>
        public static void WriteColourToStream(Stream stream, byte svoColor)
        {
            StreamHelper.WriteByteToStream(stream, (byte)NFFUtils.SVOToNFFColourMap[svoColor]);
        }

        /// <summary>
        /// Converts an SVO font name to an NFF font index.
        /// </summary>
        public static byte MapSVOFontNameToNFFFontIndex(string svoFontName)
        {
            string str = svoFontName.ToUpperInvariant();
            if (str == "ARIAL")
                return kNFFFontIndexArial;
            if (str == "ARIAL NARROW")
                return kNFFFontIndexArialNarrow;
            if (str == "TIMES NEW ROMAN")
                return kNFFFontIndexTimes;
            if (str == "COURIER NEW")
                return kNFFFontIndexCourierNew;
            if (str == "TAHOMA")
                return kNFFFontIndexTahome;
            if (str.StartsWith("TIMES NEW ROMAN", StringComparison.Ordinal))
                return kNFFFontIndexTimes;
            return !str.StartsWith("COURIER", StringComparison.Ordinal) ? kNFFFontIndexArial : kNFFFontIndexCourierNew;
        }

        /// <summary>
        /// Converts an NFF font index to an SVO font name.
        /// </summary>
        public static string NFFFontValueToSVOFontName(byte fontValue)
        {
            switch (fontValue)
            {
                case kNFFFontIndexArialNarrow:
                    return "Arial Narrow";
                case kNFFFontIndexTimes:
                    return "Times New Roman";
                case kNFFFontIndexCourierNew:
                    return "Courier New";
                case kNFFFontIndexTahome:
                    return "Tahoma";
                default:
                    return "Arial";
            }
        }

        /// <summary>
        /// Writes an SVO font name to an NFF file.
        /// </summary>
        public static void WriteFontToStream(Stream stream, string svoFontName)
        {
            StreamHelper.WriteByteToStream(stream, NFFUtils.MapSVOFontNameToNFFFontIndex(svoFontName));
        }

        /// <summary>
        /// Converts a real geocoordinate to an integer geocoordinate.
        /// </summary>
        public static int ConvertRealOrdinateToIntegerOrdinate(double? Num)
        {
            if (!Num.HasValue || double.IsNaN(Num.Value))
                return int.MaxValue;
            long num = (long)Math.Round(Num.Value * 10000.0);
            if (num > int.MaxValue)
                return int.MaxValue;
            return num < int.MinValue ? int.MaxValue : (int)num;
        }

        internal static bool BoundsOverlap(double minX1, double minY1, double maxX1, double maxY1, int minX2, int minY2, int maxX2, int maxY2)
        {
            double width1 = Math.Abs(maxX1 - minX1);
            double height1 = Math.Abs(maxY1 - minY1);
            double width2 = Math.Abs(maxX2 - minX2);
            double height2 = Math.Abs(maxY2 - minY2);
            if (minX1 >= minX2 + width2 || minX2 >= minX1 + width1 || minY1 >= minY2 + height2)
                return false;
            return minY2 < minY1 + height1;
        }

        private static void FillSVOToNFFColourMap()
        {
            NFFColours[] NFFColors = new NFFColours[60]
            {
    NFFColours.Red,
    NFFColours.Red,
    NFFColours.Red,
    NFFColours.Red,
    NFFColours.Red,
    NFFColours.Yellow,
    NFFColours.Yellow,
    NFFColours.Yellow,
    NFFColours.Yellow,
    NFFColours.Yellow,
    NFFColours.Green,
    NFFColours.Green,
    NFFColours.Green,
    NFFColours.Green,
    NFFColours.Green,
    NFFColours.Cyan,
    NFFColours.Cyan,
    NFFColours.Cyan,
    NFFColours.Cyan,
    NFFColours.Cyan,
    NFFColours.Blue,
    NFFColours.Blue,
    NFFColours.Blue,
    NFFColours.Blue,
    NFFColours.Blue,
    NFFColours.Magenta,
    NFFColours.Magenta,
    NFFColours.Magenta,
    NFFColours.Magenta,
    NFFColours.Magenta,
    NFFColours.Black,
    NFFColours.Black,
    NFFColours.DarkGrey,
    NFFColours.DarkGrey,
    NFFColours.LightGrey,
    NFFColours.LightGrey,
    NFFColours.DarkRed,
    NFFColours.DarkRed,
    NFFColours.DarkRed,
    NFFColours.DarkRed,
    NFFColours.DarkYellow,
    NFFColours.DarkYellow,
    NFFColours.DarkYellow,
    NFFColours.DarkYellow,
    NFFColours.DarkGreen,
    NFFColours.DarkGreen,
    NFFColours.DarkGreen,
    NFFColours.DarkGreen,
    NFFColours.DarkCyan,
    NFFColours.DarkCyan,
    NFFColours.DarkCyan,
    NFFColours.DarkCyan,
    NFFColours.DarkBlue,
    NFFColours.DarkBlue,
    NFFColours.DarkBlue,
    NFFColours.DarkBlue,
    NFFColours.DarkMagenta,
    NFFColours.DarkMagenta,
    NFFColours.DarkMagenta,
    NFFColours.DarkMagenta
            };
            int[] SVOColorIndexStart = new int[60]
            {
    1,
    10,
    20,
    30,
    40,
    2,
    50,
    60,
    70,
    80,
    3,
    90,
    100,
    110,
    120,
    4,
    130,
    140,
    150,
    160,
    5,
    170,
    180,
    190,
    200,
    6,
    210,
    220,
    230,
    240,
    0,
    7,
    8,
    250,
    9,
    253,
    15,
    25,
    35,
    45,
    55,
    65,
    75,
    85,
    95,
    105,
    115,
    125,
    135,
    145,
    155,
    165,
    175,
    185,
    195,
    205,
    215,
    225,
    235,
    245
            };
            int[] SVOColorIndexEnd = new int[60]
            {
    1,
    14,
    24,
    34,
    44,
    2,
    54,
    64,
    74,
    84,
    3,
    94,
    104,
    114,
    124,
    4,
    134,
    144,
    154,
    164,
    5,
    174,
    184,
    194,
    204,
    6,
    214,
    224,
    234,
    244,
    0,
    7,
    8,
    252,
    9,
    255,
    19,
    29,
    39,
    49,
    59,
    69,
    79,
    89,
    99,
    109,
    119,
    129,
    139,
    149,
    159,
    169,
    179,
    189,
    199,
    209,
    219,
    229,
    239,
    249
            };
            for (int index1 = 0; index1 < NFFColors.Length; ++index1)
            {
                NFFColours color = NFFColors[index1];
                for (int index2 = SVOColorIndexStart[index1]; index2 <= SVOColorIndexEnd[index1]; ++index2)
                    NFFUtils.SVOToNFFColourMap[index2] = color;
            }
        }

        /// <summary>
        /// Converts an integer geocoordinate to a real geocoordinate. Returns no value when the integer cannot be converted,
        /// or is int.MaxValue, which ConvertRealOrdinateToIntegerOrdinate writes for a missing value.
        /// </summary>
        public static double? ConvertIntegerOrdinateToRealOrdinate(int Num)
        {
            return Num != int.MaxValue && Math.Abs((long)Num) <= int.MaxValue ? new double?(Num / 10000.0) : new double?();
        }

        /// <summary>
        /// Writes an x,y point relative to the given origin. Each ordinate is written as 4 bytes.
        /// </summary>
        public static void WriteCoordToStream(Stream stream, double? X, double? Y, double OriginX, double OriginY)
        {
            int iX = NFFUtils.ConvertRealOrdinateToIntegerOrdinate(X.HasValue ? new double?(X.Value - OriginX) : null);
            int iY = NFFUtils.ConvertRealOrdinateToIntegerOrdinate(Y.HasValue ? new double?(Y.Value - OriginY) : null);
            StreamHelper.WriteIntegerToStream(stream, iX);
            StreamHelper.WriteIntegerToStream(stream, iY);
        }

        /// <summary>
        /// Writes the left and right cross slopes. Each slope is written as a single precision value.
        /// </summary>
        public static void WriteCrossSlopeInformationToStream(Stream stream, double? LeftSlope, double? RightSlope)
        {
            float left = LeftSlope.HasValue ? (float)LeftSlope.Value : NFFConstants.kNFFNullCrossSlopeValue;
            float right = RightSlope.HasValue ? (float)RightSlope.Value : NFFConstants.kNFFNullCrossSlopeValue;
            StreamHelper.WriteSingleToStream(stream, new float?(left));
            StreamHelper.WriteSingleToStream(stream, new float?(right));
        }

        /// <summary>
        /// Writes a rectangle as its minimum and maximum points relative to the given origin.
        /// </summary>
        public static void WriteRectToStream(Stream stream, double? MinX, double? MinY, double? MaxX, double? MaxY, double OriginX, double OriginY)
        {
            NFFUtils.WriteCoordToStream(stream, MinX, MinY, OriginX, OriginY);
            NFFUtils.WriteCoordToStream(stream, MaxX, MaxY, OriginX, OriginY);
        }

        /// <summary>
        /// Writes an elevation value as a 4-byte integer.
        /// </summary>
        public static void WriteElevationToStream(Stream stream, double? Value)
        {
            int Num = NFFUtils.ConvertRealOrdinateToIntegerOrdinate(Value);
            StreamHelper.WriteInteger(stream, Num, 4);
        }

        /// <summary>
        /// Reads one byte from an NFF file and converts it to an SVO colour index.
        /// </summary>
        public static int ReadColourFromStream(Stream stream)
        {
            return NFFUtils.NFFColorToSVOColor((NFFUtils.NFFColours)StreamHelper.ReadByteFromStream(stream));
        }

        /// <summary>
        /// Reads one byte from an NFF file and converts it to an SVO font name.
        /// </summary>
        public static string ReadFontFromStream(Stream stream)
        {
            return NFFUtils.NFFFontValueToSVOFontName(StreamHelper.ReadByteFromStream(stream));
        }
    }
}
