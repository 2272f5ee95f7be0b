using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Modules.VROAModule.ViewModels;

namespace Modules.VROAModule.Views.SidePanels
{
    /// <summary>
    /// The previous sessions as audiogram overlays: shown or not, previewed on hover, with their
    /// logs.
    /// </summary>
    public partial class VRAOverlays : UserControl
    {
        public VRAOverlays(BaseVRATestViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void OnSessionMouseEnter(object sender, MouseEventArgs e) => Preview(sender, true);

        private void OnSessionMouseLeave(object sender, MouseEventArgs e) => Preview(sender, false);

        private static void Preview(object sender, bool isPreview)
        {
            ((VRASessionViewModel)((FrameworkElement)sender).DataContext).PreviewSession(isPreview);
        }
    }
}
