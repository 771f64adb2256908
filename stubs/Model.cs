// Stand-in for Tekla Structures (the host CAD program, not on these machines): the model side of
// its API that the project calls. One model per process, with a current work plane: geometry is
// kept in global coordinates and handed out expressed in the current plane.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures
{
    public class Identifier
    {
        public Identifier() { }
        public Identifier(int id) { ID = id; }
        public int ID { get; set; }
    }
}

namespace Tekla.Structures.Geometry3d
{
    public class Point
    {
        public double X, Y, Z;
        public Point() { }
        public Point(double x, double y, double z = 0) { X = x; Y = y; Z = z; }
        public Point(Point point) : this(point.X, point.Y, point.Z) { }
        public static Point operator +(Point a, Point b) => new Point(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point operator -(Point a, Point b) => new Point(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public override string ToString() => $"({X:0.###}, {Y:0.###}, {Z:0.###})";
    }

    public class Vector : Point
    {
        public Vector(double x, double y, double z) : base(x, y, z) { }
        public Vector(Point point) : base(point) { }
        public static double Dot(Point a, Point b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public Vector Cross(Vector b) => new Vector(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        public Vector GetNormal()
        {
            var length = Math.Sqrt(Dot(this, this));
            return new Vector(X / length, Y / length, Z / length);
        }
    }

    public class CoordinateSystem
    {
        public CoordinateSystem() : this(new Point(), new Vector(1, 0, 0), new Vector(0, 1, 0)) { }
        public CoordinateSystem(Point origin, Vector axisX, Vector axisY) { Origin = origin; AxisX = axisX; AxisY = axisY; }
        public Point Origin { get; set; }
        public Vector AxisX { get; set; }
        public Vector AxisY { get; set; }
    }

    /// <summary>An affine map: each row's dot product with the point, plus the translation.</summary>
    public class Matrix
    {
        private readonly Vector[] _rows;
        private readonly Point _translation;

        internal Matrix(Vector[] rows, Point translation) { _rows = rows; _translation = translation; }

        public Point Transform(Point point) => new Point(Vector.Dot(_rows[0], point), Vector.Dot(_rows[1], point), Vector.Dot(_rows[2], point)) + _translation;
    }

    public class PolyLine
    {
        public PolyLine(IEnumerable points) { Points = new ArrayList(points.Cast<object>().ToList()); }
        public ArrayList Points { get; set; }
    }
}

namespace Tekla.Structures.Model
{
    public class Model
    {
        internal static readonly List<ModelObject> Objects = new List<ModelObject>();
        internal static TransformationPlane Plane = new TransformationPlane();

        public ModelObject SelectModelObject(Identifier id) => Objects.FirstOrDefault(o => o.Identifier.ID == id.ID);
        public WorkPlaneHandler GetWorkPlaneHandler() => new WorkPlaneHandler();
        internal static Point ToCurrentPlane(Point global) => Plane.TransformationMatrixToLocal.Transform(global);
    }

    public class WorkPlaneHandler
    {
        public TransformationPlane GetCurrentTransformationPlane() => Model.Plane;
        public bool SetCurrentTransformationPlane(TransformationPlane plane)
        {
            Model.Plane = plane;
            return true;
        }
    }

    /// <summary>A plane given by a coordinate system in global coordinates; Y is squared to X.</summary>
    public class TransformationPlane
    {
        public TransformationPlane() : this(new CoordinateSystem()) { }
        public TransformationPlane(CoordinateSystem coordinateSystem)
        {
            var x = coordinateSystem.AxisX.GetNormal();
            var z = x.Cross(coordinateSystem.AxisY).GetNormal();
            var y = z.Cross(x);
            var o = coordinateSystem.Origin;
            TransformationMatrixToLocal = new Matrix(new[] { x, y, z }, new Point(-Vector.Dot(x, o), -Vector.Dot(y, o), -Vector.Dot(z, o)));
            TransformationMatrixToGlobal = new Matrix(new[] { new Vector(x.X, y.X, z.X), new Vector(x.Y, y.Y, z.Y), new Vector(x.Z, y.Z, z.Z) }, o);
        }
        public Matrix TransformationMatrixToGlobal { get; }
        public Matrix TransformationMatrixToLocal { get; }
    }

    public abstract class ModelObject
    {
        public Identifier Identifier { get; set; } = new Identifier();
        /// <summary>Set-up: the system the host gives this object, in global coordinates.</summary>
        public CoordinateSystem CoordinateSystem { get; set; } = new CoordinateSystem();

        public bool Insert()
        {
            // Identifiers here are the number of objects inserted so far plus one, so they run 1,
            // 2, 3 in order of insertion, whereas Tekla Structures takes the identifier from its
            // model database.
            Identifier = new Identifier(Model.Objects.Count + 1);
            Model.Objects.Add(this);
            return true;
        }

        public CoordinateSystem GetCoordinateSystem()
        {
            var origin = Model.ToCurrentPlane(CoordinateSystem.Origin);
            return new CoordinateSystem(origin,
                new Vector(Model.ToCurrentPlane(CoordinateSystem.Origin + CoordinateSystem.AxisX) - origin),
                new Vector(Model.ToCurrentPlane(CoordinateSystem.Origin + CoordinateSystem.AxisY) - origin));
        }
    }

    public abstract class Reinforcement : ModelObject
    {
        public ModelObject Father { get; set; }
        public abstract ArrayList GetRebarGeometries(bool withHooks);
    }

    public class SingleRebar : Reinforcement
    {
        /// <summary>The bar's points, in global coordinates.</summary>
        public Polygon Polygon { get; set; } = new Polygon();
        public RebarSet GetRebarSet() => Father as RebarSet;
        /// <summary>
        /// The withHooks argument is ignored in this stub, so the shape is always just the bar's
        /// own points, whereas Tekla Structures includes the hook geometry when it is true.
        /// </summary>
        public override ArrayList GetRebarGeometries(bool withHooks) =>
            new ArrayList { new RebarGeometry { Shape = new PolyLine(Polygon.Points.Cast<Point>().Select(Model.ToCurrentPlane)) } };
    }

    public class RebarSet : ModelObject
    {
        public IEnumerable GetReinforcements() => Model.Objects.OfType<Reinforcement>().Where(r => r.Father == this).ToList();
    }

    public class RebarGeometry
    {
        public PolyLine Shape { get; set; }
    }

    public class Polygon
    {
        public ArrayList Points { get; set; } = new ArrayList();
    }
}

namespace Tekla.Structures.Model.Operations
{
    public static class Operation
    {
        /// <summary>
        /// Writes to the console in this stub, whereas Tekla Structures shows the message in its
        /// status bar.
        /// </summary>
        public static void DisplayPrompt(string message) => Console.WriteLine(message);
    }
}
