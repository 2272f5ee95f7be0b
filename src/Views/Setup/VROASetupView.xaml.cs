/*
 * Builds the setup page's controls from its markup and binds them to the view model that
 * VROASetupViewModel.GenerateView passes in.
 */
using System.Windows.Controls;
using Modules.VROAModule.ViewModels.Setup;

namespace Modules.VROAModule.Views.Setup
{
    /// <summary>
    /// The module's setup page.
    /// </summary>
    public partial class VROASetupView : UserControl
    {
        public VROASetupView(VROASetupViewModel viewModel)
        {
            InitializeComponent();
            // The page's markup bindings read from this view model.
            DataContext = viewModel;
        }
    }
}
