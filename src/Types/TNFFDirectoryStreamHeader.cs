using System.IO;

using TTMLib;

namespace SVxConverter.NFF.Types
{
  public class TNFFDirectoryStreamHeader
  {
    public readonly TNFFMagicNumberType MajicNumber = new TNFFMagicNumberType();

    internal virtual void WriteToStream(Stream mx)
    {
      MajicNumber.WriteToStream(mx);
    }

    internal virtual void ReadFromStream(Stream nc)
    {
      MajicNumber.ReadFromStream(nc);
    }
  }
}
