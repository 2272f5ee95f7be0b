// Stand-in for the external VROA application and its wrapper (Modules.VROA.VROAWrapper), another
// program. The stand-in connects nowhere: it keeps what the module sets on it, and no application
// raises its events.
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
		// The application's events: the module handles them; no application raises them here.
#pragma warning disable CS0067
		public event VROAEventHandler VROAEvent;

		public event VROAPresentStimulusHandler VROAPresentStimulus;

		public event VROAPresentRewardHandler VROAPresentReward;

		public event VROAPresentReward2MonitorsHandler VROAPresentReward2Monitors;

		public event VROASaveResultsHandler VROASaveResults;
#pragma warning restore CS0067

		public bool IsOpen { get; private set; }

		public int[] MaxTestLevels { get; set; }

		public VROATransducerType TransducerType { get; set; }

		public bool BinauralFFConvention { get; set; }

		public bool[] AvailableTestFrequencies { get; set; }

		public string RewardsTitles { get; set; }

		public bool PatientStatus { get; set; }

		/// <summary>
		/// Waits for the application on the port; no application connects to the stand-in.
		/// </summary>
		public bool Open(IntPtr windowHandle, ushort port)
		{
			IsOpen = true;
			return true;
		}

		public void Close()
		{
			IsOpen = false;
		}

		/// <summary>
		/// Asks the application to save its results; there is none to ask.
		/// </summary>
		public void SaveResults()
		{
		}

		/// <summary>
		/// Asks the application to quit its test; there is none to ask.
		/// </summary>
		public void QuitTest()
		{
		}
	}
}
