// Stand-in for the external VROA application and its wrapper (Modules.VROA.VROAWrapper), another
// program. The stand-in connects nowhere: it keeps what the module sets on it, and raises the
// application's events when a caller asks it to.
using System;

namespace Modules.VROA.VROAWrapper
{
	public enum VROAEventType
	{
		Unknown,
		Connected,
		ConnectionFailed,
		Disconnected,
		TestStarted,
		TestFinished,
		TestMode
	}

	public enum VROAStimulusType
	{
		Tone,
		Warble,
		NarrowBandNoise
	}

	public enum VROATransducerType
	{
		Insert,
		Headphone,
		Bone,
		FF
	}

	/// <summary>
	/// The application's test phases.
	/// </summary>
	public enum TestModeEntry
	{
		Conditioning,
		Testing
	}

	/// <summary>
	/// An event of the application; the answer goes back to it.
	/// </summary>
	public delegate int VROAEventHandler(VROAEventType eventType, int param);

	/// <summary>
	/// Present a stimulus: ear 0 left, 1 right, 2 binaural; frequency in Hz; level in dB.
	/// </summary>
	public delegate void VROAPresentStimulusHandler(VROAStimulusType stimulusType, int ear, int frequency, int level, int msDuration);

	/// <summary>
	/// Present a reward: the video's index in the playlist.
	/// </summary>
	public delegate void VROAPresentRewardHandler(int rewardId, int msDuration);

	/// <summary>
	/// Present a reward on a monitor: 0 left, 1 right, 2 both.
	/// </summary>
	public delegate void VROAPresentReward2MonitorsHandler(int rewardId, int msDuration, int screenSide);

	/// <summary>
	/// The thresholds of the eight test frequencies (999 where there is none) and the test log.
	/// </summary>
	public delegate void VROASaveResultsHandler(int[] leftThresholds, int[] rightThresholds, string log);

	public class VROAWrapper
	{
		public event VROAEventHandler VROAEvent;

		public event VROAPresentStimulusHandler VROAPresentStimulus;

		public event VROAPresentRewardHandler VROAPresentReward;

		public event VROAPresentReward2MonitorsHandler VROAPresentReward2Monitors;

		public event VROASaveResultsHandler VROASaveResults;

		/// <summary>
		/// The wrapper opened last, for a caller that plays the application.
		/// </summary>
		public static VROAWrapper LastOpened { get; private set; }

		public bool IsOpen { get; private set; }

		public IntPtr WindowHandle { get; private set; }

		public ushort Port { get; private set; }

		public int[] MaxTestLevels { get; set; }

		public VROATransducerType TransducerType { get; set; }

		public bool BinauralFFConvention { get; set; }

		public bool[] AvailableTestFrequencies { get; set; }

		public string RewardsTitles { get; set; }

		public bool PatientStatus { get; set; }

		/// <summary>
		/// How many times the application was asked to save its results, and to quit its test.
		/// </summary>
		public int SaveResultsCount { get; private set; }

		public int QuitTestCount { get; private set; }

		/// <summary>
		/// Waits for the application on the port; the application's Connected event follows.
		/// </summary>
		public bool Open(IntPtr windowHandle, ushort port)
		{
			WindowHandle = windowHandle;
			Port = port;
			IsOpen = true;
			LastOpened = this;
			return true;
		}

		public void Close()
		{
			IsOpen = false;
		}

		public void SaveResults() => SaveResultsCount++;

		public void QuitTest() => QuitTestCount++;

		public int RaiseEvent(VROAEventType eventType, int param = 0) => VROAEvent?.Invoke(eventType, param) ?? 0;

		public void RaiseStimulus(VROAStimulusType stimulusType, int ear, int frequency, int level, int msDuration) =>
			VROAPresentStimulus?.Invoke(stimulusType, ear, frequency, level, msDuration);

		public void RaiseReward(int rewardId, int msDuration) => VROAPresentReward?.Invoke(rewardId, msDuration);

		public void RaiseReward2Monitors(int rewardId, int msDuration, int screenSide) => VROAPresentReward2Monitors?.Invoke(rewardId, msDuration, screenSide);

		public void RaiseSaveResults(int[] leftThresholds, int[] rightThresholds, string log) => VROASaveResults?.Invoke(leftThresholds, rightThresholds, log);
	}
}
