/*
 * Holds named vertical offsets as a list and reads and writes them in one binary layout: a 16-bit
 * count, then each entry's ID, offset value and wide-string name, in that order. Entries can also
 * be found by name or dumped as indented text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SVxConverter.NFF.Types;
using TTMLib;
namespace SVxConverter.NFF
{
	public class TNFFVerticalOffsetList : List<TNFFNamedVerticalOffset>
	{
		protected TNFFVerticalOffsetList() : base() { }
		public static TNFFVerticalOffsetList Create()
		{
			return new TNFFVerticalOffsetList();
		}

		public void DumpToText(TTextDumpStream stream)
		{
			stream.WriteLine("[{0}] Count={1}", this.GetType().Name, Count);
			stream.Indent();
			foreach (TNFFNamedVerticalOffset VOff in this)
			{
				VOff.DumpToText(stream);
			}

			stream.Unindent();
		}


		public void LoadFromStream(Stream stream)
		{
			TNFFNamedVerticalOffset Item;
			ushort Count;
			ushort Index;

			// Entries read here are added after any the list already holds, since the list is not
			// cleared first.
			Count = StreamHelper.ReadWordFromStream(stream);
			for (Index = 0; Index < Count; ++Index)
			{
				Item = TNFFNamedVerticalOffset.Create();
				Item.ID = StreamHelper.ReadWordFromStream(stream);
				Item.Offset = StreamHelper.ReadDoubleFromStream(stream).Value;
				Item.Name = StreamHelper.ReadWideStringFromStream(stream);
				Add(Item);
			}
		}

		public TNFFNamedVerticalOffset Locate(string AName)
		{
			// Names are matched by ordinal comparison ignoring case, and the first match is
			// returned, or null if none matches.
			return this.FirstOrDefault(offset => (string.Compare(offset.Name, AName, StringComparison.OrdinalIgnoreCase) == 0));
		}

		public void SaveToStream(Stream stream)
		{
			StreamHelper.WriteWordToStream(stream, (ushort)(Count));
			for (int Index = 0; Index < Count; ++Index)
			{
				StreamHelper.WriteWordToStream(stream, (ushort)this[Index].ID);
				StreamHelper.WriteDoubleToStream(stream, this[Index].Offset);
				StreamHelper.WriteWideStringToStream(stream, this[Index].Name);
			}
		}

		public TNFFNamedVerticalOffset Last
		{
			// On an empty list the index is -1, so the list indexer throws
			// ArgumentOutOfRangeException.
			get { return this[Count - 1]; }
		}

	}
}
