using System.Windows.Controls;
using Modules.VROAModule.ViewModels.Setup;

namespace Modules.VROAModule.Views.Setup
{
    /// <summary>
    /// The playlist setup dialog: the playlists, and the videos of the one selected.
    /// </summary>
    public partial class VRAPlaylistSetupView : UserControl
    {
        public VRAPlaylistSetupView(VRAPlaylistSetupViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
