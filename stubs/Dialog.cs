// Stand-in for Tekla Structures (the host CAD program, not on these machines): the dialog side of
// its API. A dialog keeps the values that the host stores for the plug-in, by attribute.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Tekla.Structures.Dialog
{
    public class FormBase : Form
    {
        private readonly Dictionary<Control, object> _attributeValues = new Dictionary<Control, object>();

        public void SetAttributeValue(Control control, object value) => _attributeValues[control] = value;

        public T GetAttributeValue<T>(Control control) => _attributeValues.TryGetValue(control, out var value) ? (T)value : default(T);
    }

    public class StructuresDialogAttribute : Attribute
    {
        public StructuresDialogAttribute(string attributeName, Type attributeType) { AttributeName = attributeName; }
        public string AttributeName { get; }
    }

    /// <summary>A plug-in's WPF dialog: Apply and Modify store the DataContext's [StructuresDialog]
    /// values by attribute name, for the plug-in's [StructuresField] fields of those names.</summary>
    public class PluginWindowBase : System.Windows.Window
    {
        public Dictionary<string, object> StoredValues { get; } = new Dictionary<string, object>();

        public void Apply() => Store();

        public void Modify() => Store();

        private void Store()
        {
            foreach (var property in DataContext.GetType().GetProperties())
            {
                var attribute = property.GetCustomAttribute<StructuresDialogAttribute>();
                if (attribute != null)
                    StoredValues[attribute.AttributeName] = property.GetValue(DataContext);
            }
        }
    }
}

namespace Tekla.Structures.Datatype
{
    public class String { }
}
