/*
 * Adds a one-byte major and a one-byte minor version to the directory stream header, after the
 * base fields in both directions.
 */
using System.IO;
using TTMLib;

namespace SVxConverter.NFF.Types {
    
    public class TNFFFileHeader: TNFFDirectoryStreamHeader {
        public byte MajorVer;
        public byte MinorVer;

        internal override void WriteToStream(Stream stream) {
            // Base fields come first so both methods keep the same byte order; derived headers
            // append their own fields after these two bytes.
            base.WriteToStream(stream);
            StreamHelper.WriteByteToStream(stream, MajorVer);
            StreamHelper.WriteByteToStream(stream, MinorVer);
        }

        internal override void ReadFromStream(Stream stream) {
            base.ReadFromStream(stream);
            MajorVer = StreamHelper.ReadByteFromStream(stream);
            MinorVer = StreamHelper.ReadByteFromStream(stream);
        }
    }
}
