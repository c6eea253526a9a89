using System.IO;

using TTMLib;

namespace SVxConverter.NFF.Types
{
  public class TNFFDirectoryStreamHeader
  {
    public readonly TNFFMagicNumberType MajicNumber = new TNFFMagicNumberType();

    internal virtual void WritetoStream(Stream mx)
    {
      MajicNumber.WritetoStream(mx);
    }

    internal virtual void ReadFromStream(Stream nc)
    {
      MajicNumber.ReadFromStream(nc);
    }
  }
}
