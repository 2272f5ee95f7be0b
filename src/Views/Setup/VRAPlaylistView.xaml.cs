using System.Windows.Controls;

namespace Modules.VROAModule.Views.Setup
{
    /// <summary>
    /// The name of a playlist to add or rename; its dialog is its DataContext.
    /// </summary>
    public partial class VRAPlaylistView : UserControl
    {
        public VRAPlaylistView()
        {
            InitializeComponent();
        }
    }
}
