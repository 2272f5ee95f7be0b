// Stand-in for the suite's audiometry settings (Common.Config.*.Aud.*) and window positions.
using System.Collections.Generic;
using System.Windows;
using Common.Config.Attributes;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Config.Suite.Aud
{
	public enum AudStandard
	{
		ANSI,
		ISO
	}
}

namespace Common.Config.TestSettings.Aud
{
	/// <summary>
	/// The audiometry settings that the tests share.
	/// </summary>
	[UserSpecific]
	public class AudSettings : RootSettings
	{
		public GeneralSpeechSettings GeneralSpeechSettings { get; set; } = new GeneralSpeechSettings();

		public GeneralAudSettings GeneralAudSettings { get; set; } = new GeneralAudSettings();

		public AudiometryGeneralSettings AudiometryGeneralSettings { get; set; } = new AudiometryGeneralSettings();

		public AudiometryViewSettings AudiometryViewSettings { get; set; } = new AudiometryViewSettings();

		public InputCalibrationSettings InputCalibrationSettings { get; set; } = new InputCalibrationSettings();
	}
}

namespace Common.Config.TestSettings.Aud.Common
{
	public class GeneralSpeechSettings : PropertyChangeHelper
	{
		private int m_microphoneIndex;

		public int MicrophoneIndex
		{
			get => m_microphoneIndex;
			set => SetProperty(value, ref m_microphoneIndex);
		}
	}

	/// <summary>
	/// The gain of each input, by signal, side and device.
	/// </summary>
	public class InputCalibrationSettings
	{
		public Dictionary<string, double> InputGains { get; set; } = new Dictionary<string, double>();

		public void SetInputGain(SignalType signalType, Earside earside, string hardwareId, double gain)
		{
			InputGains[$"{signalType}/{earside}/{hardwareId}"] = gain;
		}
	}

	/// <summary>
	/// An output of the audiometer.
	/// </summary>
	public class Transducer : ITransducer
	{
		public string Name { get; set; }

		public TransducerType Type { get; set; }

		public TransducerSubType SubType { get; set; }

		public OutputType OutputType { get; set; }

		public override string ToString() => Name;
	}

	public class TransducerSettings
	{
		public List<Transducer> Transducers { get; set; } = new List<Transducer>
		{
			new Transducer { Name = "Insert earphones", Type = TransducerType.Air, SubType = TransducerSubType.Insert, OutputType = OutputType.InEar },
			new Transducer { Name = "Headphones", Type = TransducerType.Air, SubType = TransducerSubType.Headphone, OutputType = OutputType.Headphones },
			new Transducer { Name = "Bone conductor", Type = TransducerType.Bone, OutputType = OutputType.BoneConductor },
			new Transducer { Name = "Free field", Type = TransducerType.FF, OutputType = OutputType.FreeField }
		};
	}

	public class GeneralAudSettings
	{
		public TransducerSettings TransducerSettings { get; set; } = new TransducerSettings();
	}
}

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
	public class AudiometryGeneralSettings : PropertyChangeHelper
	{
		public OutputType DefaultOutputType { get; set; } = OutputType.InEar;

		public int DefaultLevel { get; set; } = 40;

		public double WarbleModulationFrequency { get; set; } = 10;

		public double WarbleDeviationPercent { get; set; } = 5;

		/// <summary>
		/// The level step in dB, and the steps up and down.
		/// </summary>
		public int LevelUnits { get; set; } = 5;

		public int LevelUnitUpStep { get; set; } = 5;

		public int LevelUnitDownStep { get; set; } = 5;
	}

	public class AudiometryViewSettings : PropertyChangeHelper
	{
		private bool m_useDualPlot = true;

		public bool UseDualPlot
		{
			get => m_useDualPlot;
			set => SetProperty(value, ref m_useDualPlot);
		}

		public bool ShowUnmaskedPoints { get; set; }
	}
}

namespace Common.Config
{
	/// <summary>
	/// Where the suite's windows were last placed.
	/// </summary>
	[UserSpecific]
	public class WindowsPositionSettings : RootSettings
	{
		public WindowPosition MonitorVideoWindowPosition { get; set; } = new WindowPosition();
	}

	public class WindowPosition
	{
		public Point Position { get; set; }
	}
}
