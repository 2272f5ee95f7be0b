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
            // A context menu stands outside the view's tree, so it gets the view model itself and
            // the "dB..." button can open it before any right-click.
            LevelMenu.DataContext = viewModel;
        }
    }
}
