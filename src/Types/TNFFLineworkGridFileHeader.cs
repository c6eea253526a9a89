/*
 * Describes a linework grid file header: the base header and version bytes followed only by a 2D
 * integer origin, in the same order both ways.
 */
using TTMLib;

namespace SVxConverter.NFF.Types {
    
    public class TNFFLineworkGridFileHeader: TNFFFileHeader {
        public TNFFAbsolute2dIntegerCoordinate Origin;

        internal override void WriteToStream(System.IO.Stream stream) {
            base.WriteToStream(stream);
            Origin.WriteToStream(stream);
        }

        internal override void ReadFromStream(System.IO.Stream stream) {
            base.ReadFromStream(stream);
            Origin.ReadFromStream(stream);
        }
    }
}
