using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace pelnovel
{
    /// <summary>
    /// Work planes on a stack. Begin takes a system expressed in the current work plane and makes
    /// it current, End goes back to the plane before it; every point registered with Add is
    /// re-expressed in place, so it always stands in the current plane.
    /// </summary>
    public class SetPlane
    {
        private readonly WorkPlaneHandler _workPlaneHandler;
        private readonly Stack<TransformationPlane> _planes = new Stack<TransformationPlane>();
        private readonly List<Point> _points = new List<Point>();

        public SetPlane(Model model)
        {
            _workPlaneHandler = model.GetWorkPlaneHandler();
        }

        public void Begin(CoordinateSystem coordinateSystem)
        {
            var current = _workPlaneHandler.GetCurrentTransformationPlane();
            var toGlobal = current.TransformationMatrixToGlobal;
            var origin = toGlobal.Transform(coordinateSystem.Origin);
            var axisX = new Vector(toGlobal.Transform(coordinateSystem.Origin + coordinateSystem.AxisX) - origin);
            var axisY = new Vector(toGlobal.Transform(coordinateSystem.Origin + coordinateSystem.AxisY) - origin);

            _planes.Push(current);
            Change(new TransformationPlane(new CoordinateSystem(origin, axisX, axisY)));
        }

        public void End()
        {
            Change(_planes.Pop());
        }

        public void Add(List<Point> points)
        {
            _points.AddRange(points);
        }

        public void Add(List<List<Point>> points)
        {
            points.ForEach(Add);
        }

        private void Change(TransformationPlane plane)
        {
            var toGlobal = _workPlaneHandler.GetCurrentTransformationPlane().TransformationMatrixToGlobal;
            _workPlaneHandler.SetCurrentTransformationPlane(plane);
            var toLocal = plane.TransformationMatrixToLocal;
            foreach (var point in _points)
            {
                var moved = toLocal.Transform(toGlobal.Transform(point));
                point.X = moved.X;
                point.Y = moved.Y;
                point.Z = moved.Z;
            }
        }
    }
}
