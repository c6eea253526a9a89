using SVxConverter.NFF.Types;
using SVxConverter.NFF.Utils;
using System;
using System.IO;
using TTMLib;

namespace SVxConverter.NFF.Linework
{
	public class TNFFLineWorkEntityList : System.Collections.Generic.List<TNFFLineWorkEntity>
	{
		internal virtual Type GetItemType()
		{
			return typeof(TNFFLineWorkEntity);
		}
		internal TNFFLineWorkEntity GetItem(int index)
		{
			return base[index];
		}
		internal void SetItem(int index, TNFFLineWorkEntity item)
		{
			base[index] = item;
		}
		
		public TNFFLineWorkEntity Items(int Index)
		{
			return GetItem(Index);
		}
		
		public void Items(int Index, TNFFLineWorkEntity value)
		{
			SetItem(Index, value);
		}

		protected TNFFLineWorkEntityList()
		{
		}

		public static TNFFLineWorkEntityList Create()
		{
			return new TNFFLineWorkEntityList();
		}
		
		public TNFFLineWorkEntity First()
		{
			return base[0];
		}
		
		public TNFFLineWorkEntity Last()
		{
			return base[Count - 1];
		}
		
		public void DumpToText(TTextDumpStream stream, double OriginX, double OriginY)
		{
			stream.WriteLine(string.Format("{0} with {1} items", GetType().Name, Count));
			stream.Indent();
			try
			{
				for (int i = 0; i < Count; i++)
				{
					base[i].DumpToText(stream, OriginX, OriginY);
				}
			}
			finally
			{
				stream.Unindent();
			}
		}
		
		public void SaveToNFFStream(Stream stream, double OriginX, double OriginY, TNFFFileVersions FileVersion)
		{
			for (int i = 0; i < Count; i++)
			{
				base[i].SaveToNFFStream(stream, OriginX, OriginY, FileVersion);
			}
			if ((int)FileVersion >= 2)
			{
				StreamHelper.WriteByteToStream(stream, 8);
			}
		}
		
		public void LoadFromNFFStream(Stream stream, int StreamEnd, double OriginX, double OriginY, TNFFFileVersions FileVersion)
		{
			while (stream.Position < StreamEnd)
			{
				byte headerByte = StreamHelper.ReadByteFromStream(stream);
				TNFFLineWorkElementType elementType;
				if ((int)FileVersion < 5)
				{
					elementType = (TNFFLineWorkElementType)(headerByte & 15);
				}
				else
				{
					elementType = (TNFFLineWorkElementType)headerByte;
				}
				if (elementType == TNFFLineWorkElementType.kNFFLineworkEndElement)
				{
					return;
				}
				bool hasGuidanceID;
				bool hasStationing;
				bool hasElevation;
				bool hasCrossSlope;
				if ((int)FileVersion >= 5)
				{
					byte flagsByte = StreamHelper.ReadByteFromStream(stream);
					hasGuidanceID = ((flagsByte & 4) != 0);
					hasStationing = (flagsByte & 2) != 0;
					hasElevation = (flagsByte & 1) != 0;
					hasCrossSlope = (flagsByte & 8) != 0;
				}
				else
				{
					hasGuidanceID = ((headerByte & 128) != 0);
					hasStationing = (headerByte & 64) != 0;
					hasElevation = (headerByte & 32) != 0;
					hasCrossSlope = false;
				}
				TNFFLineWorkEntity entity = NFFUtils.CreateLineworkEntity(elementType);
				if (hasGuidanceID)
				{
					entity.HeaderFlags |= 4;
				}
				if (hasStationing)
				{
					entity.HeaderFlags |= 2;
				}
				if (hasElevation)
				{
					entity.HeaderFlags |= 1;
				}
				if (hasCrossSlope)
				{
					entity.HeaderFlags |= 8;
				}
				entity.LoadFromNFFStream(stream, OriginX, OriginY, hasGuidanceID, FileVersion);
				Add(entity);
			}
		}
		
		public void SaveToStream(Stream stream)
		{
			StreamHelper.WriteIntegerToStream(stream, Count);
			for (int i = 0; i < Count; i++)
			{
				base[i].SaveToStream(stream);
			}
		}
		
		public void LoadFromStream(Stream stream)
		{
			TNFFLineWorkElementType elementType = default(TNFFLineWorkElementType);
			int index = 0;
			int count = StreamHelper.ReadIntegerFromStream(stream);
			while (index < count)
			{
				elementType = (TNFFLineWorkElementType)StreamHelper.ReadByteFromStream(stream);
				if (elementType == TNFFLineWorkElementType.kNFFLineworkEndElement)
				{
					break;
				}
				TNFFLineWorkEntity entity = NFFUtils.CreateLineworkEntity(elementType);
				stream.Position--;
				entity.LoadFromStream(stream);
				Add(entity);
				index++;
			}
		}
		
		public TNFFBoundingBox BoundingBox()
		{
			if (Count == 0)
			{
				return new TNFFBoundingBox((double?)null, (double?)null, (double?)null, (double?)null);
			}
			TNFFBoundingBox value = base[0].BoundingBox();
			for (int i = 1; i < Count; i++)
			{
				value = NFFLinework.AddNFFBoundingBoxes(value, base[i].BoundingBox()).Value;
			}
			return value;
		}
	}
}
