/*
 * Each test builds a primitive tree with Loop and Presentation, registers it under a drawing
 * object's ID with Shows, then calls GetChildren and checks what comes back. The checks cover
 * coordinates multiplied by the view's scale of 5, which line and hatch attributes are taken from
 * the part and which from the presentation, and where a text ends up. Presentations live in a
 * static dictionary keyed by ID, so every test using Part() replaces the entry for ID 7. The last
 * test reads a drawing's report property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using pelnovel.DrawingExtensions;
using Tekla.Common.Geometry;
using Tekla.Structures;
using Tekla.Structures.Drawing;
using Tekla.Structures.DrawingPresentationModel;
using Tekla.Structures.DrawingPresentationModelInterface;
using Tekla.Structures.Geometry3d;
using Xunit;

public class DrawingExtensionsTests
{
    // A view at 1:5: the presentation's paper units are five times larger in it.
    private readonly View _view = new View(new CoordinateSystem(), 5);

    /// <summary>
    /// Takes flat x,y pairs and makes one line segment per pair, starting at that point. An odd
    /// count would read past the array's end and throw.
    /// </summary>
    private static LoopPrimitive Loop(params double[] xy)
    {
        var loop = new LoopPrimitive();
        for (var i = 0; i < xy.Length; i += 2)
        {
            loop.Segments.Add(new LinePrimitive { StartPoint = new Vector2(xy[i], xy[i + 1]) });
        }
        return loop;
    }

    private static Segment Presentation(Brush brush, params PrimitiveBase[] primitives)
    {
        // The green pen on the root is what the hole outline and the text's font are expected to
        // take.
        var presentation = new Segment { Pen = { LineColor = (int)DrawingColors.Green }, Brush = brush };
        presentation.Primitives.AddRange(primitives);
        return presentation;
    }

    private static T Shows<T>(T drawingObject, Segment presentation) where T : DrawingObject
    {
        // A new Connection works here because the presentations are kept in a static dictionary,
        // not per service.
        new Connection().Service.SetObjectPresentation(drawingObject.GetIdentifier().ID, presentation);
        return drawingObject;
    }

    /// <summary>
    /// Distinct line, face and section colours and hatch names let each test tell which of the
    /// part's settings was used.
    /// </summary>
    private Part Part() => new Part(_view, new Identifier(7))
    {
        Attributes =
        {
            VisibleLines = { Color = DrawingColors.Blue },
            FaceHatch = { Name = "FACE", Color = DrawingHatchColors.Red },
            SectionFaceHatch = { Name = "SECTION", Color = DrawingHatchColors.Cyan }
        }
    };

    /// <summary>
    /// Flattens the points to x,y pairs so whole outlines compare as one array.
    /// </summary>
    private static double[] Coordinates(Polygon polygon) => polygon.Points.SelectMany(p => new[] { p.X, p.Y }).ToArray();

    [Fact]
    public void APartsPolygonWithAHole_GivesTheScaledOutlineWithThePartsHatch_AndTheHoleSolidWhite()
    {
        var outer = Loop(0, 0, 10, 0, 10, 6);
        outer.Segments.Add(new ArcPrimitive { StartPoint = new Vector2(0, 6), Bulge = 0.5 });
        var polygon = new PolygonPrimitive { OuterLoop = outer, InnerLoops = new List<LoopPrimitive> { Loop(2, 2, 4, 2, 4, 4) } };

        // The presentation's own CustomHatch colour 5 is set, yet the outline is expected to take
        // the part's FACE hatch instead.
        var children = Shows(Part(), Presentation(new CustomHatch { Color = 5 }, polygon)).GetChildren().Cast<Polygon>().ToList();

        Assert.Equal(2, children.Count);
        // Each input point is multiplied by 5, so (10,6) becomes (50,30). The arc's start point
        // closes the outline, and its bulge of 0.5 passes through unscaled.
        Assert.Equal(new double[] { 0, 0, 50, 0, 50, 30, 0, 30 }, Coordinates(children[0]));
        Assert.Equal(0.5, children[0].Bulge);
        Assert.Equal(DrawingColors.Blue, children[0].Attributes.Line.Color);
        Assert.Equal("FACE", children[0].Attributes.Hatch.Name);
        Assert.Equal(DrawingHatchColors.Red, children[0].Attributes.Hatch.Color);
        // The inner loop comes back as a second polygon, the hole, filled solid white and outlined
        // with the presentation's pen rather than the part's line colour.
        Assert.Equal(new double[] { 10, 10, 20, 10, 20, 20 }, Coordinates(children[1]));
        Assert.Equal("SOLID", children[1].Attributes.Hatch.Name);
        Assert.Equal(DrawingHatchColors.White, children[1].Attributes.Hatch.Color);
        Assert.Equal(DrawingColors.Green, children[1].Attributes.Line.Color);
    }

    [Fact]
    public void UnderASectionCutGroup_ThePartsSectionFaceHatchIsUsed()
    {
        var group = new PrimitiveGroup { Brush = new CustomHatch() };
        group.Primitives.Add(new PolygonPrimitive { OuterLoop = Loop(0, 0, 1, 0, 1, 1) });
        var presentation = Presentation(null, group);
        // SectionCut is set on the root, while the hatch brush sits on the nested group, so the
        // group type has to reach the polygon from above.
        presentation.GroupType = DetailGroupType.SectionCut;

        var polygon = (Polygon)Assert.Single(Shows(Part(), presentation).GetChildren());

        Assert.Equal("SECTION", polygon.Attributes.Hatch.Name);
        Assert.Equal(DrawingHatchColors.Cyan, polygon.Attributes.Hatch.Color);
    }

    [Fact]
    public void AGdiBrush_GivesAGdiHatchNamedAfterItsType()
    {
        var brush = new GdiBrush { Type = GdiBrushType.DiagonalCross, Color = 5 };
        var presentation = Presentation(brush, new PolygonPrimitive { OuterLoop = Loop(0, 0, 1, 0, 1, 1) });

        var polygon = (Polygon)Assert.Single(Shows(Part(), presentation).GetChildren());

        // The name is "GDI" followed by the brush type's enum name in capitals, and brush colour 5
        // is expected as DrawingHatchColors.Blue.
        Assert.Equal("GDIDIAGONALCROSS", polygon.Attributes.Hatch.Name);
        Assert.Equal(DrawingHatchColors.Blue, polygon.Attributes.Hatch.Color);
    }

    [Fact]
    public void AFourSegmentOutlineUnderAnAnnotation_IsSkipped()
    {
        // A four-point rectangle under a Text, as around an annotation, is expected to yield no
        // child at all.
        var frame = new PolygonPrimitive { OuterLoop = Loop(0, 0, 4, 0, 4, 2, 0, 2) };

        Assert.Empty(Shows(new Text(_view, new Point(), "A"), Presentation(null, frame)).GetChildren());
    }

    [Fact]
    public void AText_ComesBackUninsertedMovedAlongItsAngle()
    {
        var primitive = new TextPrimitive { Position = new Vector2(1, 2), Text = "AB", Height = 2, Font = "Arial", Angle = Math.PI / 2 };

        var text = (Text)Assert.Single(Shows(Part(), Presentation(null, primitive)).GetChildren());

        // Box 22 x 12 at 1:5 with a margin of 1: half the text's width (10) runs up the text's
        // axis, half its height (5) back along the sheet's X.
        Assert.Equal(0, text.InsertionPoint.X, 6);
        // Position (1,2) scales to (5,10). Adding 10 up gives Y 20, and taking 5 off X gives 0.
        Assert.Equal(20, text.InsertionPoint.Y, 6);
        // The primitive's π/2 radians come back as 90 degrees.
        Assert.Equal(90, text.Attributes.Angle, 6);
        Assert.Equal(DrawingColors.Green, text.Attributes.Font.Color);
        // The text is returned but never added to the view.
        Assert.DoesNotContain(text, _view.GetAllObjects());
    }

    [Fact]
    public void GetDrawingReportProperty_ReadsWhatTheDrawingHas()
    {
        var drawing = new Drawing();
        drawing.SetUserProperty("TITLE1", "Ground floor");
        var title = "";

        Assert.True(drawing.GetDrawingReportProperty("TITLE1", ref title));
        Assert.Equal("Ground floor", title);
        // A property the drawing lacks gives false. The value of title after that call is not
        // checked.
        Assert.False(drawing.GetDrawingReportProperty("TITLE2", ref title));
    }
}
