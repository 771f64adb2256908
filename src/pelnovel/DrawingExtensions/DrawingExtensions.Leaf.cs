using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Drawing;
using Tekla.Structures.DrawingPresentationModel;

namespace pelnovel.DrawingExtensions
{
    public static partial class DrawingExtensions
    {
        private static List<DrawingObject> GetChildren(PrimitiveGroup primitive, PrimitiveGroup parentPrimitive, PrimitiveBase item,
            DrawingObject parent, ViewBase view)
        {
            // The presentation is in paper units: the view's scale (20 for 1:20) brings it to the
            // view's units; a view without a scale keeps them.
            double scaleFactor = view is View scaledView ? scaledView.Attributes.Scale : 1;

            if (item is PolygonPrimitive polygonPrimitive)
            {
                return Polygons(polygonPrimitive, primitive, parentPrimitive, parent, view, scaleFactor)?.Cast<DrawingObject>().ToList()
                    ?? new List<DrawingObject>();
            }
            if (item is TextPrimitive textPrimitive)
            {
                return new List<DrawingObject> { Text(primitive, textPrimitive, view, scaleFactor) };
            }
            return new List<DrawingObject>();
        }
    }
}
