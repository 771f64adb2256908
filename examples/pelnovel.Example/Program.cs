// pelnovel's example, on the Tekla Structures stand-in in stubs/: first a drawing part exploded
// into drawing objects and a drawing's report property, printed; then a dialog whose two number
// boxes carry the colour palette, with the dialog's attribute values shown under them.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using pelnovel;
using pelnovel.DrawingExtensions;
using Tekla.Common.Geometry;
using Tekla.Structures;
using Tekla.Structures.Dialog;
using Tekla.Structures.DrawingPresentationModel;
using Tekla.Structures.DrawingPresentationModelInterface;
using TSD = Tekla.Structures.Drawing;
using TSG = Tekla.Structures.Geometry3d;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        PrintChildren();
        Application.Run(Dialog());
    }

    private static void PrintChildren()
    {
        // A part in a 1:10 view. Its presentation: a group with a custom-hatch brush holding a
        // 40 x 20 polygon with a 10 x 10 hole, and a text turned 30 degrees.
        var view = new TSD.View(new TSG.CoordinateSystem(), 10);
        var part = new TSD.Part(view, new Identifier(1))
        {
            Attributes =
            {
                VisibleLines = { Color = TSD.DrawingColors.Blue },
                FaceHatch = { Name = "ANSI31", Color = TSD.DrawingHatchColors.Red, BackgroundColor = TSD.DrawingHatchColors.White }
            }
        };
        var outline = new PolygonPrimitive { InnerLoops = new List<LoopPrimitive> { new LoopPrimitive() } };
        foreach (var corner in new[] { new Vector2(0, 0), new Vector2(40, 0), new Vector2(40, 20), new Vector2(0, 20) })
        {
            outline.OuterLoop.Segments.Add(new LinePrimitive { StartPoint = corner });
            outline.InnerLoops[0].Segments.Add(new LinePrimitive { StartPoint = new Vector2(15 + corner.X / 4, 5 + corner.Y / 2) });
        }
        var presentation = new Segment { Pen = { LineColor = (int)TSD.DrawingColors.Green }, Brush = new CustomHatch { Color = 5, HatchPatternAngle = new Angle(45) } };
        presentation.Primitives.Add(outline);
        presentation.Primitives.Add(new TextPrimitive { Position = new Vector2(2, 25), Text = "P1", Height = 2.5, Font = "Arial", Angle = Math.PI / 6 });
        new Connection().Service.SetObjectPresentation(part.GetIdentifier().ID, presentation);

        foreach (var child in part.GetChildren())
        {
            if (child is TSD.Polygon polygon)
            {
                var hatch = polygon.Attributes.Hatch;
                Console.WriteLine($"Polygon {string.Join(" ", polygon.Points)}, line {polygon.Attributes.Line.Color}, hatch {hatch.Name} {hatch.Color} on {hatch.BackgroundColor}");
            }
            else if (child is TSD.Text text)
            {
                Console.WriteLine($"Text \"{text.TextString}\" at {text.InsertionPoint}, angle {text.Attributes.Angle:0.##}");
            }
        }

        var drawing = new TSD.Drawing();
        drawing.SetUserProperty("TITLE1", "Ground floor");
        var title = string.Empty;
        Console.WriteLine(drawing.GetDrawingReportProperty("TITLE1", ref title) ? "TITLE1: " + title : "TITLE1: none");
    }

    private static Form Dialog()
    {
        // The first box allows black and holds a colour at start; the second does not allow black.
        var dialog = new FormBase { Text = "pelnovel palette", Width = 300, Height = 160 };
        var first = new TextBox { Name = "textBox1", Text = "6", Left = 10, Top = 10, Width = 120 };
        var second = new TextBox { Name = "textBox2", Left = 10, Top = 40, Width = 120 };
        var attributes = new Label { Left = 10, Top = 70, Width = 270, Height = 40 };
        dialog.Controls.AddRange(new Control[] { first, second, attributes });
        new TeklaPalette { Dialog = dialog, UsedTextBox01 = first, UsedTextBox02 = second, UsedBlack02 = false };

        Application.Idle += (sender, e) =>
        {
            var shown = $"Attributes: textBox1 = {dialog.GetAttributeValue<object>(first)}, textBox2 = {dialog.GetAttributeValue<object>(second)}";
            if (attributes.Text != shown)
            {
                attributes.Text = shown;
            }
        };
        return dialog;
    }
}
