/*
 * Holds one text element of linework (position, string, font, style, alignment and extents) and
 * moves it through two binary layouts and a readable text dump. SaveToNFFStream and
 * LoadFromNFFStream use the compact NFF layout, in which size becomes an integer ordinate, styles
 * become flag bits, orientation is a single, and positions are written relative to an origin.
 * SaveToStream and LoadFromStream use a fuller layout that follows the base fields and keeps
 * doubles and an optional Z. Each load must read fields in exactly the order its matching save
 * writes them.
 */
using System.IO;
using TTMLib;
using SVxConverter.NFF;
using SVxConverter.NFF.Types;
using SVxConverter.NFF.Utils;

namespace SVxConverter.NFF.Linework
{
    // A text graphic element of NFF linework.
    public class TNFFLineworkTextEntity : TNFFLineWorkEntity
    {
        // ===== Types =====

        // Specifies the "relationship" between the X and Y values of a text graphic and its justification (set the
        // font alignment).
        public enum TNFFTextAlignment : ushort
        {
            /// <summary>
            /// Values 0 to 11 pair a vertical reference (baseline, bottom, middle, top) with a
            /// horizontal one (left, center, right); the number itself is what is stored, as a byte
            /// in the NFF layout and a 16-bit word in the other layout.
            /// </summary>
            kNFFTextBaseLineLeft = 0,
            kNFFTextBaseLineCenter = 1,
            kNFFTextBaseLineRight = 2,

            kNFFTextBottomLeft = 3,
            kNFFTextBottomCenter = 4,
            kNFFTextBottomRight = 5,

            kNFFTextMiddleLeft = 6,
            kNFFTextMiddleCenter = 7,
            kNFFTextMiddleRight = 8,

            kNFFTextTopLeft = 9,
            kNFFTextTopCenter = 10,
            kNFFTextTopRight = 11,

            /// <summary>
            /// These three sit outside the vertical/horizontal grid; the code here only stores and
            /// restores them by number.
            /// </summary>
            kNFFTextAligned = 12,
            kNFFTextCenter = 13,
            kNFFTextFit = 14,
        }

        // ===== Fields =====

        // The coordinate of the text graphic in 2D space (X,Y).
        public double X;
        public double Y;

        // The coordinate of the text graphic in 3D space (X,Y,Z).
        public double? Z;

        // The text string.
        public string Text;

        /// <summary>
        /// Kept as a double in memory and in SaveToStream, but narrowed to a single in the NFF
        /// layout, so an NFF round trip can lose precision.
        /// </summary>
        public double Orientation;
        /// <summary>
        /// The NFF layout stores this as an integer ordinate, while SaveToStream keeps the full
        /// double.
        /// </summary>
        public double Size;
        public string FontName;
        /// <summary>
        /// The NFF layout maps this bit by bit to its own flag constants, whereas SaveToStream
        /// casts it straight to a byte.
        /// </summary>
        public TFontStyles Styles;
        public TNFFTextAlignment Format;

        // The X and Y extents of the text graphic.
        public double extMinX;
        /// <summary>
        /// These extents are stored and dumped, but BoundingBox does not use them.
        /// </summary>
        public double extMinY;
        public double extMaxX;
        public double extMaxY;

        // ===== Constructor and destructor =====

        // Class constructor
        protected TNFFLineworkTextEntity()
            : base()
        {
            // Tags the instance as a text element in the base class; every construction path goes
            // through here, including Create and NewInstance.
            FElementType = TNFFLineWorkElementType.kNFFLineWorkTextElement;
        }

        // Create an empty instance of a TNFFLineworkTextEntity.
        internal static TNFFLineworkTextEntity NewInstance()
        {
            // Because the constructor is protected, this lets other code in the assembly get an
            // empty instance to fill, for example with one of the Load methods.
            return new TNFFLineworkTextEntity();
        }

        // ===== Instance methods =====

        // Create an instance of a TNFFLineworkTextEntity from the passed in parameters.
        static public TNFFLineworkTextEntity Create(int AColour, double AX, double AY, double AZ, string AText, double AOrientation, double ASize,
            string AFontName, TFontStyles AStyles, TNFFTextAlignment AFormat, double AextMinX, double AextMinY, double AextMaxX, double AextMaxY)
        {
            // Z is always set from a non-null double here, so instances built by Create carry a Z,
            // unlike those loaded from the NFF layout.
            TNFFLineworkTextEntity Result = new TNFFLineworkTextEntity
            {
                Colour = AColour,
                X = AX,
                Y = AY,
                Z = AZ,
                Text = AText,
                Orientation = AOrientation,
                Size = ASize,
                FontName = AFontName,
                Styles = AStyles,
                Format = AFormat,
                extMinX = AextMinX,
                extMinY = AextMinY,
                extMaxX = AextMaxX,
                extMaxY = AextMaxY
            };
            return Result;
        }

