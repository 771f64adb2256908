/*
 * The tests drive the plugin's input picking, Run and DrawOutline, and the SetPlane helper. The
 * constructor inserts a rebar set with three bars and opens a new drawing, so each test starts
 * from that model and an active drawing. Picks are queued with Picker.Enqueue before DefineInput
 * reads them, and prompts are read by capturing the console. The view has its own origin, rotated
 * axes and a scale of 20, yet the expected outline points are the bars' global coordinates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarnoRex;
using pelnovel;
using Tekla.Structures;
using Tekla.Structures.Drawing;
using Tekla.Structures.Drawing.Tools;
using Tekla.Structures.Drawing.UI;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Plugins;
using Xunit;
using TSM = Tekla.Structures.Model;

// The stand-in host is one process-wide session: one model, one open drawing, one queue of picks.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GarnoRexPluginTests
{
    // Bars A, B and C, in global coordinates.
    private static readonly Point[][] Bars =
    {
        new[] { new Point(100, 0, 50), new Point(100, 900, 50) },
        new[] { new Point(250, 0, 50), new Point(250, 900, 50) },
        new[] { new Point(400, 0, 50), new Point(400, 900, 50) },
    };

    private readonly View _view = new View(new CoordinateSystem(new Point(500, -200, 0), new Vector(0, 1, 0), new Vector(-1, 0, 0)), 20);
    private readonly TSM.RebarSet _set = new TSM.RebarSet
    {
        CoordinateSystem = new CoordinateSystem(new Point(100, 0, 50), new Vector(1, 1, 0), new Vector(0, 0, 1))
    };

    public GarnoRexPluginTests()
    {
        _set.Insert();
        foreach (var bar in Bars)
        {
            // Each bar is a two-point polygon whose father is the set inserted above.
            var rebar = new TSM.SingleRebar { Father = _set };
            rebar.Polygon.Points.AddRange(bar);
            rebar.Insert();
        }
        // A fresh active drawing for each test. The no-drawing test closes it again.
        new DrawingHandler().SetActiveDrawing(new Drawing());
    }

    /// <summary>
    /// Console.Out is put back in finally, so a throwing action does not leave later output
    /// redirected.
    /// </summary>
    private static string ConsoleOf(Action action)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>
    /// Empty strings stand for unset options. The theory below expects them to give Yellow and
    /// SolidLine.
    /// </summary>
    private static GarnoRexPlugin Plugin(string lineColor = "", string lineType = "") =>
        new GarnoRexPlugin(new PluginData { LineColor = lineColor, LineType = lineType });

    private List<InputDefinition> Input(DrawingObject picked) =>
        new List<InputDefinition> { InputDefinitionFactory.CreateInputDefinition(_view, picked) };

    private static void AssertPoints(IEnumerable<Point> expected, IEnumerable<Point> actual)
    {
        // Only the actual points are rounded to six places. The lists are compared in order, so
        // the outline's point sequence matters.
        Assert.Equal(expected.Select(p => new[] { p.X, p.Y, p.Z }).ToList(),
            actual.Select(p => new[] { Math.Round(p.X, 6), Math.Round(p.Y, 6), Math.Round(p.Z, 6) }).ToList());
    }

    [Fact]
    public void DefineInput_RefusesAMeshThenTakesTheRebarSet()
    {
        var rebars = new ReinforcementBase(_view, _set.Identifier);
        // The mesh is queued first, so DefineInput must refuse it with a prompt and then take the
        // next pick.
        Picker.Enqueue(new ReinforcementMesh(_view, new Identifier()), _view);
        Picker.Enqueue(rebars, _view);
        List<InputDefinition> input = null;

        var prompts = ConsoleOf(() => input = Plugin().DefineInput());

        Assert.Contains("A mesh cannot be outlined", prompts);
        Assert.Same(rebars, InputDefinitionFactory.GetDrawingObject(Assert.Single(input)));
    }

    [Fact]
    public void DefineInput_WithoutAnOpenDrawing_SaysSoAndGivesNoInput()
    {
        new DrawingHandler().CloseActiveDrawing();
        // Starting from a non-null list lets the null assertion prove that DefineInput itself
        // returned null.
        List<InputDefinition> input = new List<InputDefinition>();

        var prompts = ConsoleOf(() => input = Plugin().DefineInput());

        Assert.Contains("No drawing is open", prompts);
        Assert.Null(input);
    }

    [Fact]
    public void Run_WithTheLicenceRefused_ReturnsTrueAndDrawsNothing()
    {
        var rebars = new ReinforcementBase(_view, _set.Identifier);
        // The reinforcement is inserted so the view's contents can be compared exactly: nothing
        // beyond it may appear.
        rebars.Insert();

        Assert.True(Plugin("Red", "Dash").Run(Input(rebars)));
        Assert.Equal(new DrawingObject[] { rebars }, _view.GetAllObjects());
    }

    [Theory]
    [InlineData("Red", "Dash", DrawingColors.Red, "Dash")]
    [InlineData("", "", DrawingColors.Yellow, "SolidLine")]
    [InlineData("Blue", "Wavy", DrawingColors.Blue, "UndefinedLine")]
    public void DrawOutline_OutlinesTheBarsInThePickedView(string lineColor, string lineType, DrawingColors color, string type)
    {
        Assert.True(Plugin(lineColor, lineType).DrawOutline(Input(new ReinforcementBase(_view, _set.Identifier))));

        var polygon = (Polygon)Assert.Single(_view.GetAllObjects());
        // The outline runs through the start points of A, B and C, then back through the end
        // points of C, B and A, forming one loop round all the bars.
        AssertPoints(new[] { Bars[0][0], Bars[1][0], Bars[2][0], Bars[2][1], Bars[1][1], Bars[0][1] }, polygon.Points);
        Assert.Equal(color, polygon.Attributes.Line.Color);
        // An unknown type such as "Wavy" becomes UndefinedLine, while its colour "Blue" is still
        // taken.
        Assert.Equal(type, polygon.Attributes.Line.Type.ToString());
    }

    [Fact]
    public void DrawOutline_OfASetGroup_TakesItsFirstBar()
    {
        Assert.True(Plugin().DrawOutline(Input(new ReinforcementSetGroup(_view, _set.Identifier))));

        AssertPoints(new[] { Bars[0][0], Bars[0][1] }, ((Polygon)Assert.Single(_view.GetAllObjects())).Points);
    }

    [Fact]
    public void DrawOutline_OfAMeshOrOfNoReinforcement_Fails()
    {
        Assert.False(Plugin().DrawOutline(Input(new ReinforcementMesh(_view, new Identifier()))));
        // Neither a mesh nor a non-reinforcement object gives an outline, and neither adds
        // anything to the view.
        Assert.False(Plugin().DrawOutline(Input(new Text(_view, new Point(), "A"))));
        Assert.Empty(_view.GetAllObjects());
    }

    [Fact]
    public void SetPlane_ReExpressesRegisteredPointsAndEndsWhereItBegan()
    {
        var model = new TSM.Model();
        var plane = new SetPlane(model);
        var point = new Point(10, 20, 30);
        plane.Add(new List<Point> { point });

        // With its origin on the point, the registered point becomes (0,0,0).
        plane.Begin(new CoordinateSystem(new Point(10, 20, 30), new Vector(0, 1, 0), new Vector(0, 0, 1)));
        AssertPoints(new[] { new Point() }, new[] { point });
        var other = new Point(1, 0, 0);
        // This point is added while the first plane is current, so (1,0,0) here is one unit along
        // that plane's X, which is global Y.
        plane.Add(new List<List<Point>> { new List<Point> { other } });
        plane.Begin(new CoordinateSystem(new Point(0, 0, 5), new Vector(0, 1, 0), new Vector(-1, 0, 0)));
        // The second plane is taken inside the first. The first point sits 5 below its origin,
        // giving (0,0,-5). The other point's offset (1,0,-5) projects onto X (0,1,0) and Y
        // (-1,0,0) as (0,-1,-5).
        AssertPoints(new[] { new Point(0, 0, -5), new Point(0, -1, -5) }, new[] { point, other });
        plane.End();
        // Two Ends undo the two Begins, returning the points to global: the other point ends up at
        // (10,21,30).
        plane.End();

        AssertPoints(new[] { new Point(10, 20, 30), new Point(10, 21, 30) }, new[] { point, other });
        // With every plane ended, the current work plane maps (1,2,3) to itself.
        AssertPoints(new[] { new Point(1, 2, 3) }, new[] { model.GetWorkPlaneHandler().GetCurrentTransformationPlane().TransformationMatrixToLocal.Transform(new Point(1, 2, 3)) });
    }
}
