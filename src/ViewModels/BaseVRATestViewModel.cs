/*
 * Base view model for VRA tone tests. It plays reward videos on local screens or through a remote
 * server, shows audiogram curves for the current data set and for earlier sessions, and passes VU
 * meter levels and input gains between the view and the audiometer's signal channel. StartStop
 * switches between StartVRA and StopVRA. IsVRAStarted controls whether videos may play and is
 * copied into IsRunning. DataSet feeds one curve collection, which is filtered per ear into three
 * legend collections; session overlays load lazily and are cleared by UpdateSessionList. Activate
 * and Deactivate pair the VU callbacks and the speech settings subscription, and video calls are
 * moved onto the UI dispatcher.
 */
using Common.Config.Suite.Aud;
using Common.Config.TestSettings.Aud.Common;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Data.VROA;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.AudBaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Common;
using Modules.VROAModule.Base;
using Modules.VROAModule.Base.Remote;
using Modules.VROAModule.ViewModels.Setup;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using TestId = Common.Interfaces.Enums.TestId;

namespace Modules.VROAModule.ViewModels {
    public abstract class BaseVRATestViewModel : BaseToneTestViewModel, IAudiometryTestViewModel {
        protected readonly VROAViewModel m_vroaViewModel;
        private bool m_isVRAStarted;
        /// <summary>
        /// Holds one curve view model per curve in the current data set. Its source is replaced
        /// each time DataSet is set to a non-null value, and it is the common source for all three
        /// legend collections.
        /// </summary>
        protected readonly ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel> m_audiogramCurveViewModels;
        /// <summary>
        /// Null means the session list must be rebuilt. The VRASessionViewModels getter fills it
        /// through LoadVRASessions, and UpdateSessionList sets it back to null.
        /// </summary>
        protected IList<VRASessionViewModel> m_vraSessionViewModels;
        /// <summary>
        /// Rebuilt on each local StartVRA with one entry per assigned, available screen. Loops over
        /// it skip null entries.
        /// </summary>
        protected IList<RewardVideoViewModel> m_rewardVideoViewModels = new List<RewardVideoViewModel>();
        /// <summary>
        /// Set back to true by UpdateSessionList; nothing else in this class reads it.
        /// </summary>
        protected bool m_showSessionOverlayOnDataUpdate = true;
        protected VROADataSet m_dataSet;

        /// <summary>
        /// Indexed 0 left, 1 right, 2 both, matching LeftAudiogram, RightAudiogram and
        /// BothAudiogram.
        /// </summary>
        protected readonly AudiogramGraphViewModel[] m_audiogram = new AudiogramGraphViewModel[3];
        /// <summary>
        /// Same indexing as m_audiogram. Each entry shows only the curves whose Earside intersects
        /// that slot's side.
        /// </summary>
        private readonly ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel>[] m_audiogramLegends = new ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel>[3];

        /// <summary>
        /// Holds curves of earlier sessions whose view models are visible. It is emptied whenever
        /// the session list is reset or reloaded.
        /// </summary>
        protected readonly IObservableCollection<AudiogramCurveViewModel> m_overlayAudiogramCurveViewModels = new AsyncObservableCollection<AudiogramCurveViewModel>();

        /// <summary>
        /// The screens the remote server reports after StartVRA, or None when there is no remote
        /// server.
        /// </summary>
        protected ScreenSide m_remoteScreensMask = ScreenSide.None;

        /// <summary>
        /// Slot 0 feeds the left (and single) meter, slot 1 the right meter.
        /// </summary>
        protected double[] m_vuMeterLevel = new double[2];
        protected double[] m_inputGain = new double[2];
        /// <summary>
        /// One updater per input channel. Each one's UpdateAction writes the value into the
        /// matching InputGains slot of the signal channel.
        /// </summary>
        protected readonly IntervalUpdater<double>[] m_inputGainUpdater = new IntervalUpdater<double>[2];

        /// <summary>
        /// Session overlays take these colours in turn; the fifth session reuses the first colour,
        /// because LoadVRASessions wraps the index modulo the list size.
        /// </summary>
        protected readonly List<Color> m_overlayColors = new List<Color>() {Colors.LightSeaGreen, Colors.LightCoral, Colors.DarkSalmon, Colors.CornflowerBlue};

