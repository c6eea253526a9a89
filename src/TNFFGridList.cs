/*
 * Keeps an NFF file's grid cells in two structures: the list itself, in creation order, and a
 * fixed table of 1023 hash buckets keyed on each cell's X and Y indices, so that a lookup by index
 * does not scan every grid. FindOrCreateGrid, reached through GridCells, adds each new grid to
 * both at once. Loading walks the owner's stream list, turns each stream name into grid and
 * surface indices, and routes the stream to that grid's linework or surface file. Saving, TTM
 * construction, the data check and the text dump walk the flat list in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SVxConverter.NFF.Types;


namespace SVxConverter.NFF
{
  public class TNFFGridList
  :
    List<TNFFGrid>
  {
    /// <summary>
    /// Produces names such as "3X-1" for grid (3, -1); the 'X' also serves as the delimiter that
    /// GetGridIndexValue splits on when names are read back.
    /// </summary>
    private const    string                      _GRID_FILE_NAME_FORMAT_    = "{0}X{1}";
    private const    string                      _GRID_FILE_NAME_EXTENSION_ = ".nff";

    private          TNFFFile                    FOwner;
    /// <summary>
    /// Bucket table for index lookups. It stays empty until the first FindOrCreateGrid call, which
    /// fills it with nulls; a bucket gets a list only when a grid first hashes into it, and each
    /// grid created there sits in exactly one bucket and once in the flat list.
    /// </summary>
    private readonly List<List<TNFFGrid>>        FGridCells  =  new List<List<TNFFGrid>> ();

    internal int GridCellBucketCount
    {
      get
      {
        return
          1023;
      }
    }

    /// <summary>
    /// Signs are dropped and the sum is built in long so int.MinValue cannot overflow. For (2, 3)
    /// the result is 2003 % 1023 = 980, and (-2, 3) lands in the same bucket, so bucket members
    /// must still be compared on both indices.
    /// </summary>
    internal int GetGridCellBucketIndex (
      int  AGridIndexX,
      int  AGridIndexY
    )
    {
      return
        (int) ((Math.Abs ((long) AGridIndexX) * 1000 + Math.Abs ((long) AGridIndexY)) % GridCellBucketCount);
    }

    /// <summary>
    /// Returns the grid whose indices match exactly, or creates one, so every call yields a grid
    /// and repeated calls with the same indices return the same object.
    /// </summary>
    internal TNFFGrid FindOrCreateGrid (
      int                    AGridIndexX,
      int                    AGridIndexY
    )
    {
      var
      //local
        LBucketIndex
                              =
          GetGridCellBucketIndex (
            AGridIndexX,
            AGridIndexY
            );

      List<TNFFGrid>
      //local
        LList
                              =  null;

      // The table always holds 1023 entries once filled and bucket indices stay below that, so
      // after the first call this branch is the one taken.
      if  (
        (FGridCells.Count > 0)
      &&
        (LBucketIndex <= FGridCells.Count - 1)
      )
      {
        LList                 =  FGridCells [LBucketIndex];
      }
      else
      if  (FGridCells.Count == 0)
      {
        // On the very first call LList is still null, so this fills every bucket with null, and
        // the code below then creates the list for this bucket.
        FGridCells.AddRange (
          Enumerable.Repeat (
            LList,
            GridCellBucketCount
            )
          );
      }
      //if

      if (LList != null)
      {
        foreach (var  LGrid  in  LList)
        {
          if (
           (LGrid.GridIndexX == AGridIndexX)
          &&
           (LGrid.GridIndexY == AGridIndexY)
          )
          {
            return
              LGrid;
          }
        }
      }
      else
      {
        // No list existed for this bucket, so it cannot contain the requested grid and creation
        // follows directly.
        LList              =  new List<TNFFGrid> ();

        FGridCells [LBucketIndex]
                              =  LList;
      }
      //if

      {
        var
        //local
          LGrid
                              =
            TNFFGrid.Create (
              Owner,
              AGridIndexX,
              AGridIndexY
              );

        LList.Add (LGrid);

        // Added to the flat list as well, which is what the save, construct, dump and HasData
        // loops iterate.
        Add (LGrid);

        return
          LGrid;
      }
    }

    internal void SaveAllFiles (
      string                       AFileName,
      TNFFFileVersions             AFileVersion
    )
    {
      foreach (var  LGrid  in  this)
      {
        // The name handed to each grid comes only from its indices, for example "3X-1.nff" for
        // grid (3, -1).
        AFileName
          =
            string.Format (
              _GRID_FILE_NAME_FORMAT_,
              LGrid.GridIndexX.ToString (),
              LGrid.GridIndexY.ToString ()
              )
          + _GRID_FILE_NAME_EXTENSION_;

        LGrid.SaveToFiles (
          AFileName,
          AFileVersion
          );

        // Stops at the first grid whose save leaves an error on the owner, so later grids are not
        // written.
        if  (Owner.LastError != TNFFErrorStatus.nffErrorNone)
        {
          return;
        }
      }
    }

    internal void LoadStructureFromFile (
      string  AFilePath
    )
    {
      // Files at version 1.1 or older are rejected before any stream is read.
      if  (Owner.FileVersion <= TNFFFileVersions.nffVersion1_1)
      {
        throw
          new NotSupportedException ();
      }
      //if

      for  (
      //local 
        var  LStreamIndex  =  0;
             LStreamIndex <  Owner.StreamList.Count;
             LStreamIndex++
      )
      {
        LoadGridFile (
          Owner.StreamList [LStreamIndex].Name
          );
      }
    }

    internal void LoadGridFile (
      string  AFilePath
    )
    {
      // The dedicated linework stream always goes to grid (0, 0), which is created here if absent.
      if (AFilePath == TNFFFile._LINEWORK_FILENAME_)
      {
        GridCells (0, 0).LineWorkGridFile.LoadFromNFFStream (
          AFilePath
          );
      }
      else
      if  (
        ParseFileNameForGridIndices (
          AFilePath,
          out var  LGridIndexX,
          out var  LGridIndexY,
          out var  LSurfaceGridFileIndex,
          out var  LIncludesSubGridIndices
          )
      )
      {
        // Only names carrying X, Y and a surface index go to a surface file; names with fewer
        // indices go to the grid's linework file, and names that fail parsing are skipped without
        // error.
        if  (LIncludesSubGridIndices)
        {
          GridCells (LGridIndexX, LGridIndexY).
            GetSurfaceFile (LSurfaceGridFileIndex).LoadFromNFFStream (
              AFilePath
              );
        }
        else
        {
          GridCells (LGridIndexX, LGridIndexY).LineWorkGridFile.LoadFromNFFStream (
            AFilePath
            );
        }
      }
    }

  //protected
    private  bool  GetGridIndex (
      ref  string  AFileName
    )
    {
      // Checks that a name looks like a grid data file and, on success, leaves its upper-cased
      // stem in AFileName for index parsing.
      if  (AFileName.Length == 0)
      {
        return
          false;
      }
      //if

      var
      //local
        LUpperCaseName
                          =
               System.IO.Path.GetFileName (
                 AFileName
                 ).
                 ToUpperInvariant ();

      // The name is replaced by its upper-cased file part even when the method then returns false.
      AFileName      =
        LUpperCaseName;

      var
      //local
        LSurfaceGridFileExtension
                          =
            System.IO.Path.GetExtension (
              AFileName
              );

      // This one combined data and TTM name is excluded before the extension check.
      if  (AFileName == (TNFFFile._DATA_FILE_NAME_S_.ToUpperInvariant () + TNFFFile._TTM_FILE_NAME_G_))
      {
        return
          false;
      }
      //if

      if  (
        (LSurfaceGridFileExtension != TNFFFile._TTM_FILE_NAME_S_)
      &&
        (LSurfaceGridFileExtension != TNFFFile._TTM_FILE_NAME_G_)
      )
      {
        return
          false;
      }
      //if

      if  (
        TNFFFile._DATA_FILE_NAME_PREFIXES_.IndexOf (
          AFileName [0]
          ) < 0
      )
      {
        // Reached when the first character is not one of the data-file prefixes.
        return
          false;
      }
      //if

      AFileName  =
        System.IO.Path.GetFileNameWithoutExtension (
          AFileName
          );

      // The stem keeps its leading prefix character; only the extension is removed.
      return
        true;
    }

    /// <summary>
    /// Consumes one index from the front of AFileName. "12X7X3" yields 12 and leaves "7X3"; called
    /// twice more, it yields 7 and then 3 and leaves an empty string.
    /// </summary>
    private bool GetGridIndexValue (
      ref  string  AFileName,
        out int    AGridIndexValue
    )
    {
      // An exhausted name means the index is absent, signalled by int.MaxValue while still
      // returning success.
      if  (string.IsNullOrEmpty (AFileName))
      {
        AGridIndexValue
          =  int.MaxValue;

        return
          true;
      }

      var
      //local 
        LXDelimiterPosition
          =  AFileName.IndexOf ('X');

      try
      {
        if  (LXDelimiterPosition >= 0)
        {
          AGridIndexValue
            =
              int.Parse (
                AFileName.Substring (
                  0,
                  LXDelimiterPosition
                  )
                );

          // Everything after the first 'X' is kept for the next call.
          AFileName
            =  AFileName.Substring (1 + LXDelimiterPosition);

          return
            true;
        }
        else
        {
          // With no delimiter left, the whole remainder is the last index.
          AGridIndexValue
            =
              int.Parse (
                AFileName
                );

          AFileName
            =  string.Empty;

          return
            true;
        }
        //else
      }
      catch
      {
        // Any text that int.Parse rejects ends the whole name parse as a failure.
        AGridIndexValue
          =  int.MaxValue;

        return
          false;
      }
      //try
    }

    private bool ParseFileNameForGridIndices (
        string    ACaseInsensitiveFileName,
      out int     AGridIndexX,
      out int     AGridIndexY,
      out int     ASurfaceGridFileIndex,
      out bool    AIncludesSubGridIndices
    )
    {
      // Preset to the absent sentinel so every early return leaves defined values.
      AGridIndexX
        =  int.MaxValue;

      AGridIndexY
        =  int.MaxValue;

      ASurfaceGridFileIndex
        =  int.MaxValue;

      AIncludesSubGridIndices
        =  false;

      if  (
         !GetGridIndex (
           ref ACaseInsensitiveFileName
           )
      )
      {
        return
          false;
      }
      //if

      if  (
         !GetGridIndexValue (
           ref ACaseInsensitiveFileName,
           out AGridIndexX
           )
      )
      {
        return
          false;
      }
      //if

      if  (
         !GetGridIndexValue  (
           ref ACaseInsensitiveFileName,
           out AGridIndexY
           )
      )
      {
        return
          false;
      }
      //if

      if  (
         !GetGridIndexValue (
           ref ACaseInsensitiveFileName,
           out ASurfaceGridFileIndex
           )
      )
      {
        return
          false;
      }
      //if

      AIncludesSubGridIndices
        =
          (AGridIndexX       !=  int.MaxValue)
      &&
          (AGridIndexY       !=  int.MaxValue)
      &&
          (ASurfaceGridFileIndex  !=  int.MaxValue)
        ;

      // IncludesSubGridIndices is true only when all three indices were present, so "12X7" gives
      // grid (12, 7) with no surface index and loads as linework.
      return
        true;
    }

    /// <summary>
    /// Accepts names that start, ignoring case, with the data-file name plus ".ttm", then reads the
    /// number that follows after one skipped separator character.
    /// </summary>
    private bool ParseSubGridIndicesFromFilename (
      string  AUpperCaseFilename,
      out int ASurfaceGridFileIndex
    )
    {
      if  (!AUpperCaseFilename.StartsWith (
             (TNFFFile._DATA_FILE_NAME_S_ + ".ttm").
               ToUpper (
                 System.Globalization.CultureInfo.InvariantCulture
                 ),
             StringComparison.OrdinalIgnoreCase
             )
      )
      {
        ASurfaceGridFileIndex
          =  0;

        return
          false;
      }
      //if

      try
      {
        // A name with nothing after the separator makes Substring or int.Parse throw, and the
        // catch below turns that into false.
        ASurfaceGridFileIndex
          =  int.Parse (
               AUpperCaseFilename.Substring (
                 (TNFFFile._DATA_FILE_NAME_S_ + ".ttm").
                   Length
                   + 1
                 )
               );

        // Zero and negative indices are rejected even though they parse.
        return
          ASurfaceGridFileIndex   >  0;
      }
      catch
      {
        ASurfaceGridFileIndex
          =  0;

        return
          false;
      }
      //try
    }

    public TNFFFile Owner 
    {
      get
      {
        return
          FOwner;
      }

      private set
      {
        FOwner
          =  value;
      }
    }

    /// <summary>
    /// Creates a grid if none exists, so even a query-only call adds an empty grid to the list.
    /// </summary>
    public TNFFGrid GridCells (
      int  X,
      int  Y
    )
    {
      return
        FindOrCreateGrid (
          X,
          Y
          );
    }

    private TNFFGridList (
      TNFFFile  AOwner
    )
    :
      base ()
    {
      Owner          = AOwner;
      // Only reserves room for the buckets; Count stays zero, which is what makes FindOrCreateGrid
      // fill the table lazily.
      FGridCells.Capacity = this.GridCellBucketCount;
    }

    public static TNFFGridList Create (
      TNFFFile  AOwner
    )
    {
      return
        new TNFFGridList (
          AOwner
          );
    }

    /// <summary>
    /// Throws on an empty list because it indexes Count - 1 directly.
    /// </summary>
    public TNFFGrid Last 
    {
      get
      {
        return
          this [Count - 1];
      }
    }

    /// <summary>
    /// Delegates to each grid in creation order and, unlike SaveAllFiles, does not stop on an error
    /// status.
    /// </summary>
    public void SaveSurfacesAsTTMFiles (
        string                       Location,
      TNFFFile.CreateFileStreamFunc  createFileFunc
    )
    {
      foreach (var  LGrid  in  this)
      {
        LGrid.SaveSurfacesAsTTMFiles (
          Location,
          createFileFunc
          );
      }
    }


    /// <summary>
    /// Rebuilds the TTM of every surface file of every grid, in grid creation order.
    /// </summary>
    public void ConstructSurfaceTTMs (
    )
    {
      for  (
      //local
        var  LGridCellIndex           =  0;
             LGridCellIndex          <  this.Count;
             LGridCellIndex++
      )
      {
        for  (
        //local
          var  LSurfaceGridFileIndex  =  0;
               LSurfaceGridFileIndex <  this [LGridCellIndex].SurfaceFileCount;
               LSurfaceGridFileIndex++
        )
        {
          this [LGridCellIndex].SurfaceFiles [
                                  LSurfaceGridFileIndex
                                  ].
                                  ConstructTTMFromTriangleList ();
        }
      }
    }

    /// <summary>
    /// An empty list has no data; otherwise this is true as soon as any grid reports data.
    /// </summary>
    public bool HasData 
    {
      get
      {
        foreach  (var  LGrid  in  this)
        {
          if  (LGrid.HasData)
          {
            return
              true;
          }
        }

        return
          false;
      }
    }

    /// <summary>
    /// Writes a header with the type name and grid count, then each grid's dump one indent level
    /// deeper.
    /// </summary>
    internal void DumpToText (
      TTextDumpStream  ATextStream
    )
    {
      ATextStream.WriteLine (
        "      Grid cells : {0} : {1}",
        GetType ().Name,
        Count
        );

      ATextStream.Indent ();

      foreach  (var  LGrid  in this)
      {
        LGrid.DumpToText (
          ATextStream
          );
      }

      ATextStream.Unindent ();
    }

    //member
    //end 
  }
  //class
}
//namespace
