/*
 * Holds a straight two-point linework segment with optional elevation at each end and optional
 * left and right cross slopes at each end. It reads and writes itself in two binary layouts and as
 * an indented text dump. The NFF layout writes a header, then the guidance ID, elevations and
 * cross slopes only when the guidance ID, Is3D or the file version call for them. The plain layout
 * writes two XYZ triples after the base fields. Each load method must read fields in exactly the
 * order its matching save writes them.
 */
using System;
using System.IO;
using SVxConverter.NFF.Types;
using SVxConverter.NFF.Utils;
using TTMLib;
using TTMLib.TriStore;

namespace SVxConverter.NFF.Linework
{
	public class TNFFLineworkLineEntity : TNFFGuidableLineworkEntity
	{
		public double X1;
		public double Y1;
		public double X2;
		public double Y2;
		/// <summary>
		/// A null Z means that end has no elevation. HasValidHeight and LineLength each react to a
		/// null Z in their own way.
		/// </summary>
		public double? Z1 = null;
		public double? Z2 = null;
		/// <summary>
		/// These stay null until they are loaded or set. The setters store the right slope as the
		/// negation of the left slope.
		/// </summary>
		public double? StartLeftCrossSlope;
		public double? StartRightCrossSlope;
		public double? EndLeftCrossSlope;
		public double? EndRightCrossSlope;

		public static TNFFLineworkLineEntity Create( int AColour, double AX1, double AY1, double? AZ1, double AX2, double AY2, double? AZ2 )
		{
			// Create leaves all four cross slopes null.
			return new TNFFLineworkLineEntity { Colour = AColour, X1 = AX1, Y1 = AY1, Z1 = AZ1, X2 = AX2, Y2 = AY2, Z2 = AZ2 };
		}

		#region TNFFLineWorkEntity
		public override void Assign( TNFFLineWorkEntity Entity )
		{
			base.Assign( Entity );
			// Entity must be a TNFFLineworkLineEntity: otherwise Source is null and the first copy
			// throws.
			TNFFLineworkLineEntity Source = Entity as TNFFLineworkLineEntity;
			X1 = Source.X1;
			Y1 = Source.Y1;
			Z1 = Source.Z1;
			X2 = Source.X2;
			Y2 = Source.Y2;
			Z2 = Source.Z2;
			StartLeftCrossSlope = Source.StartLeftCrossSlope;
			StartRightCrossSlope = Source.StartRightCrossSlope;
			EndLeftCrossSlope = Source.EndLeftCrossSlope;
			EndRightCrossSlope = Source.EndRightCrossSlope;
		}

		public override void DumpToText( TTextDumpStream stream, double OriginX, double OriginY )
		{
			// The dump follows the same order as the NFF layout: the start point with its
			// elevation and slopes, then the end point.
			stream.WriteLine( GetType().Name );
			stream.Indent();
			try
			{
				stream.WriteColour( Colour );
				stream.WriteCoord( X1, Y1, OriginX, OriginY );
				if ( Is3D )
					stream.WriteElevation( Z1 );
				if ( IsCrossSloped )
					stream.WriteCrossSlopeInformation( StartLeftCrossSlope, StartRightCrossSlope );
				stream.WriteCoord( X2, Y2, OriginX, OriginY );
				if ( Is3D )
					stream.WriteElevation( Z2 );
				if ( IsCrossSloped )
					stream.WriteCrossSlopeInformation( EndLeftCrossSlope, EndRightCrossSlope );
			}
			finally
			{
				// Runs even when a write throws, so the stream's indentation stays balanced.
				stream.Unindent();
			}
		}

		public override void SaveToNFFStream( Stream stream, double OriginX, double OriginY, TNFFFileVersions FileVersion )
		{
			SaveHeaderToNFFStream( stream, FileVersion );
			// A GuidanceID of -1 writes no word at all. Any other value is truncated to 16 bits.
			if ( GuidanceID != -1 )
				StreamHelper.WriteWordToStream( stream, (ushort)GuidanceID );
			// LoadFromNFFStream reads this byte and discards it.
			StreamHelper.WriteByteToStream( stream, (byte)1 );
			NFFUtils.WriteColourToStream( stream, (byte)Colour );
			StreamHelper.WriteByteToStream( stream, EntityFlags );
			NFFUtils.WriteCoordToStream( stream, X1, Y1, OriginX, OriginY );
			if ( Is3D )
				NFFUtils.WriteElevationToStream( stream, Z1 );
			// Whether slopes are written depends on the file version, whereas DumpToText decides
			// by IsCrossSloped.
			if ( WritesCrossSlopesToNFFStream( FileVersion ) )
				NFFUtils.WriteCrossSlopeInformationToStream( stream, StartLeftCrossSlope, StartRightCrossSlope );
			NFFUtils.WriteCoordToStream( stream, X2, Y2, OriginX, OriginY );
			if ( Is3D )
				NFFUtils.WriteElevationToStream( stream, Z2 );
			if ( WritesCrossSlopesToNFFStream( FileVersion ) )
				NFFUtils.WriteCrossSlopeInformationToStream( stream, EndLeftCrossSlope, EndRightCrossSlope );
		}

