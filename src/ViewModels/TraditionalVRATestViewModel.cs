/*
 * Drives a traditional visual reinforcement audiometry test: it routes tone presentations to an
 * audiometer, records thresholds into a per-session audiogram data set, and plays reward videos on
 * local screens or through a remote server. Activate attaches settings handlers, binds the
 * audiometer's signal and masking channels and loads the playlist and reward timer; Deactivate
 * undoes this in reverse and drops the timer. Keyboard and UI commands pass through
 * CommandExecuter to Test, StorePoint, DeletePoint and PresentReward. Reward playback, the
 * reward-length timer and NextReward share the playlist's SelectedPath, which advances after each
 * reward. Test actions only work while VRA is started.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Data.Aud.Audiometry;
using Common.Data.VROA;
using Common.Icons;
using Common.SuiteTools;
using Common.Localization.Properties;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.VROAModule.Base;
using Modules.VROAModule.Views;
using Modules.VROAModule.Views.SidePanels;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// Test view model for the traditional conditioning variant, registered under
    /// TestId.VRAConditioningTraditional; it also serves as the audiometry store that the audiogram
    /// graphs write points into.
    /// </summary>
    class TraditionalVRATestViewModel : BaseVRATestViewModel, IAudiometryStoreViewModel
    {
        /// <summary>
        /// Used only by NextReward when the reward order is Random; one instance per view model, so
        /// successive picks come from the same sequence.
        /// </summary>
        private Random m_random;
        
        /// <summary>
        /// Rebuilt from scratch by UpdateScreenButtons rather than edited in place, so bindings are
        /// refreshed through the AvailableScreens property notification.
        /// </summary>
        private IObservableCollection<ScreenInformation> m_availableScreens;

        /// <summary>
        /// Created lazily by SetRewardTimer during Activate and set to null in Deactivate;
        /// PresentReward and StopReward use it on the local path only after Activate has created
        /// it.
        /// </summary>
        private DispatcherTimer m_rewardLengthTimer;
        
        public TraditionalVRATestViewModel(IModuleController moduleController, VROAViewModel vroaViewModel) : base(Common.Interfaces.Enums.TestId.VRAConditioningTraditional, moduleController, vroaViewModel)
        {
            m_random                               = new Random();
            // One graph view model per slot in m_audiogram, with the slot index converted to the
            // ear side it displays.
            for (var i = 0; i < m_audiogram.Length; i++)
            {
                                m_audiogram[i] = new AudiogramGraphViewModel(i.ToEarside(), this, this, this);
            }

            // Storing is a manual command so callers pass the AudStatus, such as Heard or
            // NotHeard, that the recorded point receives.
            StorePointCommand                      = new GenericManualCommand<AudStatus>(StorePoint);
            LevelContextMenuCommand                = new Command(() => IsLevelContextMenuVisible = true); 
            LevelUnitsCommand                      = new GenericCommand<int[]>(OnLevelUnits);
            PresentRewardCommand                   = new GenericCommand<ScreenSide>(screenSide => PresentReward(screenSide));
            StopRewardCommand                      = new Command(() => StopReward());
            EditLegendItemDataCommand              = new GenericCommand<ICurveData>(c => ShowDataEditor(c));
            // Adds a data editor entry to the test's action list that opens the editor with no
            // curve preselected.
            m_actions.Add(new BaseAction(Resources.DataEditor,
                new ManualCommand(() => ShowDataEditor()), new EditIconLight()));

            // Masking starts as a wideband signal; Activate later copies m_maskingSignalType onto
            // the masking channel when masking is supported.
            CreateMaskingSignalsViewModel(CustomSignalType.WB);

            // Fills AvailableScreens before the view first binds to it.
            UpdateScreenButtons();
        }

        /// <summary>
        /// Runs once per instance: the count check stops repeated calls from adding duplicate
        /// panels, and the controls panel is made active by default.
        /// </summary>
        protected override void CreateSidePanels()
        {
            if (m_sidePanels.Count == 0)
            {
                m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(), new VROAControls(this), false));
                m_sidePanels.Add(new BaseSidePanel(new Eye(), new VRAOverlays(this), false));
                ActiveSidePanel = m_sidePanels[0];
            }
        }

        /// <summary>
        /// When the setup view opens the current reward is stopped without advancing the playlist;
        /// when it closes, screen buttons and playlists are rebuilt because the setup may have
        /// changed screen assignments or videos.
        /// </summary>
        public override void OnSetup(bool setupShown)
        {
            if (setupShown)
            {
                StopReward(false);
            }
            else
            {
                UpdateScreenButtons();
                PlaylistManager.Reload();                
            }
        }

        public override void Activate(bool loadDefault = true)
        {
            // Guard keeps handlers from being attached twice on repeated Activate calls.
            if (IsActive)
                return;

            // The settings reach the test while it is active; Deactivate detaches them again.
            VROASettings.PropertyChanged                                      += OnVROASettingsPropertyChanged;
            VRACommonSettings.PropertyChanged                                 += OnVROASettingsPropertyChanged;

            // The audiometer interface is fetched again only when none is held or when the
            // hardware it belongs to is a different object, so switching devices rebinds the test.
            if (m_audiometer is null || !ReferenceEquals(m_audiometer.Hardware, m_audViewModel.Hardware))
            {
                m_audiometer               = VROAViewModel.Hardware.Device.GetInterface<IAudiometer>();
                if (m_audiometer != null)
                {
                    PatientResponse        = m_audiometer.PatientResponse;
                }

                // Level2 step commands are refreshed because their availability depends on the
                // audiometer that was just obtained.
                Level2DownCommand.Update();
                Level2UpCommand.Update();
            }

            // Output and masking output view models are created lazily on the first activation and
            // kept across later ones.
            if (m_outputsViewModel is null)
            {
                SetOutputsViewModel();
            }

            if (m_maskingOutputsViewModel is null)
            {
                SetMaskingOutputsViewModel();
            }

            // Patient response input is enabled for the active test.
            if (m_patientResponse != null)
            {
                m_patientResponse.IsEnabled = true;
            }

            base.Activate(loadDefault);

            // Channel settings are grouped inside SuspendUpdate so the audiometer receives them as
            // one batch rather than one change per property; without an audiometer there are none.
            if (m_audiometer != null)
                using (new SuspendUpdate(m_audiometer))
                {
                    // Defaults are applied only when the caller asks for them; otherwise the
                    // signal type, level and pulse type stored in the fields are reapplied below.
                    if (loadDefault)
                    {
                        SignalType                               = VRACommonSettings.DefaultSignalType;
                        Level                                    = AudiometryGeneralSettings.DefaultLevel;
                        PulseType                                = VRACommonSettings.DefaultPulseType;
                    }

                    // The audiometer is put in manual mode first, then the test's own AudioMode is
                    // derived from the configured test audio mode and the current output type.
                    m_audiometer.AudioMode = AudioMode.Manual;
                    AudioMode              = VRACommonSettings.TestAudioMode.ToAudioMode(OutputType);
                    // The handler is attached before the channel values are assigned, so any
                    // change notifications these assignments raise reach
                    // OnMainChannelPropertyChanged, including the OutputChannel change that may
                    // switch to binaural.
                    SignalChannel.PropertyChanged += OnMainChannelPropertyChanged; 
                    SignalChannel.IsSignalPresented = m_isSignalPresented;
                    SignalChannel.PulseType         = m_pulseType;
                    // The output channel is built for the ear currently selected in the audiometry
                    // view model.
                    SignalChannel.OutputChannel     = m_outputsViewModel.CreateOutputChannel(m_audViewModel.Earside);
                    SignalChannel.SignalType        = m_signalType;
                    SignalChannel.Frequency         = m_frequency;
                    SignalChannel.Level             = m_level;

                    if (IsMaskingSupported)
                    {
                        MaskingChannel.PropertyChanged += OnMaskingChannelPropertyChanged;
                        MaskingChannel.SignalType      = m_maskingSignalType;
                        MaskingChannel.Frequency       = m_frequency;
                        MaskingChannel.Level           = m_level2;
                        // Masking is always continuous, whatever pulse type the signal channel
                        // uses.
                        MaskingChannel.PulseType       = PulseType.Continuous;
                        MaskingChannel.IsSignalPresented = m_isMaskingPresented; 
                    }

                    UpdateMaskingEarside();
                    SetPulseTiming();

                    m_audiometer.WarbleModulationFrequency = AudiometryGeneralSettings.WarbleModulationFrequency;
                    m_audiometer.WarbleDeviationPercent    = AudiometryGeneralSettings.WarbleDeviationPercent;
                }

            // Playlists are loaded and the reward timer's interval is set from RewardLength after
            // the hardware is bound.
            PlaylistManager.Load();
            SetRewardTimer();
        }

        public override void Deactivate(bool resetTest)
        {
            // Matching guard to Activate, so the detaches below never run for a test that is not
            // active.
            if (!IsActive)
                return;

            // VRA is stopped before anything is detached, so reward windows or the remote session
            // are closed while settings and the playlist are still available.
            StopVRA();
            VROASettings.PropertyChanged                                      -= OnVROASettingsPropertyChanged;
            VRACommonSettings.PropertyChanged                                 -= OnVROASettingsPropertyChanged;
            PlaylistManager.Reset();
            // The timer is stopped, its Tick handler detached and the timer dropped, so Activate
            // builds a fresh timer through SetRewardTimer and the handler is never attached twice.
            if (m_rewardLengthTimer != null)
            {
                m_rewardLengthTimer.Stop();
                m_rewardLengthTimer.Tick -= OnRewardLengthTimerTick;
                m_rewardLengthTimer                                           = null;
            }

            // Channel handlers are detached after the base deactivation and only when an
            // audiometer was bound, mirroring the condition under which Activate attached them.
            base.Deactivate(resetTest);

            if (m_audiometer != null)
            {
                SignalChannel.PropertyChanged -= OnMainChannelPropertyChanged;
                MaskingChannel.PropertyChanged -= OnMaskingChannelPropertyChanged;
            }
        }

        /// <summary>
        /// Always true for this class, marking the traditional VRA variant to shared base logic.
        /// </summary>
        public override bool TraditionalVRA => true;
        /// <summary>
        /// This test always reports no device connected.
        /// </summary>
        public bool IsDeviceConnected => false;

        public override IObservableCollection<ScreenInformation> AvailableScreens => m_availableScreens;

        /// <summary>
        /// Screen buttons are rebuilt on start because presentation mode and screen assignment may
        /// have changed while stopped.
        /// </summary>
        protected override void StartVRA()
        {
            base.StartVRA();
            UpdateScreenButtons();
        }

        /// <summary>
        /// Besides the base stop, any running signal is stopped and the started flag is cleared,
        /// which also disables test actions through IsTestActionEnabled.
        /// </summary>
        protected override void StopVRA()
        {
            base.StopVRA();
            Stop();
            IsVRAStarted                                                      = false;
            // Local presentation closes each reward video window; otherwise the remote server, if
            // any, is told to stop.
            if (VRACommonSettings.IsLocalPresentation)
            {
                foreach (var rewardVideo in m_rewardVideoViewModels)
                {
                    rewardVideo?.RewardVideo.Close();
                }
            }
            else
            {
                RemoteServer?.StopVRA();
            }
        }

        /// <summary>
        /// Opens the audiometry data editor on the current data set, preselecting the current ear,
        /// the selected output's transducer and the threshold type, with high frequencies shown
        /// unless the range is bone conduction.
        /// </summary>
        protected override void ShowDataEditor(ICurveData curveData = null)
        {
            var viewModel = new AudiometryDataEditorViewModel((AudiometryDataSet)m_dataSet, curveData as AudiometryCurveData)
            {
                SelectedEarside       = Earside,
                SelectedTransducer    = m_outputsViewModel.SelectedOutputViewModel.Transducer,
                SelectedThresholdType = m_thresholdType,
                ShowHighFrequencies   = FrequencyRange != FrequencyRange.BC
            };
            SuiteProps.Dialog.ShowDialog(viewModel);
        }

        /// <summary>
        /// Copies a curve to the opposite ear, replacing any matching curve there only after the
        /// user confirms.
        /// </summary>
        protected override void CopyToOppositeEar(object curveDataObject)
        {
            var curveData = curveDataObject as AudiometryCurveData;
            // Air conduction curves are matched by transducer as well; for other threshold types
            // the transducer is passed as null, so matching relies on ear, audio mode, threshold
            // type and aided state.
            var oldCurveData = curveData.ThresholdType == ThresholdType.AC
                ? DataSet.GetAudiogram(curveData.Earside.Opposite(), curveData.TransducerData.Transducer,
                    curveData.AudioMode, curveData.ThresholdType, curveData.IsAided)
                : DataSet.GetAudiogram(curveData.Earside.Opposite(), null,
                    curveData.AudioMode, curveData.ThresholdType, curveData.IsAided);
            if (oldCurveData != null)
            {
                // A declined question leaves both the existing and the source curve untouched.
                if (SuiteProps.QuestionMessageBox(Resources.DataAlreadyExists) == false)
                    return;
                m_dataSet.Remove(oldCurveData);
            }

            // The clone keeps all points and settings; only its ear side is flipped before it is
            // added.
            var newCurveData = (AudiometryCurveData) curveData.Clone();
            newCurveData.Earside = newCurveData.Earside.Opposite();
            m_dataSet.Add(newCurveData);
        }

        /// <summary>
        /// Turns the signal channel's presentation on or off, which in turn may auto-record a point
        /// through OnMainChannelPropertyChanged.
        /// </summary>
        protected override void Test(bool test)
        {
            // Nothing happens unless VRA is started and the base allows test actions.
            if (!IsTestActionEnabled)
                return;

            // A release while Ctrl is held is ignored, so the signal stays on.
            if (!test && KeyboardHelper.IsCtrlDown)
            {
                return;
            }

            // Turning the signal off also cancels any pending delayed presentation so it cannot
            // switch the signal back on afterwards.
            if (!test)
            {
                CancelDelayedSignal();
            }

            SignalChannel.IsSignalPresented = test;
        }

        /// <summary>
        /// Binds DataSet to the traditional VRA data set of the given session, falling back to the
        /// first VROA conditioning session when none is passed.
        /// </summary>
        public override void UpdateDataSet(ISession session)
        {
            if (session is null)
            {
                session = m_moduleController.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.VROAConditioning);
            }
            
            // Without any matching session the current DataSet is left as it is.
            if (session is null)
                return;

            // Only a data set with the traditional VRA test id is picked from the session; other
            // test data in the session is ignored.
            var dataSet                             = (VROADataSet)session.FirstOrDefault(d => d.TestId == TestId.VRAConditioningTraditional);
            if (dataSet is null)
            {
                // A new data set is created and added to the session when none exists yet.
                DataSet                             = new VROADataSet(TestId.VRAConditioningTraditional);
                session.Add(DataSet);

                // The session overlay is shown at most once per request: the flag is cleared after
                // the first new data set, and only the first loaded session is marked shown.
                if (m_showSessionOverlayOnDataUpdate)
                {
                    LoadVRASessions(TestId, ViewLog);
                    if (m_vraSessionViewModels.Count > 0 && m_vraSessionViewModels[0] is not null)
                    {
                        m_vraSessionViewModels[0].IsShown = true;    
                    }
                    
                    m_showSessionOverlayOnDataUpdate  = false;
                }
            }
            else
            {
                DataSet                             = dataSet;
            }

            // Any binaural curve turns off the dual plot, since binaural points do not belong to a
            // single ear plot.
            if (DataSet.Any(x => x.Earside == Earside.Binaural))
            {
                AudiometryViewSettings.UseDualPlot = false;
            }
        }

        /// <summary>
        /// Reacts to signal channel changes before passing them to the base handler.
        /// </summary>
        protected override void OnMainChannelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // With AutoRecord on, a level change during presentation stores a Heard point at
                // the new level; for example raising the level to 40 while the tone is on stores
                // 40 at the current frequency.
                case nameof(SignalChannel.Level):
                    if (SignalChannel.IsSignalPresented && VROASettings.AutoRecord)
                    {
                        StorePoint(AudStatus.Heard);
                    }

                    break;

                // Switching the signal on with AutoRecord stores a Heard point at the current
                // level; switching it off stores nothing.
                case nameof(SignalChannel.IsSignalPresented):
                    if (SignalChannel.IsSignalPresented && VROASettings.AutoRecord)
                    {
                        StorePoint(AudStatus.Heard);
                    }

                    break;
                
                // A new output channel may be free field, so the binaural rule is reapplied.
                case nameof(SignalChannel.OutputChannel):
                    UpdateVROATransducerType();
                    break;

            }
            
            base.OnMainChannelPropertyChanged(sender, args);
        }

        /// <summary>
        /// Keeps the test in step with settings changes for as long as it is active.
        /// </summary>
        protected override void OnVROASettingsPropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Enabling free-field binaural while a free-field transducer is selected moves the
                // test to the binaural ear; disabling it leaves the ear unchanged.
                case nameof(VRACommonSettings.FFBinaural):

                    if (SignalChannel?.OutputChannel?.Transducer is object && SignalChannel.OutputChannel.Transducer.Type.IsFF() &&
                        VRACommonSettings.FFBinaural)
                    {
                        Earside = Earside.Binaural;
                    }

                    break;

                // A new reward length only changes the timer interval; a reward already running
                // keeps the interval it started with unless the timer applies it on restart.
                case nameof(VROASettings.RewardLength):
                    SetRewardTimer();
                    break;

                case nameof(VRACommonSettings.IsLocalPresentation):
                    break;

            }

            base.OnVROASettingsPropertyChanged(sender, e);
        }

        /// <summary>
        /// Maps keyboard or device commands to test actions; cases returning true stop here, while
        /// cases ending in break also pass the command on to base.CommandExecuter.
        /// </summary>
        public override bool CommandExecuter(Commands command)
        {
            switch (command)
            {
                case Commands.TestButton:
                    // The test button presents the signal unless interrupt is reversed, in which
                    // case it switches presentation off.
                    Test(!IsReversedInterrupt);
                    return true;
                
                case Commands.TestOn:
                    Test(true);
                    return true;
                
                case Commands.ReverseInterrupt:
                    Test(IsReversedInterrupt);
                    return true;
                
                case Commands.ReverseInterruptOff:
                    Stop();
                    return true;
                
                // A patient response cancels a delayed signal that has not yet been presented.
                case Commands.PatientResponseOn:
                    CancelDelayedSignal();
                    return true;
                
                case Commands.IncreaseFrequency:
                    FrequencyUpCommand.Execute(null);
                    return true;
                
                case Commands.DecreaseFrequency:
                    FrequencyDownCommand.Execute(null);
                    return true;
                
                case Commands.DeleteData:
                    // Deletes the point at the current frequency and level for the current ear.
                    DeletePoint(new System.Windows.Point(Frequency, Level), Earside);
                    return true;
                
                case Commands.DeleteSessionData:
                    // Deletes the whole audiogram for the current ear with the selected
                    // transducer, audio mode and aided state; nothing is created if it is missing.
                    var audiogram = GetCurrentAudiogram(AudViewModel.Earside);
                    DeleteCurve(audiogram);
                    return true;
                
                // The four record commands store a point with Heard, NotHeard, Timeout or CpOff
                // status respectively.
                case Commands.ReverseRecord:
                    StorePointCommand.Execute(AudStatus.Heard);
                    return true;
                
                case Commands.ForwardRecord:
                    StorePointCommand.Execute(AudStatus.NotHeard);
                    return true;
                
                case Commands.ReverseRecordOR:
                    StorePointCommand.Execute(AudStatus.Timeout);
                    return true;
                
                case Commands.ForwardRecordOR:
                    StorePointCommand.Execute(AudStatus.CpOff);
                    return true;
                
                // Both the middle and the all screens commands present the reward on all screens.
                case Commands.PlayVideoMiddle:
                    PresentReward(ScreenSide.All);
                    break;
                
                case Commands.PlayVideoLeftScreen:
                    PresentReward(ScreenSide.Left);
                    break;
                
                case Commands.PlayVideoRightScreen:
                    PresentReward(ScreenSide.Right);
                    break;
                
                case Commands.PlayVideoCenterScreen:
                    PresentReward(ScreenSide.Center);
                    break;
                
                case Commands.PlayVideoAllScreens:
                    PresentReward(ScreenSide.All);
                    break;
                
                case Commands.StopVideo:
                    StopReward();
                    return true;
                
                case Commands.ChangeSignalType:
                    // This command always selects warble rather than cycling signal types.
                    SignalType                              = SignalType.Warble;
                    return true;

                case Commands.ToggleLeftRightEars:
                    StartStop(true);
                    break;
            }

            return base.CommandExecuter(command);
        }

        /// <summary>
        /// Clears the data set's contents; the data set itself stays bound to the session.
        /// </summary>
        public override void ClearData()
        {
            m_dataSet?.Clear();
        }

        /// <summary>
        /// Test actions require VRA to be started in addition to whatever the base requires.
        /// </summary>
        public override bool IsTestActionEnabled => IsVRAStarted && base.IsTestActionEnabled;

        protected override void PlayVideo(ScreenSide screenSide)
        {
        }

        /// <summary>
        /// Plays a reward on the given screen side; does nothing unless VRA is started.
        /// </summary>
        private void PresentReward(ScreenSide screenSide)
        {
            if (!IsVRAStarted)
                return;
            if (VRACommonSettings.IsLocalPresentation)
            {
                // Local playback touches windows and the dispatcher timer, so calls from other
                // threads are re-run synchronously on the UI thread.
                if (!Application.Current.Dispatcher.CheckAccess())
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        PresentReward(screenSide);
                    }));
                    return;
                }
            
                // Stopping the timer first keeps a pending tick from ending the new reward early.
                m_rewardLengthTimer.Stop();
            
                // Whether a reward was already playing is captured before the videos are stopped,
                // because stopping them changes that state.
                var isVideoPlaying                                  = IsVideoPlaying;
                foreach (var rewardVideo in m_rewardVideoViewModels)
                {
                    rewardVideo?.StopVideo();
                }
            
                // If a reward was interrupted the playlist advances first, so the new reward is a
                // different video from the one cut off.
                if (isVideoPlaying)
                {
                    NextReward();
                }
            
                // Every reward video view model whose screen matches the side plays; for
                // ScreenSide.All this can be several windows at once.
                foreach (var rewardVideo in m_rewardVideoViewModels)
                {
                    if (rewardVideo?.CanPlay(screenSide) == true)
                    {
                        rewardVideo.PlayVideo();
                    }
                }
            
                IsVideoPlaying                                      = true;
                // The timer ends this reward after RewardLength seconds through
                // OnRewardLengthTimerTick.
                m_rewardLengthTimer.Start();
            }
            else
            {
                // Remote presentation sends only the file name of the selected video and the
                // reward length, then advances the playlist immediately since the server times the
                // reward itself.
                RemoteServer?.ShowReward(screenSide, Path.GetFileName(PlaylistManager.SelectedPath?.LocalPath),
                    VROASettings.RewardLength);
                NextReward();
            }
        }

        /// <summary>
        /// Stops a local reward and, by default, advances to the next video; OnSetup passes false
        /// so the current video stays selected. Remote presentation is not stopped here.
        /// </summary>
        private void StopReward(bool moveNext = true)
        {
            if (!IsVRAStarted)
                return;

            if (VRACommonSettings.IsLocalPresentation)
            {
                m_rewardLengthTimer.Stop();
                StopVideo();
                if (moveNext)
                {
                    NextReward();
                }
            }
        }

        /// <summary>
        /// Moves PlaylistManager.SelectedPath to the next reward video, using the given order or,
        /// when none is given, the configured RewardOrder.
        /// </summary>
        private void NextReward(VRARewardOrder? order = null)
        {
            // Selection changes may update the UI, so the call is marshalled synchronously to the
            // dispatcher thread.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    NextReward(order);
                }));
                return;
            }
            
            var rewardVideos                                        = PlaylistManager.SelectedPlaylist?.RewardVideos;
            // A missing or empty playlist leaves the selection unchanged.
            if (rewardVideos is null || !rewardVideos.Any())
                return;
            switch (order ?? VROASettings.RewardOrder)
            {
                case VRARewardOrder.Ordered:
                    // An unmatched current path gives index -1, so the first video is chosen; with
                    // three videos and the current one at index 2, (2 + 1) % 3 wraps to 0.
                    var index                                       = rewardVideos.IndexOf(rewardVideos.FirstOrDefault(x => Equals(x.RewardVideoPathUri, PlaylistManager.SelectedPath)));
                    index                                           = (index + 1) % rewardVideos.Count;
                    PlaylistManager.SelectedPath                    = rewardVideos.ElementAt(index).RewardVideoPathUri;
                    break;
                
                case VRARewardOrder.Random:
                    var currentPath                                 = PlaylistManager.SelectedPath;
                    // Picks uniformly from all videos, including the current one.
                    var path                                        = rewardVideos.ElementAt(m_random.Next(0, rewardVideos.Count()))
                        .RewardVideoPathUri;
                    // Picking the current video again falls back to Ordered, so with two or more
                    // videos the selection always changes; with one video it stays the same.
                    if (currentPath == path)
                    {
                        NextReward(VRARewardOrder.Ordered);
                        return;
                    }
                    
                    PlaylistManager.SelectedPath                    = path;
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the reward screen buttons from assigned local screens or the remote screens
        /// mask, then notifies the binding.
        /// </summary>
        private void UpdateScreenButtons()
        {
            m_availableScreens                      = new ObservableCollection<ScreenInformation>();
            if (VRACommonSettings.IsLocalPresentation)
            {
                // Only screens that report an assignment count; buttons are added in Left, Right,
                // Center, All order.
                var availableScreens                = ScreenSettings.Screens.Where(s => s.IsAssigned());
                if (availableScreens.Any(s => s.ScreenSide == ScreenSide.Left))
                    m_availableScreens.Add(new ScreenInformation(ScreenSide.Left, "Left Screen"));
                if (availableScreens.Any(s => s.ScreenSide == ScreenSide.Right))
                    m_availableScreens.Add(new ScreenInformation(ScreenSide.Right, "Right Screen"));
                if (availableScreens.Any(s => s.ScreenSide == ScreenSide.Center))
                    m_availableScreens.Add(new ScreenInformation(ScreenSide.Center, "Center Screen"));
                if (availableScreens.Any(s => s.ScreenSide == ScreenSide.All))
                    m_availableScreens.Add(new ScreenInformation(ScreenSide.All, "All Screens"));
                // With more than one local screen an All Screens button is added if no screen is
                // assigned to All; for example Left and Right assigned gives Left, Right and All
                // Screens.
                if (m_availableScreens.Count > 1)
                {
                    if (!m_availableScreens.Any(s => s.ScreenSide == ScreenSide.All))
                        m_availableScreens.Add(new ScreenInformation(ScreenSide.All, "All Screens"));
                }
            }
            else
            {
                // Each bit of the remote mask that is set adds one button.
                if ((m_remoteScreensMask & ScreenSide.Left) != 0)
                {
                    m_availableScreens.Add(new ScreenInformation(ScreenSide.Left, "Left Screen"));
                }
                if ((m_remoteScreensMask & ScreenSide.Right) != 0)
                {
                    m_availableScreens.Add(new ScreenInformation(ScreenSide.Right, "Right Screen"));
                }
                if ((m_remoteScreensMask & ScreenSide.Center) != 0)
                {
                    m_availableScreens.Add(new ScreenInformation(ScreenSide.Center, "Center Screen"));
                }
                
                // All Screens is added when the mask has no screens or more than one; for example
                // Left and Center gives Left, Center and All Screens, while an empty mask gives
                // only All Screens.
                if (m_availableScreens.Count == 0 || m_availableScreens.Count > 1)
                {
                    m_availableScreens.Add(new ScreenInformation(ScreenSide.All, "All Screens"){IsAvailable = !VRACommonSettings.IsLocalPresentation});
                }
            }

            // The collection instance was replaced, so the property change is needed for bindings
            // to see the new one.
            OnPropertyChanged(nameof(AvailableScreens));
        }

        /// <summary>
        /// Reads positional values: index 0 sets level units, index 1 the up step and index 2 the
        /// down step; missing or zero entries keep the current setting, so {5, 0, 10} changes units
        /// and down step only.
        /// </summary>
        private void OnLevelUnits(int[] units)
        {
            if (units is null)
                return;
            if (units.Length > 0 && units[0] != 0) 
                AudiometryGeneralSettings.LevelUnits                         = units[0];
            if (units.Length > 1 && units[1] != 0) 
                AudiometryGeneralSettings.LevelUnitUpStep                    = units[1];
            if (units.Length > 2 && units[2] != 0) 
                AudiometryGeneralSettings.LevelUnitDownStep                  = units[2];
        }

        /// <summary>
        /// Switches the ear to binaural when the selected output is a free-field transducer and
        /// free-field binaural is enabled; otherwise the ear is left alone.
        /// </summary>
        private void UpdateVROATransducerType()
        {
            if (SignalChannel.OutputChannel?.Transducer is object && SignalChannel.OutputChannel.Transducer.Type.IsFF() &&
                        VRACommonSettings.FFBinaural)
            {
                Earside = Earside.Binaural;
            }
        }

        /// <summary>
        /// Creates the timer and attaches its Tick handler only once per activation, then sets the
        /// interval, so it is safe to call again when RewardLength changes; a length of 5 gives a 5
        /// second reward.
        /// </summary>
        private void SetRewardTimer()
        {
            if (m_rewardLengthTimer is null)
            {
                m_rewardLengthTimer                                            = new System.Windows.Threading.DispatcherTimer();
                m_rewardLengthTimer.Tick                                       += OnRewardLengthTimerTick;
            }

            m_rewardLengthTimer.Interval                                       = TimeSpan.FromSeconds(VROASettings.RewardLength);
        }

        /// <summary>
        /// Fires when a local reward has run its full length; the timer is stopped first so it does
        /// not fire again for the same reward.
        /// </summary>
        private void OnRewardLengthTimerTick(object sender, EventArgs e)
        {
            m_rewardLengthTimer.Stop();
            StopVideo();
            // After the video is stopped the playlist advances only if it has videos; a missing or
            // empty playlist keeps the current selection.
            if (PlaylistManager.SelectedPlaylist?.RewardVideos.Any() != true)
                return;
            NextReward();
        }

        /// <summary>
        /// Finds the air conduction curve for the ear, the selected transducer, the current audio
        /// mode and aided state; with create set, a missing curve is built from the current signal
        /// settings and added.
        /// </summary>
        public AudiometryCurveData GetCurrentAudiogram(Earside earside, bool create = false)
        {
            var curveData = DataSet.GetAudiogram(earside, OutputsViewModel.SelectedOutputViewModel.Transducer,
                AudioMode, ThresholdType.AC, m_isAided);
            if (curveData is null && create)
            {
                curveData                                                      = DataSet.CreateCurve();
                curveData.AudioMode                                            = m_audioMode;
                curveData.Signal                                               = SignalChannel.SignalType;
                curveData.IsPulsed                                             = SignalChannel.PulseType.IsPulsed();
                curveData.ThresholdType                                        = ThresholdType.AC;
                curveData.TransducerData                                       = new TransducerData(OutputsViewModel.SelectedOutputViewModel.Transducer, earside);
                curveData.Earside                                              = earside;
                curveData.IsAided                                              = m_isAided;
                // The new curve's collection changes are routed to the shared handler so point
                // edits are tracked like those on loaded curves.
                curveData.CollectionChanged += OnAudiometryCurveDataCollectionChanged;
                DataSet.Add(curveData);
            }
            return curveData;
        }
        
        /// <summary>
        /// Removes the curve only when it is non-null, deletion is allowed and the data set
        /// contains it; each check short-circuits the next.
        /// </summary>
        protected override bool DeleteCurve(IBaseAudiometryCurveData curveData)
        {
            return curveData is not null && CanDeleteCurve(curveData) && DataSet.Remove((AudiometryCurveData)curveData);
        }

        /// <summary>
        /// True only when the current audiogram has a point at exactly the signal channel's
        /// frequency and level.
        /// </summary>
        protected override  bool CanDeletePoint()
        {
            var curveData = GetCurrentAudiogram(AudViewModel.Earside);
            return curveData is not null &&
                   curveData.Any(n => n.Frequency == SignalChannel.Frequency && n.Level == SignalChannel.Level);
        }

        /// <summary>
        /// Answers for a graph position: the x value is rounded to a frequency and any point at
        /// that frequency on the ear's audiogram allows deletion.
        /// </summary>
        public bool CanDeletePoint(System.Windows.Point point, Earside earside)
        {
            var frequency                                                      = RoundFrequency(point.X);
            var level                                                          = RoundLevel(point.Y, double.MinValue,
                double.MaxValue);
            var curveData                                                      = GetCurrentAudiogram(earside);
            return curveData is not null && curveData.Any(n => n.Frequency == frequency);
        }
        
        /// <summary>
        /// Deletes the point at the channel's current frequency and level from the current ear's
        /// audiogram.
        /// </summary>
        protected override bool DeletePoint()
        {
            if (!base.CanDeletePoint())
                return false;
        
            var curveData                                                      = GetCurrentAudiogram(AudViewModel.Earside);
            if (curveData is null)
                return false;

            var result                                                         = curveData.Remove(curveData.First(n => n.Frequency == SignalChannel.Frequency
                                   && n.Level == SignalChannel.Level));
        
            // An audiogram left with no points is removed from the data set so no empty curve
            // remains.
            if (curveData.Count == 0)
            {
                DataSet.Remove(curveData);
            }
        
            // The delete command's state is refreshed because the point it targeted is gone.
            DeletePointCommand.Update();
            return result;
        }

        /// <summary>
        /// Deletes at a graph position, optionally only while Ctrl is held; x is rounded to a
        /// frequency and y to a level with no clamping range.
        /// </summary>
        public void DeletePoint(System.Windows.Point point, Earside earside, bool needCtrlKey = false)
        {
            if (needCtrlKey)
            {
                if (!KeyboardHelper.IsCtrlDown)
                {
                    return;
                }
            }
            var frequency                                                      = RoundFrequency(point.X);
            var level                                                          =
                RoundLevel(point.Y, double.MinValue, double.MaxValue);

            DeletePoint(earside, frequency, level);
        }

        private void DeletePoint(Earside earside, int frequency, int level)
        {
            var curveData                                                      = GetCurrentAudiogram(earside);
            if (curveData is null)
                return;

            // When unmasked points are hidden, the removal is told so through the third argument;
            // an emptied curve is then removed from the data set.
            curveData.Remove(frequency, level, !AudiometryViewSettings.ShowUnmaskedPoints);

            if (curveData.Count == 0)
            {
                DataSet.Remove(curveData);
            }
        }
        
        /// <summary>
        /// Records a point at the channel's frequency and level with the given status, then applies
        /// the frequency jump strategy so the next frequency is set up after recording.
        /// </summary>
        public void StorePoint(AudStatus status)
        {
            var earside = Earside;
            // With a free-field transducer and ScoreAlwaysAsBinaural, the point is scored on the
            // binaural curve instead of the current ear.
            if (SignalChannel.OutputChannel?.Transducer is object && SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.ScoreAlwaysAsBinaural)
            {
                earside = Earside.Binaural;
            }
            
            StorePoint(earside, SignalChannel.Frequency, ToIntLevel(SignalChannel.Level), status);
            ExecuteFrequencyJumpStrategy();
        }

        /// <summary>
        /// Records a Heard point at a clicked graph position, optionally only while Ctrl is held,
        /// with x rounded to a frequency and y to a level.
        /// </summary>
        public void StorePoint(System.Windows.Point point, Earside earside,  bool needControlToBeDown = false)
        {
            if (needControlToBeDown)
            {
                if (!KeyboardHelper.IsCtrlDown)
                {
                    return;
                }
            }
            
            var frequency                                                      = RoundFrequency(point.X);
            var level                                                          = RoundLevel(point.Y, double.MinValue, double.MaxValue);
            earside = Earside;
            // The same free-field rule as the status overload moves the point to the binaural
            // curve.
            if (SignalChannel.OutputChannel?.Transducer is object && SignalChannel.OutputChannel.Transducer.Type.IsFF() && VRACommonSettings.ScoreAlwaysAsBinaural)
            {
                earside = Earside.Binaural;
            }
            StorePoint(earside, frequency, level);
        }

        /// <summary>
        /// Adds or updates the point at a frequency on the matching audiogram, creating the curve
        /// if needed; read-only curves are left unchanged.
        /// </summary>
        private void StorePoint(Earside earside, int frequency, int level, AudStatus status = AudStatus.Heard)
        {
            var curveData                                                      = GetCurrentAudiogram(earside, true);
            if (curveData.IsReadOnly)
                return;
            
            // When the selected transducer object differs from the curve's, the curve's transducer
            // data is replaced with the current one before storing.
            if (!ReferenceEquals(curveData.TransducerData.Transducer, OutputsViewModel.SelectedOutputViewModel.Transducer))
            {
                curveData.TransducerData = new TransducerData(OutputsViewModel.SelectedOutputViewModel.Transducer, earside);
            }
            
            // While masking is presented, the current masking level (Level2) is stored with the
            // point; otherwise the masking level is null.
            var isInMasking                                                    = MaskingChannel.IsSignalPresented;
            // Each curve holds at most one point per frequency here: an existing point at the
            // frequency is updated instead of a second one being added.
            var dataPoint                                                      = curveData.FirstOrDefault(n => n.Frequency == frequency);
            // A level of 999 stores nothing, though the delete command is still refreshed.
            if (level != 999)
            {
                if (dataPoint is null)
                {
                    dataPoint                                                  = new AudiometryDataPoint
                    {
                            Frequency      = frequency,
                            Level          = level,
                            MaskingLevel   = isInMasking ? Level2 : null,
                            Status         = status
                    };
                    curveData.Add(dataPoint);
                }
                else 
                    if (isInMasking || AudiometryViewSettings.ShowUnmaskedPoints)
                        dataPoint.SetThreshold(level, status, isInMasking ? Level2 : null);
                    else
                        dataPoint.SetUnmaskedThreshold(level, status);
            }

            // Keeps the delete command's enabled state in line with the point that may now exist
            // at the current frequency and level.
            DeletePointCommand.Update();
        }

        public ICommand PresentRewardCommand { get; }
        public ICommand StopRewardCommand { get; }

        /// <summary>
        /// Builds a new VROATestView bound to this view model.
        /// </summary>
        protected override System.Windows.FrameworkElement GenerateView()
        {
            return new VROATestView(this);
        }
    }
}