        public BaseVRATestViewModel(TestId testId, IModuleController moduleController, VROAViewModel vroaViewModel) : base(testId, moduleController, vroaViewModel) {
            m_vroaViewModel = vroaViewModel;
            // Both subscriptions stay for the life of the view model. There is no matching
            // unsubscribe here, unlike Activate and Deactivate.
            m_audViewModel.PropertyChanged += OnAudViewModelPropertyChanged;
            m_vroaViewModel.PropertyChanged += OnVROAViewModelPropertyChanged;
            // Overlay curves cannot be edited or copied to the opposite ear. Items are created as
            // the source collection changes.
            m_audiogramCurveViewModels = new ConverterObservableCollection<AudiometryCurveData, AudiogramCurveViewModel>(
                m_dataSet,
                curve => new AudiogramCurveViewModel(curve, AudSettings) {CanCopyToOpposite = false, CanEdit = false},
                false
            );
            m_maskingSignalsViewModel = new MaskingSignalsViewModel(new List<SignalType> { SignalType.WarbleTone, SignalType.Noise, SignalType.SpeechWeighted}, m_audViewModel.AudCore.CustomSignalManager, CustomSignalType.Masking);
            // Any property change on the masking signals view model copies the selected signal
            // type into MaskingSignalType, not just changes to the selection.
            m_maskingSignalsViewModel.PropertyChanged += (sender, args) => { MaskingSignalType = MaskingSignalsViewModel.SelectedMaskingSignalViewModel.SignalType; };
            PlaylistManager.PropertyChanged += OnVRAPlaylistManagerPropertyChanged;
            // Each of the three slots filters the shared curve collection by its own ear. A curve
            // for both ears can therefore show in more than one legend.
            for (int i = 0; i < m_audiogramLegends.Length; i++) {
                var earside = i.ToEarside();
                m_audiogramLegends[i] = new ConverterObservableCollection<AudiogramCurveViewModel, AudiogramLegendViewModel>(
                    new FilteredObservableCollection<AudiogramCurveViewModel>(m_audiogramCurveViewModels, curve => curve.AudiometryCurveData.Earside.IsIntersected(earside)), 
                    curve => new AudiogramLegendViewModel(curve, new LegendCommands(DeleteCurveCommand, CopyToOppositeEarCommand, null, null)),
                    false
                );
            }
            // A separate lambda per channel fixes the channel index, so each updater writes only
            // its own InputGains slot.
            m_inputGainUpdater[0] = new IntervalUpdater<double> { UpdateAction = v => InputGainUpdateAction(0, v) };
            m_inputGainUpdater[1] = new IntervalUpdater<double> { UpdateAction = v => InputGainUpdateAction(1, v) };
            for (int i = 0; i < m_audiogram.Length; i++) {
                // The graph gets this object twice (for both constructor roles) and shows no
                // masking cursor.
                m_audiogram[i] = new AudiogramGraphViewModel(i.ToEarside(), this, this, null) {UseMaskingCursor = false};
            }
        }

        protected override IDataSet IDataSet => m_dataSet;
        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels => m_audiogramCurveViewModels;
        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels => m_overlayAudiogramCurveViewModels;
        public VROAViewModel VROAViewModel => m_vroaViewModel;
        public VRAPlaylistManager PlaylistManager => m_vroaViewModel.PlaylistManager;

        public VROASettings VROASettings => VROAViewModel.VROASettings;
        public VRACommonSettings VRACommonSettings => VROAViewModel.VRACommonSettings;
        public VRAScreenSettings ScreenSettings => VRACommonSettings.ScreenSettings;
        public GeneralSpeechSettings GeneralSpeechSettings => m_audSettings.GeneralSpeechSettings;

        public override IEarsideController EarsideController => VROAViewModel.EarsideController;

        /// <summary>
        /// Setting the same instance does nothing. Setting null stores it and raises the change,
        /// but keeps the old curve source and the old session list.
        /// </summary>
        public VROADataSet DataSet {
            get => m_dataSet;
            set {
                if (m_dataSet == value) {
                    return;
                }
                m_dataSet = value;
                if (m_dataSet != null) {
                    // Rebinding the source updates the curve collection, and through it the
                    // per-ear legend collections.
                    m_audiogramCurveViewModels.BaseObservableCollection = m_dataSet;
                    // A new data set invalidates the overlay sessions, so they reload on the next
                    // read of VRASessionViewModels.
                    UpdateSessionList();
                }
                OnPropertyChanged();
            }
        }

        public VRARemoteServer RemoteServer => VROAViewModel.RemoteServer;

        public virtual bool TraditionalVRA => false;
        /// <summary>
        /// Traditional mode splits by device: a simulated device means rewards only, a real device
        /// means audiometry too. Exactly one of the two is true when TraditionalVRA is true.
        /// </summary>
        public bool TraditionalRewardsOnlyVRA => TraditionalVRA && VROAViewModel.Hardware.Device.IsSimulated;
        public bool TraditionalAudiometryVRA => TraditionalVRA && !VROAViewModel.Hardware.Device.IsSimulated;

