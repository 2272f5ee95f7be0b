// Stand-in for the suite's icons (Common.Icons): a symbol of the Segoe MDL2 Assets font each.
using System.Windows.Controls;
using System.Windows.Media;

namespace Common.Icons
{
	public class Icon : TextBlock
	{
		protected Icon(string symbol)
		{
			Text = symbol;
			FontFamily = new FontFamily("Segoe MDL2 Assets");
			FontSize = 16;
		}
	}

	public class VoVideoIcon : Icon
	{
		public VoVideoIcon() : base("\uE714") { }
	}

	public class LogIcon : Icon
	{
		public LogIcon() : base("\uE8A5") { }
	}

	public class ControlsIcon : Icon
	{
		public ControlsIcon() : base("\uE713") { }
	}

	public class Eye : Icon
	{
		public Eye() : base("\uE7B3") { }
	}

	public class EditIconLight : Icon
	{
		public EditIconLight() : base("\uE70F") { }
	}
}
