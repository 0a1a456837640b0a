// Stands in for AutoCAD's geometry (Autodesk.AutoCAD.Geometry): the vector math that the plug-in's frames rest on.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(Double x, Double y)
        {
            X = x;
            Y = y;
        }

        public Double X { get; }
        public Double Y { get; }
    }

    public struct Vector2d
    {
        public Vector2d(Double x, Double y)
        {
            X = x;
            Y = y;
        }

        public Double X { get; }
        public Double Y { get; }

        /// <summary>Turns the vector counterclockwise by the angle, in radians.</summary>
        public Vector2d RotateBy(Double angle)
        {
            return new Vector2d(X * Math.Cos(angle) - Y * Math.Sin(angle), X * Math.Sin(angle) + Y * Math.Cos(angle));
        }
    }

    public struct Point3d
    {
        public Point3d(Double x, Double y, Double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public Double X { get; }
        public Double Y { get; }
        public Double Z { get; }

        public Double DistanceTo(Point3d point)
        {
            return (point - this).Length;
        }

        public Point3d TransformBy(Matrix3d leftSide)
        {
            return leftSide.Map(this);
        }

        public static Vector3d operator -(Point3d a, Point3d b)
        {
            return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Point3d operator +(Point3d point, Vector3d vector)
        {
            return new Point3d(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);
        }
    }

    public struct Vector3d
    {
        public Vector3d(Double x, Double y, Double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public Double X { get; }
        public Double Y { get; }
        public Double Z { get; }
        public Double Length => Math.Sqrt(DotProduct(this));

        public Vector3d GetNormal()
        {
            return this * (1.0 / Length);
        }

        public Double DotProduct(Vector3d vector)
        {
            return X * vector.X + Y * vector.Y + Z * vector.Z;
        }

        public Vector3d CrossProduct(Vector3d vector)
        {
            return new Vector3d(Y * vector.Z - Z * vector.Y, Z * vector.X - X * vector.Z, X * vector.Y - Y * vector.X);
        }

        /// <summary>Turns the vector by the angle, in radians, about the axis by the right-hand rule.</summary>
        public Vector3d RotateBy(Double angle, Vector3d axis)
        {
            Vector3d Unit = axis.GetNormal();
            return this * Math.Cos(angle) + Unit.CrossProduct(this) * Math.Sin(angle) + Unit * (Unit.DotProduct(this) * (1.0 - Math.Cos(angle)));
        }

        public Vector3d TransformBy(Matrix3d leftSide)
        {
            return leftSide.Map(this);
        }

        public static Vector3d operator -(Vector3d vector)
        {
            return vector * -1.0;
        }

        public static Vector3d operator +(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3d operator *(Vector3d vector, Double factor)
        {
            return new Vector3d(vector.X * factor, vector.Y * factor, vector.Z * factor);
        }
    }

    /// <summary>
    /// AutoCAD's Matrix3d holds the sixteen entries of a 4×4 matrix; this one keeps only the two
    /// frames given to AlignCoordinateSystem and maps through them each time it is applied.
    /// </summary>
    public struct Matrix3d
    {
        Point3d FromOrigin, ToOrigin;
        Vector3d FromX, FromY, FromZ, ToX, ToY, ToZ;

        /// <summary>Takes what stands in the first coordinate system to the same coordinates in the second.</summary>
        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis, Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis)
        {
            return new Matrix3d { FromOrigin = fromOrigin, FromX = fromXAxis, FromY = fromYAxis, FromZ = fromZAxis, ToOrigin = toOrigin, ToX = toXAxis, ToY = toYAxis, ToZ = toZAxis };
        }

        internal Vector3d Map(Vector3d vector)
        {
            // The vector's coordinates on the first system's axes come from the cross products of
            // the other two axes, as the rows of the inverse of the axes' matrix.
            Vector3d YZ = FromY.CrossProduct(FromZ);
            Vector3d ZX = FromZ.CrossProduct(FromX);
            Vector3d XY = FromX.CrossProduct(FromY);
            return (ToX * YZ.DotProduct(vector) + ToY * ZX.DotProduct(vector) + ToZ * XY.DotProduct(vector)) * (1.0 / FromX.DotProduct(YZ));
        }

        internal Point3d Map(Point3d point)
        {
            return ToOrigin + Map(point - FromOrigin);
        }
    }
}
