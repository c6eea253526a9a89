/*
 * Describes an index file header: the base header and version bytes, then a 2D integer origin and
 * a 16-bit grid square size, in the same order both ways.
 */
using TTMLib;

namespace SVxConverter.NFF.Types {

    public class TNFFIndexFileHeader: TNFFFileHeader {
        public TNFFAbsolute2dIntegerCoordinate Origin;
        public ushort GridSquareSize;

        internal override void WriteToStream(System.IO.Stream stream) {
            base.WriteToStream(stream);
            // The coordinate serialises itself, so its layout sits between the version bytes and
            // GridSquareSize.
            Origin.WriteToStream(stream);
            StreamHelper.WriteWordToStream(stream, GridSquareSize);
        }

        internal override void ReadFromStream(System.IO.Stream stream) {
            base.ReadFromStream(stream);
            Origin.ReadFromStream(stream);
            GridSquareSize = StreamHelper.ReadWordFromStream(stream);
        }
    }
}