        // Copy the passed in instance of a text linework entity to this instance.
        public override void Assign(TNFFLineWorkEntity Entity)
        {
            // Base fields are copied first. Every cast below assumes Entity is a
            // TNFFLineworkTextEntity; any other type makes "as" yield null, and the first field
            // access then throws NullReferenceException.
            base.Assign(Entity);

            X = (Entity as TNFFLineworkTextEntity).X;
            Y = (Entity as TNFFLineworkTextEntity).Y;
            Z = (Entity as TNFFLineworkTextEntity).Z;

            Text = (Entity as TNFFLineworkTextEntity).Text;

            Orientation = (Entity as TNFFLineworkTextEntity).Orientation;
            Size = (Entity as TNFFLineworkTextEntity).Size;
            FontName = (Entity as TNFFLineworkTextEntity).FontName;
            Styles = (Entity as TNFFLineworkTextEntity).Styles;
            Format = (Entity as TNFFLineworkTextEntity).Format;

            extMinX = (Entity as TNFFLineworkTextEntity).extMinX;
            extMinY = (Entity as TNFFLineworkTextEntity).extMinY;
            extMaxX = (Entity as TNFFLineworkTextEntity).extMaxX;
            extMaxY = (Entity as TNFFLineworkTextEntity).extMaxY;
        }

        // Write out the values of this entity to the stream as text data.
        public override void DumpToText(TTextDumpStream stream, double OriginX, double OriginY)
        {
            // Z and Styles are not written to the dump.
            stream.WriteLine(@"Entity: " + GetType().Name);
            stream.Indent();
            try
            {
                stream.WriteColour(Colour);

                stream.WriteLine("Font Name: " + FontName);
                stream.WriteLine("Size: " + Size.ToString());
                stream.WriteLine("Orientation: {0}", Orientation);

                // The extents and the anchor point are both passed the origin, so the helpers can
                // write them relative to OriginX and OriginY, matching the NFF binary layout.
                stream.WriteRect(extMinX, extMinY, extMaxX, extMaxY, OriginX, OriginY);

                stream.WriteCoord(X, Y, OriginX, OriginY);
                // Alignment is dumped as its number (e.g. kNFFTextMiddleCenter gives "Format: 7"),
                // not as its name.
                stream.WriteLine("Format: " + ((ushort)Format).ToString());
                stream.WriteLine("Text: " + Text);
            }
            finally
            {
                stream.Unindent();
            }
        }

        // Wrte out this instance to the passed in file stream as binary data.
        public override void SaveToNFFStream(Stream stream, double OriginX, double OriginY, TNFFFileVersions FileVersion)
        {
            // The header goes first; LoadFromNFFStream does not read it and starts at the colour
            // byte.
            SaveHeaderToNFFStream(stream, FileVersion);

            // Colour is an int but is cast to a byte, so only its low 8 bits reach the stream.
            NFFUtils.WriteColourToStream(stream, (byte)Colour);
            NFFUtils.WriteFontToStream(stream, FontName);
            StreamHelper.WriteIntegerToStream(stream, NFFUtils.ConvertRealOrdinateToIntegerOrdinate(Size));

            // Builds the NFF flag byte from the style set; a style with no matching flag constant
            // is dropped.
            byte Flags = 0;
            if ((Styles & TFontStyles.fsBold) == TFontStyles.fsBold)
                Flags |= NFFConstants.kNFFtsBold;
            if ((Styles & TFontStyles.fsItalic) == TFontStyles.fsItalic)
                Flags |= NFFConstants.kNFFtsItalic;

            if ((Styles & TFontStyles.fsUnderline) == TFontStyles.fsUnderline)
                Flags |= NFFConstants.kNFFtsUnderlined;

            if ((Styles & TFontStyles.fsStrikeOut) == TFontStyles.fsStrikeOut)
                Flags |= NFFConstants.kNFFtsStrikeout;

            StreamHelper.WriteByteToStream(stream, Flags);

            // Narrowed to float, matching the ReadSingleFromStream call in the load.
            StreamHelper.WriteSingleToStream(stream, (float)Orientation);
            // Extents, then anchor coordinate, then alignment, then text; LoadFromNFFStream reads
            // them in this same order.
            NFFUtils.WriteRectToStream(stream, extMinX, extMinY, extMaxX, extMaxY, OriginX, OriginY);
            NFFUtils.WriteCoordToStream(stream, X, Y, OriginX, OriginY);
            StreamHelper.WriteByteToStream(stream, (byte)Format);
            StreamHelper.WriteWideStringToStream(stream, Text);
        }

