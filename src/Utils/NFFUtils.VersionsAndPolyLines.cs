using System;
using System.Collections.Generic;
using System.Linq;
using SVxConverter.NFF.Linework;
using SVxConverter.NFF.Types;
using TTMLib;

namespace SVxConverter.NFF.Utils
{
    public static partial class NFFUtils
    {
        /// <summary>
        /// Converts the NFF file version enumeration into a high/low byte pair, used for writing to the NFF file FLX header.
        /// </summary>
        internal static void NFFVersionConvert(TNFFFileVersions Version, out byte High, out byte Low)
        {
            ushort byteword = 0x100;
            switch (Version)
            {
                case TNFFFileVersions.nffVersion1_0:
                    break;
                case TNFFFileVersions.nffVersion1_1:
                    byteword = 0x101;
                    break;
                case TNFFFileVersions.nffVersion1_2:
                    byteword = 0x102;
                    break;
                case TNFFFileVersions.nffVersion1_3:
                    byteword = 0x103;
                    break;
                case TNFFFileVersions.nffVersion1_4:
                    byteword = 0x104;
                    break;
                case TNFFFileVersions.nffVersion1_5:
                    byteword = 0x105;
                    break;
                case TNFFFileVersions.nffVersion1_6:
                    byteword = 0x106;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(Version), "Invalid enum value " + Version);
            }
            High = StreamHelper.HIBYTE(byteword);
            Low = StreamHelper.LOBYTE(byteword);
        }

        /// <summary>
        /// Maps the given coordinate value to a row/column index.
        /// </summary>
        private static int NFFConvertCoordinateTo2DIndex(ExtentType extType, double min, double max, int TableSize, double x, double y)
        {
            // Calculate a coordinate value which is used to determine which row/column the line will be assigned to
            double coord = extType == ExtentType.Horizontal ? x : y;

            // Calculate the first dimension (rows) index of the list to which to append the line based on it's x coordinate and the 
            // Minimum/maximum x coordinates of the whole entity set
            int idx = (int)Math.Round(((coord - min) / (max - min)) * TableSize);

            // Ensure the resulting index is sensible
            if (idx < 0)
                idx = 0;
            if (idx >= TableSize)
                idx = TableSize - 1;
            return idx;
        }

        /// <summary>
        /// Appends the given entity to the list at coordinates TableRow,TableColumn, adding coordinates if necessary.
        /// </summary>
        private static void NFFAddEntityTo2DIndex(List<List<TNFFLineworkLineEntity>> Table, ExtentType extType, double min, double max, int TableSize, TNFFLineworkLineEntity Entity, double x, double y)
        {
            // Determine the first dimension index
            int TableIndex = NFFConvertCoordinateTo2DIndex(extType, min, max, TableSize, x, y);

            // Obtain the row from the selected 2D list
            List<TNFFLineworkLineEntity> Row = Table[TableIndex];

            // if the entry for the specified row is empty then create the second dimension list to hold line coordinates
            if (Row is null)
            {
                Row = new List<TNFFLineworkLineEntity>();
                Table[TableIndex] = Row;              // Create entry in the 2D list for the second dimension
            }
            Row.Add(Entity);     // And finally append a reference to the entity to the end of the second dimension at the coordinate position within the table.
        }

        /// <summary>
        /// Searches the given 2D table for the line based on the given coordinates.
        /// </summary>
        private static TNFFLineworkLineEntity NFFFindCoordinateIn2DIndex(List<List<TNFFLineworkLineEntity>> Table, ExtentType extType, double min, double max, int TableSize, double x, double y)
        {
            // Determine the first dimension index
            int TableIndex = NFFConvertCoordinateTo2DIndex(extType, min, max, TableSize, x, y);   // Calculate which row to look in 

            // Obtain the row from the selected 2D list
            List<TNFFLineworkLineEntity> Line = Table[TableIndex];

            // if the line is empty then return null (no matching line)
            if (Line is null)
                return null;

            // Now processes the entries in the second dimension, looking for a match to the given coordinate.
            int ListIndex = Line.Count() - 1;  // Node: Iterate from end to start to ensure indexes are modified safely during enumeration

            // Iterate...
            while (ListIndex >= 0)
            {
                // Obtain a reference to the current entity
                TNFFLineworkLineEntity entity = Line[ListIndex];

                // Remove the entity if it has been disconnected by an earlier operation
                if (entity.GuidanceID == int.MaxValue)
                    Line.RemoveAt(ListIndex);
                else
                {
                    // If the entity's start or end point matches the given coordinates then we have a match...
                    if (Math.Abs(x - entity.X1) < 0.000001 && Math.Abs(y - entity.Y1) < 0.000001 || Math.Abs(x - entity.X2) < 0.000001 && Math.Abs(y - entity.Y2) < 0.000001)
                    {
                        // Remove the line from it's original location but mark the line as severed rather than simply removing it otherwise the GuidanceID's need changing
                        entity.GuidanceID = int.MaxValue;
                        Line.RemoveAt(ListIndex);
                        return entity;      // Return the entity
                    }
                }

                ListIndex--; // Not a match, continue searching
            }

            // No matches
            return null;
        }

