// Stand-in for the suite's shared enums (Common.Interfaces.Enums) and their helpers.
namespace Common.Interfaces.Enums
{
	public enum ModuleId
	{
		VROA,
		/// <summary>
		/// The names that the session list and the traditional test use for this module's sessions.
		/// </summary>
		VRA = VROA,
		VROAConditioning = VROA
	}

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

		/// <summary>
		/// The VROA application's monitor number: 0 left, 1 right, 2 both.
		/// </summary>
		public static ScreenSide ToScreenSide(this int monitor) => monitor == 0 ? ScreenSide.Left : monitor == 1 ? ScreenSide.Right : ScreenSide.Both;
	}

	/// <summary>
	/// The ear tested. Left, Right and Binaural are numbered as the VROA application numbers its
	/// ears.
	/// </summary>
	public enum Earside
	{
		Left = 0,
		Right = 1,
		Binaural = 2,
		Both = 3,
		AllOpaque = 4,
		/// <summary>
		/// No side given: a sound for no ear in particular.
		/// </summary>
		PlaySound = -1
	}

	public static class EarsideExtensions
	{
		/// <summary>
		/// The audiogram index: 0 left, 1 right, 2 both.
		/// </summary>
		public static Earside ToEarside(this int index) => index == 0 ? Earside.Left : index == 1 ? Earside.Right : Earside.Both;

		/// <summary>
		/// The slot of a per-ear pair: 1 for the right ear, 0 otherwise.
		/// </summary>
		public static int Index(this Earside earside) => earside == Earside.Right ? 1 : 0;

		public static Earside Opposite(this Earside earside) => earside == Earside.Left ? Earside.Right : earside == Earside.Right ? Earside.Left : earside;

		public static bool IsDualSide(this Earside earside) => earside == Earside.Both || earside == Earside.Binaural || earside == Earside.AllOpaque;

		/// <summary>
		/// True when the two sides share an ear.
		/// </summary>
		public static bool IsIntersected(this Earside earside, Earside other) => earside == other || earside.IsDualSide() || other.IsDualSide();
	}

	public enum AudioMode
	{
		Air,
		Manual,
		HL,
		SPL,
		dBA
	}

	public enum ThresholdType
	{
		Standard,
		AC,
		BC
	}

	public enum AudStatus
	{
		Response,
		Heard,
		NotHeard,
		Timeout,
		CpOff
	}

	public enum TransducerType
	{
		Invalid,
		Air,
		Bone,
		FF
	}

	public enum TransducerSubType
	{
		None,
		Headphone,
		Insert
	}

	public enum InputType
	{
		None,
		Mic1,
		Mic2,
		External1,
		External2
	}

	public enum FrequencyRange
	{
		Standard,
		HighFrequency,
		BC
	}

	public enum CustomSignalType
	{
		Masking,
		WB
	}

	/// <summary>
	/// The keyboard and remote commands that a test is handed.
	/// </summary>
	public enum Commands
	{
		Test,
		StopTest,
		PatientResponded,
		TestButton,
		TestOn,
		ReverseInterrupt,
		ReverseInterruptOff,
		PatientResponseOn,
		IncreaseFrequency,
		DecreaseFrequency,
		DeleteData,
		DeleteSessionData,
		ReverseRecord,
		ForwardRecord,
		ReverseRecordOR,
		ForwardRecordOR,
		PlayVideoMiddle,
		PlayVideoLeftScreen,
		PlayVideoRightScreen,
		PlayVideoCenterScreen,
		PlayVideoAllScreens,
		StopVideo,
		ChangeSignalType,
		ToggleLeftRightEars
	}

	public static class SignalExtensions
	{
		public static bool IsFF(this TransducerType type) => type == TransducerType.FF;

		public static bool IsFreeField(this OutputType type) => type == OutputType.FreeField;

		public static bool IsPulsed(this PulseType type) => type != PulseType.Continuous;

		public static bool IsMicrophone(this SignalType type) => type == SignalType.Mic || type == SignalType.MonitorMic;

		public static bool IsStereo(this SignalType type) => type == SignalType.External;

		/// <summary>
		/// The input that feeds the signal's channel 0 or 1; None for a signal made by the audiometer.
		/// </summary>
		public static InputType ToInputType(this SignalType type, int index)
		{
			if (type.IsMicrophone()) return index == 0 ? InputType.Mic1 : InputType.Mic2;
			if (type == SignalType.External) return index == 0 ? InputType.External1 : InputType.External2;
			return InputType.None;
		}

		/// <summary>
		/// A-weighting applies to free field alone; all else is in dB HL.
		/// </summary>
		public static AudioMode ToAudioMode(this TestAudioMode mode, OutputType outputType)
		{
			return mode == TestAudioMode.AWeighted && outputType.IsFreeField() ? AudioMode.dBA : AudioMode.HL;
		}
	}
}