        public override bool IsRunning {
            get => base.IsRunning;
            // The set is stored directly, without the base class's setter logic; IsVRAStarted
            // drives it.
            set => SetProperty(value, ref m_isRunning);
        }

        public virtual bool IsVRAStarted {
            get => m_isVRAStarted;
            set {
                if (SetProperty(value, ref m_isVRAStarted)) {
                    // When a real change happens, IsRunning follows the VRA state and the two
                    // action-enabled flags are raised again.
                    IsRunning = m_isVRAStarted;
                    OnPropertyChanged("IsTestActionEnabled");
                    OnPropertyChanged("IsMaskingActionEnabled");
                }
            }
        }
        
        /// <summary>
        /// Reading this property can trigger a database query, because LoadVRASessions runs
        /// whenever the list is null.
        /// </summary>
        public IEnumerable<VRASessionViewModel> VRASessionViewModels {
            get {
                LoadVRASessions(this.TestId, ViewLog);
                return m_vraSessionViewModels;
            }
        }

        public virtual IObservableCollection<ScreenInformation> AvailableScreens { get; }

        /// <summary>
        /// The value lives in the general speech settings. Writing it raises that object's change,
        /// and while the view model is active OnGeneralSpeechPropertyChanged pushes it to the
        /// audiometer.
        /// </summary>
        public int MicrophoneIndex {
            get => GeneralSpeechSettings.MicrophoneIndex;
            set {
                if (MicrophoneIndex == value) {
                    return;
                }
                GeneralSpeechSettings.MicrophoneIndex = value;
            }
        }
        
        public ManualCommand CalibrateCommand { get; }

        public AudiogramGraphViewModel LeftAudiogram {
            get => m_audiogram[0];
            set => SetProperty(value, ref m_audiogram[0]);
        }

        public AudiogramGraphViewModel RightAudiogram {
            get => m_audiogram[1];
            set => SetProperty(value, ref m_audiogram[1]);
        }

        public AudiogramGraphViewModel BothAudiogram => m_audiogram[2];

        public IObservableCollection<AudiogramLegendViewModel> LeftAudiogramLegends => m_audiogramLegends[0];
        public IObservableCollection<AudiogramLegendViewModel> RightAudiogramLegends => m_audiogramLegends[1];
        public IObservableCollection<AudiogramLegendViewModel> BothAudiogramLegends => m_audiogramLegends[2];

        protected InputCalibrationSettings InputCalibrationSettings => m_audViewModel.InputCalibrationSettings;

        public double VuMeterLevelRight {
            get {
                if (m_audiometer == null) {
                    // Without an audiometer every meter reads -120 whatever was last stored.
                    return -120d;
                }
                return m_vuMeterLevel[1];
            }
            private set {
                if (value == m_vuMeterLevel[1]) {
                    return;
                }
                m_vuMeterLevel[1] = value;
                OnPropertyChanged();
            }
        }

        public double VuMeterLevelLeft {
            get {
                if (m_audiometer == null) {
                    return -120d;
                }
                return m_vuMeterLevel[0];
            }
            private set {
                if (value == m_vuMeterLevel[0]) {
                    return;
                }
                m_vuMeterLevel[0] = value;
                OnPropertyChanged();
                // The single meter reads the same slot as the left meter, so it is notified here
                // too.
                OnPropertyChanged("VuMeterLevelSingle");
            }
        }

        public double VuMeterLevelSingle {
            get {
                if (m_audiometer == null) {
                    return -120d;
                }
                return m_vuMeterLevel[0];
            }
        }

        /// <summary>
        /// Two meters are needed when the signal goes to both sides, or when masking with the
        /// monitor microphone is being presented.
        /// </summary>
        public virtual bool ShowDualVuMeters => m_signalChannelSide == Earside.Both || m_signalChannelSide == Earside.AllOpaque || (m_maskingSignalType == SignalType.MonitorMic && m_isMaskingPresented);

        public bool IsCalibrating { get; set; } = false;

