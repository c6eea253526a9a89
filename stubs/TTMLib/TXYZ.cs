// Stand-in for the TIN model library (TTMLib): a 3D point, its cross product, the
// hypotenuse and the point and length routines of TTMLib.TriStore.
using System;

namespace TTMLib
{
    public class TXYZ
    {
        public double? X, Y, Z;

        public TXYZ()
        {
        }

        public TXYZ(double? x, double? y, double? z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        // The cross product of A->B and A->C; its Z is positive where A, B, C turn anticlockwise.
        public static TXYZ CrossProduct(TXYZ a, TXYZ b, TXYZ c)
        {
            double? bx = b.X - a.X, by = b.Y - a.Y, bz = b.Z - a.Z;
            double? cx = c.X - a.X, cy = c.Y - a.Y, cz = c.Z - a.Z;
            return new TXYZ(by * cz - bz * cy, bz * cx - bx * cz, bx * cy - by * cx);
        }
    }

    public static class TTMMathUtils
    {
        public static double HYPOT(double x, double y) => Math.Sqrt(x * x + y * y);
    }
}

namespace TTMLib.TriStore
{
    public class TTriStoreObject
    {
        public int Tag;
    }

    public class TTriVertex : TTriStoreObject
    {
        public double X, Y, Z;
    }

    public static class TriCalcs
    {
        // Signed distance of Point from the line Start->End, positive to its left.
        public static double GetPointOffset(TXYZ start, TXYZ end, TXYZ point)
        {
            double dx = end.X.Value - start.X.Value, dy = end.Y.Value - start.Y.Value;
            return (dx * (point.Y.Value - start.Y.Value) - dy * (point.X.Value - start.X.Value)) / TTMMathUtils.HYPOT(dx, dy);
        }

        public static double Get2DLength(TXYZ p1, TXYZ p2) => TTMMathUtils.HYPOT(p2.X.Value - p1.X.Value, p2.Y.Value - p1.Y.Value);

        public static double Get3DLength(TXYZ p1, TXYZ p2)
        {
            double dz = p2.Z.Value - p1.Z.Value;
            return Math.Sqrt(Math.Pow(Get2DLength(p1, p2), 2) + dz * dz);
        }
    }
}