        /// <summary>
        /// Scans the given entity set for lines, which are then appended to one or more 
        /// polyline entities.
        /// </summary>
        public static TNFFLineWorkEntityList NFFConvertLinesToPolyLines(TNFFLineWorkEntityList Entities)
        {
            // Create the entity set that receives the resulting polylines
            TNFFLineWorkEntityList Result = TNFFLineWorkEntityList.Create();

            // Determine how many collections we need
            int TableSize = (Entities.Count / 4) + 1;

            // Obtain the bounding box rectangle
            TNFFBoundingBox BoundingBox = Entities.BoundingBox();

            // Determine the largest width/height...
            ExtentType extType;
            double min, max;
            if (BoundingBox.MaxX - BoundingBox.MinX > BoundingBox.MaxY - BoundingBox.MinY) // shapes are wider than they are tall
            {
                extType = ExtentType.Horizontal;
                min = BoundingBox.MinX.Value;
                max = BoundingBox.MaxX.Value;
            }
            else // shapes are taller than they are wide
            {
                extType = ExtentType.Vertical;
                min = BoundingBox.MinY.Value;
                max = BoundingBox.MaxY.Value;
            }
            
            // Create a 2xarray to store the line objects; 1st dimension is a sorted list of each line's common y/x coordins, 
            // with the 2nd being a linear list so we can search the 1st index quickly.
            var Table = new List<List<TNFFLineworkLineEntity>>(TableSize);
            List<TNFFLineworkLineEntity> nullLine = null;
            Table.AddRange(Enumerable.Repeat(nullLine, TableSize));       // Initialise all the rows to contain null

            // Step 1: Loop through the given entities and build some lists to track logically connected begin/end pairs

            // Process all lines
            int EntityIndex = 0;
            while (EntityIndex < Entities.Count)
            {
                if (!(Entities[EntityIndex] is TNFFLineworkLineEntity lineEntity))
                {
                    EntityIndex++;
                    continue;
                }
                lineEntity.GuidanceID = 0;   // Mark the line as not yet converted
                NFFAddEntityTo2DIndex(Table, extType, min, max, TableSize, lineEntity, lineEntity.X1, lineEntity.Y1);   // Add to the 2D list
                NFFAddEntityTo2DIndex(Table, extType, min, max, TableSize, lineEntity, lineEntity.X2, lineEntity.Y2);   // Add again in the opposite direction
                EntityIndex++;
            }

            TNFFLineworkPolyLineEntity ActiveLine = null;     // Pointer to the current poly line to which we are currently adding line segments
            TNFFLineworkLineEntity CurrentLine = null;        // Original line being sought from the 2D index
            TNFFLineworkLineEntity LastLine = null;           // Previous line sought (or null)
            int RowIndex = Table.Count - 1;
            while (RowIndex >= 0)  // From last to first row of the 2D index
            {
                // Look for a line from which to start a new polyline
                while (RowIndex > -1 && CurrentLine is null)
                {
                    // Skip the row if empty
                    if (Table[RowIndex] is null || Table[RowIndex].Count == 0)
                    {
                        RowIndex--;
                        continue;
                    }

                    // Detach the last entity from the row
                    CurrentLine = Table[RowIndex].Last();
                    Table[RowIndex].RemoveAt(Table[RowIndex].Count - 1);

                    // Has the entity been disconnected?
                    if (CurrentLine.GuidanceID == int.MaxValue)
                        CurrentLine = null;
                    else
                        CurrentLine.GuidanceID = int.MaxValue;
                }

                while (CurrentLine != null)
                {
                    // Start a new polyline? Initialize the structure
                    if (ActiveLine is null)
                    {
                        ActiveLine = TNFFLineworkPolyLineEntity.Create();
                        ActiveLine.Colour = CurrentLine.Colour;

                        // Add the polyline to the resulting entity set
                        Result.Add(ActiveLine);

                        // Add first line coordinates
                        ActiveLine.Vertices.Add(TNFFLineworkPolyLineVertexEntity.Create(ActiveLine, CurrentLine.X1, CurrentLine.Y1, null, null));

                        // Add next line coordinate
                        ActiveLine.Vertices.Add(TNFFLineworkPolyLineVertexEntity.Create(ActiveLine, CurrentLine.X2, CurrentLine.Y2, null, null));
                    }

                    // Search for the next line in the 2D index, at the polyline's last vertex, then at its first
                    TNFFLineworkPolyLineVertexEntity EndVertex = ActiveLine.Vertices.Last();
                    LastLine = NFFFindCoordinateIn2DIndex(Table, extType, min, max, TableSize, EndVertex.X, EndVertex.Y);
                    if (LastLine is null)
                    {
                        EndVertex = ActiveLine.Vertices.First();
                        LastLine = NFFFindCoordinateIn2DIndex(Table, extType, min, max, TableSize, EndVertex.X, EndVertex.Y);
                    }

                    // If no match then we've reached the end of the polyline
                    if (LastLine is null)
                    {
                        CurrentLine = null;

                        ActiveLine = null;
                    }
                    else
                    {
                        CurrentLine = LastLine;
                        // Next line entity found...

                        // Add the end of the line furthest from the vertex it was found at, beyond that vertex
                        int AtIndex = EndVertex == ActiveLine.Vertices.First() ? 0 : ActiveLine.Vertices.Count;
                        if (Sqr(CurrentLine.X1 - EndVertex.X) + Sqr(CurrentLine.Y1 - EndVertex.Y) < Sqr(CurrentLine.X2 - EndVertex.X) + Sqr(CurrentLine.Y2 - EndVertex.Y))
                            ActiveLine.Vertices.Insert(AtIndex, TNFFLineworkPolyLineVertexEntity.Create(ActiveLine, CurrentLine.X2, CurrentLine.Y2, null, null));
                        else
                            ActiveLine.Vertices.Insert(AtIndex, TNFFLineworkPolyLineVertexEntity.Create(ActiveLine, CurrentLine.X1, CurrentLine.Y1, null, null));
                    }
                }
            }

            return Result;
        }

