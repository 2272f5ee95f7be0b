using System.Windows.Controls;
using Modules.VROAModule.ViewModels.Setup;

namespace Modules.VROAModule.Views.Setup
{
    /// <summary>
    /// A reward video's name and file.
    /// </summary>
    public partial class VRAVideoDetailsView : UserControl
    {
        public VRAVideoDetailsView(VRAVideoDetailsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
