// Stand-in for Tekla Structures (the host CAD program, not on these machines): the drawing
// presentation model. The host keeps each drawing object's presentation, a tree of primitives
// in paper units; here the example or test registers it.
using System;
using System.Collections.Generic;
using Tekla.Common.Geometry;
using Tekla.Structures.DrawingPresentationModel;
using Tekla.Structures.DrawingPresentationModelInterface;

namespace Tekla.Common.Geometry
{
    public struct Vector2
    {
        public Vector2(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    public struct Angle
    {
        public Angle(double degrees) { Degrees = degrees; }
        public double Degrees { get; }
    }

    public static class Compare
    {
        /// <summary>Not zero, beyond rounding.</summary>
        public static bool NZ(double value) => Math.Abs(value) > 1e-9;
    }

    public static class Constants
    {
        public const double RAD_TO_DEG = 180 / Math.PI;
    }
}

namespace Tekla.Structures.DrawingPresentationModel
{
    public abstract class PrimitiveBase { }

    public class PrimitiveGroup : PrimitiveBase
    {
        public List<PrimitiveBase> Primitives { get; } = new List<PrimitiveBase>();
        public Pen Pen { get; set; } = new Pen();
        public Brush Brush { get; set; }
        public DetailGroupType GroupType { get; set; }
    }

    /// <summary>The root of a drawing object's presentation.</summary>
    public class Segment : PrimitiveGroup { }

    public class LoopPrimitive : PrimitiveBase
    {
        public List<ISegment> Segments { get; } = new List<ISegment>();
    }

    public class LinePrimitive : PrimitiveBase, ISegment
    {
        public Vector2 StartPoint { get; set; }
    }

    public class ArcPrimitive : PrimitiveBase, ISegment
    {
        public Vector2 StartPoint { get; set; }
        public double Bulge { get; set; }
    }

    public class PolygonPrimitive : PrimitiveBase
    {
        public LoopPrimitive OuterLoop { get; set; } = new LoopPrimitive();
        public List<LoopPrimitive> InnerLoops { get; set; }
    }

    public class TextPrimitive : PrimitiveBase
    {
        public Vector2 Position { get; set; }
        public string Text { get; set; }
        public double Height { get; set; }
        public string Font { get; set; }
        /// <summary>In radians.</summary>
        public double Angle { get; set; }
    }

    public class Pen
    {
        public int LineColor { get; set; }
    }

    public class Brush
    {
        public int Color { get; set; }
    }

    public class CustomHatch : Brush
    {
        public int BackgroundColor { get; set; }
        public Angle HatchPatternAngle { get; set; }
        public Vector2 PatternOffset { get; set; }
        public Vector2 PatternScaleVector { get; set; } = new Vector2(1, 1);
    }

    public class GdiBrush : Brush
    {
        public GdiBrushType Type { get; set; }
    }

    public enum GdiBrushType { Horizontal, Vertical, ForwardDiagonal, BackwardDiagonal, Cross, DiagonalCross }

    public enum DetailGroupType { Coordinate, SectionCut }
}

namespace Tekla.Structures.DrawingPresentationModelInterface
{
    /// <summary>A piece of a loop, from its start point to the next one's.</summary>
    public interface ISegment
    {
        Vector2 StartPoint { get; }
    }

    public class Connection
    {
        public PresentationService Service { get; } = new PresentationService();
    }

    public class PresentationService
    {
        private static readonly Dictionary<int, Segment> Presentations = new Dictionary<int, Segment>();

        /// <summary>The presentation kept for a drawing object's id; an empty one where none is.</summary>
        public Segment GetObjectPresentation(int id) => Presentations.TryGetValue(id, out var presentation) ? presentation : new Segment();

        /// <summary>Set-up: the presentation the host keeps for a drawing object's id.</summary>
        public void SetObjectPresentation(int id, Segment presentation) => Presentations[id] = presentation;
    }
}
