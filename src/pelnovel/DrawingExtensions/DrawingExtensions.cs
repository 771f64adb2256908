/*
 * Rebuilds a Tekla drawing object's on-screen presentation as separate, editable drawing objects.
 * The public GetChildren reads the object's identifier through reflection, fetches its
 * presentation segment from a Connection service, and walks the nested primitive groups and loops
 * recursively. Geometry is scaled to drawing points, and nulls are filtered out as results are
 * collected. Polygons and Text turn individual primitives into Polygon and Text objects, and
 * SetPolygonHatch and SetHatch map each primitive group's brush, or a part's own hatch, onto
 * polygon hatch attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tekla.Common.Geometry;
using Tekla.Structures;
using Tekla.Structures.Drawing;
using Tekla.Structures.DrawingPresentationModel;
using Tekla.Structures.DrawingPresentationModelInterface;
using Point = Tekla.Structures.Geometry3d.Point;
using Segment = Tekla.Structures.DrawingPresentationModel.Segment;
namespace pelnovel.DrawingExtensions
{
    public static partial class DrawingExtensions
    {
        /// <summary>
        /// Builds children in the object's own view, so every created object belongs to the same
        /// view as its source.
        /// </summary>
        public static List<DrawingObject> GetChildren(this DrawingObject drawingObject)
        {
            return drawingObject.
                GetPrimitive().
                GetChildren(drawingObject, drawingObject.GetView());
        }

        public static bool GetDrawingReportProperty<ResultType>(this Drawing drawing, string property, ref ResultType result)
        {
            return Drawings.GetDrawingReportProperty(drawing, property, ref result);
        }

        /// <summary>
        /// Identifier is not public on DatabaseObject, so it is read by reflection. If the property
        /// cannot be found, a new Identifier is returned instead of null.
        /// </summary>
        public static Identifier GetIdentifier(this DatabaseObject databaseObject)
        {
            var propertyInfo = typeof(DatabaseObject)
                .GetProperty("Identifier", BindingFlags.Instance | BindingFlags.NonPublic);
            if (propertyInfo != null)
                return propertyInfo.GetValue(databaseObject, null) as Identifier;

            return new Identifier();
        }

        public static Segment GetPrimitive(this DatabaseObject databaseObject)
        {
            // Each call opens a new Connection, so every GetPrimitive call makes its own service
            // request.
            var connection = new Connection();
            return connection.Service.GetObjectPresentation(databaseObject.GetIdentifier().ID);
        }

        /// <summary>
        /// Returns null, not an empty list, for annotation parents whose outer loop has exactly
        /// four segments. Otherwise it returns the outer polygon first, followed by one polygon per
        /// inner loop.
        /// </summary>
        private static List<Polygon> Polygons(PolygonPrimitive polygonPrimitive, PrimitiveGroup primitiveGroup, PrimitiveGroup parentPrimitive, DrawingObject parent,
            ViewBase view,
            double scaleFactor)
        {
            var isAnnotation = new List<Type> { typeof(Text), typeof(MarkBase), typeof(SectionMarkBase), typeof(DetailMark), typeof(WeldMark), typeof(DimensionBase) }.
                Any(type => type.IsAssignableFrom(parent.GetType()));
            if (isAnnotation &&
                polygonPrimitive.OuterLoop.Segments.Count() == 4)
            {
                return null;
            }

            var points = new PointList();
            // Only the last non-zero arc bulge survives. For arcs with bulges 0.3 and then 0.5,
            // the polygon gets 0.5. Only segment start points are collected, so the loop's closing
            // point is not repeated.
            double bulge = 0;
            foreach (var segment in polygonPrimitive.OuterLoop.Segments)
            {
                if (segment is ArcPrimitive arc && Compare.NZ(arc.Bulge))
                    bulge = arc.Bulge;
                points.Add(segment.StartPoint.ToDrawingPoint(scaleFactor));
            }

            // The outer outline is drawn white, but SetPolygonHatch may recolour it for parts with
            // custom hatches.
            var polygon = new Polygon(view, points)
            {
                Bulge = bulge,
                Attributes =
                {
                    Line = {Color = DrawingColors.White}
                }
            };
            // Hatch is set after construction because it depends on the group brush, the parent
            // type and the parent group type.
            SetPolygonHatch(polygon, parent, primitiveGroup, parentPrimitive);
            var polys = new List<Polygon> { polygon };

            
            // A null InnerLoops collection is treated as having no holes.
            foreach(var innerPoly in polygonPrimitive.InnerLoops ?? Enumerable.Empty<LoopPrimitive>())
            {
                var innerPoints = new PointList();
                double innerBulge = 0;
                foreach (var segment in innerPoly.Segments)
                {
                    if (segment is ArcPrimitive arc && Compare.NZ(arc.Bulge))
                        innerBulge = arc.Bulge;
                    innerPoints.Add(segment.StartPoint.ToDrawingPoint(scaleFactor));
                }

                // Inner loops use the same start-point and last-bulge rules as the outer loop.
                var innerPolygon = new Polygon(view, innerPoints);
                // Inner polygons are filled solid white. Their line colour comes from the group
                // pen only when a group is given.
                innerPolygon.Attributes.Hatch.Name = "SOLID";
                innerPolygon.Attributes.Hatch.Color = DrawingHatchColors.White;
                innerPolygon.Bulge = innerBulge;
                if (primitiveGroup != null)
                {
                    innerPolygon.Attributes.Line.Color = (DrawingColors)primitiveGroup.Pen.LineColor;
                }
                polys.Add(innerPolygon);
            }
            return polys;
        }

        /// <summary>
        /// The text is inserted only long enough to measure its bounding box. It is then deleted,
        /// so the returned object is not in the drawing and must be inserted again by whoever uses
        /// it.
        /// </summary>
        private static Text Text(PrimitiveGroup primitiveGroup, TextPrimitive textPrimitive, ViewBase view,
            double scaleFactor)
        {
            var text = new Text(view, textPrimitive.Position.ToDrawingPoint(scaleFactor),
                                      textPrimitive.Text)
            {
                Attributes =
                                  {
                                      PlacingAttributes =
                                      {
                                          IsFixed = true 
                                      },
                                      Frame =
                                      {
                                          Type = FrameTypes.None
                                      }
                                  }
            };
            text.Attributes.UseWordWrapping = false;

            if (primitiveGroup != null)
            {
                // With a group, the font colour comes from the pen. Without one, only the font
                // name and height change and the other font defaults stay.
                text.Attributes.Font = new FontAttributes((DrawingColors) primitiveGroup.Pen.LineColor,
                                                              textPrimitive.Height, textPrimitive.Font, false, false);
            }
            else
            {
                text.Attributes.Font.Name = textPrimitive.Font;
                text.Attributes.Font.Height = textPrimitive.Height;
            }
            text.Insert();
            var rectBounding = text.GetAxisAlignedBoundingBox();
            // The angle is applied only after this measurement, so the box is taken from the
            // unrotated text. Example: box width 40, box height 6, text height 2.5 and scale 2
            // give an extra height of 6 − 5 = 1. That yields a width correction of 0.5·(40 − 1) =
            // 19.5 and a height correction of 2.5.
            double widthCorrection = 0.5 * (rectBounding.Width -
                                            (rectBounding.Height - textPrimitive.Height * scaleFactor));
            double heightCorrection = 0.5 * textPrimitive.Height * scaleFactor;
            // The correction vector is rotated by the text angle, in radians. At angle 0 the
            // example shifts the insertion point by (19.5, 2.5).
            var newX = Math.Cos(textPrimitive.Angle) * widthCorrection -
                       Math.Sin(textPrimitive.Angle) * heightCorrection;
            var newY = Math.Sin(textPrimitive.Angle) * widthCorrection +
                       Math.Cos(textPrimitive.Angle) * heightCorrection;
            // The drawing API expects degrees, while the primitive stores radians.
            text.Attributes.Angle = textPrimitive.Angle * Constants.RAD_TO_DEG;
            text.InsertionPoint += new Point(newX, newY);

            text.Delete();

            return text;
        }

        /// <summary>
        /// In the recursion, a nested group becomes current and this group becomes its parent
        /// group. A loop keeps this group as current and passes the existing parent group down
        /// unchanged.
        /// </summary>
        private static List<DrawingObject> GetChildren(this PrimitiveGroup primitive, DrawingObject parent,
            ViewBase view, PrimitiveGroup parentPrimitive = null)
        {
            var children = new List<DrawingObject>();
            foreach (PrimitiveBase item in primitive.Primitives)
            {
                if (item is PrimitiveGroup)
                {
                    children.AddRange(((PrimitiveGroup)item).GetChildren(parent, view, primitive).Where(c => c != null));
                }
                else if (item is LoopPrimitive)
                {
                    children.AddRange(((LoopPrimitive)item).GetChildren(primitive, parent, view, parentPrimitive).Where(c => c != null));
                }
                else
                {
                    children.AddRange(GetChildren(primitive, parentPrimitive, item, parent, view).Where(c => c != null));
                }
            }

            return children;
        }

        private static List<DrawingObject> GetChildren(this LoopPrimitive loop, PrimitiveGroup currentPrimitive, DrawingObject parent,
            ViewBase view, PrimitiveGroup parentPrimitive)
        {
            var children = new List<DrawingObject>();
            
            // Segments that are not PrimitiveBase are skipped. The rest are dispatched exactly as
            // items of a group are.
            foreach (var item in loop.Segments.Where(s => s is PrimitiveBase))
            {
                var currentSegment = ((PrimitiveBase)item);
                if (currentSegment is PrimitiveGroup)
                {
                    children.AddRange(((PrimitiveGroup)currentSegment).GetChildren(parent, view, currentPrimitive).Where(c => c != null));
                }
                else if (currentSegment is LoopPrimitive)
                {
                    children.AddRange(((LoopPrimitive)currentSegment).GetChildren(currentPrimitive, parent, view, parentPrimitive).Where(c => c != null));
                }
                else
                {
                    children.AddRange(GetChildren(currentPrimitive, parentPrimitive, currentSegment, parent, view).Where(c => c != null));
                }
            }

            return children;
        }

        /// <summary>
        /// A null brush leaves the hatch untouched. Brush colours are cast numerically to
        /// DrawingHatchColors.
        /// </summary>
        private static void SetHatch(Brush brush, GraphicObjectHatchAttributes hatch)
        {
            if (brush == null) return;

            if (brush is CustomHatch customHatchBrush)
            {
                // Custom hatches are named SOLID even though their angle, offset and scale are
                // copied across.
                hatch.Name = "SOLID";
                hatch.Color = (DrawingHatchColors)customHatchBrush.Color;
                hatch.BackgroundColor = (DrawingHatchColors)customHatchBrush.BackgroundColor;
                hatch.DrawBackgroundColor = false;
                hatch.Angle = customHatchBrush.HatchPatternAngle.Degrees;
                hatch.OffsetX = customHatchBrush.PatternOffset.X;
                hatch.OffsetY = customHatchBrush.PatternOffset.Y;
                hatch.ScaleX = customHatchBrush.PatternScaleVector.X;
                hatch.ScaleY = customHatchBrush.PatternScaleVector.Y;
            }
            else if (brush is GdiBrush gdiBrush)
            {
                // GDI brushes map to hatch names formed from "GDI" plus the upper-cased
                // GdiBrushType name.
                hatch.Name = "GDI" + Enum.GetName(typeof(GdiBrushType), gdiBrush.Type).ToUpper();
                hatch.Color = (DrawingHatchColors)gdiBrush.Color;
                hatch.BackgroundColor = DrawingHatchColors.White;
                hatch.DrawBackgroundColor = false;
            }
            else
            {
                hatch.Name = "SOLID";
                hatch.Color = (DrawingHatchColors)brush.Color;
            }
        }

        /// <summary>
        /// Nothing is changed when the primitive group is null. Otherwise the brush hatch is
        /// applied first and may then be overridden.
        /// </summary>
        private static void SetPolygonHatch(Polygon polygon, DrawingObject parent, PrimitiveGroup primitive,
            PrimitiveGroup parentPrimitive)
        {
            if (primitive != null)
            {
                var brush = primitive.Brush;
                var hatch = polygon.Attributes.Hatch;
                SetHatch(brush, hatch);

                HatchAttributes definedHatch = null;

                // A part drawn with a custom hatch uses the part's own outline colour and hatch
                // instead of the brush.
                if (parent is Part && primitive.Brush is CustomHatch)
                {
                    polygon.Attributes.Line.Color = ((Part)parent).Attributes.VisibleLines.Color;
                    // With no parent group, the type defaults to Coordinate, so the part's face
                    // hatch is used. Only a SectionCut parent group selects the section-face
                    // hatch.
                    switch (parentPrimitive != null ? parentPrimitive.GroupType : DetailGroupType.Coordinate)
                    {
                        case DetailGroupType.SectionCut:
                            definedHatch = ((Part)parent).Attributes.SectionFaceHatch;
                            break;
                        default:
                            definedHatch = ((Part)parent).Attributes.FaceHatch;
                            break;
                    }
                }


                // The override copies name and colours only. Angle, offset and scale set by
                // SetHatch stay in place.
                if (definedHatch != null)
                {
                    polygon.Attributes.Hatch.Name = definedHatch.Name;
                    polygon.Attributes.Hatch.Color = definedHatch.Color;
                    polygon.Attributes.Hatch.BackgroundColor = definedHatch.BackgroundColor;
                    polygon.Attributes.Hatch.DrawBackgroundColor = definedHatch.DrawBackgroundColor;
                }
            }
        }

        /// <summary>
        /// Scales X and Y by the same factor and uses only those two coordinates.
        /// </summary>
        private static Point ToDrawingPoint(this Vector2 point, double factor)
        {
            return new Point(point.X * factor, point.Y * factor);
        }
    }
}
