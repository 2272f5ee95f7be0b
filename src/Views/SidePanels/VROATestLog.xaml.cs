using System.Windows.Controls;
using Modules.VROAModule.ViewModels;

namespace Modules.VROAModule.Views.SidePanels
{
    /// <summary>
    /// The VROA test's log, and the button that clears it.
    /// </summary>
    public partial class VROATestLog : UserControl
    {
        public VROATestLog(BaseVRATestViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
