// Stand-in for the suite's interfaces (Common.Interfaces.*): hardware, module controller, tests,
// setup pages, sessions and data, and the audiometry models that the audiogram reads.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using Common.Config;
using Common.Config.Suite.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Interfaces.Enums;
using Common.SuiteTools;

namespace Common.Interfaces.Hardware
{
	/// <summary>
	/// A connected instrument.
	/// </summary>
	public interface IHardware
	{
		string Id { get; }

		IDevice Device { get; }
	}

	public interface IDevice
	{
		bool IsSimulated { get; }

		/// <summary>
		/// The device's part of type T (an audiometer, say), or null when it has none.
		/// </summary>
		T GetInterface<T>() where T : class;
	}
}

namespace Common.Interfaces.Data
{
	/// <summary>
	/// One test's data in a session.
	/// </summary>
	public interface IDataSet
	{
		TestId TestId { get; }
	}

	/// <summary>
	/// A client's visit to one module, with the data of each test run.
	/// </summary>
	public interface ISession : IEnumerable<IDataSet>, INotifyCollectionChanged
	{
		ModuleId ModuleId { get; }

		DateTime CreationDate { get; }

		void Add(IDataSet dataSet);
	}

	public interface ICurveData
	{
		Earside Earside { get; }
	}

	public interface IBaseAudiometryCurveData : ICurveData
	{
		bool IsReadOnly { get; }
	}

	public interface IClient
	{
		string Name { get; }

		IList<ISession> Sessions { get; }
	}

	public interface IDatabase
	{
		IClient SelectedClient { get; }
	}
}

namespace Common.Interfaces.Setup
{
	/// <summary>
	/// A page of the module's setup.
	/// </summary>
	public interface ISetup
	{
		string Title { get; }

		FrameworkElement View { get; }
	}
}

namespace Common.Interfaces.ModuleInterface
{
	using global::Common.Interfaces.Data;
	using global::Common.Interfaces.Hardware;

	/// <summary>
	/// What the suite hands a module: its hardware, settings, database and the current sessions.
	/// </summary>
	public interface IModuleController
	{
		IHardware Hardware { get; }

		SettingsManager SettingsManager { get; }

		IDatabase Database { get; }

		/// <summary>
		/// The sessions of the current visit.
		/// </summary>
		IList<ISession> Sessions { get; }

		SuiteConfiguration Configuration { get; }

		/// <summary>
		/// The current visit's session of the module, made when there is none.
		/// </summary>
		ISession OpenSession(ModuleId moduleId);
	}

	/// <summary>
	/// A test that a module offers.
	/// </summary>
	public interface ITest : INotifyPropertyChanged
	{
		TestId TestId { get; }

		string Title { get; }

		FrameworkElement View { get; }

		bool IsActive { get; }

		void Activate(bool loadDefault = true);

		void Deactivate(bool resetTest);

		void OnSetup(bool setupShown);

		bool CommandExecuter(Commands command);
	}
}

namespace Common.Interfaces.Core.Common
{
	public interface IPatientResponse : INotifyPropertyChanged
	{
		bool IsEnabled { get; set; }

		/// <summary>
		/// True while the patient's response button is pressed.
		/// </summary>
		bool IsResponding { get; }
	}

	/// <summary>
	/// Holds an audiometer's updates back while it lives, then sends them as one.
	/// </summary>
	public class SuspendUpdate : IDisposable
	{
		private readonly Core.Aud.IAudiometer m_audiometer;

		public SuspendUpdate(Core.Aud.IAudiometer audiometer)
		{
			m_audiometer = audiometer;
			if (m_audiometer != null) m_audiometer.SuspendCount++;
		}

		public void Dispose()
		{
			if (m_audiometer != null) m_audiometer.SuspendCount--;
		}
	}
}

namespace Common.Interfaces.Core.Aud
{
	using global::Common.Interfaces.Core.Common;
	using global::Common.Interfaces.Hardware;

	public interface ITransducer
	{
		string Name { get; }

		TransducerType Type { get; }

		TransducerSubType SubType { get; }

		OutputType OutputType { get; }
	}

	/// <summary>
	/// The input level meters; callbacks get the input and its level in dB.
	/// </summary>
	public interface IVuMeter
	{
		void RegisterCallback(InputType inputType, Action<InputType, double> callback);

		void UnRegisterCallbacks();
	}

	public interface IAudiometer
	{
		IHardware Hardware { get; }

		AudioMode AudioMode { get; set; }

		int MicrophoneIndex { get; set; }

		IVuMeter VuMeter { get; }

		IPatientResponse PatientResponse { get; }

		double WarbleModulationFrequency { get; set; }

		double WarbleDeviationPercent { get; set; }

		/// <summary>
		/// The test channel (0) and the masking channel (1).
		/// </summary>
		IList<AudioChannel> Channels { get; }

		/// <summary>
		/// Above zero while updates are held back (see SuspendUpdate).
		/// </summary>
		int SuspendCount { get; set; }
	}

	public interface IEarsideController
	{
		Earside Earside { get; set; }
	}

	/// <summary>
	/// What the audiogram reads from a test.
	/// </summary>
	public interface IAudiometryTestModel
	{
		AudStandard AudStandard { get; }

		IList<ITransducer> Transducers { get; }

		bool IsHighFrequencySupported { get; }

		SignalType SignalType { get; set; }

		PulseType PulseType { get; set; }

		bool IsSoundAudible { get; }

		IPatientResponse PatientResponse { get; }

		IAudiometer Audiometer { get; }
	}

	public interface IAudiometryDataViewModel
	{
		AudiometryViewSettings AudiometryViewSettings { get; }
	}

	public interface IAudiometryTestViewModel : IAudiometryTestModel, IAudiometryDataViewModel
	{
	}

	/// <summary>
	/// A test that stores and deletes points clicked on the audiogram.
	/// </summary>
	public interface IAudiometryStoreViewModel
	{
		void StorePoint(Point point, Earside earside, bool needControlToBeDown = false);

		void DeletePoint(Point point, Earside earside, bool needCtrlKey = false);

		bool CanDeletePoint(Point point, Earside earside);
	}
}
