/*
 * A reference surface's vertical offset, with its ID and name. It is made through Create because
 * the constructor is protected, and it dumps itself as one text line.
 */
using SVxConverter.NFF.Types;

namespace SVxConverter.NFF
{
	// A named vertical offset of a reference surface (TNFFVerticalOffsetList).
	public class TNFFNamedVerticalOffset
	{
		public int ID;
		public double Offset;
		public string Name = string.Empty;

		protected TNFFNamedVerticalOffset() { }

		public static TNFFNamedVerticalOffset Create()
		{
			return new TNFFNamedVerticalOffset();
		}

		public void DumpToText(TTextDumpStream stream)
		{
			stream.WriteLine(string.Format("{0} :: ID = {1}; Offset = {2}; Name = {3}", GetType().Name, ID, Offset, Name));
		}
	}
}
