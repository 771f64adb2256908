// Stand-in for Tekla Structures (the host CAD program, not on these machines): the drawing side of
// its API that the project calls. Drawing objects know their view; Insert adds one to its view and
// Delete takes it out. The user's picks are queued by the example or test that plays the user.
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Drawing.UI;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Plugins;

namespace Tekla.Structures.Drawing
{
    public class DatabaseObject
    {
        private static int _lastId;
        internal Identifier Identifier { get; } = new Identifier(++_lastId);
    }

    public class DrawingObject : DatabaseObject
    {
        private readonly ViewBase _view;
        public DrawingObject(ViewBase view = null) { _view = view; }
        public ViewBase GetView() => _view;
        public bool Insert()
        {
            _view.Objects.Add(this);
            return true;
        }
        public bool Delete() => _view.Objects.Remove(this);
    }

    public class ViewBase : DatabaseObject
    {
        internal readonly List<DrawingObject> Objects = new List<DrawingObject>();
        public List<DrawingObject> GetAllObjects() => Objects.ToList();
    }

    public class View : ViewBase
    {
        /// <summary>Set-up: the view's display system in global coordinates and its scale (20 for 1:20).</summary>
        public View(CoordinateSystem displayCoordinateSystem, double scale)
        {
            DisplayCoordinateSystem = displayCoordinateSystem;
            Attributes.Scale = scale;
        }
        public CoordinateSystem DisplayCoordinateSystem { get; }
        public ViewAttributes Attributes { get; } = new ViewAttributes();
        public class ViewAttributes { public double Scale; }
    }

    /// <summary>A drawing object that shows the model object of ModelIdentifier.</summary>
    public class ModelObject : DrawingObject
    {
        public ModelObject(ViewBase view, Identifier modelIdentifier) : base(view) { ModelIdentifier = modelIdentifier; }
        public Identifier ModelIdentifier { get; }
    }

    public class ReinforcementBase : ModelObject
    {
        public ReinforcementBase(ViewBase view, Identifier modelIdentifier) : base(view, modelIdentifier) { }
    }

    public class ReinforcementMesh : ReinforcementBase
    {
        public ReinforcementMesh(ViewBase view, Identifier modelIdentifier) : base(view, modelIdentifier) { }
    }

    /// <summary>Shows a model rebar set; its model identifiers are the set's bars.</summary>
    public class ReinforcementSetGroup : ReinforcementBase
    {
        public ReinforcementSetGroup(ViewBase view, Identifier modelIdentifier) : base(view, modelIdentifier) { }
        public List<Identifier> GetModelIdentifiers() =>
            ((Model.RebarSet)new Model.Model().SelectModelObject(ModelIdentifier)).GetReinforcements().Cast<Model.ModelObject>().Select(r => r.Identifier).ToList();
    }

    public class Part : ModelObject
    {
        public Part(ViewBase view, Identifier modelIdentifier) : base(view, modelIdentifier) { }
        public PartAttributes Attributes { get; } = new PartAttributes();
        public class PartAttributes
        {
            public LineTypeAttributes VisibleLines = new LineTypeAttributes();
            public HatchAttributes FaceHatch = new HatchAttributes();
            public HatchAttributes SectionFaceHatch = new HatchAttributes();
        }
    }

    public class MarkBase : DrawingObject { }
    public class SectionMarkBase : DrawingObject { }
    public class DetailMark : DrawingObject { }
    public class WeldMark : DrawingObject { }
    public class DimensionBase : DrawingObject { }

    public class PointList : List<Point> { }

    public class Polygon : DrawingObject
    {
        public Polygon(ViewBase view, PointList points) : base(view) { Points = points; }
        public PointList Points { get; set; }
        public double Bulge { get; set; }
        public PolygonAttributes Attributes { get; set; } = new PolygonAttributes();
        public class PolygonAttributes
        {
            public LineTypeAttributes Line = new LineTypeAttributes();
            public GraphicObjectHatchAttributes Hatch = new GraphicObjectHatchAttributes();
        }
    }

    public class Text : DrawingObject
    {
        private const double FrameMargin = 1;

        public Text(ViewBase view, Point insertionPoint, string textString) : base(view)
        {
            InsertionPoint = insertionPoint;
            TextString = textString;
        }
        public Point InsertionPoint { get; set; }
        public string TextString { get; set; }
        public TextAttributes Attributes { get; set; } = new TextAttributes();

        /// <summary>Measured in the view: the font height at the view's scale, each character as
        /// wide as it is high, and the frame margin on every side.</summary>
        public RectangleBoundingBox GetAxisAlignedBoundingBox()
        {
            // This stub only estimates the box from the character count and font height, whereas
            // Tekla Structures returns the box of the text as the drawing lays it out, so widths
            // found here need not match the real ones.
            var height = Attributes.Font.Height * ((GetView() as View)?.Attributes.Scale ?? 1);
            return new RectangleBoundingBox { Width = TextString.Length * height + 2 * FrameMargin, Height = height + 2 * FrameMargin };
        }

        public class TextAttributes
        {
            public PlacingAttributes PlacingAttributes = new PlacingAttributes();
            public Frame Frame = new Frame();
            public bool UseWordWrapping = true;
            public FontAttributes Font = new FontAttributes();
            public double Angle;
        }
    }

    public class RectangleBoundingBox
    {
        public double Width, Height;
    }

    public class PlacingAttributes { public bool IsFixed; }
    public class Frame { public FrameTypes Type = FrameTypes.Rectangular; }
    public enum FrameTypes { None, Rectangular }

