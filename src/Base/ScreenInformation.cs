using System.Linq;
using System.Windows.Forms;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.Base
{
	/// <summary>
	/// One monitor that can show reward videos, known by its device name, and the side of the child
	/// that it is assigned to. Name and side are kept with the screen settings.
	/// </summary>
	public class ScreenInformation : PropertyChangeHelper
	{
		#region Private Fields

		private string m_screenName;
		private ScreenSide m_screenSide;
		private bool? m_isAvailable;

		#endregion Private Fields

		#region Constructors

		public ScreenInformation()
		{
		}

		public ScreenInformation(ScreenSide screenSide, string screenName)
		{
			m_screenSide = screenSide;
			m_screenName = screenName;
		}

		#endregion Constructors

		#region Public Properties

		/// <summary>
		/// The monitor's device name, for example \\.\DISPLAY2.
		/// </summary>
		public string ScreenName
		{
			get => m_screenName;
			set => SetProperty(value, ref m_screenName);
		}

		public ScreenSide ScreenSide
		{
			get => m_screenSide;
			set => SetProperty(value, ref m_screenSide);
		}

		/// <summary>
		/// The connected monitor of this name, or null while it is not connected.
		/// </summary>
		[JsonIgnore]
		public Screen Screen => Screen.AllScreens.FirstOrDefault(s => s.DeviceName == ScreenName);

		/// <summary>
		/// True while the monitor is connected. A screen that stands for no monitor of its own (a
		/// button for all screens, say) is given its value instead.
		/// </summary>
		[JsonIgnore]
		public bool IsAvailable
		{
			get => m_isAvailable ?? Screen != null;
			set => m_isAvailable = value;
		}

		#endregion Public Properties

		#region Public Methods

		public bool IsAssigned()
		{
			return ScreenSide != ScreenSide.None;
		}

		public override string ToString()
		{
			return ScreenName;
		}

		#endregion Public Methods
	}
}