        public static double Sqr(double value) => value * value;

        /// <summary>
        /// Calculate the SIN and COS value for the given argument.
        /// </summary>
        private static void dvSinCos(double angle, out double Sine, out double Cosine)
        {
            Sine = Math.Sin(angle);
            Cosine = Math.Cos(angle);
        }

        /// <summary>
        /// Returns true if:
        ///  * Min x,y are not null and...
        ///  * Max x,y are not null.
        /// </summary>
        public static bool NFFValidExtentRange(double? dMinX, double? dMinY, double? dMaxX, double? dMaxY) => dMinX.HasValue && dMaxX.HasValue && dMinY.HasValue && dMaxY.HasValue;

        /// <summary>
        /// Takes an arc definition, and decomposes it to a polyline with a maximum chord deviation
        /// as specified.
        /// </summary>
        public static void DecomposeArcToPolyline(double x0, double y0, double x1, double y1, double cx, double cy, float angle, double ArcChordDist, TDecompositionCallback DecompCallback)
        {
            double x = x0 - cx, y = y0 - cy;          // Have to translate the arcpoints to the origin.
            double radius = HyPot(x, y);
            double sep = radius - ArcChordDist;
            if (sep < 0.0)
                sep = radius / 2.0;

            double step = 2.0 * Math.Acos(sep / radius);
            if ((step * 180.0) / Math.PI < 0.1)
                step = Math.PI * 0.1 / 180;

            double i = step;
            dvSinCos(i, out double st, out double ct);

            if (angle >= 0)
                st = -st;

            angle = Math.Abs(angle);

            DecompCallback(x0, y0, TDecompositionVertexLocation.dvlFirst);

            while (i < angle)
            {
                double tempx = ct * x + st * y;
                y = -st * x + ct * y;
                x = tempx;
                DecompCallback(cx + x, cy + y, TDecompositionVertexLocation.dvlIntermediate);
                i += step;
            }

            DecompCallback(x1, y1, TDecompositionVertexLocation.dvlLast);
        }
    }
}
