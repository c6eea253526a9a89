/*
 * Describes a surface grid file header: the base header and version bytes, then a surface ID,
 * vertex, edge and triangle counts, four boundary-triangle values and a 2D origin. ReadFromStream
 * consumes fields in exactly the order WriteToStream emits them.
 */
using TTMLib;

namespace SVxConverter.NFF.Types {

    public class TNFFSurfaceGridFileHeader: TNFFFileHeader {
        public ushort SurfaceID;
        public ushort NVertices;
        public ushort NEdges;
        public ushort NTriangles;
        /// <summary>
        /// Both loops take their count from this array's length, so the reader's array must be as
        /// long as the writer's. With four entries the loops move 8 bytes.
        /// </summary>
        public ushort[] NBoundaryTris = new ushort [4];
        public TNFFAbsolute2dIntegerCoordinate Origin;

        internal override void WriteToStream(System.IO.Stream stream) {
            base.WriteToStream(stream);
            StreamHelper.WriteWordToStream(stream, SurfaceID);
            StreamHelper.WriteWordToStream(stream, NVertices);
            StreamHelper.WriteWordToStream(stream, NEdges);
            StreamHelper.WriteWordToStream(stream, NTriangles);
            foreach (ushort boundaryTri in NBoundaryTris)
                StreamHelper.WriteWordToStream(stream, boundaryTri);
            Origin.WriteToStream(stream);
        }

        internal override void ReadFromStream(System.IO.Stream stream) {
            base.ReadFromStream(stream);
            SurfaceID = StreamHelper.ReadWordFromStream(stream);
            NVertices = StreamHelper.ReadWordFromStream(stream);
            NEdges = StreamHelper.ReadWordFromStream(stream);
            NTriangles = StreamHelper.ReadWordFromStream(stream);
            for (int index = 0; index < NBoundaryTris.Length; index++)
                NBoundaryTris[index] = StreamHelper.ReadWordFromStream(stream);
            Origin.ReadFromStream(stream);
        }
    }
}
