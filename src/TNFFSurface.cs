using System;
using System.IO;
using System.Linq;
using SVxConverter.NFF.Types;
using TTMLib;

namespace SVxConverter.NFF
{
    /// <summary>
    /// Encapsulates an NFF Surface.
    /// </summary>
    public class TNFFSurface : IDisposable
    {
        /// <summary>
        /// Creates an instance of a TNFFSurface object.
        /// </summary>
        /// <returns>Returns the TNFFSurface object.</returns>
        public static TNFFSurface Create(TNFFFile AOwner)
        {
            return new TNFFSurface
                    {
                        _Owner = AOwner,
                        Name = String.Empty,
                        ID = -1,
                        ReferenceSurfaceID = -1,
                        Boundary = TNFFGridLineworkFile.Create(AOwner)
                    };
        }

        /// <summary>
        /// Creates an instance of a TNFFSurface object.
        /// </summary>
        /// <returns>Returns the TNFFSurface object.</returns>
        public static TNFFSurface Create(TNFFFile AOwner, string AName)
        {
            TNFFSurface Result = Create(AOwner);
            Result.Name = AName;
            return Result;
        }

        /// <summary>
        /// Creates an instance of a TNFFSurface object.
        /// </summary>
        /// <returns>Returns the TNFFSurface object.</returns>
        public static TNFFSurface Create(TNFFFile AOwner, string AName, int AID, int AReferenceSurfaceID, byte AFlags)
        {
            TNFFSurface Result = Create(AOwner, AName);
            Result.ID = AID;
            Result.ReferenceSurfaceID = AReferenceSurfaceID;
            Result.Flags = AFlags;
            return Result;
        }

        /// <summary>
        /// Internal reference to the owner of the object.
        /// </summary>
        private TNFFFile _Owner;

        /// <summary>
        /// Field backing Name.
        /// </summary>
        private string _Name;

        /// <summary>
        /// Field backing ID.
        /// </summary>
        private int _ID;

        /// <summary>
        /// Field backing ReferenceSurfaceID.
        /// </summary>
        private int _ReferenceSurfaceID;

        /// <summary>
        /// Field backing Boundary.
        /// </summary>
        private TNFFGridLineworkFile _Boundary;

        /// <summary>
        /// Field backing Flags.
        /// </summary>
        private byte _Flags;

        /// <summary>
        /// Friendly name of the surface.
        /// </summary>
        public string Name
        {
            get => _Name;
            set => _Name = value;
        }

        /// <summary>
        /// Unique identifier of the surface.
        /// </summary>
        public int ID
        {
            get => _ID;
            set => _ID = value;
        }

        /// <summary>
        /// Unique field that, if populated, identifies a reference surface.
        /// </summary>
        public int ReferenceSurfaceID
        {
            get => _ReferenceSurfaceID;
            set => _ReferenceSurfaceID = value;
        }

        /// <summary>
        /// Gridded Boundary of the Surface.
        /// </summary>
        public TNFFGridLineworkFile Boundary
        {
            get => _Boundary;
            internal set => _Boundary = value;
        }

        /// <summary>
        /// Unknown byte value.
        /// Unknown, Purpose unknown.
        /// </summary>
        public byte Flags
        {
            get => _Flags;
            set => _Flags = value;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        public void Dispose()
        {
            if (Boundary != null)
            {
                Boundary.Dispose();
                Boundary = null;
            }
        }

        /// <summary>
        /// Saves the object to a text dump.
        /// </summary>
        internal void SaveToTextDump(TTextDumpStream Dump)
        {
            string line = String.Format("{0} :: ID = {1}; RSID = {2} :: Name = {3}", GetType().Name, ID, ReferenceSurfaceID, Name);

            if (_Owner.FileVersion >= TNFFFileVersions.nffVersion32)
            {
                line += String.Format("; Flags = {0}", Flags);
            }
            Dump.WriteLine(line);
        }
    }

    public class TNFFSurfaceList : System.Collections.Generic.List<TNFFSurface>
    {
        private TNFFFile _FParent;

        public void SaveToStream(System.IO.Stream stream)
        {
            /*
                The list always starts with a field of how many surfaces to process, followed by
                each surface's flags, unique surface ID, reference surface ID and human readable
                name (empty string by default).
            */
            StreamHelper.WriteWordToStream(stream, (ushort)this.Count);
            foreach (TNFFSurface surface in this)
            {
                StreamHelper.WriteByteToStream(stream, surface.Flags);
                StreamHelper.WriteWordToStream(stream, (ushort)surface.ID);
                StreamHelper.WriteWordToStream(stream, (ushort)surface.ReferenceSurfaceID);
                StreamHelper.WriteWideStringToStream(stream, surface.Name);
            }
        }

        public void LoadFromStream(System.IO.Stream stream)
        {
            ushort count = StreamHelper.ReadWordFromStream(stream);
            for (int i = 0; i < count; i++)
            {
                TNFFSurface surface = TNFFSurface.Create(_FParent);
                surface.Flags = StreamHelper.ReadByteFromStream(stream);
                surface.ID = (short)StreamHelper.ReadWordFromStream(stream);
                surface.ReferenceSurfaceID = (short)StreamHelper.ReadWordFromStream(stream);
                surface.Name = StreamHelper.ReadWideStringFromStream(stream);
                Add(surface);
            }
        }

        public static TNFFSurfaceList Create(TNFFFile AOwner)
        {
            return new TNFFSurfaceList { _FParent = AOwner };
        }

        public TNFFSurface First { get { return this[0]; } }

        public TNFFSurface Last { get { return this[Count - 1]; } }

        public TNFFSurface Locate(string AName)
        {
            return this.FirstOrDefault(surface => (String.Compare(AName, surface.Name, StringComparison.OrdinalIgnoreCase) == 0));
        }

        public void Add(TNFFSurface surface)
        {
            base.Add(surface);
            if (surface.ID == -1)
            {
                surface.ID = this.Any() ? this.Max(r => r.ID) + 1 : 0;
            }
        }

        /// <summary>
        /// Saves the object to a text dump.
        /// </summary>
        internal void SaveToTextDump(TTextDumpStream Dump)
        {
            Dump.WriteLine(String.Format("{0} :: Surface Count = {1}", GetType().Name, Count));
            Dump.Indent();
            for (int i = 0; i < this.Count; i++)
            {
                this[i].SaveToTextDump(Dump);
            }
            Dump.Unindent();
        }
    }
}
