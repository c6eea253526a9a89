/*
 * Stores TIN vertices in binary form and writes an indented, human-readable text dump. The
 * vertex's save and load methods handle X, Y and Z in the same order, so data saved by one reads
 * back with the other. The dump writer keeps its indent as shared state. Its coordinate,
 * elevation, slope and enum helpers send their text through the overridden Write, which adds that
 * indent.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;
using TTMLib;
using SVxConverter.NFF.Utils;

namespace SVxConverter.NFF.Types
{
    // Structure of a TIN vertex stored in the NFF file
    public struct TNFFSurfaceVertex
    {
        public double X, Y;
        public int Z;

        /// <summary>
        /// Writes X and Y as doubles and Z as an integer, in the order that LoadFromStream expects.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            stream.WriteDoubleToStream(X);
            stream.WriteDoubleToStream(Y);
            stream.WriteIntegerToStream(Z);
        }

        public void LoadFromStream(Stream stream)
        {
            // The read returns a nullable value, so .Value throws if no value is returned.
            X = stream.ReadDoubleFromStream().Value;

            Y = stream.ReadDoubleFromStream().Value;

            Z = stream.ReadIntegerFromStream();
        }
    }

    /// <summary>
    /// Each Write(string) call gets the current indent as a prefix, so text written in pieces
    /// repeats the indent before every piece.
    /// </summary>
    public class TTextDumpStream : StreamWriter
    {
        /// <summary>
        /// Each call adds three spaces, so two calls indent the following lines by six.
        /// </summary>
        public void Indent() => _indentText.Append("   ");
        public void Unindent()
        {
            // Unindent stops once the indent is shorter than three characters, so extra calls
            // cannot make the length negative.
            if (_indentText.Length < 3)
            {
                return;
            }

            _indentText.Remove(_indentText.Length - 3, 3);
        }

        public StringBuilder _indentText = new StringBuilder();

        // Use TTextDumpStream.Create to construct an instance.
        protected TTextDumpStream(Stream stream) : base(stream)
        {
        }

        public static TTextDumpStream Create(Stream stream)
        {
            return new TTextDumpStream(stream);
        }

        /// <summary>
        /// The indent is skipped while WriteLine has set _ignoreIndent for a single call.
        /// </summary>
        public override void Write(string value)
        {
            if (_indentText.Length > 0 && !_ignoreIndent)
            {
                base.Write(_indentText.ToString());
            }

            base.Write(value);
        }

        private bool _ignoreIndent;
        public override void WriteLine(string DumpText)
        {
            WriteLine(DumpText, false);
        }

        public void WriteLine(string DumpText, bool IgnoreIndent)
        {
            // The flag applies only to this line and is cleared afterwards, so later lines are
            // indented again.
            _ignoreIndent = IgnoreIndent;

            Write(DumpText);
            // The line break comes from the base writer, so no indent is added after it.
            base.WriteLine();

            _ignoreIndent = false;
        }

        public void WriteColour(int Colour)
        {
            string output = string.Format("Color: {0}", Colour);
            WriteLine(output);
        }

        internal void WriteMinMax(double minX, double minY, double maxX, double maxY, double originX, double originY)
        {
            this.WriteCoord(minX, minY, originX, originY, "Min:");
            this.WriteCoord(maxX, maxY, originX, originY, "Max:");
        }

        public void WriteRect(
            double? MinX,
            double? MinY,
            double? MaxX,
            double? MaxY,
            double OriginX,
            double OriginY)
        {
            WriteCoord(MinX, MinY, OriginX, OriginY, "Min:");
            WriteCoord(MaxX, MaxY, OriginX, OriginY, "Max:");
        }

        public void WriteCoord(double? X, double? Y, double OriginX, double OriginY)
        {
            WriteCoord(X, Y, OriginX, OriginY, string.Empty, false);
        }

        public void WriteCoord(double? X, double? Y, double OriginX, double OriginY, string Prefix)
        {
            WriteCoord(X, Y, OriginX, OriginY, Prefix, false);
        }

        /// <summary>
        /// Each coordinate is shifted by the origin before being converted to an integer, e.g.
        /// X=105.5 with OriginX=100 passes 5.5. A null ordinate stays null and is passed to the
        /// converter as it is.
        /// </summary>
        public void WriteCoord(double? X, double? Y, double OriginX, double OriginY, string Prefix, bool IgnoreIndent)
        {
            if (X != null)
            {
                X = X - OriginX;
            }

            if(Y != null)
            {
                Y = Y - OriginY;
            }

            int x = NFFUtils.ConvertRealOrdinateToIntegerOrdinate(X);
            int y = NFFUtils.ConvertRealOrdinateToIntegerOrdinate(Y);

            WriteLine(string.Format("{0} {1}, {2}", Prefix, x, y), IgnoreIndent);
        }

        public void WriteElevation(double? Value)
        {
            int Z = NFFUtils.ConvertRealOrdinateToIntegerOrdinate(Value);
            WriteLine(string.Format("Z: {0}", Z));
        }

        public void WriteCrossSlopeInformation(double? LeftSlope, double? RightSlope)
        {
            // A missing slope is written as the null-slope constant instead of an empty value.
            float left = LeftSlope == null ? NFFConstants.kNFFNullCrossSlopeValue : (float)LeftSlope;
            float right = RightSlope == null ? NFFConstants.kNFFNullCrossSlopeValue : (float)RightSlope;
            WriteLine(string.Format("CrossSlope [Left: {0}, Right: {1}]", left, right));
        }

        public void WriteEnum<T>(string FormattedDumpText, T Value) where T : struct, System.IFormattable
        {
            // The generic constraint cannot require an enum, so a struct that is not an enum is
            // rejected here at run time.
            if (!typeof(T).IsEnum)
            {
                throw new System.ArgumentException("Not an enumeration");
            }

            // Format "D" gives the enum's underlying number, not its name; for example, a value of
            // 2 fills "Kind: {0}" as "Kind: 2".
            WriteLine(FormattedDumpText, Value.ToString("D", CultureInfo.InvariantCulture));
        }
    }
}
