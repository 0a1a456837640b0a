// Stands in for AutoCAD's drawing database (Autodesk.AutoCAD.DatabaseServices); no solid modelling: an entity is the points that its box spans.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum BooleanOperationType
    {
        BoolUnite,
        BoolSubtract
    }

    public class DBObject : IDisposable
    {
        // An object stays in the drawing when it is disposed, as one in the database does.
        public void Dispose()
        {
        }
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        public void AddPoint(Point3d point)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, point.X), Math.Min(MinPoint.Y, point.Y), Math.Min(MinPoint.Z, point.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, point.X), Math.Max(MaxPoint.Y, point.Y), Math.Max(MaxPoint.Z, point.Z));
        }
    }

    public class Entity : DBObject
    {
        // World points, and the normal of a planar entity, which TransformBy carries along.
        internal List<Point3d> Points = new List<Point3d>();
        internal Vector3d Normal = Vector3d.ZAxis;

        // The points that the box spans: a polyline adds points along its arcs.
        internal virtual List<Point3d> Outline => Points;

        public Extents3d GeometricExtents
        {
            get
            {
                List<Point3d> Spanned = Outline;
                Extents3d Box = new Extents3d(Spanned[0], Spanned[0]);
                foreach (Point3d Point in Spanned)
                {
                    Box.AddPoint(Point);
                }
                return Box;
            }
        }

        public virtual void TransformBy(Matrix3d transform)
        {
            Points = Points.ConvertAll(Point => Point.TransformBy(transform));
            Normal = Normal.TransformBy(transform).GetNormal();
        }

        // A union takes in the other's box; a subtraction leaves the box as it is.
        internal void Combine(BooleanOperationType operation, Entity other)
        {
            if (operation == BooleanOperationType.BoolUnite)
            {
                Points.AddRange(other.Outline);
            }
        }
    }

    public class DBPoint : Entity
    {
    }

    public class Curve : Entity
    {
        public Boolean Closed { get; set; }

        public Double Area
        {
            get
            {
                // Half the length of the sum of the cross products of each point with the next.
                Vector3d Sum = new Vector3d(0, 0, 0);
                List<Point3d> Loop = Outline;
                for (Int32 i = 0; i < Loop.Count; i++)
                {
                    Sum += (Loop[i] - Point3d.Origin).CrossProduct(Loop[(i + 1) % Loop.Count] - Point3d.Origin);
                }
                return Sum.Length / 2.0;
            }
        }
    }

    public class Polyline : Curve
    {
        List<Double> Bulges = new List<Double>();

        public void AddVertexAt(Int32 index, Point2d point, Double bulge, Double startWidth, Double endWidth)
        {
            Points.Insert(index, new Point3d(point.X, point.Y, 0));
            Bulges.Insert(index, bulge);
        }

        internal override List<Point3d> Outline
        {
            get
            {
                List<Point3d> Result = new List<Point3d>();
                for (Int32 i = 0; i < Points.Count; i++)
                {
                    Result.Add(Points[i]);
                    if (Bulges[i] == 0.0 || (i == Points.Count - 1 && !Closed))
                    {
                        continue;
                    }
                    // The arc turns by four times the arctangent of the bulge, counterclockwise
                    // about the normal when the bulge is positive, round a centre beside the chord.
                    Double Angle = 4.0 * Math.Atan(Bulges[i]);
                    Vector3d Chord = Points[(i + 1) % Points.Count] - Points[i];
                    Point3d Centre = Points[i] + Chord * 0.5 + Normal.CrossProduct(Chord) * (0.5 / Math.Tan(Angle / 2.0));
                    for (Int32 Step = 1; Step < 32; Step++)
                    {
                        Result.Add(Centre + (Points[i] - Centre).RotateBy(Angle * Step / 32.0, Normal));
                    }
                }
                return Result;
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            // Arcs are laid out as points first, so that a mirroring frame keeps them in place.
            Points = Outline;
            Bulges = Points.ConvertAll(Point => 0.0);
            base.TransformBy(transform);
        }
    }

    public class Region : Entity
    {
        public Region(Curve curve)
        {
            Points = new List<Point3d>(curve.Outline);
            Normal = curve.Normal;
        }

        public void BooleanOperation(BooleanOperationType operation, Region otherRegion)
        {
            Combine(operation, otherRegion);
        }
    }

    public class LoftOptions
    {
    }

    public class Solid3d : Entity
    {
        public void Extrude(Region region, Double height, Double taperAngle)
        {
            if (height == 0.0)
            {
                throw new Runtime.Exception("eInvalidInput");
            }
            Points = region.Points.Concat(region.Points.Select(Point => Point + region.Normal * height)).ToList();
        }

        public void CreateLoftedSolid(Entity[] crossSectionCurves, Entity[] guideCurves, Entity pathCurve, LoftOptions loftOptions)
        {
            List<Point3d> All = crossSectionCurves.SelectMany(Section => Section.Outline).ToList();
            Entity First = crossSectionCurves[0];
            // Sections that all lie in one plane span no volume, and the host refuses them.
            if (All.All(Point => Math.Abs((Point - All[0]).DotProduct(First.Normal)) < 1e-10))
            {
                throw new Runtime.Exception("eInvalidInput");
            }
            Points = All;
        }

        public void BooleanOperation(BooleanOperationType operation, Solid3d solid)
        {
            Combine(operation, solid);
        }
    }

    public class ViewTableRecord : DBObject
    {
        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;
        public Point3d Target { get; set; }
        public Double Height { get; set; } = 1.0;

        internal ViewTableRecord Copy()
        {
            return (ViewTableRecord)MemberwiseClone();
        }
    }

    public class Transaction : DBObject
    {
        public void Commit()
        {
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction()
        {
            return new Transaction();
        }
    }

    public class Database
    {
        public List<Entity> ModelSpace { get; } = new List<Entity>();
        public TransactionManager TransactionManager { get; } = new TransactionManager();
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase => Application.DocumentManager.MdiActiveDocument.Database;
    }
}