		public override void LoadFromNFFStream( Stream stream, double? OriginX, double? OriginY, bool HasGuidanceID, TNFFFileVersions FileVersion )
		{
			if ( HasGuidanceID )
				GuidanceID = StreamHelper.ReadWordFromStream( stream );
			// Skips the constant byte written by SaveToNFFStream.
			StreamHelper.ReadByteFromStream( stream );
			Colour = NFFUtils.ReadColourFromStream( stream );
			EntityFlags = StreamHelper.ReadByteFromStream( stream );
			// Both origins must be non-null, or .Value throws.
			NFFUtils.ReadCoordFromStream( stream, out X1, out Y1, OriginX.Value, OriginY.Value );
			// Presence comes from HeaderFlags, not Is3D. Absent values are reset to null so a
			// reused object keeps no stale data.
			if ( ( HeaderFlags & NFFConstants.kNFFElementHeaderHasElevation ) != 0 ) Z1 = NFFUtils.ReadFixedPoint32FromStream( stream ); else Z1 = null;
			if ( ( HeaderFlags & NFFConstants.kNFFElementHeaderHasCrossSlope ) != 0 )
				NFFUtils.ReadCrossSlopeInformationFromStream( stream, out StartLeftCrossSlope, out StartRightCrossSlope );
			else
			{
				StartLeftCrossSlope = null;
				StartRightCrossSlope = null;
			}
			NFFUtils.ReadCoordFromStream( stream, out X2, out Y2, OriginX.Value, OriginY.Value );
			if ( ( HeaderFlags & NFFConstants.kNFFElementHeaderHasElevation ) != 0 )
				Z2 = NFFUtils.ReadFixedPoint32FromStream( stream );
			else Z2 = null;
			if ( ( HeaderFlags & NFFConstants.kNFFElementHeaderHasCrossSlope ) != 0 ) NFFUtils.ReadCrossSlopeInformationFromStream( stream, out EndLeftCrossSlope, out EndRightCrossSlope );
			else
			{
				EndLeftCrossSlope = null;
				EndRightCrossSlope = null;
			}
		}

		public override void SaveToStream( Stream stream )
		{
			base.SaveToStream( stream );
			// This layout holds no cross slopes, so LoadFromStream leaves the slope fields as they
			// were.
			NFFUtils.WriteXYZToStream( stream, X1, Y1, Z1 );
			NFFUtils.WriteXYZToStream( stream, X2, Y2, Z2 );
		}

		public override void LoadFromStream( Stream stream )
		{
			base.LoadFromStream( stream );
			NFFUtils.ReadXYZFromStream( stream, out X1, out Y1, out Z1 );
			NFFUtils.ReadXYZFromStream( stream, out X2, out Y2, out Z2 );
		}

		/// <summary>
		/// Tags the instance as a line element. Outside code builds instances through Create or
		/// CreateInstance.
		/// </summary>
		protected TNFFLineworkLineEntity() : base() { FElementType = TNFFLineWorkElementType.kNFFLineWorkLineElement; }
		public override TNFFBoundingBox BoundingBox()
		{
			// A 2D box, e.g. ends (5,1) and (2,4) give a min of (2,1) and a max of (5,4).
			return new TNFFBoundingBox( Math.Min( X1, X2 ), Math.Min( Y1, Y2 ), Math.Max( X1, X2 ), Math.Max( Y1, Y2 ) );
		}
		public override bool HasValidHeight()
		{
			// When null heights are not allowed, both ends need an elevation.
			if ( !ControlFlag_NullHeightAllowed )
			{
				if ( Z1 == null )
					return false;
				return Z2 != null;
			}
			else
				return true;
		}
		public override TTMLib.TXYZ GetStartPoint() { return new TTMLib.TXYZ( X1, Y1, Z1 ); }
		public override TTMLib.TXYZ GetEndPoint() { return new TTMLib.TXYZ( X2, Y2, Z2 ); }
		/// <summary>
		/// X and Y must have values. Z may be null.
		/// </summary>
		public override void SetStartPoint( TTMLib.TXYZ Value ) { X1 = Value.X.Value; Y1 = Value.Y.Value; Z1 = Value.Z; }
		public override void SetEndPoint( TTMLib.TXYZ Value ) { X2 = Value.X.Value; Y2 = Value.Y.Value; Z2 = Value.Z; }
		/// <summary>
		/// Only the left slope is returned, even if the right slope was loaded independently.
		/// </summary>
		public override double? GetStartCrossSlope() { return StartLeftCrossSlope; }
		public override double? GetEndCrossSlope() { return EndLeftCrossSlope; }
		/// <summary>
		/// For example, 0.02 gives a left slope of 0.02 and a right slope of -0.02.
		/// </summary>
		public override void SetStartCrossSlope( double Value ) { StartLeftCrossSlope = Value; StartRightCrossSlope = -Value; }
		public override void SetEndCrossSlope( double Value ) { EndLeftCrossSlope = Value; EndRightCrossSlope = -Value; }
		public override void Reverse()
		{
			NFFUtils.Swap( ref X1, ref X2 );
			NFFUtils.Swap( ref Y1, ref Y2 );
			NFFUtils.Swap( ref Z1, ref Z2 );
			// Reversing the direction of travel swaps left and right. The old start-left therefore
			// becomes the new end-right, and the old start-right becomes the new end-left.
			NFFUtils.Swap( ref StartLeftCrossSlope, ref EndRightCrossSlope );
			NFFUtils.Swap( ref StartRightCrossSlope, ref EndLeftCrossSlope );
		}
		public override double ElementLength()
		{
			// Horizontal length only: (0,0) to (3,4) gives 5 whatever the elevations are.
			return NFFUtils.HyPot( X1 - X2, Y1 - Y2 );
		}

		#endregion

		public double LineLength()
		{
			TTMLib.TXYZ P1 = GetStartPoint(), P2 = GetEndPoint();
			// Falls back to plan length when either end lacks an elevation. Otherwise the
			// elevation difference is included, unlike ElementLength.
			if ( ( P1.Z == null ) || ( P2.Z == null ) )
				return TriCalcs.Get2DLength( P1, P2 );
			else
				return TriCalcs.Get3DLength( P1, P2 );
		}

		internal static TNFFLineWorkEntity CreateInstance()
		{
			return new TNFFLineworkLineEntity();
		}
	}
}
