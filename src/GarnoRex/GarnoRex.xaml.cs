using System.Windows;
using Tekla.Structures.Dialog;

namespace GarnoRex
{
    /// <summary>
    /// The plug-in's dialog: line colour and line type, stored under the attribute names that
    /// PluginData's fields read.
    /// </summary>
    public partial class GarnoRex : PluginWindowBase
    {
        public GarnoRex(GarnoRexViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            Apply();
            Close();
        }

        private void ApplyClick(object sender, RoutedEventArgs e)
        {
            Apply();
        }

        private void ModifyClick(object sender, RoutedEventArgs e)
        {
            Modify();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
