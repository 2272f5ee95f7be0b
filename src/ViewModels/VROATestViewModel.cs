/*
 * Runs a VROA test by linking the audiometer view model to an external VROA application through a
 * wrapper, and turning that application's callbacks into tones, reward videos and stored audiogram
 * points. Activate loads the settings and the playlist, sets up the signal channel, and then calls
 * NALVROASetup, which subscribes to the wrapper events and opens the connection on the configured
 * port. Deactivate and opening setup undo these steps. Stimulus callbacks set ear, frequency and
 * level and start a timed tone. Reward callbacks play a video, either locally or on a remote
 * server, for the length held in m_rewardLength. The save-results callback writes thresholds into
 * the current data set by index of the fixed frequency table and appends a formatted log line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Common.Data;
using Common.Data.Aud.Audiometry;
using Common.Data.VROA;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Modules.BaseModule.ViewModels.Common;
using Modules.VROA.VROAWrapper;
using Modules.VROAModule.Base;
using Modules.VROAModule.Views.SidePanels;
using Common.Icons;
using Modules.VROAModule.Views;
using Modules.AudBaseModule.ViewModels;
using System.Timers;

using Common.Interfaces.Core.Aud;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// Test view model for VROA; besides the fields below it relies on base members such as
    /// SignalChannel, DataSet, PlaylistManager and IsActive.
    /// </summary>
    internal class VROATestViewModel : BaseVRATestViewModel
    {
        #region Fields

        /// <summary>
        /// Connection to the VROA application, created once per view model. It is opened only by
        /// NALVROASetup and closed on deactivation, when setup opens, and by ResetWrapper, so event
        /// subscriptions follow its open state.
        /// </summary>
        private readonly Modules.VROA.VROAWrapper.VROAWrapper m_vroaWrapper;
        private bool                             m_isDeviceConnected;
        /// <summary>
        /// Lines shown in the log panel. UpdateDataSet replaces this with the data set's own log
        /// list, so lines are stored with the session.
        /// </summary>
        private IObservableCollection<string>    m_testLog = new AsyncObservableCollection<string>();
        private TestModeEntry                   m_testMode;
        private bool                             m_isSignalStarted;
        private ushort                           m_portNumber;
        /// <summary>
        /// Index i of every threshold array and of the max-level array corresponds to
        /// m_frequencies[i]. The order also matches the F0 to F7 codes in FormatTestLog, so F2 and
        /// index 2 are both 1000 Hz.
        /// </summary>
        private readonly int[]                   m_frequencies = { 250, 500, 1000, 1500, 2000, 3000, 4000, 8000 };

        /// <summary>
        /// Runs for the stimulus length plus the response window on each stimulus; its tick only
        /// stops it.
        /// </summary>
        private DispatcherTimer m_responseWindow = new DispatcherTimer();
        /// <summary>
        /// Reward video length in whole seconds. Activate sets it from VROASettings.RewardLength,
        /// and each reward event overwrites it with its millisecond duration divided by 1000.
        /// </summary>
        private int m_rewardLength = 5;
        /// <summary>
        /// Stops a local reward video once the reward length has passed. It is stopped before each
        /// restart, so time left over from one reward does not cut a new one short.
        /// </summary>
        private DispatcherTimer m_rewardLengthTimer = new DispatcherTimer();
        #endregion

        #region Constructor
        /// <summary>
        /// Only builds the wrapper, the command and the timers; no connection is opened here, since
        /// NALVROASetup does that.
        /// </summary>
        public VROATestViewModel(IModuleController moduleController, VROAViewModel vroaViewModel) : base(TestId.VROA, moduleController, vroaViewModel)
        {
            m_vroaWrapper = new Modules.VROA.VROAWrapper.VROAWrapper();
            // Clears whichever collection TestLog refers to at that moment, which after
            // UpdateDataSet is the data set's log.
            ClearLogCommand = new Command(() => { (TestLog)?.Clear(); });

            // Kept so that OnSetup can tell whether the port changed while setup was open.
            m_portNumber = VRACommonSettings.PortNumber;

            // Each timer's handler is attached once; a reward or a stimulus only starts it again.
            m_rewardLengthTimer.Tick += (o, args) =>
            {
                m_rewardLengthTimer.Stop();
                // Stops the video whether it was started by a reward event or by PatientResponded.
                StopVideo();
            };
            m_responseWindow.Tick += (o, args) =>
            {
                m_responseWindow.Stop();
            };
        }

        #endregion

        #region Methods

        /// <summary>
        /// Panels are created once; later calls keep the existing list and the active panel.
        /// </summary>
        protected override void CreateSidePanels()
        {
            if (m_sidePanels.Count == 0)
            {
                m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(), new VROAControls(this)));
                m_sidePanels.Add(new BaseSidePanel(new Eye(), new VRAOverlays(this)));
                m_sidePanels.Add(new BaseSidePanel(new LogIcon(), new VROATestLog(this)));

                // The controls panel is shown first.
                ActiveSidePanel = m_sidePanels[0];
            }
        }

        /// <summary>
        /// With setupShown true, an active test is disconnected and its playlist reset. With false,
        /// the port is checked, the playlist is reloaded and the connection reopened where needed.
        /// </summary>
        public override void OnSetup(bool setupShown)
        {
            base.OnSetup(setupShown);

            if (setupShown == false)
            {
                // A connection still open when the port changed in setup is closed, so that
                // NALVROASetup below opens it on the new port, with its handlers and settings.
                if (m_portNumber != VRACommonSettings.PortNumber)
                {
                    m_portNumber = VRACommonSettings.PortNumber;

                    if (IsActive)
                    {
                        m_vroaWrapper.Close();
                    }
                }

                // Reloaded before NALVROASetup, which sends the titles of the selected playlist's
                // reward videos to the wrapper.
                PlaylistManager.Load();
                // Setup detached the playlist handler; it is attached once again while active.
                PlaylistManager.PropertyChanged -= OnVRAPlaylistManagerPropertyChanged;
                if (IsActive)
                {
                    PlaylistManager.PropertyChanged += OnVRAPlaylistManagerPropertyChanged;
                }

                // Does nothing when the test is inactive or the wrapper is still open, so a
                // connection on an unchanged port is kept as it is.
                NALVROASetup();

            }
            else
            {
                if (IsActive)
                {
                    // The flag is cleared here because, once unsubscribed, no Disconnected event
                    // can reach OnVROAEvent to clear it.
                    IsDeviceConnected = false;
                    SubscribeVRAEvents(false);
                    m_vroaWrapper.Close();
                    // Detached first, so that the reset does not reconnect through ResetWrapper.
                    PlaylistManager.PropertyChanged -= OnVRAPlaylistManagerPropertyChanged;
                    PlaylistManager.Reset();
                }
            }
        }

        /// <summary>
        /// A second activation is ignored. The order is settings handlers, audiometer lookup,
        /// outputs, base activation, channel setup, then playlist and connection, so NALVROASetup
        /// sends the transducer type and max levels of the channel that was just configured.
        /// </summary>
        public override void Activate(bool loadDefault = true)
        {
            if (IsActive)
            {
                return;
            }

            // The settings reach the test while it is active; Deactivate detaches them again.
            VROASettings.PropertyChanged += OnVROASettingsPropertyChanged;
            VRACommonSettings.PropertyChanged += OnVROASettingsPropertyChanged;

            // Starting value until a reward event sends its own duration.
            m_rewardLength = VROASettings.RewardLength;

            // The audiometer and the audiogram icon flags are set up only on the first activation
            // that finds no audiometer.
            if (m_audiometer == null)
            {
                m_audiometer = VROAViewModel.Hardware.Device.GetInterface<IAudiometer>();

                foreach (AudiogramGraphViewModel audiogram in m_audiogram)
                {
                    // Audiograms are drawn as icons on a simulated device or in traditional VRA
                    // mode.
                    audiogram.AsIcon = VROAViewModel.Hardware.Device.IsSimulated || TraditionalVRA;
                }

                if (m_audiometer != null)
                {
                    PatientResponse = m_audiometer.PatientResponse;
                }
            }

            if (m_outputsViewModel == null)
            {
                SetOutputsViewModel();
            }

            base.Activate(loadDefault);

            // Updates are suspended so the channel settings below reach the audiometer as one
            // change; without an audiometer there are none.
            if (m_audiometer != null)
                using (new SuspendUpdate(m_audiometer))
                {
                    // Defaults apply only when asked for, so reactivating with loadDefault false
                    // keeps the previous signal type, level and pulse type.
                    if (loadDefault)
                    {
                        SignalType = VRACommonSettings.DefaultSignalType;
                        Level = AudiometryGeneralSettings.DefaultLevel;
                        PulseType = VRACommonSettings.DefaultPulseType;
                    }

                    // The audiometer is first set to air, and AudioMode is then taken from the
                    // test setting converted for the current output type.
                    m_audiometer.AudioMode = AudioMode.Air;
                    AudioMode = VRACommonSettings.TestAudioMode.ToAudioMode(OutputType);

                    // Attached on every activation that has an audiometer and detached in
                    // Deactivate under the same condition. OnMainChannelPropertyChanged keeps the
                    // wrapper's max levels and transducer in step with the channel.
                    SignalChannel.PropertyChanged += OnMainChannelPropertyChanged;

                    // The channel is filled from the view model's stored values, so the audiometer
                    // matches what the view shows.
                    SignalChannel.IsSignalPresented = m_isSignalPresented;
                    SignalChannel.PulseType = m_pulseType;
                    // The output channel is created for the ear side of the audiometry view model.
                    SignalChannel.OutputChannel = m_outputsViewModel.CreateOutputChannel(m_audViewModel.Earside);
                    SignalChannel.SignalType = m_signalType;
                    SignalChannel.Frequency = m_frequency;
                    SignalChannel.Level = m_level;
                    SetPulseTiming();

                    m_audiometer.WarbleModulationFrequency = AudiometryGeneralSettings.WarbleModulationFrequency;
                    m_audiometer.WarbleDeviationPercent = AudiometryGeneralSettings.WarbleDeviationPercent;
                }

            PlaylistManager.Load();
            // Attached after Load, so any SelectedPlaylist change raised while loading does not
            // call ResetWrapper before NALVROASetup below.
            PlaylistManager.PropertyChanged += OnVRAPlaylistManagerPropertyChanged;

            NALVROASetup();
        }

        /// <summary>
        /// Deactivating an inactive test is ignored.
        /// </summary>
        public override void Deactivate(bool resetTest)
        {
            if (IsActive == false)
            {
                return;
            }

            // Cleared before StopVRA, so StopVRA does not send SaveResults and QuitTest to the
            // wrapper.
            IsDeviceConnected = false;

            StopVRA();

            // These handlers were attached in Activate, so each activation attaches them once.
            VROASettings.PropertyChanged -= OnVROASettingsPropertyChanged;
            VRACommonSettings.PropertyChanged -= OnVROASettingsPropertyChanged;

            // Handlers are removed before the wrapper is closed, so no callback during teardown
            // reaches them.
            SubscribeVRAEvents(false);

            base.Deactivate(resetTest);

            m_vroaWrapper.Close();

            // Detached before Reset, so a SelectedPlaylist change from the reset cannot reopen the
            // wrapper through ResetWrapper.
            PlaylistManager.PropertyChanged -= OnVRAPlaylistManagerPropertyChanged;
            PlaylistManager.Reset();

            IsSignalPresented = false;
            IsMaskingPresented = false;

            // Channel handlers exist only when an audiometer was found, the same condition that
            // Activate used.
            if (m_audiometer != null)
            {
                SignalChannel.PropertyChanged -= OnMainChannelPropertyChanged;
                MaskingChannel.PropertyChanged -= OnMaskingChannelPropertyChanged;
            }
        }

        /// <summary>
        /// Set by the wrapper's Connected, ConnectionFailed and Disconnected events, and cleared on
        /// deactivation, when setup opens, and on reset. StopVRA talks to the wrapper only while
        /// this is true.
        /// </summary>
        public bool IsDeviceConnected
        {
            get => m_isDeviceConnected;
            set => SetProperty(value, ref m_isDeviceConnected);
        }

        public IObservableCollection<string> TestLog
        {
            get => m_testLog;
            set => SetProperty(value, ref m_testLog);
        }

        /// <summary>
        /// Set from the wrapper's TestMode event. Conditioning keeps stimuli on the requested ear
        /// instead of switching free field output to binaural.
        /// </summary>
        public TestModeEntry TestMode
        {
            get => m_testMode;
            set => SetProperty(value, ref m_testMode);
        }    

        /// <summary>
        /// This test shows no second level and offers no masking.
        /// </summary>
        public override bool ShowLevel2 => false;

        public override bool IsMaskingSupported => false;

        #region Data Management

        /// <summary>
        ///     Updates the Data being managed based on the new session.
        /// </summary>
        public override void UpdateDataSet(ISession session)
        {
            // If no session has been passed in, attempt to retrieve the VROA session
            if (session == null)
            {
                session = m_moduleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.VROA);
            }


            // Neither a session passed in nor a VROA session was created; nothing to do.
            if (session == null)
            {
                return;
            }

            // If there is a VROA dataset in the new Session, update the Data being managed to be that Data,
            // otherwise create a new VROA dataset for the session
            VROADataSet newData = session.FirstOrDefault(d => d.TestId == TestId.VROA) as VROADataSet;
            // A new data set takes over the current TestLog collection, so lines logged before the
            // session existed are stored with it.
            if (newData == null)
            {
                DataSet = new VROADataSet(TestId.VROA);
                DataSet.TestLogData = TestLog;
                session.Add(DataSet);
                // The overlay flag is used once. The first session overlay is shown only when the
                // loaded list is not empty and its first entry exists.
                if (m_showSessionOverlayOnDataUpdate)
                {
                    LoadVRASessions(TestId, ViewLog);
                    if ((m_vraSessionViewModels.Count) > 0 && m_vraSessionViewModels[0] != null)
                    {
                        m_vraSessionViewModels[0].IsShown = true;
                    }
                    m_showSessionOverlayOnDataUpdate = false;
                }     
            }

            else
            {
                DataSet = newData;
                // An existing data set brings its own log, which replaces the one on display.
                TestLog = DataSet.TestLogData;
               
            }


            // Dual Plot is turned off when the data holds binaural curves.
            if (DataSet.Any(x => x.Earside == Earside.Binaural))
            {
                // Set on the shared view settings, so it also affects other views that read them.
                AudiometryViewSettings.UseDualPlot = false;
            }
        }
        
        /// <summary>
        /// Builds one max level per entry of m_frequencies from the channel's continuous-signal
        /// maximum, rounded by RoundLevel for that channel. With eight frequencies the wrapper gets
        /// an eight-element array whose index 2 is the 1000 Hz maximum.
        /// </summary>
        private void UpdateVROAMaxLevels()
        {
            // Without an audiometer there are no levels to send.
            if (SignalChannel == null)
            {
                return;
            }

            int[] maxLevels = new int[m_frequencies.Count()];
            for (int i = 0; i < m_frequencies.Count(); i++)
            {
                maxLevels[i] = RoundLevel((int)SignalChannel.GetMaxLevel(m_frequencies[i], SignalType.Continuous), SignalChannel);
               
            }
            m_vroaWrapper.MaxTestLevels = maxLevels;
        }

        /// <summary>
        /// Sends the converted transducer type and the free field convention, then refreshes the
        /// max levels.
        /// </summary>
        private void UpdateVROATransducerType()
        {
            if (SignalChannel?.OutputChannel?.Transducer != null)
            {
                m_vroaWrapper.TransducerType = ConvertAUDTransducerTypeToVROATransducerType(SignalChannel.OutputChannel?.Transducer);

                // A free field transducer with the binaural convention switches the ear side to
                // binaural, except in conditioning mode, where stimuli keep their requested ear.
                if (SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.FFBinaural && TestMode != TestModeEntry.Conditioning)
                {
                    Earside = Earside.Binaural;
                }
            }

            // Sent even when there is no transducer, so the wrapper's convention always follows
            // the setting.
            m_vroaWrapper.BinauralFFConvention = VRACommonSettings.FFBinaural;

            UpdateVROAMaxLevels();
        }
        #endregion

        #region NALVROAWrapper Callbacks

        /// <summary>
        /// Handles the wrapper's general events. The value returned to the wrapper is 1 for
        /// TestStarted and 0 for every other event.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "SwitchStatementMissingSomeCases")]
        private int OnVROAEvent(VROAEventType vroaEventType, int param)
        {
            switch (vroaEventType)
            {
                case VROAEventType.Connected:
                    {
                        IsDeviceConnected = true;
                        break;
                    }

                case VROAEventType.ConnectionFailed:
                    {
                        IsDeviceConnected = false;
                        break;
                    }

                case VROAEventType.TestFinished:
                    {
                        // Ends the test through StopVRA, which sends SaveResults and QuitTest
                        // while connected.
                        StopVRA();
                        break;
                    }

                case VROAEventType.TestStarted:
                    {
                        StartVRA();

                        return 1;
                    }

                case VROAEventType.Disconnected:
                    {
                        IsDeviceConnected = false;
                        StopVRA();
                        break;
                    }

                case VROAEventType.TestMode:
                    {
                        // The parameter is parsed from its decimal text. Enum.Parse accepts a
                        // number string and gives that numeric value even when no named member has
                        // it, so 1 becomes the member whose value is 1.
                        TestMode = (TestModeEntry)Enum.Parse(typeof(TestModeEntry), param.ToString());
                        TestLog.Add(String.Format("{0}: {1}\n", VRAResources.VRATestModeMessage, TestMode));
                        break;
                    }
                case VROAEventType.Unknown:
                    // Unknown events show a warning; event types with no case just return 0.
                    SuiteProps.WarningMessageBox(Resources.Unknown);
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Presents one stimulus for the wrapper: sets ear, frequency and level in one suspended
        /// audiometer update, starts the timed signal, then runs the base test step.
        /// </summary>
        private void OnVROAStimulusPresentEvent(VROAStimulusType stimulusType, int ear, int frequency, int level, int msDuration)
        {
           
            // A stimulus that arrives while the test is not started makes the wrapper save and
            // quit, yet the stimulus is still presented below.
            if (!IsVRAStarted)
            {
                m_vroaWrapper.SaveResults();
                m_vroaWrapper.QuitTest();
            }

            // Durations arrive in milliseconds and are stored as whole seconds by integer
            // division, so 2500 ms becomes 2 and anything under 1000 ms becomes 0. They are
            // stored before StartSignal, which times the tone by this length.
            VROASettings.StimulusLength = msDuration / 1000;

            // Suspended so that the ear, frequency, level and signal start reach the audiometer
            // together.
            using (new SuspendUpdate(m_audiometer))
            {
                // In conditioning mode the stimulus is applied to the requested side, even with a free field transducer
                // and the binaural free field convention selected.
                if (TestMode == TestModeEntry.Conditioning)
                {
                    // ear is cast directly to Earside, so the wrapper's ear numbers have to match
                    // the enum values.
                    Earside = (Earside)ear;
                }
                else
                {
                    if (SignalChannel.OutputChannel?.Transducer.Type == TransducerType.FF && VRACommonSettings.FFBinaural)
                    {
                        Earside = Earside.Binaural;
                    }
                    else
                    {
                        Earside = (Earside)ear;
                    }
                }
                

                Frequency = frequency;
                Level = level;

                StartSignal();
            }

            // Calls base.Test directly, skipping this class's Test override, which would stop the
            // test on a simulated device.
            base.Test(true);
        }

        /// <summary>
        /// Selects the reward by id and plays it as though the patient had responded, for
        /// msDuration divided by 1000 seconds; 4500 ms gives 4 s.
        /// </summary>
        private void OnVROARewardPresentEvent(int rewardId, int msDuration)
        {
            if (!IsVRAStarted)
            {
                m_vroaWrapper.SaveResults();
                m_vroaWrapper.QuitTest();
            }

            m_rewardLength = msDuration / 1000;

            PlaylistManager.Select(rewardId);
            PatientResponded(true);
        }

        /// <summary>
        /// Two-monitor reward: plays on the screen given by screenSide, either locally through the
        /// dispatcher or on the remote server.
        /// </summary>
        private void OnVROARewardPresent2MonitorsEvent(int rewardId, int msDuration, int screenSide)
        {
            if (!IsVRAStarted)
            {
                m_vroaWrapper.SaveResults();
                m_vroaWrapper.QuitTest();
            }

            PlaylistManager.Select(rewardId);
            m_rewardLength = msDuration / 1000;

            if (VRACommonSettings.IsLocalPresentation)
            {
                m_rewardLengthTimer.Stop();

                // Runs on the application dispatcher, which the video calls and the
                // DispatcherTimer are used from.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    StopVideo();
                    PlayVideo(screenSide.ToScreenSide());
                    m_rewardLengthTimer.Interval = TimeSpan.FromSeconds(m_rewardLength);
                    m_rewardLengthTimer.Start();
                });

            }
            else
            {
                // Sends the screen, the file name of the selected video and the length in seconds;
                // nothing is sent while RemoteServer is null.
                RemoteServer?.ShowReward(screenSide.ToScreenSide(), Path.GetFileName(PlaylistManager.SelectedPath?.LocalPath), m_rewardLength);
            }
        }
        
        /// <summary>
        /// Stores the wrapper's thresholds, indexed like m_frequencies, then appends the formatted
        /// log. Free field with always-binaural scoring stores the lower of left and right as
        /// binaural. A binaural ear side stores the left array as binaural. Otherwise each ear is
        /// stored unless its whole array is 999.
        /// </summary>
        private void OnVROASaveResultsEvent(int[] leftThresholds, int[] rightThresholds, string log)
        {
            // Without a transducer no points are stored, but the log line is still added.
            if (SignalChannel.OutputChannel?.Transducer != null)
            {
                if (SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.ScoreAlwaysAsBinaural)
                {
                    TestLog.Add(string.Format("{0}: {1}\n", SettingsResources.FreeFieldBinauralScoring, VRACommonSettings.ScoreAlwaysAsBinaural.ToString()));
                    Earside = Earside.Binaural;

                    for (int i = 0; i < m_frequencies.Count(); i++)
                    {
                        // With left 40 and right 35 at 1000 Hz, 35 is stored. A 999 is the minimum
                        // only when both ears hold it, and StorePoint skips that level.
                        StorePoint(Earside.Binaural, m_frequencies[i], Math.Min(leftThresholds[i], rightThresholds[i]), AudStatus.Response);
                    }
                }
                else if (Earside == Earside.Binaural)
                {
                    for (int i = 0; i < m_frequencies.Count(); i++)
                    {
                        StorePoint(Earside.Binaural, m_frequencies[i], leftThresholds[i], AudStatus.Response);
                    }
                }
                else
                {
                    // An array made only of 999 values creates no curve for that ear; single 999
                    // values are skipped inside StorePoint.
                    if (!leftThresholds.ToList().TrueForAll(level => level == 999))
                    {
                        for (int i = 0; i < m_frequencies.Count(); i++)
                        {
                            StorePoint(Earside.Left, m_frequencies[i], leftThresholds[i], AudStatus.Response);
                        }
                    }

                    if (!rightThresholds.ToList().TrueForAll(level => level == 999))
                    {
                        for (int i = 0; i < m_frequencies.Count(); i++)
                        {
                            StorePoint(Earside.Right, m_frequencies[i], rightThresholds[i], AudStatus.Response);
                        }
                    }
                }
            }
         
            TestLog.Add(FormatTestLog(log));

        }

        /// <summary>
        /// Looks up the standard-threshold curve for the ear, selected transducer, audio mode and
        /// aided state. With create true, a missing curve is built from the current signal settings
        /// and added to the data set with its change handler attached.
        /// </summary>
        public AudiometryCurveData GetCurrentAudiogram(Earside earside, bool create = false)
        {
            AudiometryCurveData audiogram = m_dataSet.GetAudiogram(earside, OutputsViewModel.SelectedOutputViewModel.Transducer, AudioMode, ThresholdType.Standard, m_isAided);

            if (audiogram == null && create)
            {
                audiogram = m_dataSet.CreateCurve();
                audiogram.AudioMode = m_audioMode;
                audiogram.Signal = SignalChannel.SignalType;
                audiogram.IsPulsed = SignalChannel.PulseType.IsPulsed();
                audiogram.ThresholdType = ThresholdType.Standard;
                audiogram.TransducerData = new TransducerData(OutputsViewModel.SelectedOutputViewModel.Transducer, earside);
                audiogram.Earside = earside;
                audiogram.IsAided = m_isAided;
                audiogram.CollectionChanged += OnAudiometryCurveDataCollectionChanged;
                DataSet.Add(audiogram);
         
            }

           
            return audiogram;
        }

        private void StorePoint(Earside earside, int frequency, int level, AudStatus status = AudStatus.Response)
        {
            // A binaural point goes to the curve of the current Earside property, which the
            // save-results paths have already set to binaural; other ears use their own curve.
            AudiometryCurveData audiogram = GetCurrentAudiogram((earside == Earside.Binaural) ? Earside : earside, true);
            // Read-only curves are left as they are.
            if (audiogram.IsReadOnly)
            {
                return;
            }

            // The curve takes the selected transducer when it differs.
            if (audiogram.TransducerData.Transducer != OutputsViewModel.SelectedOutputViewModel.Transducer)
            {
                audiogram.TransducerData = new TransducerData(OutputsViewModel.SelectedOutputViewModel.Transducer, earside);
            }

            bool masking = MaskingChannel.IsSignalPresented;
            AudiometryDataPoint point = audiogram.FirstOrDefault(n => n.Frequency == frequency);

            // A level of 999 stores nothing. An existing point at the frequency gets a new
            // threshold instead of a duplicate point.
            if (level != 999)
            {
                if (point == null)
                {
                    point = new AudiometryDataPoint
                    {
                        Frequency = frequency,
                        Level = level,
                        MaskingLevel = masking ? Level2 : null,
                        Status = status
                    };
                    audiogram.Add(point);
                }
                else
                {
                    // With masking off and unmasked points hidden, the level goes to the point's
                    // unmasked threshold.
                    if (masking || AudiometryViewSettings.ShowUnmaskedPoints)
                    {
                        point.SetThreshold(level, status, masking ? Level2 : null);
                    }
                    else
                    {
                        point.SetUnmaskedThreshold(level, status);
                    }
                }
            }

            // Runs on every call, so the delete command's state follows the curve.
            DeletePointCommand.Update();
        }

        /// <summary>
        /// Removes only a non-null curve that CanDeleteCurve allows, and returns false in every
        /// other case.
        /// </summary>
        protected override bool DeleteCurve(IBaseAudiometryCurveData curveData)
        {
            return curveData != null
                   && CanDeleteCurve(curveData)
                   && DataSet.Remove((AudiometryCurveData)curveData);

        }
        #endregion

        #region VRA Actions

        /// <summary>
        /// Logs the start time and transducer only if base.StartVRA actually started the test.
        /// </summary>
        protected override void StartVRA()
        {
            base.StartVRA();

            if (IsVRAStarted)
            {
                TestLog.Add(String.Format("{0} {1}\n", VRAResources.VRATestStartedLogMessage, DateTime.Now));
                TestLog.Add(string.Format("{0}: {1}\n", Resources.Transducer, SignalChannel.OutputChannel.Transducer));
            }
        }

        /// <summary>
        /// A second stop returns at once, so the stop is logged once. While connected, the wrapper
        /// is told to save results and quit.
        /// </summary>
        protected override void StopVRA()
        {
            if (IsVRAStarted == false)
            {
                return;
            }

            base.StopVRA();

            if (IsDeviceConnected)
            {
                m_vroaWrapper.SaveResults();
                m_vroaWrapper.QuitTest();
            }

            TestLog.Add(string.Format("{0} {1}\n", VRAResources.VRATestStoppedLogMessage, DateTime.Now));
        }

        #endregion

        #region Stimulus Actions

        public bool IsSignalStarted
        {
            get => m_isSignalStarted;
            set => SetProperty(value, ref m_isSignalStarted);
        }

        /// <summary>
        /// Only a true request does anything. Without an audiometer, or on a simulated device, the
        /// VRA test is stopped instead; a signal that is already running is not restarted.
        /// </summary>
        protected override void Test(bool test)
        {
            if (test == false)
            {
                return;
            }

            if (m_audiometer == null || m_audViewModel.Hardware.Device.IsSimulated)
            {
                StopVRA();
            }
            else
            {
                if (IsSignalStarted == false)
                {
                    StartSignal();
                }
            }
        }

        /// <summary>
        /// Plays the tone for VROASettings.StimulusLength seconds: a new one-shot DispatcherTimer
        /// stops the signal on its first tick, after 2 s for a 2500 ms stimulus.
        /// </summary>
        private void StartSignal()
        {
            // A stimulus that arrives while one is playing is ignored, so the running timer keeps
            // its original end time.
            if (IsSignalStarted)
            {
                return;
            }

            IsSignalStarted = true;
            SignalChannel.IsSignalPresented = true;

            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(VROASettings.StimulusLength);
            timer.Start();

            timer.Tick += (o, args) =>
            {
                timer.Stop();
                StopSignal();
            };

            // Covers the tone and the response time together; a 2 s stimulus with a 3 s window
            // gives 5 s.
            m_responseWindow.Interval = TimeSpan.FromSeconds(VROASettings.ResponseWindow + VROASettings.StimulusLength);
            m_responseWindow.Start();   
        }

        /// <summary>
        /// The signal is stopped before the base stop runs.
        /// </summary>
        protected override void Stop()
        {
            StopSignal();
            base.Stop();
        }

        /// <summary>
        /// Does nothing when no signal is running. The one-shot timer from StartSignal also calls
        /// this, so after an early stop its later tick has no effect.
        /// </summary>
        protected void StopSignal()
        {
            if (!IsSignalStarted)
            {
                return;
            }

            IsSignalStarted = false;
            SignalChannel.IsSignalPresented = false;
        }

        /// <summary>
        /// Plays the selected reward, locally for m_rewardLength seconds on the screen that matches
        /// the current ear, or through the remote server. The parameter is cast to bool, so callers
        /// pass a boolean.
        /// </summary>
        protected void PatientResponded(object test)
        {
            if (!(bool)test)
            {
                return;
            }

            if (VRACommonSettings.IsLocalPresentation)
            {
                // Stopping first drops any time left from an earlier reward, so the new video gets
                // its full length.
                m_rewardLengthTimer.Stop();

                StopVideo();
                PlayVideo(this.Earside);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Uses the duration sent with the last reward event, or the configured reward
                    // length until one is sent.
                    m_rewardLengthTimer.Interval = TimeSpan.FromSeconds(m_rewardLength);
                    m_rewardLengthTimer.Start();
                });
            }
            else
            {
                // The remote screen is taken from the current ear side.
                RemoteServer?.ShowReward(ScreenFromEarside(Earside.PlaySound), Path.GetFileName(PlaylistManager.SelectedPath?.LocalPath), m_rewardLength);
            }
        }

        #endregion

        #endregion

        #region Non public Methods

        #region VRAInitialization

        /// <summary>
        /// Subscribing first removes the handlers, so repeated calls leave each handler attached
        /// once.
        /// </summary>
        private void SubscribeVRAEvents(bool subscribe)
        {
            if (subscribe)
            {
                SubscribeVRAEvents(false);

                m_vroaWrapper.VROAEvent += OnVROAEvent;
                m_vroaWrapper.VROAPresentStimulus += OnVROAStimulusPresentEvent;
                m_vroaWrapper.VROAPresentReward += OnVROARewardPresentEvent;
                m_vroaWrapper.VROASaveResults += OnVROASaveResultsEvent;
                m_vroaWrapper.VROAPresentReward2Monitors += OnVROARewardPresent2MonitorsEvent;
            }
            else
            {
                m_vroaWrapper.VROAEvent -= OnVROAEvent;
                m_vroaWrapper.VROAPresentStimulus -= OnVROAStimulusPresentEvent;
                m_vroaWrapper.VROAPresentReward -= OnVROARewardPresentEvent;
                m_vroaWrapper.VROASaveResults -= OnVROASaveResultsEvent;
                m_vroaWrapper.VROAPresentReward2Monitors -= OnVROARewardPresent2MonitorsEvent;

            }
        }

        /// <summary>
        /// Opens the wrapper only while the test is active and the wrapper is closed. Events are
        /// subscribed before Open so anything raised during Open is handled; on failure they are
        /// removed and an error is shown. Transducer, frequencies, reward titles, patient status
        /// and convention are still sent afterwards.
        /// </summary>
        private void NALVROASetup()
        {
            if (IsActive && m_vroaWrapper.IsOpen == false)
            {
                SubscribeVRAEvents(true);
                if (m_vroaWrapper.Open(Configuration.MainWindowHandle, m_portNumber) == false)
                {
                    SubscribeVRAEvents(false);
                    SuiteProps.MessageBox(VRAResources.VRACannotConnectToApp, Resources.Error, MessageBoxButton.OK);
                }

                UpdateVROATransducerType();

                // All 16 frequency slots are marked as available.
                bool[] availableFrequencies = new bool[16];
                for (int i = 0; i < 16; i++)
                {
                    availableFrequencies[i] = true;
                }

                m_vroaWrapper.AvailableTestFrequencies = availableFrequencies;
                // Reward titles go as one comma-separated list, such as "A, B"; with no selected
                // playlist none are sent.
                if (PlaylistManager.SelectedPlaylist != null)
                    m_vroaWrapper.RewardsTitles = String.Join(", ", PlaylistManager.SelectedPlaylist.RewardVideos.Select(item => item.RewardVideoName));
                m_vroaWrapper.PatientStatus = true;
                m_vroaWrapper.BinauralFFConvention = VRACommonSettings.FFBinaural;
            }
        }
        /// <summary>
        /// A new playlist selection reopens the wrapper, so NALVROASetup sends the new reward
        /// titles.
        /// </summary>
        private void OnVRAPlaylistManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(VRAPlaylistManager.SelectedPlaylist))
            {
                ResetWrapper();
            }
        }

        /// <summary>
        /// Maps bone, free field, insert and other air transducers. Invalid throws, and any type
        /// without a case falls back to Insert.
        /// </summary>
        private VROATransducerType ConvertAUDTransducerTypeToVROATransducerType(ITransducer transducer)
        {
            switch (transducer.Type)
            {
                case TransducerType.Bone:
                    return VROATransducerType.Bone;

                case TransducerType.FF:
                    return VROATransducerType.FF;

                case TransducerType.Air:
                    {
                        if (transducer.SubType == TransducerSubType.Insert)
                        {
                            return VROATransducerType.Insert;
                        }

                        return VROATransducerType.Headphone;
                    }

                case TransducerType.Invalid:
                    throw new Exception("Unable to convert to VROATransducerType");
            }

            return VROATransducerType.Insert;
        }

        #endregion

        

        #region Formatting

        /// <summary>
        /// Rewrites the wrapper's log codes into readable text by plain replacement over the whole
        /// string, in this order: ears, response symbols, frequencies, then dB with the audio mode
        /// and NL as line breaks. "E0F2 40dB" becomes "LEFT 1 kHz @  40 dB " followed by the audio
        /// mode and ": ".
        /// </summary>
        private string FormatTestLog(string log)
        {
            log = log.Replace("E0", "LEFT ");
            log = log.Replace("E1", "RIGHT ");
            log = log.Replace("E2", "BINAURAL ");

            log = log.Replace("Z0", "🔕 ");
            log = log.Replace("Z1", "❌ ");
            log = log.Replace("Z2", "⚠ ");
            log = log.Replace("Z3", "✔ ");

            log = log.Replace("F0", "250 Hz @  ");
            log = log.Replace("F1", "500 Hz @ ");
            log = log.Replace("F2", "1 kHz @ ");
            log = log.Replace("F3", "1.5 kHz @ ");
            log = log.Replace("F4", "2 kHz @ ");
            log = log.Replace("F5", "3 kHz @ ");
            log = log.Replace("F6", "4 kHz @ ");
            log = log.Replace("F7", "8 kHz @ ");

            log = log.Replace("dB", $" dB {AudioMode}: ");
            log = log.Replace("NL", ";\r\n ");


            return log;
        }

        #endregion

        /// <summary>
        /// Shows a session's stored log as plain text in a topmost window; nothing happens without
        /// a VROA data set that has log lines. Lines are joined as they are, so each one supplies
        /// its own line break.
        /// </summary>
        protected override void ViewLog(ISession session)
        {
            if (session == null)
            {
                return;
            }
            var vroaDataSet = session.FirstOrDefault(n => n.TestId == TestId.VROA) as VROADataSet;
            if (vroaDataSet == null )
            {
                return;
            }

         
            if (vroaDataSet.TestLogData != null && vroaDataSet.TestLogData.Count != 0)
            {
                 StringBuilder builder = new StringBuilder();
                 foreach (string s in vroaDataSet.TestLogData)
                    builder.Append(s);
             
                FlowDocument flow = new FlowDocument();

                // The joined text is encoded as UTF-8 and loaded into the flow document as
                // DataFormats.Text.
                MemoryStream stringStream = new MemoryStream(Encoding.UTF8.GetBytes(builder.ToString()));

                TextRange tr = new TextRange(flow.ContentStart, flow.ContentEnd);
                tr.Load(stringStream, DataFormats.Text);

               
                Window log = new Window
                {
                    Topmost = true,
                    Title = $"{Resources.LogFileLabel} {session}",
                    Content = flow
                };
                log.Show();
                
            }
        }

        /// <summary>
        /// Closes and reopens the connection with fresh subscriptions; NALVROASetup does nothing
        /// while the test is inactive.
        /// </summary>
        protected override void ResetWrapper()
        {
            IsDeviceConnected = false;
            SubscribeVRAEvents(false);
            m_vroaWrapper.Close();
            NALVROASetup();
        }

        /// <summary>
        /// A signal type change refreshes the max levels, and an output channel change refreshes
        /// the transducer type, the binaural side and the max levels, all before the base handling.
        /// </summary>
        protected override void OnMainChannelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(SignalType):
                    UpdateVROAMaxLevels();
                    break;
                case nameof(SignalChannel.OutputChannel):
                    UpdateVROATransducerType();
                    break;
            }

            base.OnMainChannelPropertyChanged(sender, args);
        }

        /// <summary>
        /// Handles changes to both VROASettings and VRACommonSettings, but only FFBinaural is acted
        /// on here. It switches a free field transducer to binaural when on and sends the
        /// convention to the wrapper whether on or off.
        /// </summary>
        protected override void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VRACommonSettings.FFBinaural))
            {
                if (SignalChannel.OutputChannel?.Transducer != null && SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.FFBinaural)
                {
                    Earside = Earside.Binaural;
                }

                m_vroaWrapper.BinauralFFConvention = VRACommonSettings.FFBinaural;
            }

            base.OnVROASettingsPropertyChanged(sender, e);
        }

        /// <summary>
        /// Clears the curves and the log lines of the current data set; after UpdateDataSet that
        /// log is the same collection as TestLog.
        /// </summary>
        public override void ClearData() 
        {
            DataSet?.Clear();
            
                DataSet?.TestLogData?.Clear();
        }

        /// <summary>
        /// Test, StopTest and PatientResponded are handled here and return true; any other command
        /// goes to the base.
        /// </summary>
        public override bool CommandExecuter(Commands command)
        {
            switch (command)
            {
                case Commands.Test:
                    Test(true);
                    return true;
                case Commands.StopTest:
                    StopVRA();
                    return true;
                case Commands.PatientResponded:
                    PatientResponded(true);
                    return true;
            }

            return base.CommandExecuter(command);
        }

        public ICommand ClearLogCommand { get; }

        #endregion

        #region UI

        /// <summary>
        /// The view is given this view model.
        /// </summary>
        protected override FrameworkElement GenerateView()
        {
            return new VROATestView(this);
        }
        #endregion
    }
}
