/*
 * Defines an abstract base for grid files kept as named entries inside an owning NFF container's
 * shared storage stream, plus a linework implementation of it. Saving adds an entry record to the
 * container's stream list, lets the subclass write a header and its entities, then sets the entry
 * length from how much the storage grew. Loading finds the entry by name, seeks to its offset and
 * hands the subclass the entry's end position. The linework subclass checks the header's magic
 * number and version before reading entities relative to the header origin.
 */
namespace SVxConverter.NFF
{
using System;
using System.IO;
using System.Linq;

using Linework;
using NFF.Types;
using NFF.Utils;

// This is a base class to decendant line work or surface grid NFF binary file information read and saved from/to NFF files
public abstract class TNFFGridFile : IDisposable
  {
    internal virtual void SaveToNFFStream(string FileName, int OriginX, int OriginY)
      {
        // Nothing is written and no entry is recorded when there is no data, so empty grids leave
        // no entry in the stream list.
        if (this.DataToSave)
          {
            Stream NFFStream = this.OwnerNFFFile.FileStorage;
            // The entry starts with length 0 at the storage's current length; the real length can
            // only be known after the subclass has written.
            this.OwnerNFFFile.StreamList.Add(TNFFStreamInfo.Create(NFFUtils.GetFileNameForPath(FileName),(int)NFFStream.Length,0));
            this.SaveToNFFStreamImplementation(NFFStream,OriginX,OriginY);
            // Length is the growth of the storage since the entry was added, e.g. storage grows
            // from 1000 to 1240 bytes, so Length is 240.
            this.OwnerNFFFile.StreamList.Last.Length = (int)(NFFStream.Length - this.OwnerNFFFile.StreamList.Last.Offset);
          }
      }

    internal virtual void LoadFromNFFStream(string FileName)
      {
        Stream NFFStream = this.OwnerNFFFile.FileStorage;
        // If no entry has this name, the method returns without loading anything and without an
        // error.
        TNFFStreamInfo streamInfo = this.OwnerNFFFile.StreamList.Locate(FileName);
        if (streamInfo != null)
          {
            NFFStream.Position = streamInfo.Offset;
            int streamLength = streamInfo.Length;
            // The second argument is the absolute end position of the entry (offset plus length),
            // not its size.
            this.LoadFromNFFStreamImplementation(NFFStream,(int)(NFFStream.Position + streamLength));
          }
      }

    public abstract string GridCellFileName();
    public abstract string GridCellFileName(int GridIndexX,int GridIndexY);

    public object Owner
      {
        get { return this.FOwner; }
        private set { this.FOwner = value; }
      }

    public virtual void Dispose()
      {
      }

    protected TNFFGridFile(object Owner)
      {
        this.Owner = Owner;
      }

    public virtual bool IsSurfaceFile
      {
        get { return false; }
      }

    public virtual bool IsLineworkFile
      {
        get { return false; }
      }

    #region Implementation

    public TNFFFile OwnerNFFFile
      {
        // A grid owner is unwrapped to its own owner; any other owner that is not a TNFFFile gives
        // null.
        get { return this.Owner is TNFFGrid ? ((TNFFGrid)this.Owner).Owner : this.Owner as TNFFFile; }
      }

    #endregion //Implementation

    // Internal methods //
    internal abstract void SaveToNFFStreamImplementation(Stream stream,int xOffset,int yOffset);
    internal abstract void LoadFromNFFStreamImplementation(Stream stream,int length);
    internal abstract void DumpToTextImplementation(TTextDumpStream sbuf,int xOffset,int yOffset);
    // Private fields //
    private object FOwner;
    // Properties //
    public abstract bool DataToSave { get; }
  }

// This is file manager and internal structure for Line work entities in a linework grid
public class TNFFGridLineworkFile : TNFFGridFile
  {
    internal override void SaveToNFFStreamImplementation(Stream stream, int xOffset, int yOffset)
      {
        TNFFLineworkGridFileHeader TempHeader = new TNFFLineworkGridFileHeader();
        // The header records the magic number, the container's file version and the grid origin,
        // in that order, before the entities are written.
        TempHeader.MajicNumber.InitFromMagicNumber(NFFConstants.kNFFLineworkFileMajicNumber);
        NFFUtils.NFFVersionConvert(this.OwnerNFFFile.FileVersion,out TempHeader.MajorVer,out TempHeader.MinorVer);
        TempHeader.Origin.X = xOffset;
        TempHeader.Origin.Y = yOffset;
        TempHeader.WriteToStream(stream);
        // Entities are saved against the header's origin, which is the one the load path reads
        // back.
        this.Entities.SaveToNFFStream(stream,TempHeader.Origin.X,TempHeader.Origin.Y,this.OwnerNFFFile.FileVersion);
      }

