// Stand-in for the suite's tone test base (Modules.AudBaseModule): a test's signal and masking
// channels, ear, level and frequency, outputs, data, commands, side panels and activation.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Common.Config.Suite.Aud;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SuiteTools;
using Modules.BaseModule.ViewModels.Common;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudBaseModule.ViewModels
{
	/// <summary>
	/// A pure-tone test of an audiometry module. Its settings go to the audiometer's channels
	/// (test channel 0, masking channel 1) as they are made.
	/// </summary>
	public abstract class BaseToneTestViewModel : BaseViewModel, ITest
	{
		/// <summary>
		/// The test frequencies in Hz, low to high.
		/// </summary>
		protected static readonly int[] Frequencies = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

		protected readonly IModuleController m_moduleController;
		protected readonly BaseAudViewModel m_audViewModel;
		protected readonly AudSettings m_audSettings;
		protected readonly ObservableCollection<BaseSidePanel> m_sidePanels = new ObservableCollection<BaseSidePanel>();
		protected readonly ObservableCollection<BaseAction> m_actions = new ObservableCollection<BaseAction>();
		protected IAudiometer m_audiometer;
		protected IPatientResponse m_patientResponse;
		protected OutputsViewModel m_outputsViewModel;
		protected OutputsViewModel m_maskingOutputsViewModel;
		protected MaskingSignalsViewModel m_maskingSignalsViewModel;
		protected bool m_isRunning;
		protected bool m_isSignalPresented;
		protected bool m_isMaskingPresented;
		protected bool m_isAided;
		protected int m_level;
		protected int m_level2;
		protected int m_frequency = 1000;
		protected SignalType m_signalType;
		protected SignalType m_maskingSignalType;
		protected PulseType m_pulseType;
		protected AudioMode m_audioMode;
		protected Earside m_signalChannelSide;
		protected ThresholdType m_thresholdType = ThresholdType.AC;

		private BaseSidePanel m_activeSidePanel;
		private bool m_isActive;
		private bool m_isHighFrequencySupported;
		private bool m_isLevelContextMenuVisible;

		protected BaseToneTestViewModel(TestId testId, IModuleController moduleController, BaseAudViewModel audViewModel)
		{
			TestId = testId;
			m_moduleController = moduleController;
			m_audViewModel = audViewModel;
			m_audSettings = moduleController.SettingsManager.GetSetting<AudSettings>();
			m_signalChannelSide = audViewModel.Earside;
			m_audViewModel.PropertyChanged += OnBaseAudViewModelPropertyChanged;
			if (moduleController.Database is INotifyPropertyChanged database)
				database.PropertyChanged += (sender, args) => UpdateSessionList();

			StartStopCommand = new ManualCommand(() => StartStop(true), () => StartStopActionEnabled);
			TestCommand = new ManualCommand(() => Test(SignalChannel?.IsSignalPresented != true), () => IsTestActionEnabled);
			DeletePointCommand = new ManualCommand(() => DeletePoint(), CanDeletePoint);
			DeleteCurveCommand = new GenericManualCommand<IBaseAudiometryCurveData>(curve => DeleteCurve(curve), CanDeleteCurve);
			CopyToOppositeEarCommand = new GenericManualCommand<object>(CopyToOppositeEar);
			FrequencyUpCommand = new ManualCommand(() => StepFrequency(1));
			FrequencyDownCommand = new ManualCommand(() => StepFrequency(-1));
			LevelUpCommand = new ManualCommand(() => Level = RoundLevel(Level + AudiometryGeneralSettings.LevelUnitUpStep, SignalChannel));
			LevelDownCommand = new ManualCommand(() => Level = RoundLevel(Level - AudiometryGeneralSettings.LevelUnitDownStep, SignalChannel));
			Level2UpCommand = new ManualCommand(() => Level2 += AudiometryGeneralSettings.LevelUnits, () => MaskingChannel != null && Level2 < MaskingChannel.MaxLevel);
			Level2DownCommand = new ManualCommand(() => Level2 -= AudiometryGeneralSettings.LevelUnits, () => MaskingChannel != null && Level2 > MaskingChannel.MinLevel);
			PropertyChanged += OnOwnPropertyChanged;
		}

		#region ITest

		public TestId TestId { get; }

		public string Title => TestId.ToString();

		public bool IsActive
		{
			get => m_isActive;
			private set => SetProperty(value, ref m_isActive);
		}

		/// <summary>
		/// Makes the side panels, takes the current session's data and follows the tone.
		/// </summary>
		public virtual void Activate(bool loadDefault = true)
		{
			IsActive = true;
			if (SignalChannel != null) SignalChannel.PropertyChanged += OnSignalChannelPropertyChanged;
			CreateSidePanels();
			UpdateDataSet(null);
			DeletePointCommand.Update();
		}

		public virtual void Deactivate(bool resetTest)
		{
			Stop();
			if (SignalChannel != null) SignalChannel.PropertyChanged -= OnSignalChannelPropertyChanged;
			IsActive = false;
		}

		/// <summary>
		/// The signal stops while the setup is shown.
		/// </summary>
		public virtual void OnSetup(bool setupShown)
		{
			if (setupShown) Stop();
		}

		/// <summary>
		/// Carries out a keyboard command; false when the test has none for it.
		/// </summary>
		public virtual bool CommandExecuter(Commands command)
		{
			return false;
		}

		#endregion

		#region Data

		protected abstract IDataSet IDataSet { get; }

		/// <summary>
		/// Takes the data of the session given, or of the current session.
		/// </summary>
		public abstract void UpdateDataSet(ISession session);

		/// <summary>
		/// The list of earlier sessions is out of date (another client, say).
		/// </summary>
		protected virtual void UpdateSessionList()
		{
		}

		public virtual void ClearData()
		{
		}

		protected virtual bool CanDeleteCurve(IBaseAudiometryCurveData curveData) => curveData != null && !curveData.IsReadOnly;

		protected virtual bool DeleteCurve(IBaseAudiometryCurveData curveData) => false;

		protected virtual void CopyToOppositeEar(object curveData)
		{
		}

		protected virtual void ShowDataEditor(ICurveData curveData = null)
		{
		}

		/// <summary>
		/// The current ear's curve point at the channel's frequency and level.
		/// </summary>
		private AudiometryDataPoint CurrentPoint()
		{
			return (IDataSet as IEnumerable<AudiometryCurveData>)?.Where(c => c.Earside == Earside && !c.IsReadOnly)
				.SelectMany(c => c).FirstOrDefault(p => p.Frequency == SignalChannel?.Frequency && p.Level == SignalChannel?.Level);
		}

		protected virtual bool CanDeletePoint() => CurrentPoint() != null;

		protected virtual bool DeletePoint()
		{
			var point = CurrentPoint();
			var curve = (IDataSet as IEnumerable<AudiometryCurveData>)?.FirstOrDefault(c => c.Contains(point));
			var deleted = curve != null && curve.Remove(point);
			DeletePointCommand.Update();
			return deleted;
		}

		#endregion

		#region Commands

		public ManualCommand StartStopCommand { get; }

		/// <summary>
		/// Turns the tone on, or off again.
		/// </summary>
		public ManualCommand TestCommand { get; }

		public ManualCommand DeletePointCommand { get; }

		public GenericManualCommand<IBaseAudiometryCurveData> DeleteCurveCommand { get; }

		public GenericManualCommand<object> CopyToOppositeEarCommand { get; }

		public ManualCommand FrequencyUpCommand { get; }

		public ManualCommand FrequencyDownCommand { get; }

		public ManualCommand LevelUpCommand { get; }

		public ManualCommand LevelDownCommand { get; }

		public ManualCommand Level2UpCommand { get; }

		public ManualCommand Level2DownCommand { get; }

		public IObservableCollection<BaseAction> Actions => m_actions;

		/// <summary>
		/// Stores a point with the status given; a test that stores points sets it.
		/// </summary>
		public ICommand StorePointCommand { get; protected set; }

		/// <summary>
		/// Edits a legend entry's curve in the data editor.
		/// </summary>
		public ICommand EditLegendItemDataCommand { get; protected set; }

		/// <summary>
		/// Opens the level menu, which offers the level units.
		/// </summary>
		public ICommand LevelContextMenuCommand { get; protected set; }

		/// <summary>
		/// Sets the level step and the steps up and down (a 0 keeps one as it is).
		/// </summary>
		public ICommand LevelUnitsCommand { get; protected set; }

		public bool IsLevelContextMenuVisible
		{
			get => m_isLevelContextMenuVisible;
			set => SetProperty(value, ref m_isLevelContextMenuVisible);
		}

		#endregion

		#region Side panels

		public IObservableCollection<BaseSidePanel> SidePanels => m_sidePanels;

		public BaseSidePanel ActiveSidePanel
		{
			get => m_activeSidePanel;
			set => SetProperty(value, ref m_activeSidePanel);
		}

		protected virtual void CreateSidePanels()
		{
		}

		#endregion

		#region Running

		public virtual bool IsRunning
		{
			get => m_isRunning;
			set => SetProperty(value, ref m_isRunning);
		}

		public virtual bool StartStopActionEnabled => IsActive && m_audiometer != null;

		public virtual bool IsTestActionEnabled => IsActive && m_audiometer != null;

		public bool IsMaskingActionEnabled => IsTestActionEnabled && IsMaskingSupported;

		public virtual bool ShowLevel2 => IsMaskingSupported;

		public virtual bool IsMaskingSupported => true;

		/// <summary>
		/// With reversed interrupt the tone is on until the test button is pressed.
		/// </summary>
		public bool IsReversedInterrupt { get; set; }

		protected virtual void StartStop(bool test)
		{
			IsRunning = !IsRunning;
		}

		/// <summary>
		/// Turns the tone on or off.
		/// </summary>
		protected virtual void Test(bool test)
		{
			IsSignalPresented = test;
		}

		protected virtual void Stop()
		{
			IsSignalPresented = false;
			IsMaskingPresented = false;
		}

		/// <summary>
		/// Drops a tone waiting to start; the stand-in's audiometer starts every tone at once.
		/// </summary>
		protected void CancelDelayedSignal()
		{
		}

		/// <summary>
		/// Sends the pulse timing to the audiometer; the stand-in's pulse timing is fixed.
		/// </summary>
		protected void SetPulseTiming()
		{
		}

		/// <summary>
		/// After a point is stored, the next test frequency.
		/// </summary>
		protected void ExecuteFrequencyJumpStrategy()
		{
			StepFrequency(1);
		}

		#endregion

		#region Signal

		public IAudiometer Audiometer => m_audiometer;

		public IHardware Hardware => m_audViewModel.Hardware;

		public AudioChannel SignalChannel => m_audiometer?.Channels[0];

		public AudioChannel MaskingChannel => m_audiometer?.Channels[1];

		public IPatientResponse PatientResponse
		{
			get => m_patientResponse;
			set
			{
				if (m_patientResponse != null) m_patientResponse.PropertyChanged -= OnPatientResponsePropertyChanged;
				m_patientResponse = value;
				if (m_patientResponse != null) m_patientResponse.PropertyChanged += OnPatientResponsePropertyChanged;
				OnPropertyChanged();
			}
		}

		public virtual IEarsideController EarsideController => m_audViewModel.EarsideController;

		public BaseAudViewModel AudViewModel => m_audViewModel;

		public Earside Earside
		{
			get => m_audViewModel.Earside;
			set => m_audViewModel.Earside = value;
		}

		public Earside SignalChannelSide => m_signalChannelSide;

		public int Level
		{
			get => m_level;
			set
			{
				m_level = value;
				if (SignalChannel != null) SignalChannel.Level = value;
				OnPropertyChanged();
				DeletePointCommand.Update();
			}
		}

		public int Level2
		{
			get => m_level2;
			set
			{
				m_level2 = value;
				if (MaskingChannel != null) MaskingChannel.Level = value;
				OnPropertyChanged();
			}
		}

		public int Frequency
		{
			get => m_frequency;
			set
			{
				m_frequency = value;
				if (SignalChannel != null) SignalChannel.Frequency = value;
				if (MaskingChannel != null) MaskingChannel.Frequency = value;
				OnPropertyChanged();
				DeletePointCommand.Update();
			}
		}

		public SignalType SignalType
		{
			get => m_signalType;
			set
			{
				m_signalType = value;
				if (SignalChannel != null) SignalChannel.SignalType = value;
				OnPropertyChanged();
			}
		}

		public SignalType MaskingSignalType
		{
			get => m_maskingSignalType;
			set
			{
				m_maskingSignalType = value;
				if (MaskingChannel != null) MaskingChannel.SignalType = value;
				OnPropertyChanged();
			}
		}

		public PulseType PulseType
		{
			get => m_pulseType;
			set
			{
				m_pulseType = value;
				if (SignalChannel != null) SignalChannel.PulseType = value;
				OnPropertyChanged();
			}
		}

		public bool IsSignalPresented
		{
			get => m_isSignalPresented;
			set
			{
				m_isSignalPresented = value;
				if (SignalChannel != null) SignalChannel.IsSignalPresented = value;
				OnPropertyChanged();
			}
		}

		public bool IsMaskingPresented
		{
			get => m_isMaskingPresented;
			set
			{
				m_isMaskingPresented = value;
				if (MaskingChannel != null) MaskingChannel.IsSignalPresented = value;
				OnPropertyChanged();
			}
		}

		public bool IsSoundAudible => m_isSignalPresented;

		public AudioMode AudioMode
		{
			get => m_audioMode;
			set
			{
				if (SetProperty(value, ref m_audioMode)) OnAudioModeChanged();
			}
		}

		protected virtual void OnAudioModeChanged()
		{
		}

		public MaskingSignalsViewModel MaskingSignalsViewModel => m_maskingSignalsViewModel;

		protected void CreateMaskingSignalsViewModel(CustomSignalType customSignalType)
		{
			m_maskingSignalsViewModel = new MaskingSignalsViewModel(new List<SignalType> { SignalType.NBN, SignalType.WarbleTone, SignalType.Noise },
				m_audViewModel.AudCore.CustomSignalManager, customSignalType);
		}

		public bool IsHighFrequencySupported
		{
			get => m_isHighFrequencySupported;
			private set => SetProperty(value, ref m_isHighFrequencySupported);
		}

		/// <summary>
		/// Frequencies above 8 kHz need headphones or inserts, and a tone.
		/// </summary>
		protected void UpdateHighFrequencySupport()
		{
			IsHighFrequencySupported = SignalChannel?.OutputChannel?.Transducer?.Type == TransducerType.Air && !SignalType.IsMicrophone();
		}

		public FrequencyRange FrequencyRange => IsHighFrequencySupported ? FrequencyRange.HighFrequency : FrequencyRange.Standard;

		/// <summary>
		/// The masking goes to the ear opposite the test ear.
		/// </summary>
		protected void UpdateMaskingEarside()
		{
			if (MaskingChannel != null && m_maskingOutputsViewModel != null)
				MaskingChannel.OutputChannel = m_maskingOutputsViewModel.CreateOutputChannel(Earside.Opposite());
		}

		private void StepFrequency(int direction)
		{
			var index = Array.IndexOf(Frequencies, RoundFrequency(Frequency)) + direction;
			Frequency = Frequencies[(index + Frequencies.Length) % Frequencies.Length];
		}

		/// <summary>
		/// The level in steps of the level unit, within the channel's range.
		/// </summary>
		protected int RoundLevel(int level, AudioChannel channel)
		{
			return RoundLevel(level, channel?.MinLevel ?? double.MinValue, channel?.MaxLevel ?? double.MaxValue);
		}

		protected int RoundLevel(double level, double minLevel, double maxLevel)
		{
			var unit = Math.Max(1, AudiometryGeneralSettings.LevelUnits);
			var rounded = Math.Round(level / unit) * unit;
			return (int)Math.Max(minLevel, Math.Min(maxLevel, rounded));
		}

		/// <summary>
		/// The test frequency nearest to the one given.
		/// </summary>
		protected int RoundFrequency(double frequency)
		{
			return Frequencies.OrderBy(f => Math.Abs(f - frequency)).First();
		}

		protected int ToIntLevel(double level) => (int)Math.Round(level);

		#endregion

		#region Outputs

		public OutputsViewModel OutputsViewModel
		{
			get => m_outputsViewModel;
			set
			{
				if (m_outputsViewModel != null) m_outputsViewModel.PropertyChanged -= OnOutputsPropertyChanged;
				m_outputsViewModel = value;
				if (m_outputsViewModel != null) m_outputsViewModel.PropertyChanged += OnOutputsPropertyChanged;
				OnPropertyChanged();
			}
		}

		public OutputsViewModel MaskingOutputsViewModel
		{
			get => m_maskingOutputsViewModel;
			set => SetProperty(value, ref m_maskingOutputsViewModel);
		}

		public OutputType OutputType => m_outputsViewModel?.SelectedOutputViewModel?.OutputType ?? default;

		public IList<ITransducer> Transducers => m_outputsViewModel?.AvailableOutputs.Select(o => o.Transducer).ToList() ?? new List<ITransducer>();

		protected virtual void SetOutputsViewModel()
		{
			OutputsViewModel = m_audViewModel.OutputsViewModel;
		}

		protected virtual void SetMaskingOutputsViewModel()
		{
			MaskingOutputsViewModel = new OutputsViewModel(m_audSettings.GeneralAudSettings.TransducerSettings, m_audViewModel, null);
		}

		/// <summary>
		/// The channel goes to the output chosen.
		/// </summary>
		protected virtual void UpdateOutputType(OutputType type)
		{
			if (SignalChannel != null) SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(Earside);
			OnPropertyChanged(nameof(OutputType));
			UpdateHighFrequencySupport();
		}

		#endregion

		#region Settings

		public AudSettings AudSettings => m_audSettings;

		public AudiometryGeneralSettings AudiometryGeneralSettings => m_audSettings.AudiometryGeneralSettings;

		public AudiometryViewSettings AudiometryViewSettings => m_audSettings.AudiometryViewSettings;

		public AudStandard AudStandard => AudStandard.ANSI;

		public SuiteConfiguration Configuration => m_moduleController.Configuration;

		#endregion

		#region Handlers

		private void OnBaseAudViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(BaseAudViewModel.Earside))
			{
				m_signalChannelSide = m_audViewModel.Earside;
				OnPropertyChanged(nameof(Earside));
				UpdateMaskingEarside();
				DeletePointCommand?.Update();
			}
		}

		private void OnOutputsPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(OutputsViewModel.SelectedOutputViewModel) && IsActive)
				UpdateOutputType(OutputType);
		}

		/// <summary>
		/// The tone's state follows the signal channel, which the tests also switch themselves.
		/// </summary>
		private void OnSignalChannelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName != nameof(AudioChannel.IsSignalPresented) || m_isSignalPresented == SignalChannel.IsSignalPresented) return;
			m_isSignalPresented = SignalChannel.IsSignalPresented;
			OnPropertyChanged(nameof(IsSignalPresented));
		}

		/// <summary>
		/// The child's response goes to the test as a command.
		/// </summary>
		private void OnPatientResponsePropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(IPatientResponse.IsResponding) && m_patientResponse.IsResponding && IsActive)
				CommandExecuter(Commands.PatientResponded);
		}

		/// <summary>
		/// The commands follow the states that enable them.
		/// </summary>
		private void OnOwnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(StartStopActionEnabled):
				case nameof(IsActive):
					StartStopCommand.Update();
					TestCommand.Update();
					break;
				case "IsTestActionEnabled":
					TestCommand.Update();
					break;
			}
		}

		#endregion
	}
}
