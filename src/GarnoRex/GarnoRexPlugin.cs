/*
 * Draws a closed polygon in a Tekla drawing view around a picked reinforcement bar or bar group.
 * DefineInput runs the interactive pick and stores the chosen object with its view as the single
 * input. Run checks permission through Security and then passes that input to DrawOutline, which
 * reads bar geometry from the model, builds an outline from the bar end points, and has Place
 * insert it with the line type and colour held in PluginData. SetDefaultValues fills PluginData
 * from its Defaults table before drawing. Fnv1aHasher, outside the namespace, is a standalone
 * 32-bit string hash.
 */
namespace GarnoRex
{
    using pelnovel;
    using Tekla.Structures;
    using Tekla.Structures.Drawing;
    using Tekla.Structures.Model;
    using Tekla.Structures.Model.Operations;
    using Tekla.Structures.Drawing.Tools;
    using Tekla.Structures.Geometry3d;
    using Tekla.Structures.Plugins;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Tekla.Structures.Drawing.UI;
    using System.Reflection;

    [Plugin("GarnoRex")]
    [PluginUserInterface("GarnoRex.GarnoRex")]
    public class GarnoRexPlugin : DrawingPluginBase
    {
        /// <summary>
        /// The underscore fields back the public properties below and are hidden from debugger
        /// displays.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CSLocalization _csLocalization;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PluginData _data;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DrawingHandler _drawingHandler;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<InputDefinition> _inputList;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Model _model;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private View _view;

        /// <summary>
        /// Each plugin instance opens its own Model connection and a localization source under the
        /// plugin name, which supplies the prompt texts used by DefineInput.
        /// </summary>
        public GarnoRexPlugin(PluginData data)
        {
            Model = new Model();
            Data = data;

            CSLocalization = new CSLocalization("GarnoRex");
        }

        public CSLocalization CSLocalization
        {
            get => _csLocalization;
            set => _csLocalization = value;
        }

        public PluginData Data
        {
            get => _data;
            set => _data = value;
        }

        public DrawingHandler DrawingHandler { get => _drawingHandler; private set => _drawingHandler = value; }
        public List<InputDefinition> InputList { get => _inputList; private set => _inputList = value; }
        public Model Model
        {
            get => _model;
            set => _model = value;
        }

        public View View { get => _view; private set => _view = value; }

        /// <summary>
        /// Returns null when there is no drawing connection or no active drawing, and otherwise a
        /// list holding at most one input.
        /// </summary>
        public override List<InputDefinition> DefineInput()
        {
            InputList = null;

            DrawingHandler = new DrawingHandler();

            if (DrawingHandler.GetConnectionStatus() == false)
            {
                return InputList;
            }
            try
            {
                Drawing drawing = DrawingHandler.GetActiveDrawing();

                if (drawing == null)
                {
                    Operation.DisplayPrompt(CSLocalization.GetText("S2_NoActiveDrawing"));

                    return InputList;
                }

                InputList = new List<InputDefinition>();
                Picker picker = DrawingHandler.GetPicker();
                Tuple<DrawingObject, ViewBase> picked = null;
                // Loops until a ReinforcementBase is picked; any other object simply triggers
                // another pick.
                while (picked == null || !(picked.Item1 is ReinforcementBase))
                {
                    picked = picker.PickObject(CSLocalization.GetText("Pick Mesh"));
                    // Meshes are rejected with a prompt and picked is reset to null so the loop
                    // asks again.
                    if (picked.Item1 is Tekla.Structures.Drawing.ReinforcementMesh)
                    {
                        Operation.DisplayPrompt(CSLocalization.GetText("Pick single rebar"));
                        picked = null;
                    }
                }
                InputList.Add(InputDefinitionFactory.CreateInputDefinition(picked.Item2, picked.Item1));
            }
            catch (Exception ex)
            {
                // If picking throws, the list built so far is returned, which may be empty.
                ex.ToString();
            }

            return InputList;
        }

