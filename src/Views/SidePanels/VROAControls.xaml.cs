using System.Windows.Controls;
using Modules.VROAModule.ViewModels;

namespace Modules.VROAModule.Views.SidePanels
{
    /// <summary>
    /// The test's controls: output, ear, playlist and reward video.
    /// </summary>
    public partial class VROAControls : UserControl
    {
        public VROAControls(BaseVRATestViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