        public double InputGainSingle {
            // The slot comes from the signal side's index, so the single slider edits the left or
            // right gain.
            get => m_inputGain[EffectiveSignalChannelSide.Index()];
            set {
                int index = EffectiveSignalChannelSide.Index();
                if (value == m_inputGain[index]) {
                    return;
                }
                // For a stereo signal type the gain is stored for the current signal side;
                // otherwise it is stored for Both.
                InputCalibrationSettings.SetInputGain(SignalChannel.SignalType, SignalChannel.SignalType.IsStereo() ?  SignalChannelSide : Earside.Both, SignalId, value);
                m_inputGain[index] = value;
                // The stored value and the updater are both set, so the slider shows the new value
                // while the channel is written through the updater.
                m_inputGainUpdater[index].Value = value;
                OnPropertyChanged("InputGainSingle");
                OnPropertyChanged(index == 0 ? "InputGainLeft" : "InputGainRight");
            }
        }

        public double InputGainLeft {
            // The left slider uses the signal side's slot and the right slider the opposite side's
            // slot, so they swap when the signal side changes.
            get => m_inputGain[SignalChannelSide.Index()];
            set {
                int index = SignalChannelSide.Index();
                if (value == m_inputGain[index]) {
                    return;
                }
                InputCalibrationSettings.SetInputGain(SignalChannel.SignalType, SignalChannelSide, SignalId, value);                
                m_inputGain[index] = value;
                m_inputGainUpdater[index].Value = value;
                OnPropertyChanged();
                // InputGainSingle shares the slot of the signal side, so the single view is notified
                // as well when this is that slot.
                if (index == EffectiveSignalChannelSide.Index()) {
                    OnPropertyChanged("InputGainSingle");
                }
            }
        }

        public double InputGainRight {
            get => m_inputGain[SignalChannelSide.Opposite().Index()];
            set {
                int index = SignalChannelSide.Opposite().Index();
                if (value == m_inputGain[index]) {
                    return;
                }
                // The settings key is the opposite side, matching the slot the getter reads.
                InputCalibrationSettings.SetInputGain(SignalChannel.SignalType, SignalChannelSide.Opposite(), SignalId, value);
                m_inputGain[index] = value;
                m_inputGainUpdater[index].Value = value;
                OnPropertyChanged();
                // InputGainSingle is notified only when this side's slot is the signal side's.
                if (index == EffectiveSignalChannelSide.Index()) {
                    OnPropertyChanged("InputGainSingle");
                }
            }
        }

        protected Earside EffectiveSignalChannelSide => m_signalChannelSide;

        /// <summary>
        /// Only microphone signals are stored per hardware id; other signal types use a null id.
        /// </summary>
        private string SignalId => SignalType.IsMicrophone() ? Hardware.Id : null;

        /// <summary>
        /// The input gain sliders are limited to the signal channel's InputGainRange, Item1 as
        /// minimum and Item2 as maximum.
        /// </summary>
        public double VuMeterSliderMin => SignalChannel.InputGainRange.Item1;

        public double VuMeterSliderMax => SignalChannel.InputGainRange.Item2;

        /// <summary>
        /// When the playlist's SelectedPath changes, every current reward video switches to it,
        /// even during playback.
        /// </summary>
        private void OnVRAPlaylistManagerPropertyChanged(object sender, PropertyChangedEventArgs args) {
            if (args.PropertyName == "SelectedPath") {
                foreach (var r in m_rewardVideoViewModels) {
                    if (r != null) {
                        r.RewardVideo.Source = PlaylistManager.SelectedPath;
                    }
                }
            }
        }

        public override void OnSetup(bool setupShown) {
            // Videos are stopped before the base handles setup being shown. Closing setup does not
            // restart them.
            if (setupShown) {
                StopVideo();
            }
            base.OnSetup(setupShown);
        }

        /// <summary>
        /// The cast of -1 is a marker for "no side given", which falls back to the current Earside.
        /// Binaural plays on both sides, like Both; other sides throw an ArgumentException.
        /// </summary>
        protected ScreenSide ScreenFromEarside(Earside earside = (Earside) (-1)) {
            // Example: ScreenFromEarside() with the current Earside Right returns
            // ScreenSide.Right, and Binaural returns ScreenSide.Both.
            if (earside == (Earside) (-1)) {
                earside = Earside;
            }

            switch (earside) {
                case Earside.Left:
                    return ScreenSide.Left;
                case Earside.Right:
                    return ScreenSide.Right;
                case Earside.Both:
                case Earside.Binaural:
                    return ScreenSide.Both;
            }
            throw new ArgumentException();
        }

        protected void PlayVideo(Earside earside) {
            PlayVideo(ScreenFromEarside(earside));
        }

        private bool m_isVideoPlaying = false;
        public bool IsVideoPlaying { 
            get { return m_isVideoPlaying; }  
            set { SetProperty(value, ref m_isVideoPlaying); }  
        }

