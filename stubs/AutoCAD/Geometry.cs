// Stand-in for AutoCAD's .NET API (not served here): the geometry that ZendeNia uses.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public Point3d TransformBy(Matrix3d leftSide)
        {
            double[] m = leftSide.m;
            return new Point3d(m[0] * X + m[1] * Y + m[2] * Z + m[3], m[4] * X + m[5] * Y + m[6] * Z + m[7], m[8] * X + m[9] * Y + m[10] * Z + m[11]);
        }
    }

    public struct Vector3d
    {
        /// <summary>
        /// AutoCAD's Vector3d offers public X, Y and Z properties; in this stub the components are
        /// internal fields, so plug-in code cannot read them.
        /// </summary>
        internal readonly double x, y, z;
        public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }

        public double GetAngleTo(Vector3d v)
        {
            double cos = (x * v.x + y * v.y + z * v.z) / Math.Sqrt((x * x + y * y + z * z) * (v.x * v.x + v.y * v.y + v.z * v.z));
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
        }

        /// <summary>The angle to v counterclockwise about referenceVector, from 0 to 2 pi.</summary>
        public double GetAngleTo(Vector3d v, Vector3d referenceVector)
        {
            double turn = (y * v.z - z * v.y) * referenceVector.x + (z * v.x - x * v.z) * referenceVector.y + (x * v.y - y * v.x) * referenceVector.z;
            return turn < 0 ? 2 * Math.PI - GetAngleTo(v) : GetAngleTo(v);
        }
    }

    public struct Scale3d
    {
        public Scale3d(double factor) { X = Y = Z = factor; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>An affine transform: three rows of a 3x3 matrix and a translation.</summary>
    public struct Matrix3d
    {
        internal readonly double[] m;
        internal Matrix3d(double[] rows) { m = rows; }
        public static Matrix3d Identity { get { return new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0 }); } }

        /// <summary>Rotation by angle counterclockwise about the axis through center.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            double l = Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z), x = axis.x / l, y = axis.y / l, z = axis.z / l;
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double[] r = { t * x * x + c, t * x * y - s * z, t * x * z + s * y, t * x * y + s * z, t * y * y + c, t * y * z - s * x, t * x * z - s * y, t * y * z + s * x, t * z * z + c };
            Func<int, double> move = i => (i == 0 ? center.X : i == 1 ? center.Y : center.Z) - r[3 * i] * center.X - r[3 * i + 1] * center.Y - r[3 * i + 2] * center.Z;
            return new Matrix3d(new double[] { r[0], r[1], r[2], move(0), r[3], r[4], r[5], move(1), r[6], r[7], r[8], move(2) });
        }

        /// <summary>
        /// AutoCAD's CoordinateSystem3d also gives Origin, Yaxis and Zaxis; this stub fills in only
        /// Xaxis, taken from the first column of the 3x3 part.
        /// </summary>
        public CoordinateSystem3d CoordinateSystem3d { get { return new CoordinateSystem3d(new Vector3d(m[0], m[4], m[8])); } }
    }

    public struct CoordinateSystem3d
    {
        internal CoordinateSystem3d(Vector3d xAxis) { Xaxis = xAxis; }
        public Vector3d Xaxis { get; }
    }
}
