using System.Windows.Controls;
using Modules.VROAModule.ViewModels.Setup;

namespace Modules.VROAModule.Views.Setup
{
    /// <summary>
    /// The reward video library: its videos, and adding, editing and deleting them.
    /// </summary>
    public partial class VRAVideoSetupView : UserControl
    {
        public VRAVideoSetupView(VRAVideoSetupViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
