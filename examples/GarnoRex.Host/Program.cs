// The host's part of starting GarnoRex, played on the Tekla Structures stand-in in stubs/: a model
// and an open drawing, the user's picks, PluginData from the dialog's stored values, then the
// plug-in's DefineInput and Run. Arguments: the stored values, as Name=value (LineColor, LineType).
using System;
using System.Linq;
using System.Reflection;
using GarnoRex;
using Tekla.Structures;
using Tekla.Structures.Drawing;
using Tekla.Structures.Drawing.UI;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Plugins;
using TSM = Tekla.Structures.Model;

internal static class Program
{
    private static void Main(string[] args)
    {
        // A rebar set of three straight bars, its system turned a quarter about the global Z.
        var set = new TSM.RebarSet { CoordinateSystem = new CoordinateSystem(new Point(1000, 0, 0), new Vector(0, 1, 0), new Vector(-1, 0, 0)) };
        set.Insert();
        for (var i = 0; i < 3; i++)
        {
            var bar = new TSM.SingleRebar { Father = set };
            bar.Polygon.Points.AddRange(new[] { new Point(1000 + 150 * i, 0, 40), new Point(1000 + 150 * i, 2400, 40) });
            bar.Insert();
        }

        // The open drawing: a 1:20 view showing the set and a mesh.
        var view = new View(new CoordinateSystem(new Point(500, -500, 0), new Vector(1, 0, 0), new Vector(0, 1, 0)), 20);
        var rebars = new ReinforcementBase(view, set.Identifier);
        var mesh = new ReinforcementMesh(view, new Identifier());
        rebars.Insert();
        mesh.Insert();
        new DrawingHandler().SetActiveDrawing(new Drawing());

        // The user clicks the mesh first, then the set.
        Picker.Enqueue(mesh, view);
        Picker.Enqueue(rebars, view);

        // PluginData as the host fills it: a value the dialog stored, else the "not set" marker.
        var data = new PluginData();
        foreach (var field in typeof(PluginData).GetFields().Where(f => f.IsDefined(typeof(StructuresFieldAttribute))))
        {
            var name = field.GetCustomAttribute<StructuresFieldAttribute>().AttributeName;
            var value = args.Select(a => a.Split(new[] { '=' }, 2)).FirstOrDefault(a => a.Length == 2 && a[0] == name);
            field.SetValue(data, value == null ? string.Empty : value[1]);
        }

        var plugin = new GarnoRexPlugin(data);
        var input = plugin.DefineInput();
        Console.WriteLine("Run: " + plugin.Run(input));

        foreach (var drawingObject in view.GetAllObjects())
        {
            var polygon = drawingObject as Polygon;
            Console.WriteLine(polygon == null
                ? drawingObject.GetType().Name + " of model object " + ((ModelObject)drawingObject).ModelIdentifier.ID
                : "Polygon " + string.Join(" ", polygon.Points) + ", colour " + polygon.Attributes.Line.Color + ", line type " + polygon.Attributes.Line.Type);
        }
    }
}
