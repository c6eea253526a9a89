/*
 * Stores a surface triangle as three 16-bit edge indices, saved and loaded in array order.
 */
using System.IO;
using TTMLib;

namespace SVxConverter.NFF.Types {

    public class TNFFSurfaceTriangle {
        /// <summary>
        /// Both loops take their count from this array, so it must keep three entries to match the
        /// stored record.
        /// </summary>
        public ushort[] Edge = new ushort[3];

        public void SaveToStream(Stream stream) {
            for (int i = 0; i < Edge.Length; i++)
                StreamHelper.WriteWordToStream(stream, Edge[i]);
        }

        public void LoadFromStream(Stream stream) {
            for (int i = 0; i < Edge.Length; i++)
                Edge[i] = StreamHelper.ReadWordFromStream(stream);
        }
    }
}