    internal override void LoadFromNFFStreamImplementation(Stream stream, int length)
      {
        TNFFLineworkGridFileHeader TempHeader = new TNFFLineworkGridFileHeader();
        TempHeader.ReadFromStream(stream);
        // Checks run in order: magic number, then whether the version pair is recognised, then
        // whether it is at least nffvBase; each failure throws NotSupportedException before any
        // entity is read.
        if (TempHeader.MajicNumber.ToString() != NFFConstants.kNFFLineworkFileMajicNumber)
          throw new NotSupportedException(@"Not NFF grid GridLinework file format!");
        TNFFFileVersions DecodedVersion;
        if (!NFFUtils.SetFileVersionFromMinorMajorVersionNumbers(TempHeader.MajorVer,TempHeader.MinorVer,out DecodedVersion))
          throw new NotSupportedException(String.Format(@"Unsupported NFF file version {{{0}.{1}}}!",TempHeader.MajorVer,TempHeader.MinorVer));
        if (DecodedVersion < TNFFFileVersions.nffvBase)
          throw new NotSupportedException(String.Format(@"Unexpected NFF file version {{{0}.{1}}}!",TempHeader.MajorVer,TempHeader.MinorVer));
        // The version decoded from this entry's header, not the container's, controls how entities
        // are read.
        this.Entities.LoadFromNFFStream(stream,length,TempHeader.Origin.X,TempHeader.Origin.Y,DecodedVersion);
      }

    internal override void DumpToTextImplementation(TTextDumpStream sbuf, int xOffset, int yOffset)
      {
        // The line written takes the class name, here TNFFGridLineworkFile, before the entity
        // dump, which is indented one level.
        sbuf.WriteLine(@"Count_Begin = {0};",this.GetType().Name);
        sbuf.Indent();
        this.Entities.DumpToText(sbuf,xOffset,yOffset);
        sbuf.Unindent();
      }

    protected TNFFGridLineworkFile(object AOwner)
        : base(AOwner)
      {
        // With an empty name, the indexed GridCellFileName returns this empty string.
        this.GridName = System.String.Empty;
      }

    public static TNFFGridLineworkFile Create(object AOwner)
      {
        return new TNFFGridLineworkFile(AOwner);
      }

    public override bool DataToSave
      {
        // True once the list holds at least one entity; this decides whether SaveToNFFStream
        // writes anything.
        get { return this.Entities.Any<TNFFLineWorkEntity>(); }
      }

    public override string GridCellFileName()
      {
        return string.Empty;
      }

    public override string GridCellFileName(int GridIndexX,int GridIndexY)
      {
        // A null or empty GridName is returned as it is; any other name gives a string from the
        // indices alone, e.g. name "A" with indices 2 and 3 gives "GridLinework[2,3]".
        return string.IsNullOrEmpty(this.GridName) ? this.GridName : string.Format(@"GridLinework[{0},{1}]",GridIndexX,GridIndexY);
      }

    // Properties //
    public TNFFLineWorkEntityList Entities
      {
        get { return this.FEntities; }
        set { this.FEntities = value; }
      }

    public string GridName
      {
        get { return this.FGridName; }
        set { this.FGridName = value; }
      }

    public override bool IsLineworkFile
      {
        get { return true; }
      }

    #region Implementation
    // Private fields //
    private TNFFLineWorkEntityList FEntities = TNFFLineWorkEntityList.Create();
    private string FGridName;
    #endregion //Implementation
  }
}