    public class FontAttributes
    {
        public FontAttributes() { }
        /// <summary>
        /// The italic and bold arguments are ignored in this stub, whereas the Tekla Structures
        /// FontAttributes keeps them in its Italic and Bold fields.
        /// </summary>
        public FontAttributes(DrawingColors color, double height, string name, bool italic, bool bold)
        {
            Color = color;
            Height = height;
            Name = name;
        }
        public DrawingColors Color;
        public double Height = 2.5;
        public string Name = "Arial";
    }

    public class LineTypeAttributes
    {
        public DrawingColors Color = DrawingColors.Black;
        public LineTypes Type = LineTypes.SolidLine;
    }

    public class HatchAttributes
    {
        public string Name = "";
        public DrawingHatchColors Color, BackgroundColor;
        public bool DrawBackgroundColor;
    }

    public class GraphicObjectHatchAttributes : HatchAttributes
    {
        public double Angle, OffsetX, OffsetY, ScaleX = 1, ScaleY = 1;
    }

    public enum DrawingColors
    {
        Black = 1, Gray_background, Red, Green, Blue, Cyan, Yellow, Magenta, Dark_red, Dark_green, Dark_blue,
        Dark_cyan, Orange, Gray90, Gray80, Gray70, Gray50, Gray30, White
    }

    public enum DrawingHatchColors { Black = 1, Red = 3, Green, Blue, Cyan, Yellow, Magenta, White = 19 }

    /// <summary>Line types, found by name: the dialog's names and the plug-in's default SolidLine.</summary>
    public class LineTypes
    {
        public static readonly LineTypes UndefinedLine = new LineTypes("UndefinedLine"), SolidLine = new LineTypes("SolidLine"),
            Solid = new LineTypes("Solid"), Dash = new LineTypes("Dash"), Dots = new LineTypes("Dots"), Mark = new LineTypes("Mark"),
            Mark_dot = new LineTypes("Mark_dot"), Dashes = new LineTypes("Dashes"), Long_dashes = new LineTypes("Long_dashes"),
            Dot_dash = new LineTypes("Dot_dash");
        private readonly string _name;
        private LineTypes(string name) { _name = name; }
        public override string ToString() => _name;
    }

    public class Drawing : DatabaseObject
    {
        internal readonly Dictionary<string, object> ReportProperties = new Dictionary<string, object>();
        public bool SetUserProperty(string name, object value)
        {
            ReportProperties[name] = value;
            return true;
        }
    }

    public static class Drawings
    {
        public static bool GetDrawingReportProperty<T>(Drawing drawing, string property, ref T result)
        {
            if (!drawing.ReportProperties.TryGetValue(property, out var value) || !(value is T))
                return false;
            result = (T)value;
            return true;
        }
    }

    public class DrawingHandler
    {
        private static Drawing _activeDrawing;
        /// <summary>
        /// Always true in this stub, whereas in Tekla Structures it is false when no running Tekla
        /// Structures is connected.
        /// </summary>
        public bool GetConnectionStatus() => true;
        public Drawing GetActiveDrawing() => _activeDrawing;
        public bool SetActiveDrawing(Drawing drawing)
        {
            _activeDrawing = drawing;
            return true;
        }
        public bool CloseActiveDrawing() => SetActiveDrawing(null);
        public Picker GetPicker() => new Picker();
    }
}

namespace Tekla.Structures.Drawing.UI
{
    public class Picker
    {
        private static readonly Queue<Tuple<DrawingObject, ViewBase>> Picks = new Queue<Tuple<DrawingObject, ViewBase>>();

        /// <summary>Set-up: the user's next click, on an object in a view.</summary>
        public static void Enqueue(DrawingObject pickedObject, ViewBase view) => Picks.Enqueue(Tuple.Create(pickedObject, view));

        /// <summary>The next queued click; with none left the user has cancelled, and this throws.</summary>
        public Tuple<DrawingObject, ViewBase> PickObject(string prompt)
        {
            Console.WriteLine(prompt);
            if (Picks.Count == 0)
                throw new InvalidOperationException("Picking was cancelled.");
            return Picks.Dequeue();
        }
    }
}

namespace Tekla.Structures.Drawing.Tools
{
    public static class InputDefinitionFactory
    {
        public static InputDefinition CreateInputDefinition(ViewBase view, DrawingObject drawingObject) =>
            new InputDefinition(Tuple.Create(view, drawingObject));
        public static DrawingObject GetDrawingObject(InputDefinition input) => ((Tuple<ViewBase, DrawingObject>)input.GetInput()).Item2;
    }
}

namespace Tekla.Structures.Plugins
{
    public class InputDefinition
    {
        private readonly object _input;
        public InputDefinition(object input) { _input = input; }
        public object GetInput() => _input;
    }

    public abstract class DrawingPluginBase
    {
        public abstract List<InputDefinition> DefineInput();
        public abstract bool Run(List<InputDefinition> input);

        // The host's "not set" markers for a field the user left empty in the dialog.
        public bool IsDefaultValue(int value) => value == int.MinValue;
        public bool IsDefaultValue(double value) => value == int.MinValue;
        public bool IsDefaultValue(string value) => value == string.Empty;
    }

    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string name) { }
    }

    public class PluginUserInterfaceAttribute : Attribute
    {
        public PluginUserInterfaceAttribute(string description) { }
    }

    public class StructuresFieldAttribute : Attribute
    {
        public StructuresFieldAttribute(string attributeName) { AttributeName = attributeName; }
        public string AttributeName { get; }
    }
}
