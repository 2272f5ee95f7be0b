// Stand-in for the suite's shared enums (Common.Interfaces.Enums) and their helpers.
namespace Common.Interfaces.Enums
{
	public enum TestId
	{
		VROA,
		VRAConditioningTraditional,
		/// <summary>
		/// The name that the shown-tests list uses for the traditional VRA test.
		/// </summary>
		TraditionalVROA = VRAConditioningTraditional,
		PlaylistTest
	}

	public enum OutputType
	{
		InEar,
		Headphones,
		BoneConductor,
		FreeField
	}

	public enum SignalType
	{
		Continuous,
		WarbleTone,
		/// <summary>
		/// The name that the keyboard shortcut uses for the warble tone.
		/// </summary>
		Warble = WarbleTone,
		NBN,
		BBN,
		FWN,
		Speech,
		SpeechWeighted,
		Noise,
		Mic,
		MonitorMic,
		External
	}

	public enum PulseType
	{
		Continuous,
		Walk,
		Light
	}

	/// <summary>
	/// The weighting of the test levels.
	/// </summary>
	public enum TestAudioMode
	{
		Unweighted,
		AWeighted
	}

	/// <summary>
	/// The screens that show reward videos, as a mask.
	/// </summary>
	[System.Flags]
	public enum ScreenSide
	{
		None = 0,
		Left = 1,
		Right = 2,
		Center = 4,
		Both = Left | Right,
		All = Left | Right | Center
	}

	public static class ScreenSideExtensions
	{
		/// <summary>
		/// True when the two masks share a screen: a left screen plays for Left, Both and All.
		/// </summary>
		public static bool Includes(this ScreenSide screenSide, ScreenSide requested) => (screenSide & requested) != ScreenSide.None;
	}
}
