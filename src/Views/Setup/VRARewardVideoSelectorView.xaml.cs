using System.Windows.Controls;

namespace Modules.VROAModule.Views.Setup
{
    /// <summary>
    /// The library's videos, ticked when they are in the playlist; its dialog is its DataContext.
    /// </summary>
    public partial class VRARewardVideoSelectorView : UserControl
    {
        public VRARewardVideoSelectorView()
        {
            InitializeComponent();
        }
    }
}
