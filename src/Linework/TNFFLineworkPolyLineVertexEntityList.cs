/*
 * Holds a polyline's vertices in order and stamps each added, set or inserted vertex with the
 * list's Parent. A vertex can be placed by chainage, and the list saves or loads as a count
 * followed by each vertex in turn.
 */
using System.Collections.Generic;
using System.IO;
using TTMLib;

namespace SVxConverter.NFF.Linework
	{
	public class TNFFLineworkPolyLineVertexEntityList : List<TNFFLineworkPolyLineVertexEntity>
		{
		private TNFFLineWorkEntity FParent;
		public TNFFLineWorkEntity Parent
			{
			get	=> FParent;
			set	=> FParent = value;
			}
		public TNFFLineworkPolyLineVertexEntity Items(int Index)
			{
			return this[Index];
			}
		public void Items(int Index, TNFFLineworkPolyLineVertexEntity entity)
			{
			this[Index] = entity;
			if (entity != null)
				entity.Parent = Parent;
			}
		/// <summary>
		/// Returns the new vertex's index, which is always the last position.
		/// </summary>
		public int Add(TNFFLineworkPolyLineVertexEntity AEntity)
			{
			base.Add(AEntity);
			AEntity.Parent = Parent;
			return Count - 1;
			}
		public TNFFLineworkPolyLineVertexEntity First()
			{
			return this[0];
			}
		/// <summary>
		/// On an empty list both First and Last throw, because index 0 and Count-1 are out of
		/// range.
		/// </summary>
		public TNFFLineworkPolyLineVertexEntity Last()
			{
			return this[Count - 1];
			}
		public int InsertAtCorrectStation(TNFFLineworkPolyLineVertexEntity AEntity)
			{
			int i = 0;
			double? d1 = null;
			double? d2 = null;
			int r = -1;
			while (i < Count)
				{
				d1 = this[i].Chainage;
				d2 = AEntity.Chainage;
				// Comparisons with a null chainage are false, so a null on either side inserts
				// here. Example: chainages 5, 10 and new 10 skip both and append at index 2, after
				// equal values.
				if (!(d1 <= d2))
					{
					Insert(i, AEntity);
					AEntity.Parent = Parent;
					return i;
					}
				++i;
				}
			if (r == -1)
				r = Add(AEntity);
			return r;
			}
		public void SaveToStream(Stream stream)
			{
			StreamHelper.WriteIntegerToStream(stream, Count);
			for (int i=0; i<Count; ++i)
				this[i].SaveToStream(stream);
			}
		public void LoadFromStream(Stream stream)
			{
			int j = StreamHelper.ReadIntegerFromStream(stream);
			for (int i=0; i<j;++i)
				{
				// Each vertex is created with Parent before loading; Add then sets Parent again.
				var s = TNFFLineworkPolyLineVertexEntity.Create(Parent);
				s.LoadFromStream(stream);
				Add(s);
				}
			}
		internal static TNFFLineworkPolyLineVertexEntityList Create()
			{
			return new TNFFLineworkPolyLineVertexEntityList();
			}
		}
	}
