using System.Windows;
using Modules.VROAModule.ViewModels;

namespace Modules.VROAModule.Views
{
    /// <summary>
    /// The live monitor video window: the camera, recording, and the camera's property pages.
    /// </summary>
    public partial class VRAVideoView : Window
    {
        public VRAVideoView(VRAVideoViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // The camera needs the decorator's window, which exists once the window is loaded.
            Loaded += (sender, args) => viewModel.OnWindowLoaded(CameraHost);
        }
    }
}
