using Common.Config.Attributes;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.Base
{
	/// <summary>
	/// The monitors that show reward videos, with the sides assigned to them, and how the video
	/// windows are drawn.
	/// </summary>
	public class BaseScreenSettings : PropertyChangeHelper
	{
		#region Private Fields

		private bool m_forceSoftwareRendering;

		#endregion Private Fields

		#region Public Properties

		/// <summary>
		/// Every monitor met so far, connected or not, with its stored side.
		/// </summary>
		public ObservableCollection<ScreenInformation> Screens { get; set; } = new ObservableCollection<ScreenInformation>();

		/// <summary>
		/// Draws the video windows without the graphics card, for cards that fail to show video.
		/// </summary>
		[Group(nameof(Resources.VROATestSettings))]
		[Label(nameof(VRAResources.VRAForceSoftwareRendering), typeof(VRAResources))]
		public bool ForceSoftwareRendering
		{
			get => m_forceSoftwareRendering;
			set => SetProperty(value, ref m_forceSoftwareRendering);
		}

		#endregion Public Properties
	}
}
