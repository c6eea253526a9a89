/*
 * Two plain 2D coordinate holders: an integer pair that writes and reads itself as X then Y
 * through StreamHelper, and a double pair with no stream methods.
 */
using System;
using System.IO;

using TTMLib;

namespace SVxConverter.NFF.Types
{
  public struct TNFFAbsolute2dIntegerCoordinate
  {
    public int X;
    public int Y;

    internal void WriteToStream(Stream stream)
    {
      StreamHelper.WriteIntegerToStream(stream, X);
      StreamHelper.WriteIntegerToStream(stream, Y);
    }

    internal void ReadFromStream(Stream stream)
    {
      X = StreamHelper.ReadIntegerFromStream(stream);
      Y = StreamHelper.ReadIntegerFromStream(stream);
    }
  }

  public class TNFFAbsolute2dRealCoordinate
  {
    public Double X;
    public Double Y;
  }
}
