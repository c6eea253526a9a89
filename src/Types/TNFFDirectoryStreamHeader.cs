/*
 * Base header for directory streams; it serializes only its magic number, and its virtual methods
 * let derived headers add fields.
 */
using System.IO;

using TTMLib;

namespace SVxConverter.NFF.Types
{
  public class TNFFDirectoryStreamHeader
  {
    public readonly TNFFMagicNumberType MajicNumber = new TNFFMagicNumberType();

    internal virtual void WriteToStream(Stream stream)
    {
      MajicNumber.WriteToStream(stream);
    }

    internal virtual void ReadFromStream(Stream stream)
    {
      MajicNumber.ReadFromStream(stream);
    }
  }
}
