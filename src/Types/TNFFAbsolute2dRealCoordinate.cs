using System;
using System.IO;

using TTMLib;

namespace SVxConverter.NFF.Types
{
  public struct TNFFAbsolute2dIntegerCoordinate
  {
    public int X;
    public int Y;

    internal void WriteToStream(Stream jo)
    {
      StreamHelper.WriteIntegerToStream(jo, X);
      StreamHelper.WriteIntegerToStream(jo, Y);
    }

    internal void ReadFromStream(Stream jp)
    {
      X = StreamHelper.ReadIntegerFromStream(jp);
      Y = StreamHelper.ReadIntegerFromStream(jp);
    }
  }

  public class TNFFAbsolute2dRealCoordinate
  {
    public Double X;
    public Double Y;
  }
}
