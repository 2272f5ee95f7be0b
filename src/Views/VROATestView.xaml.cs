using System.Windows.Controls;
using Modules.VROAModule.ViewModels;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// The view of both VRA tests: start and stop, device and reward state, the audiograms with
    /// their legends, and the traditional test's reward, tone and point controls.
    /// </summary>
    public partial class VROATestView : UserControl
    {
        public VROATestView(BaseVRATestViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
