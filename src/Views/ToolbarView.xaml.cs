using System.Windows.Controls;
using Modules.VROAModule.ViewModels;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// The module's toolbar: a button for each of its actions.
    /// </summary>
    public partial class ToolbarView : UserControl
    {
        public ToolbarView(VROAViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