        // Read in an instance of this class from the file stream.
        public override void LoadFromNFFStream(Stream stream, double? OriginX, double? OriginY,
            bool HasGuidanceID, TNFFFileVersions FileVersion)
        {
            Colour = NFFUtils.ReadColourFromStream(stream);

            FontName = NFFUtils.ReadFontFromStream(stream);

            // Reverses the integer-ordinate conversion done on save; .Value throws if the helper
            // returns null.
            Size = NFFUtils.ConvertIntegerOrdinateToRealOrdinate(StreamHelper.ReadIntegerFromStream(stream)).Value;

            // The raw flag byte is kept in EntityFlags as well as being decoded into Styles below.
            EntityFlags = StreamHelper.ReadByteFromStream(stream);

            // reset the styles.
            Styles = 0;
            // Each flag maps back to the style that SaveToNFFStream set it from; the order of
            // these checks does not matter.
            if ((EntityFlags & NFFConstants.kNFFtsUnderlined) != 0)
                Styles |= TFontStyles.fsUnderline;
            if ((EntityFlags & NFFConstants.kNFFtsBold) != 0)
                Styles |= TFontStyles.fsBold;
            if ((EntityFlags & NFFConstants.kNFFtsStrikeout) != 0)
                Styles |= TFontStyles.fsStrikeOut;
            if ((EntityFlags & NFFConstants.kNFFtsItalic) != 0)
                Styles |= TFontStyles.fsItalic;

            Orientation = StreamHelper.ReadSingleFromStream(stream).Value;

            // The origin arguments are nullable here, unlike in the save method, and are handed as
            // they are to the read helpers.
            NFFUtils.ReadRectFromStream(stream, out extMinX, out extMinY, out extMaxX, out extMaxY, OriginX, OriginY);
            // The NFF layout carries no Z, so any earlier value is cleared rather than left stale.
            Z = null;
            NFFUtils.ReadCoordFromStream(stream, out X, out Y, OriginX, OriginY);
            // The byte is cast back without a range check, so an out-of-range byte becomes an
            // unnamed alignment value.
            Format = (TNFFTextAlignment)StreamHelper.ReadByteFromStream(stream);
            Text = StreamHelper.ReadWideStringFromStream(stream);
        }

        // Wrte out this instance to the passed in file stream as binary data.
        public override void SaveToStream(Stream stream)
        {
            // The base fields are written first; LoadFromStream calls the base load first for the
            // same reason.
            base.SaveToStream(stream);

            // Z is nullable here, so this layout can round-trip the third ordinate that the NFF
            // layout drops.
            NFFUtils.WriteXYZToStream(stream, X, Y, Z);
            StreamHelper.WriteWideStringToStream(stream, Text);

            StreamHelper.WriteDoubleToStream(stream, Orientation);
            StreamHelper.WriteDoubleToStream(stream, Size);

            StreamHelper.WriteWideStringToStream(stream, FontName);

            StreamHelper.WriteByteToStream(stream, (byte)Styles);
            // In this layout alignment is a 16-bit word, unlike the single byte in the NFF layout.
            StreamHelper.WriteWordToStream(stream, (ushort)Format);

            StreamHelper.WriteDoubleToStream(stream, extMinX);
            StreamHelper.WriteDoubleToStream(stream, extMinY);
            StreamHelper.WriteDoubleToStream(stream, extMaxX);
            StreamHelper.WriteDoubleToStream(stream, extMaxY);
        }

        // Read in an instance of this class from the file stream.
        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            NFFUtils.ReadXYZFromStream(stream, out X, out Y, out Z);
            Text = StreamHelper.ReadWideStringFromStream(stream);

            Orientation = StreamHelper.ReadDoubleFromStream(stream).Value;
            Size = StreamHelper.ReadDoubleFromStream(stream).Value;

            FontName = StreamHelper.ReadWideStringFromStream(stream);

            // This is the direct inverse of the byte cast in SaveToStream, with no flag
            // translation.
            Styles = (TFontStyles)StreamHelper.ReadByteFromStream(stream);

            Format = (TNFFTextAlignment)StreamHelper.ReadWordFromStream(stream);

            extMinX = StreamHelper.ReadDoubleFromStream(stream).Value;
            extMinY = StreamHelper.ReadDoubleFromStream(stream).Value;
            extMaxX = StreamHelper.ReadDoubleFromStream(stream).Value;
            extMaxY = StreamHelper.ReadDoubleFromStream(stream).Value;
        }

        public string ReplaceChars(string Text)
        {
            return Text;
        }

        // Answer with the bounding box.
        public override TNFFBoundingBox BoundingBox()
        {
            // Returns a zero-size box at the anchor point (X, Y), so the text's size and the
            // stored extents do not affect it.
            return new TNFFBoundingBox(X, Y, X, Y);
        }

        // Text graphics always answer that their height is valid.
        public override bool HasValidHeight()
        {
            return true;
        }
    }
}