        protected virtual void PlayVideo(ScreenSide screenSide) {
            // Calls from other threads are sent synchronously to the UI dispatcher, so the caller
            // waits until the videos have been started.
            if (!Application.Current.Dispatcher.CheckAccess()) {
                Application.Current.Dispatcher.Invoke(() => { PlayVideo(screenSide); });
                return;
            }
            // Nothing plays until VRA has been started, so stray responses before start show no
            // reward.
            if (!IsVRAStarted) {
                return;
            }
            foreach (var r in m_rewardVideoViewModels) {
                // Only screens that report they can play for this side start. IsVideoPlaying
                // becomes true if at least one starts and is otherwise left as it was.
                if (r?.CanPlay(screenSide) == true) {
                    r.PlayVideo();
                    IsVideoPlaying = true;
                }
            }
        }

        protected virtual void StopVideo() {
            if (!Application.Current.Dispatcher.CheckAccess()) {
                Application.Current.Dispatcher.Invoke(() => { StopVideo(); });
                return;
            }
            foreach (var r in m_rewardVideoViewModels) {
                r?.StopVideo();
            }
            // The flag is cleared after all videos are stopped, whether or not any was playing.
            IsVideoPlaying = false;
        }

        protected virtual void CloseVideo() {
            if (!Application.Current.Dispatcher.CheckAccess()) {
                Application.Current.Dispatcher.Invoke(() => { CloseVideo(); });
                return;
            }
            // Unlike StopVideo, the flag is cleared before the videos are closed.
            IsVideoPlaying = false;
            foreach (var r in m_rewardVideoViewModels) {
                r?.CloseVideo();
            }
        }

        public override bool StartStopActionEnabled {
            get {
                // In remote presentation the button depends only on a connected client, not on the
                // base conditions.
                if (!VRACommonSettings.IsLocalPresentation) {
                    return m_vroaViewModel.IsRemoteClientConnected;
                }
                return base.StartStopActionEnabled;
            }
        }

        protected override void StartStop(bool test) {
            // Calls with false are ignored; only a test start/stop request toggles VRA.
            if (!test) {
                return;
            }
            if (IsVRAStarted) {
                StopVRA();
            } else {
                StartVRA();
            }
        }

        protected virtual void StartVRA() {
            if (IsVRAStarted) {
                return;
            }
            if (VRACommonSettings.IsLocalPresentation) {
                // With no screen both assigned and available, a warning is shown and the start is
                // aborted, leaving IsVRAStarted false.
                if (ScreenSettings.Screens.Where(s => s.IsAssigned() && s.IsAvailable).ToList().Count == 0) {
                    SuiteProps.WarningMessageBox(VRAResources.VRAScreensNotAssigned);
                    return;                    
                }
                // The video view models are rebuilt on each start, for the screens that are both
                // assigned and available; a screen that is not connected has no area to cover.
                m_rewardVideoViewModels.Clear();
                foreach (var screen in ScreenSettings.Screens) {
                    if (screen.IsAssigned() && screen.IsAvailable) {
                        // Each video gets StopVRA as a callback, so a video can end the whole VRA
                        // session.
                        m_rewardVideoViewModels.Add(new RewardVideoViewModel(screen, StopVRA, PlaylistManager) { ForceSoftwareRendering = ScreenSettings.ForceSoftwareRendering });
                    }
                }
                foreach (var r in m_rewardVideoViewModels) {
                    r.RewardVideo.Show();
                    // In traditional mode only the primary screen shows the escape warning.
                    if (TraditionalVRA && r.IsPrimary) {
                        r.RewardVideo.ShowEscapeWarning();
                    }
                }
                IsVRAStarted = true;
            } else {
                // With no remote server the mask becomes None, but VRA still counts as started.
                m_remoteScreensMask = VROAViewModel.RemoteServer?.StartVRA() ?? ScreenSide.None;
                IsVRAStarted = true;
            }
            // The main window is brought forward after start, so it keeps focus over the video
            // windows.
            Application.Current.MainWindow.Activate();
        }

        protected virtual void StopVRA() {
            if (!IsVRAStarted) {
                return;
            }
            // The stimulus is stopped first, then the videos or remote screens, and the started
            // flag is cleared last, which also clears IsRunning.
            Stop();
            if (VRACommonSettings.IsLocalPresentation) {
                CloseVideo();
            } else {
                VROAViewModel.RemoteServer?.StopVRA();
            }
            IsVRAStarted = false;
        }
        
