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
        readonly double x, y, z;
        public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }

        public double GetAngleTo(Vector3d v)
        {
            double cos = (x * v.x + y * v.y + z * v.z) / Math.Sqrt((x * x + y * y + z * z) * (v.x * v.x + v.y * v.y + v.z * v.z));
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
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
        internal static Matrix3d Identity { get { return new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0 }); } }

        public CoordinateSystem3d CoordinateSystem3d { get { return new CoordinateSystem3d(new Vector3d(m[0], m[4], m[8])); } }
    }

    public struct CoordinateSystem3d
    {
        internal CoordinateSystem3d(Vector3d xAxis) { Xaxis = xAxis; }
        public Vector3d Xaxis { get; }
    }
}
