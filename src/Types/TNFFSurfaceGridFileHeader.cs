using TTMLib;

namespace SVxConverter.NFF.Types {

    public class TNFFSurfaceGridFileHeader: TNFFFileHeader {
        public ushort SurfaceID;
        public ushort NVertices;
        public ushort NEdges;
        public ushort NTriangles;
        public ushort[] NBoundaryTris = new ushort [4];
        public TNFFAbsolute2dIntegerCoordinate Origin;

        internal override void WriteToStream(System.IO.Stream stream) {
            ushort[] boundaryTris;
            ushort boundaryTri;
            int index;

            base.WriteToStream(stream);
            StreamHelper.WriteWordToStream(stream, SurfaceID);
            StreamHelper.WriteWordToStream(stream, NVertices);
            StreamHelper.WriteWordToStream(stream, NEdges);
            StreamHelper.WriteWordToStream(stream, NTriangles);
            boundaryTris = NBoundaryTris;
            index = 0;
            while (true) {
                if (index >= boundaryTris.Length)
                    break;
                boundaryTri = boundaryTris[index];
                StreamHelper.WriteWordToStream(stream, boundaryTri);
                index++;
            }
            Origin.WriteToStream(stream);
        }

        internal override void ReadFromStream(System.IO.Stream stream) {
            int index;

            base.ReadFromStream(stream);
            SurfaceID = StreamHelper.ReadWordFromStream(stream);
            NVertices = StreamHelper.ReadWordFromStream(stream);
            NEdges = StreamHelper.ReadWordFromStream(stream);
            NTriangles = StreamHelper.ReadWordFromStream(stream);
            index = 0;
            while (true) {
                if (index >= NBoundaryTris.Length)
                    break;
                NBoundaryTris[index] = StreamHelper.ReadWordFromStream(stream);
                index++;
            }
            Origin.ReadFromStream(stream);
        }
    }
}