        protected override void SetOutputsViewModel() {
            // The shared outputs view model is taken only once. Its setup command is replaced by a
            // message prompt.
            if (OutputsViewModel == null) {
                OutputsViewModel = m_audViewModel.OutputsViewModel;
                OutputsViewModel.OutputSetupCommand = new Command(() => { OutputSetupShowMessage(); });
            }
        }

        protected override void SetMaskingOutputsViewModel() {
            MaskingOutputsViewModel = new OutputsViewModel(m_audSettings.GeneralAudSettings.TransducerSettings, VROAViewModel, null);
            // The default output type is preferred, then the first available output. With no
            // outputs the selection is null.
            MaskingOutputsViewModel.SelectedOutputViewModel = MaskingOutputsViewModel.AvailableOutputs.FirstOrDefault(
                                          n => n.OutputType == AudiometryGeneralSettings.DefaultOutputType) ?? MaskingOutputsViewModel.AvailableOutputs.FirstOrDefault();
            MaskingOutputsViewModel.OutputSetupCommand = new Command(() => { OutputSetupShowMessage(); });
        }

        protected override void UpdateOutputType(OutputType type) {
            // The stimulus is stopped and audiometer updates are suspended while the earside,
            // audio mode and output type change together.
            Stop();
            using (new SuspendUpdate(m_audiometer)) {
                if (!type.IsFreeField()) {
                    // A non-free-field transducer cannot present to a dual side, so a dual earside
                    // is set back to left.
                    if (Earside.IsDualSide()) {
                        m_audViewModel.Earside = Earside.Left;
                    }
                }
                // The audio mode is derived from the test's audio mode setting and the new output
                // type before the base applies the type.
                AudioMode = VRACommonSettings.TestAudioMode.ToAudioMode(type);
                base.UpdateOutputType(type);
            }
        }

        protected override void UpdateSessionList() {
            // Overlays are removed and the list dropped; the raised change makes bound views read
            // the property again, which reloads it.
            m_overlayAudiogramCurveViewModels.Clear();
            m_vraSessionViewModels = null;
            m_showSessionOverlayOnDataUpdate = true;
            OnPropertyChanged("VRASessionViewModels");
        }

        protected virtual void LoadVRASessions(TestId testId, Action<ISession> viewLog) {
            // The lock only protects the null check and the list creation, so a single caller
            // builds the list. A concurrent reader can see it while it is still filling.
            lock (this) {
                if (m_vraSessionViewModels != null) {
                    return;
                }

                m_vraSessionViewModels = new List<VRASessionViewModel>();
            }
            m_overlayAudiogramCurveViewModels.Clear();
            // With no selected client the list stays empty but non-null, so no further load
            // happens until the next reset.
            if (m_moduleController.Database.SelectedClient == null) {
                return;
            }

            var i = 0;
            // Only VRA sessions with data for this test whose first such data item has at least
            // one curve are taken, newest first.
            foreach (var session in m_moduleController.Database.SelectedClient.Sessions
                         .Where(s => s.ModuleId == ModuleId.VRA && s.Any(d => d.TestId == testId) && ((IEnumerable<AudiometryCurveData>)s.First(d => d.TestId == testId)).Any())
                         .OrderByDescending(n => n.CreationDate)) {
                var vraSessionViewModel = new VRASessionViewModel(session, AudSettings, testId, viewLog) {OverrideColor = m_overlayColors[i]};
                vraSessionViewModel.PropertyChanged += OnOverlayVRASessionViewModelPropertyChanged;
                m_vraSessionViewModels.Add(vraSessionViewModel);
                // Colours cycle: with four colours, i goes 0,1,2,3,0, so the fifth session reuses
                // the first colour.
                i = (i + 1) % m_overlayColors.Count;
            }
        }

        /// <summary>
        /// Empty by default; it is passed to each session view model as its log viewer.
        /// </summary>
        protected virtual void ViewLog(ISession session) {
        }

        protected virtual void ResetWrapper() {
        }

        private void OutputSetupShowMessage() {
            SuiteProps.InfoMessageBox(VRAResources.VRASelectTransducerMessage);
        }

        private void InputGainUpdateAction(int channel, double gain) {
            if (m_audiometer != null) {
                // Writes go to the audiometer's signal channel, and are dropped while no
                // audiometer exists.
                SignalChannel.InputGains[channel] = gain;
            }
        }

        private void OnVROAViewModelPropertyChanged(object sender, PropertyChangedEventArgs args) {
            switch (args.PropertyName) {
                // A RemoteServer change needs no action here.
                case "RemoteServer":
                    break;
                case "IsRemoteClientConnected":
                    OnPropertyChanged(nameof(StartStopActionEnabled));
                    // In traditional mode, losing the remote client, or anything else that
                    // disables start/stop, ends the running VRA session.
                    if (!StartStopActionEnabled && TraditionalVRA) {
                        StopVRA();
                    }
                    break;
            }
        }

