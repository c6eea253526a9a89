/*
 * Holds a fixed-size byte signature that is copied raw to and from a stream and can be set from,
 * or shown as, UTF-8 text.
 */
using System;
using System.IO;
using System.Text;
using TTMLib;

namespace SVxConverter.NFF.Types {

    public class TNFFMagicNumberType {
        /// <summary>
        /// Sized from the constant, so a signature that was never set still writes that many zero
        /// bytes.
        /// </summary>
        byte[] sz = new byte[NFFConstants.kTNFFMagicNumberArraySize];

        internal void WriteToStream(System.IO.Stream stream) {
            StreamHelper.WriteBytesToStream(stream, sz, 0, sz.Length);
        }

        internal void ReadFromStream(System.IO.Stream stream) {
            StreamHelper.ReadBytesFromStream(stream, sz, 0, sz.Length);
        }

        public void InitFromMagicNumber(string magicNumber) {
            if (magicNumber.Length != NFFConstants.kTNFFMagicNumberArraySize)
                throw new ArgumentOutOfRangeException("magicNumber", "Magic numbers must be 8 character long");

            sz = Encoding.UTF8.GetBytes(magicNumber);
        }

        public override string ToString() {
            // Decodes exactly the constant's byte count, so the array must hold at least that many
            // bytes or GetString throws.
            return Encoding.UTF8.GetString(sz, 0, NFFConstants.kTNFFMagicNumberArraySize);
        }
    }
}
