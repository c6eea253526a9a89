using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SVxConverter.NFF.Types;
using TTMLib;

namespace SVxConverter.NFF
{
    /// <summary>
    /// Class that encapulates an NFF stream, used by the directory stream.
    /// </summary>
    public class TNFFStreamInfo
    {
        /// <summary>
        /// Creates an instance of a TNFFStreamInfo class.
        /// </summary>
        public static TNFFStreamInfo Create(string AName, int AOffset, int ALength)
        {
            return new TNFFStreamInfo
                    {
                        Name = AName.ToUpperInvariant(), //Name is always uppercase.
                        Offset = AOffset,
                        Length = ALength
                    };
        }

        /// <summary>
        /// Field backing Name.
        /// </summary>
        private string _Name;

        /// <summary>
        /// Field backing Offset.
        /// </summary>
        private int _Offset;

        /// <summary>
        /// Field backing Length.
        /// </summary>
        private int _Length;

        /// <summary>
        /// Name of the stream in the NFF file.
        /// </summary>
        public string Name
        {
            get => _Name;
            private set => _Name = value;
        }

        /// <summary>
        /// Offset of the stream from the beginning of the file.
        /// </summary>
        public int Offset
        {
            get => _Offset;
            internal set => _Offset = value;
        }

        /// <summary>
        /// Length of the stream.
        /// </summary>
        public int Length
        {
            get => _Length;
            internal set => _Length = value;
        }
    }

    /// <summary>
    /// Class wrapper around a List of TNFFStreamInfo objects.
    /// </summary>
    public class TNFFStreamInfoList : List<TNFFStreamInfo>
    {
        protected class TNFFStreamInfoComparer : IComparer<TNFFStreamInfo>
        {
            public int Compare(TNFFStreamInfo lhs, TNFFStreamInfo rhs)
            {
                return String.Compare(lhs.Name, rhs.Name, StringComparison.OrdinalIgnoreCase);
            }
        }

        protected TNFFStreamInfoList() : base()
        { }

        /// <summary>
        /// Creates a TNFFStreamInfoList object.
        /// </summary>
        public static TNFFStreamInfoList Create()
        {
            return new TNFFStreamInfoList();
        }

        /// <summary>
        /// Saves the object to disk.
        /// </summary>
        internal void SaveToStream(TNFFFileVersions FileVersion, Stream stream)
        {
            TNFFDirectoryStreamHeader streamHeader = new TNFFDirectoryStreamHeader();
            
            streamHeader.MajicNumber.InitFromMagicNumber(NFFConstants.kNFFIndexFileMajicNumber);
            streamHeader.WriteToStream(stream);

            StreamHelper.WriteIntegerToStream(stream, Count);

            //Ensure streams are sorted first.
            Sort();

            for (int i = 0; i < Count; i++)
            {
                StreamHelper.WriteWideStringToStream(stream, this[i].Name);
                StreamHelper.WriteIntegerToStream(stream, this[i].Offset);
                StreamHelper.WriteIntegerToStream(stream, this[i].Length);
            }
        }

        /// <summary>
        /// Loads the object from the stream.
        /// </summary>
        internal void LoadFromStream(TNFFFileVersions FileVersion, Stream stream)
        {
            int count;
            TNFFDirectoryStreamHeader streamHeader = new TNFFDirectoryStreamHeader();

            streamHeader.ReadFromStream(stream);
            if (streamHeader.MajicNumber.ToString() != NFFConstants.kNFFIndexFileMajicNumber)
            {
                throw new BadImageFormatException("Expected the magic number for the DirectoryStream!");
            }

            switch (FileVersion) {
                case TNFFFileVersions.nffVersion1X:
                case TNFFFileVersions.nffVersion20:
                    throw new NotSupportedException("This version of the NFF File is no longer supported!");
            }

            count = StreamHelper.ReadIntegerFromStream(stream);
            //A directory cut short or corrupt fails the load, not leaves streams out of it
            string name;
            int offset = 0, length = 0;

            for (int i = 0; i < count; i++)
            {
                name = StreamHelper.ReadWideStringFromStream(stream);
                offset = StreamHelper.ReadIntegerFromStream(stream);
                length = StreamHelper.ReadIntegerFromStream(stream);
                
                Add(TNFFStreamInfo.Create(name, offset, length));
            }

            //Ensure streams are sorted first.
            Sort();
        }

        protected void Sort()
        {
            base.Sort(new TNFFStreamInfoComparer());

            //Move directory stream to the front most stream.
            TNFFStreamInfo info = Locate(NFFConstants.kNFFCompoundDocumentIndexStream);
            if (info != null)
            {
                Remove(info);
                Insert(0, info);
            }
        }

        public TNFFStreamInfo First { get { return this[0]; } }

        public TNFFStreamInfo Last { get { return this[Count - 1]; } }

        public TNFFStreamInfo Locate(string Filename)
        {
            string lname = Filename;
            if (Count == 0)
            {
                return null;
            }

            lname = lname.ToUpperInvariant();
            if (NFFConstants.kNFFCompoundDocumentIndexStream.ToUpperInvariant() == lname && this[0].Name == lname)
            {
                return this[0];
            }

            if (this.Any(info => (String.Compare(info.Name, lname, StringComparison.Ordinal) == 0)))
            {
                return this.FirstOrDefault(info => (info.Name == lname));
            }
            return null;
        }
    }
}