        protected void OnAudViewModelPropertyChanged(object sender, PropertyChangedEventArgs args) {
            // Earside changes are applied only while the test is active. The output channel is
            // rebuilt for the new side with audiometer updates suspended.
            if (args.PropertyName == nameof(Earside) && IsActive) {
                using (new SuspendUpdate(m_audiometer)) {
                    SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(m_audViewModel.Earside);
                }
            }
        }

        protected void OnAudiometryCurveDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) {
            // Only Add and Remove change point subscriptions. Every action, including Reset or
            // Replace, refreshes the delete command.
            switch (args.Action) {
                case NotifyCollectionChangedAction.Add:
                    foreach (AudiometryDataPoint point in args.NewItems) {
                        point.PropertyChanged += OnAudiometryDataPointPropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (AudiometryDataPoint point in args.OldItems) {
                        point.PropertyChanged -= OnAudiometryDataPointPropertyChanged;
                    }
                    break;
            }
            DeletePointCommand.Update();
        }

        protected void OnAudiometryDataPointPropertyChanged(object sender, PropertyChangedEventArgs args) {
            switch (args.PropertyName) {
                // A point's level or frequency change can affect whether it can be deleted, so the
                // command is refreshed.
                case "Level":
                case "Frequency":
                    DeletePointCommand.Update();
                    break;
            }
        }

        protected void OnMaskingChannelPropertyChanged(object sender, PropertyChangedEventArgs args) {
            switch (args.PropertyName) {
                case "Level":
                    // The masking level is stored as an integer level and Level2 is raised.
                    m_level2 = ToIntLevel(MaskingChannel.Level);
                    OnPropertyChanged("Level2");
                    break;
                case "IsSignalPresented":
                    // Same-value updates return early, so no duplicate change notifications are
                    // raised.
                    if (m_isMaskingPresented == MaskingChannel.IsSignalPresented) {
                        return;
                    }
                    m_isMaskingPresented = MaskingChannel.IsSignalPresented;
                    OnPropertyChanged("IsMaskingPresented");
                    break;
                case "SignalType":
                    if (m_maskingSignalType == MaskingChannel.SignalType) {
                        return;
                    }
                    m_maskingSignalType = MaskingChannel.SignalType;
                    OnPropertyChanged("MaskingSignalType");
                    break;
                case "MaxLevel":
                    // Limit changes only refresh the matching step command's enabled state.
                    Level2UpCommand.Update();
                    break;
                case "MinLevel":
                    Level2DownCommand.Update();
                    break;
            }
        }

        protected virtual void OnMainChannelPropertyChanged(object sender, PropertyChangedEventArgs args) {
            switch (args.PropertyName) {
                case "Frequency":
                    m_frequency = SignalChannel.Frequency;
                    OnPropertyChanged("Frequency");
                    break;
                case "SignalType":
                    // A change of signal type or of output channel can change high-frequency
                    // support, so both cases recheck it.
                    UpdateHighFrequencySupport();
                    break;
                case "OutputChannel":
                    UpdateHighFrequencySupport();
                    break;
            }
        }

        protected void OnOverlayVRASessionViewModelPropertyChanged(object sender, PropertyChangedEventArgs args) {
            var vraSessionViewModel = sender as VRASessionViewModel;
            if (vraSessionViewModel != null) {
                switch (args.PropertyName) {
                    case "IsVisible":
                        // Becoming visible adds each curve of the session to the overlay, and
                        // hiding removes them. Showing the same session twice in a row is ignored,
                        // because IsVisible only changes once.
                        if (vraSessionViewModel.IsVisible) {
                            foreach (var legendViewModel in vraSessionViewModel.Curves) {
                                m_overlayAudiogramCurveViewModels.Add(legendViewModel.AudiogramCurveViewModel);
                            }
                        } else {
                            foreach (var legendViewModel in vraSessionViewModel.Curves) {
                                m_overlayAudiogramCurveViewModels.Remove(legendViewModel.AudiogramCurveViewModel);
                            }
                        }
                        break;
                    case "IsHighlighted":
                        foreach (var legendViewModel in vraSessionViewModel.Curves) {
                            // The session's highlight is copied onto each of its curves.
                            legendViewModel.CurveViewModel.IsHighlighted = vraSessionViewModel.IsHighlighted;
                        }
                        break;
                }
            }
        }

        protected virtual void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case nameof(VRACommonSettings.TestAudioMode):
                    // The audio mode is derived again from the new test audio mode and the current
                    // output type.
                    AudioMode = VRACommonSettings.TestAudioMode.ToAudioMode(OutputType);
                    break;
                case nameof(VRACommonSettings.IsLocalPresentation):
                    OnPropertyChanged(nameof(StartStopActionEnabled));
                    break;
            }
        }

        protected override void OnAudioModeChanged() {
            // All three audiograms (left, right, both) follow the test's audio mode.
            foreach (var audiogramGraphViewModel in m_audiogram) {
                audiogramGraphViewModel.AudioMode = AudioMode;
            }
        }

        protected void OnGeneralSpeechPropertyChanged(object sender, PropertyChangedEventArgs args) {
            if (args.PropertyName == nameof(GeneralSpeechSettings.MicrophoneIndex)) {
                // This requires an audiometer; the handler is attached only between Activate and
                // Deactivate.
                m_audiometer.MicrophoneIndex = MicrophoneIndex;
                OnPropertyChanged(nameof(MicrophoneIndex));
            }
        }

        protected void OnVuLevelChanged(InputType inputType, double level) {
            // The reported level is shifted by a fixed offset before display; for example, a level
            // of -30 shows as -17.5.
            var offset = 12.5;
            if (m_signalType == SignalType.Mic) {
                // For a microphone signal only the selected microphone's input drives a meter, and
                // it always drives the left one.
                if (m_signalType.ToInputType(MicrophoneIndex) == inputType) {
                    VuMeterLevelLeft = level + offset;
                }
            } else {
                // For other signal types, input 0 goes to the left meter and input 1 to the right;
                // other inputs are ignored.
                if (m_signalType.ToInputType(0) == inputType) {
                    VuMeterLevelLeft = level + offset;
                } else if (m_signalType.ToInputType(1) == inputType) {
                    VuMeterLevelRight = level + offset;
                }
            }
        }
        
        public override void Activate(bool loadDefault = true) {
            // The microphone is set before the VU callbacks and the base activation, when there
            // is an audiometer.
            if (m_audiometer != null) {
                m_audiometer.MicrophoneIndex = MicrophoneIndex;
            }
            if (m_audiometer?.VuMeter != null) {
                // All four inputs share one handler, which picks the meter from the signal type.
                // Deactivate removes them together.
                m_audiometer.VuMeter.RegisterCallback(InputType.Mic1, OnVuLevelChanged);
                m_audiometer.VuMeter.RegisterCallback(InputType.Mic2, OnVuLevelChanged);
                m_audiometer.VuMeter.RegisterCallback(InputType.External1, OnVuLevelChanged);
                m_audiometer.VuMeter.RegisterCallback(InputType.External2, OnVuLevelChanged);
            }
            base.Activate(loadDefault);
            // The subscription is added after base activation and removed in Deactivate before the
            // base deactivates, so the two stay paired.
            GeneralSpeechSettings.PropertyChanged += OnGeneralSpeechPropertyChanged;
            // Raising RemoteServer makes bound views read the current server again when the test
            // becomes active.
            OnPropertyChanged("RemoteServer");
        }

        public override void Deactivate(bool resetTest) {
            if (m_audiometer?.VuMeter != null) {
                // All VU callbacks are removed, not just the four added in Activate.
                m_audiometer.VuMeter.UnRegisterCallbacks();
            }
            GeneralSpeechSettings.PropertyChanged -= OnGeneralSpeechPropertyChanged;
            base.Deactivate(resetTest);
        }

        /// <summary>
        /// The explicit interface members forward to the view model's own properties, so the
        /// interfaces and the class always report the same values.
        /// </summary>
        AudStandard IAudiometryTestModel.AudStandard => AudStandard;
        IList<ITransducer> IAudiometryTestModel.Transducers => Transducers;
        bool IAudiometryTestModel.IsHighFrequencySupported => IsHighFrequencySupported;

        SignalType IAudiometryTestModel.SignalType {
            get => SignalType;
            set => SignalType = value;
        }

        PulseType IAudiometryTestModel.PulseType {
            get => PulseType;
            set => PulseType = value;
        }

        bool IAudiometryTestModel.IsSoundAudible => IsSoundAudible;
        
        IPatientResponse IAudiometryTestModel.PatientResponse => PatientResponse;
        IAudiometer IAudiometryTestModel.Audiometer => Audiometer;
        AudiometryViewSettings IAudiometryDataViewModel.AudiometryViewSettings => AudiometryViewSettings;
    }
}
