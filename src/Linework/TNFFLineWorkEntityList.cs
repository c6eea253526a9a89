/*
 * Holds an ordered list of linework entities and moves them between three forms: an indented text
 * dump, the NFF byte format whose element headers vary by file version, and a count-prefixed
 * stream. Both loaders call NFFUtils.CreateLineworkEntity to build the right entity for each type
 * byte, then let that entity read its own body and append it. BoundingBox folds every entity's box
 * into one.
 */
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

		/// <summary>
		/// Protected so that instances are made through Create.
		/// </summary>
		protected TNFFLineWorkEntityList()
		{
		}

		public static TNFFLineWorkEntityList Create()
		{
			return new TNFFLineWorkEntityList();
		}
		
		/// <summary>
		/// Like Last, this throws ArgumentOutOfRangeException from the list indexer when the list
		/// is empty.
		/// </summary>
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
			// The finally keeps the indent level balanced even if an entity's dump throws.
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
			// From version 1.2 on, an end-element byte closes the list; older files have no
			// marker, so their loader stops only at the caller's StreamEnd.
			if (FileVersion >= TNFFFileVersions.nffVersion1_2)
			{
				StreamHelper.WriteByteToStream(stream, (byte)TNFFLineWorkElementType.kNFFLineworkEndElement);
			}
		}
		
		public void LoadFromNFFStream(Stream stream, int StreamEnd, double OriginX, double OriginY, TNFFFileVersions FileVersion)
		{
			while (stream.Position < StreamEnd)
			{
				byte headerByte = StreamHelper.ReadByteFromStream(stream);
				TNFFLineWorkElementType elementType;
				// Before 1.5 the element type sits in the low four bits of the single header byte
				// and the flags share that byte; for example, a header byte of 0x25 masks to type
				// 5.
				if (FileVersion < TNFFFileVersions.nffVersion1_5)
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
				// Version 1.5 and later read a separate flags byte; older headers have no
				// cross-slope flag, so it is forced off.
				if (FileVersion >= TNFFFileVersions.nffVersion1_5)
				{
					byte flagsByte = StreamHelper.ReadByteFromStream(stream);
					hasGuidanceID = ((flagsByte & NFFConstants.kNFFElementHeaderHasGuidanceID) != 0);
					hasStationing = (flagsByte & NFFConstants.kNFFElementHeaderHasStationing) != 0;
					hasElevation = (flagsByte & NFFConstants.kNFFElementHeaderHasElevation) != 0;
					hasCrossSlope = (flagsByte & NFFConstants.kNFFElementHeaderHasCrossSlope) != 0;
				}
				else
				{
					hasGuidanceID = ((headerByte & NFFConstants.kNFFHasGuidanceID) != 0);
					hasStationing = (headerByte & NFFConstants.kNFFHasStationing) != 0;
					hasElevation = (headerByte & NFFConstants.kNFFHasHeight) != 0;
					hasCrossSlope = false;
				}
				TNFFLineWorkEntity entity = NFFUtils.CreateLineworkEntity(elementType);
				// Flags from either header layout are stored on the entity using the 1.5
				// constants, so later code sees one form regardless of file version.
				if (hasGuidanceID)
				{
					entity.HeaderFlags |= NFFConstants.kNFFElementHeaderHasGuidanceID;
				}
				if (hasStationing)
				{
					entity.HeaderFlags |= NFFConstants.kNFFElementHeaderHasStationing;
				}
				if (hasElevation)
				{
					entity.HeaderFlags |= NFFConstants.kNFFElementHeaderHasElevation;
				}
				if (hasCrossSlope)
				{
					entity.HeaderFlags |= NFFConstants.kNFFElementHeaderHasCrossSlope;
				}
				entity.LoadFromNFFStream(stream, OriginX, OriginY, hasGuidanceID, FileVersion);
				Add(entity);
			}
		}
		
		public void SaveToStream(Stream stream)
		{
			// The count prefix tells LoadFromStream how many entities to read, since this format
			// writes no end marker.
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
				// An end-element byte stops the load early, even if fewer than count entities have
				// been read.
				if (elementType == TNFFLineWorkElementType.kNFFLineworkEndElement)
				{
					break;
				}
				TNFFLineWorkEntity entity = NFFUtils.CreateLineworkEntity(elementType);
				// Steps back one byte so the entity's own LoadFromStream reads the type byte that
				// was only peeked here.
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
				// An empty list yields a box with every part null.
				return new TNFFBoundingBox(null, null, null, null);
			}
			TNFFBoundingBox value = base[0].BoundingBox();
			for (int i = 1; i < Count; i++)
			{
				// Merges boxes left to right, starting from the first entity's box.
				value = NFFLinework.AddNFFBoundingBoxes(value, base[i].BoundingBox()).Value;
			}
			return value;
		}
	}
}
