/*
 * Stores one surface edge as four 16-bit values: its two end vertices and the faces on either
 * side, serialised field by field in declaration order.
 */
using System.IO;
using TTMLib;

namespace SVxConverter.NFF.Types {

    /// <summary>
    /// A struct, so calling ReadFromStream on a copy, such as a foreach variable, fills the copy
    /// and leaves the stored value unchanged.
    /// </summary>
    public struct TNFFSurfaceEdge {
        public ushort StartVertex;
        public ushort EndVertex;
        public ushort LeftFace;
        public ushort RightFace;

        internal void WriteToStream(System.IO.Stream stream) {
            StreamHelper.WriteWordToStream(stream, StartVertex);
            StreamHelper.WriteWordToStream(stream, EndVertex);
            StreamHelper.WriteWordToStream(stream, LeftFace);
            StreamHelper.WriteWordToStream(stream, RightFace);
        }

        internal void ReadFromStream(System.IO.Stream stream) {
            StartVertex = StreamHelper.ReadWordFromStream(stream);
            EndVertex = StreamHelper.ReadWordFromStream(stream);
            LeftFace = StreamHelper.ReadWordFromStream(stream);
            RightFace = StreamHelper.ReadWordFromStream(stream);
        }
    }
}