        /// <summary>
        /// Returns DrawOutline's result when permission is granted, true without drawing when it is
        /// not, and false after any exception.
        /// </summary>
        public override bool Run(List<InputDefinition> input)
        {
            try
            {
                Security security = Security.GetInstance();
                security.SecretProgramNameString = ResourceStrings.GetString(130801);
                security.SecretVersionNumberString = ResourceStrings.GetString(128872);

                if (true == security.ObtainPermission(true))
                {
                    return DrawOutline(input);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString() + "\n");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Outlines the picked bars in their view; Run calls it once the licence check grants
        /// permission.
        /// </summary>
        internal bool DrawOutline(List<InputDefinition> input)
        {
            DrawingHandler = new DrawingHandler();
            this.SetDefaultValues();

            // Only the first input is read.
            var sel_obj = InputDefinitionFactory.GetDrawingObject(input.First());
            var processing_object = sel_obj as ReinforcementBase;
            if (processing_object is null)
            {
                return false;
            }
            else if (processing_object is ReinforcementMesh)
            {
                return false;
            }
            // The two Begin calls here are balanced by the two End calls after the outline points
            // are added.
            var transform = new SetPlane(Model);


            transform.Begin(((View)processing_object.GetView()).DisplayCoordinateSystem);
            var geometries = new List<RebarGeometry>();

            // For a set group only the first SingleRebar's geometries are read; the identifiers
            // are resolved for all members.
            if (processing_object is ReinforcementSetGroup)
            {
                var rebars = new List<SingleRebar>();
                foreach (Identifier item in ((ReinforcementSetGroup)processing_object).GetModelIdentifiers())
                {
                    rebars.Add(Model.SelectModelObject(item) as SingleRebar);
                }
                geometries.AddRange(rebars.First().GetRebarGeometries(true).Cast<RebarGeometry>());


                var set = rebars.First().GetRebarSet();
                transform.Add(geometries.Select(x => x.Shape.Points.Cast<Point>().ToList()).ToList());
                transform.Begin(set.GetCoordinateSystem());

            }
            else
            {
                // A single bar or a whole RebarSet both resolve through Get_geometries.
                var modelObject = Model.SelectModelObject(processing_object.ModelIdentifier);
                geometries = Get_geometries(modelObject);
                var p_sel = geometries.SelectMany(x => x.Shape.Points.Cast<Point>()).ToList();

                transform.Add(p_sel);
                transform.Begin(modelObject.GetCoordinateSystem());
            }


            List<List<Point>> points = new List<List<Point>>();

            // The outline runs along the start points of every bar, then back along their end
            // points in reverse. Bars A, B and C with starts a0, b0, c0 and ends a1, b1, c1 give
            // a0, b0, c0, c1, b1, a1.
            var p_0 = geometries.Select(x => x.Shape.Points.Cast<Point>().First()).ToList();
            var p_1 = geometries.Select(x => x.Shape.Points.Cast<Point>().Last()).ToList();
            p_1.Reverse();
            p_0.AddRange(p_1);
            // The outline copies each point into a new Point, so it shares no Point objects with
            // the bar geometries.
            points.Add(p_0.Select(x => new Point(x)).ToList());



            transform.Add(points);

            transform.End();
            transform.End();

            // The outline is placed in the view of the picked object.
            Place(points, processing_object.GetView());

            return true;
        }

        /// <summary>
        /// Looks up a public static field of LineTypes by name, so "SolidLine" returns
        /// LineTypes.SolidLine. An unknown name makes GetField return null, the call on it throws,
        /// and the method falls back to LineTypes.UndefinedLine.
        /// </summary>
        static LineTypes String_to_LineType(string name)
        {
            try
            {
                return typeof(LineTypes).GetField(name, BindingFlags.Static | BindingFlags.Public).GetValue(null) as LineTypes;
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            return LineTypes.UndefinedLine;
        }
        /// <summary>
        /// Recurses through a RebarSet into its reinforcements and collects their geometries; any
        /// other model object yields an empty list.
        /// </summary>
        static List<Tekla.Structures.Model.RebarGeometry> Get_geometries(Tekla.Structures.Model.ModelObject modelObject)
        {
            var geometries = new List<Tekla.Structures.Model.RebarGeometry>();
            if (modelObject is Reinforcement)
            {
                geometries.AddRange(((Reinforcement)modelObject).GetRebarGeometries(true).Cast<RebarGeometry>());
            } else if (modelObject is RebarSet)
            {
                foreach (Reinforcement item in ((RebarSet)modelObject).GetReinforcements())
                {
                    geometries.AddRange(Get_geometries(item));
                }
            }

            return geometries;
        }
        /// <summary>
        /// Inserts one polygon per outline into the view.
        /// </summary>
        void Place(List<List<Point>> outlines, ViewBase view)
        {
            foreach (var outline in outlines)
            {
                PointList polygonPoints = new PointList();

                outline.ForEach(x => polygonPoints.Add(x));

                // Enum.Parse throws on a colour name that is not a DrawingColors member; that
                // exception reaches Run's catch, which returns false.
                Tekla.Structures.Drawing.Polygon polygon = new Tekla.Structures.Drawing.Polygon(view, polygonPoints)
                {
                    Attributes = { Line = { Color = (DrawingColors)Enum.Parse(typeof(DrawingColors), this.Data.LineColor), Type = String_to_LineType(this.Data.LineType) } }
                };

                polygon.Insert();
            }


        }




        /// <summary>
        /// For each public PluginData field whose double, string or int value IsDefaultValue
        /// accepts, writes a replacement value into Data. Fields of other types are left as they
        /// are.
        /// </summary>
        private void SetDefaultValues()
        {
            Action<FieldInfo, object> setField = (fieldInfo, v) =>
            {
                StructuresFieldAttribute sfa = null;
                try
                {
                    sfa = (StructuresFieldAttribute)fieldInfo.GetCustomAttribute(typeof(StructuresFieldAttribute));
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }

                // The Defaults entry is used only when the field's StructuresField name is a key
                // and the entry has the same type as the fallback. An empty LineType string falls
                // back to String.Empty, a string, so it becomes "SolidLine".
                if (sfa != null && PluginData.Defaults.ContainsKey(sfa.AttributeName) && PluginData.Defaults[sfa.AttributeName].GetType() == v.GetType())
                {
                    fieldInfo.SetValue(this.Data, PluginData.Defaults[fieldInfo.Name]);
                    return;
                }


                fieldInfo.SetValue(this.Data, v);
            };

            // Only public fields are visited, so the static Defaults dictionary is included; as a
            // Dictionary it matches none of the three value checks.
            var publicFields = typeof(PluginData).GetFields();

            foreach (var fieldInfo in publicFields)
            {
                var v = fieldInfo.GetValue(this.Data);

                if (v is double && this.IsDefaultValue((double)v))
                {
                    setField(fieldInfo, 0.0);
                    continue;
                }

                if (v is string && this.IsDefaultValue((string)v))
                {

                    setField(fieldInfo, String.Empty);
                    continue;
                }

                if (v is int && this.IsDefaultValue((int)v))
                {

                    setField(fieldInfo, 0);
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// Holds the plugin's line style settings under their StructuresField attribute names.
    /// </summary>
    public class PluginData
    {
        #region Fields
        [StructuresField("LineType")]
        public string LineType;

        [StructuresField("LineColor")]
        public string LineColor;


        /// <summary>
        /// Keys match the StructuresField names, and the values are names that String_to_LineType
        /// and Enum.Parse resolve.
        /// </summary>
        static public readonly System.Collections.Generic.Dictionary<string, object> Defaults = new System.Collections.Generic.Dictionary<string, object>{
                { "LineType", "SolidLine" },
                { "LineColor", "Yellow" },
            };
        #endregion
    }
}
internal sealed class Fnv1aHasher
{
    /// <summary>
    /// Returns 0 for null. Otherwise it starts from the 32-bit FNV-1a offset basis and, for each
    /// UTF-16 char, XORs it in and then multiplies by the FNV prime, with the uint product wrapping
    /// on overflow.
    /// </summary>
    internal static uint CalculateFnv1aHash(string value)
    {
        uint num = 0;
        if (value == null)
        {
            return num;
        }
        num = 2166136261u;
        foreach (char character in value)
        {
            num ^= character;
            num *= 16777619u;
        }
        return num;
    }
}
