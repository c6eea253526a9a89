/*
 * Tracks a nullable minimum and maximum elevation. SetInverted seeds MinZ very high and MaxZ very
 * low, so the first Include sets both ends. Include widens only a bound that already has a value,
 * so after Clear it changes nothing. IsValidExtent needs both bounds present with MaxZ at least
 * MinZ, and Median and Span return null otherwise. Streams store MinZ then MaxZ.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace SVxConverter.NFF.Utils
{
  public struct TElevationBoundingExtent
  {
    public Double? MinZ;
    public Double? MaxZ;

    public static TElevationBoundingExtent Create(Double? AMinZ, Double? AMaxZ)
    {
      TElevationBoundingExtent Result = new TElevationBoundingExtent();

      Result.MinZ = AMinZ;
      Result.MaxZ = AMaxZ;

      return Result;
    }

    Double? Median()
    {
      if (!IsValidExtent())
      return null;

    // For MinZ 10 and MaxZ 30, halfSpan is 10 and the median is 20.
    Double? halfSpan = (MaxZ.HasValue && MinZ.HasValue) ? (MaxZ - MinZ) / 2 : null;
    Double? result = (MinZ.HasValue && halfSpan.HasValue) ? MinZ + halfSpan : (Double?)null;
    return result;
    }

    Double? Span()
    {
      if (!IsValidExtent())
        return null;

      return (MaxZ.HasValue && MinZ.HasValue) ? MaxZ - MinZ : (Double?)null;
    }

    public bool IsValidExtent()
    {
      if (!MinZ.HasValue)
        return false;

      if (!MaxZ.HasValue)
        return false;

      return MaxZ.GetValueOrDefault() >= MinZ.GetValueOrDefault() && MinZ.HasValue && MaxZ.HasValue;
    }

    public void Clear()
    {
    MinZ = null;
    MaxZ = null;
    }

    /// <summary>
    /// The inverted extent fails IsValidExtent until at least one value is included.
    /// </summary>
    public void SetInverted()
    {
      MaxZ = -1e100;
      MinZ = 1e100;
    }

    public void Include(Double? Z)
    {
    if (!Z.HasValue)
      return;

    // The HasValue check means a null bound is never replaced. After SetInverted, including 5 sets
    // both MinZ and MaxZ to 5.
    if (Z.GetValueOrDefault() < MinZ.GetValueOrDefault() && MinZ.HasValue)
        MinZ = Z;

    if (Z.GetValueOrDefault() > MaxZ.GetValueOrDefault() && MaxZ.HasValue)
        MaxZ = Z;
    }

    /// <summary>
    /// Each end is handled on its own; a null argument leaves its side unchanged.
    /// </summary>
    public void Include(Double? AMinZ, Double? AMaxZ)
    {
      if (AMinZ.HasValue && (AMinZ.GetValueOrDefault() < MinZ.GetValueOrDefault() && MinZ.HasValue))
        MinZ = AMinZ;

      if (AMaxZ.HasValue && (AMaxZ.GetValueOrDefault() > MaxZ.GetValueOrDefault() && MaxZ.HasValue))
        MaxZ = AMaxZ;
    }

    public void WriteToStream(Stream stream)
    {
      TTMLib.StreamHelper.WriteDoubleToStream(stream, MinZ);
      TTMLib.StreamHelper.WriteDoubleToStream(stream, MaxZ);
    }

    public void ReadFromStream(Stream stream)
    {
      MinZ = TTMLib.StreamHelper.ReadDoubleFromStream(stream);
      MaxZ = TTMLib.StreamHelper.ReadDoubleFromStream(stream);
    }

    public String AsText()
    {
      return String.Format("MinZ = {0}, MaxZ = {1}", MinZ, MaxZ);
    }

    public void Assign(TElevationBoundingExtent Source)
    {
    MinZ = Source.MinZ;
    MaxZ = Source.MaxZ;
    }
  }
}
