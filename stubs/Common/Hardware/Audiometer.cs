// Stand-in for the audiometer, a device: its channels, input meters and patient response button.
// It holds what it is told and raises what a caller asks it to; it makes no sound.
using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Interfaces.Core.Aud
{
	/// <summary>
	/// Where a channel's signal goes: a transducer and an ear.
	/// </summary>
	public class OutputChannel
	{
		public OutputChannel(ITransducer transducer, Earside earside)
		{
			Transducer = transducer;
			Earside = earside;
		}

		public ITransducer Transducer { get; }

		public Earside Earside { get; }
	}

	/// <summary>
	/// One channel of the audiometer; every setting raises its change.
	/// </summary>
	public class AudioChannel : PropertyChangeHelper
	{
		private double m_level;
		private int m_frequency = 1000;
		private SignalType m_signalType;
		private PulseType m_pulseType;
		private OutputChannel m_outputChannel;
		private bool m_isSignalPresented;

		public double Level
		{
			get => m_level;
			set => SetProperty(value, ref m_level);
		}

		public int Frequency
		{
			get => m_frequency;
			set => SetProperty(value, ref m_frequency);
		}

		public SignalType SignalType
		{
			get => m_signalType;
			set => SetProperty(value, ref m_signalType);
		}

		public PulseType PulseType
		{
			get => m_pulseType;
			set => SetProperty(value, ref m_pulseType);
		}

		public OutputChannel OutputChannel
		{
			get => m_outputChannel;
			set
			{
				if (!SetProperty(value, ref m_outputChannel)) return;
				OnPropertyChanged(nameof(MaxLevel));
				OnPropertyChanged(nameof(MinLevel));
			}
		}

		public bool IsSignalPresented
		{
			get => m_isSignalPresented;
			set => SetProperty(value, ref m_isSignalPresented);
		}

		/// <summary>
		/// The gain of the two inputs in dB.
		/// </summary>
		public double[] InputGains { get; } = new double[2];

		public Tuple<double, double> InputGainRange { get; } = Tuple.Create(-20d, 20d);

		public double MinLevel => -10;

		/// <summary>
		/// The highest level of the transducer in use.
		/// </summary>
		public double MaxLevel
		{
			get
			{
				switch (OutputChannel?.Transducer?.Type)
				{
					case TransducerType.Bone: return 70;
					case TransducerType.FF: return 90;
					default: return 120;
				}
			}
		}

		public double GetMaxLevel(int frequency, SignalType signalType) => MaxLevel;
	}
}

namespace Common.Hardware
{
	public class VuMeter : IVuMeter
	{
		private readonly List<Tuple<InputType, Action<InputType, double>>> m_callbacks = new List<Tuple<InputType, Action<InputType, double>>>();

		public void RegisterCallback(InputType inputType, Action<InputType, double> callback) => m_callbacks.Add(Tuple.Create(inputType, callback));

		public void UnRegisterCallbacks() => m_callbacks.Clear();
	}

	public class PatientResponse : PropertyChangeHelper, IPatientResponse
	{
		private bool m_isEnabled;
		private bool m_isResponding;

		public bool IsEnabled
		{
			get => m_isEnabled;
			set => SetProperty(value, ref m_isEnabled);
		}

		/// <summary>
		/// Set while the button is pressed; ignored while the button is not enabled.
		/// </summary>
		public bool IsResponding
		{
			get => m_isResponding;
			set => SetProperty(value && IsEnabled, ref m_isResponding);
		}
	}

	public class Audiometer : IAudiometer
	{
		public Audiometer(IHardware hardware)
		{
			Hardware = hardware;
		}

		public IHardware Hardware { get; }

		public AudioMode AudioMode { get; set; }

		public int MicrophoneIndex { get; set; }

		public IVuMeter VuMeter { get; } = new VuMeter();

		public IPatientResponse PatientResponse { get; } = new PatientResponse();

		public double WarbleModulationFrequency { get; set; }

		public double WarbleDeviationPercent { get; set; }

		public IList<AudioChannel> Channels { get; } = new[] { new AudioChannel(), new AudioChannel() };

		public int SuspendCount { get; set; }
	}

	/// <summary>
	/// An audiometer connected to the suite, or simulated when none is.
	/// </summary>
	public class AudiometerHardware : IHardware, IDevice
	{
		private readonly Audiometer m_audiometer;

		public AudiometerHardware(bool isSimulated)
		{
			IsSimulated = isSimulated;
			m_audiometer = new Audiometer(this);
		}

		public string Id => IsSimulated ? "Simulated audiometer" : "Audiometer";

		public IDevice Device => this;

		public bool IsSimulated { get; }

		public T GetInterface<T>() where T : class => m_audiometer as T;
	}
}
