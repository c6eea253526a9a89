// Stand-in for the TIN model library (TTMLib): the stream routines that SVxConverter.NFF calls.
// Values are written little-endian; a null double or single is written as a marker value that
// reads back as null.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace TTMLib
{
    public static class StreamHelper
    {
        private const double NullDouble = 1E308;
        private const float NullSingle = 1E38f;

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            stream.ReadExactly(bytes, 0, count);
            return bytes;
        }

        public static void WriteByteToStream(this Stream stream, byte value) => stream.WriteByte(value);

        public static byte ReadByteFromStream(this Stream stream) => ReadExactly(stream, 1)[0];

        public static void WriteWordToStream(this Stream stream, ushort value) => WriteInteger(stream, value, 2);

        public static ushort ReadWordFromStream(this Stream stream) => BinaryPrimitives.ReadUInt16LittleEndian(ReadExactly(stream, 2));

        public static void WriteIntegerToStream(this Stream stream, int value) => WriteInteger(stream, value, 4);

        public static int ReadIntegerFromStream(this Stream stream) => ReadInteger(stream, 4);

        public static void WriteSingleToStream(this Stream stream, float? value) =>
            WriteIntegerToStream(stream, BitConverter.SingleToInt32Bits(value ?? NullSingle));

        public static float? ReadSingleFromStream(this Stream stream)
        {
            float value = BitConverter.Int32BitsToSingle(ReadIntegerFromStream(stream));
            return value == NullSingle ? null : value;
        }

        public static void WriteDoubleToStream(this Stream stream, double? value)
        {
            byte[] bytes = new byte[8];
            BinaryPrimitives.WriteDoubleLittleEndian(bytes, value ?? NullDouble);
            stream.Write(bytes, 0, 8);
        }

        public static double? ReadDoubleFromStream(this Stream stream)
        {
            double value = BinaryPrimitives.ReadDoubleLittleEndian(ReadExactly(stream, 8));
            return value == NullDouble ? null : value;
        }

        // A character count, then the characters as UTF-16.
        public static void WriteWideStringToStream(this Stream stream, string value)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(value ?? string.Empty);
            WriteIntegerToStream(stream, bytes.Length / 2);
            stream.Write(bytes, 0, bytes.Length);
        }

        public static string ReadWideStringFromStream(this Stream stream) =>
            Encoding.Unicode.GetString(ReadExactly(stream, 2 * ReadIntegerFromStream(stream)));

        // Writes the low Size bytes of Value.
        public static void WriteInteger(this Stream stream, int value, byte size)
        {
            for (int i = 0; i < size; i++)
                stream.WriteByte((byte)(value >> (8 * i)));
        }

        // Reads Size bytes, sign extended from the highest one.
        public static int ReadInteger(this Stream stream, byte size)
        {
            byte[] bytes = ReadExactly(stream, size);
            int value = (sbyte)bytes[size - 1];
            for (int i = size - 2; i >= 0; i--)
                value = (value << 8) | bytes[i];
            return value;
        }

        public static void WriteBytesToStream(this Stream stream, byte[] bytes, int start, int count) => stream.Write(bytes, start, count);

        // Answers how many bytes it read; a short stream gives fewer than Count.
        public static int ReadBytesFromStream(this Stream stream, byte[] bytes, int start, int count) =>
            stream.ReadAtLeast(new Span<byte>(bytes, start, count), count, false);

        public static ushort MAKEWORD(byte low, byte high) => (ushort)(low | (high << 8));

        public static byte HIBYTE(ushort value) => (byte)(value >> 8);

        public static byte LOBYTE(ushort value) => (byte)value;
    }
}
