/*
 * Drives the live camera view and video recording for a window. Once the window's decorator has
 * produced a native host window, it opens the capture device named by the common settings, shows
 * the preview there and lists the device's property pages as commands. The device is reopened when
 * the monitor camera setting changes or the view model is activated, and it is closed on
 * deactivation. A recording goes to a fixed temp file; stopping offers a save dialog and moves the
 * file to the chosen path, and device status events can end a recording or update its text.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Common.Data.VROA;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.VROAModule.ViewModels.Setup;
using Modules.VROAModule.Views;
using Win32SaveFileDlg = Microsoft.Win32.SaveFileDialog;
using IO = System.IO;
using Seldavex.MvvmTools.Collections;
using WDM;
using Localization = Common.Localization.Properties;

namespace Modules.VROAModule.ViewModels
{
    public class VRAVideoViewModel : BaseViewModel, IWindowViewModel
    {
        protected  readonly VROAViewModel m_vroaViewModel;
        public VRAVideoViewModel(VROAViewModel vroaViewModel)
        {
            m_vroaViewModel = vroaViewModel;
            ShowWdmPropsCommand = new ManualCommand(() => ShowWdmProps = !ShowWdmProps);
            // The capture command is enabled only while a valid camera is open; the IsValidCamera
            // setter calls Update to re-evaluate this.
            CaptureVideoCommand = new ManualCommand(StartCaptureVideo, () => IsValidCamera);
            

            StatusText = VRAResources.VRARecordButtonText;

            VRACommonSettings.PropertyChanged += this.OnVRACommonSettingsPropertyChanged;
        }

        public Type WindowsType => typeof(VRAVideoView);

        #region Wizard Settings
        public VRACommonSettings VRACommonSettings => m_vroaViewModel.VRACommonSettings;

        public string CameraName => VRACommonSettings.MonitorCamera;

        public bool IsValidCamera
        {
            get
            {
                var camera = m_wdm;
                return (camera != null && camera.IsValid());
            }

            // The assigned value is not stored, because the getter always reads the device. An
            // assignment only refreshes the capture command, IsReadyToRunLive and the property
            // page list.
            set
            {
                CaptureVideoCommand.Update();
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsReadyToRunLive));
                UpdateWdmProps();
            }
        }
        #endregion

        private bool m_showCamera = true;
        public bool ShowCamera
        {
            get => m_showCamera;
            set
            {
                SetProperty(value, ref m_showCamera);
                OnPropertyChanged(nameof(IsReadyToRunLive));
            }
        }
        public bool IsReadyToRunLive => !ShowCamera && IsValidCamera;

        private readonly ObservableCollection<Tuple<string, ICommand>> m_availableWdmProps = new ObservableCollection<Tuple<string, ICommand>>();
        public ObservableCollection<Tuple<string, ICommand>> AvailableWdmProps => m_availableWdmProps;

        #region Wdm Commands
        public ManualCommand CaptureVideoCommand { get; }
        public ICommand ShowWdmPropsCommand { get; }

        #endregion

        private Brush m_isRecordingBackground;

        public Brush IsRecordingBackground
        {
            get => m_isRecordingBackground;
            set => SetProperty(value, ref m_isRecordingBackground);
        }
        private bool m_showWdmProps;
        public bool ShowWdmProps
        {
            get => m_showWdmProps;
            set => SetProperty(value, ref m_showWdmProps);
        }
        private bool m_isCapturingVideo;

        public bool IsCapturingVideo
        {
            get => m_isCapturingVideo;
            set => SetProperty(value, ref m_isCapturingVideo);
        }

        private string m_statusText;
        public string StatusText
        {
            get { return m_statusText; }
            set { SetProperty(value, ref m_statusText); }
        }


        #region Winforms Wdm
        private WdmDevice m_wdm;
        private WdmHwndHost m_wdmHwndHost;

        private bool OpenWdmDevice()
        {
            // Closing first disposes any earlier device, so m_wdm is null below and a fresh device
            // is created for each open.
            CloseWdmDevice();
            // Without a configured camera name nothing is opened and the method returns false.
            if (CameraName == null)
            {
                return false;
            }
            using (new WaitCursor())
            {
                m_wdm ??= new WdmDevice();
                if (m_wdm.Open(CameraName, null, m_wdmHwndHost, m_vroaViewModel.ModuleController.Configuration.CompanyName, m_vroaViewModel.ModuleController.Configuration.DataKey) == true)
                {
                    m_wdm.EStatusEvent += OnWdmStatus;
                    // Marking the camera valid before Start rebuilds the property page list; the
                    // method then returns whatever Start returns.
                    IsValidCamera = true;
                    
                    return m_wdm.Start();
                }
            }
            IsValidCamera = false;
            return false;
        }

        private void CloseWdmDevice()
        {
            if (m_wdm != null)
            {
                using (new WaitCursor())
                {
                    // The status handler is detached before Close and Dispose, so the device being
                    // torn down no longer calls back here. Nulling the field makes IsValidCamera
                    // report false.
                    m_wdm.EStatusEvent -= OnWdmStatus;
                    m_wdm.Close();
                    m_wdm.Dispose();
                    m_wdm = null;
                    IsValidCamera = false;
                }
            }
        }

        private void UpdateWdmProps()
        {
            void _Add(WdmDevice.PropPages page, string name)
            {
                WdmDevice wdm = m_wdm;
                if (wdm != null && wdm.HaveProperties(page))
                {
                    AvailableWdmProps.Add(new Tuple<string, ICommand>(name, new ManualCommand(() =>
                    {
                        // The page is queued on the current dispatcher, so it opens after the
                        // command handler has returned rather than inside it.
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            ShowWdmPropPage(page);
                        }));
                    })));
                }
            }

            // The list is rebuilt from empty each time. With no device it stays empty; otherwise
            // it holds only the pages the device reports, in the order source, format,
            // adjustments, setup.
            AvailableWdmProps.Clear();
            if (m_wdm == null)
            {
                return;
            }
            _Add(WdmDevice.PropPages.PIN, Resources.VideoSource);
            _Add(WdmDevice.PropPages.MEDIA, Resources.VideoFormat);
            _Add(WdmDevice.PropPages.VPADJUSTS, Resources.VideoAdjustments);
            _Add(WdmDevice.PropPages.DIALOG, Resources.Setup);
        }

        private void ShowWdmPropPage(WdmDevice.PropPages page)
        {
            m_wdm.ShowProperties(page);
        }

        /// <summary>
        /// Every recording uses this one fixed temp file, which is why a leftover copy is deleted,
        /// ignoring failures, before capture starts.
        /// </summary>
        private string MovieFilePath => IO.Path.Combine(IO.Path.GetTempPath(), "$VRAStudioVideo.wmv");

        private void StartCaptureVideo()
        {
            // The command toggles: when a valid camera is idle it starts recording, and in every
            // other case it calls StopCaptureVideo.
            if (IsValidCamera && !IsCapturingVideo)
            {
                SuiteProps.StartWaitCursor();
                if (System.IO.File.Exists(MovieFilePath))
                {
                    try
                    {
                        System.IO.File.Delete(MovieFilePath);
                    }
                    catch { }
                }
                IsRecordingBackground = Brushes.PaleVioletRed;
                // IsCapturingVideo takes the device's return value, so a capture that fails to
                // start leaves the view not capturing.
                IsCapturingVideo = m_wdm.StartCaptureVideo(MovieFilePath, WdmDevice.VideoQuality.MaxAvailable, true);
            }
            else
            {
                StopCaptureVideo();
            }
        }

        private void StopCaptureVideo(bool doNotSave = false)
        {
            // The method does nothing while idle or without a valid camera, which lets the toggle
            // and Deactivate call it at any time.
            if (IsValidCamera && this.IsCapturingVideo)
            {
                SuiteProps.StartWaitCursor();
                m_wdm.StopCaptureVideo();
                IsCapturingVideo = false;
                IsRecordingBackground = null;
                StatusText = VRAResources.VRARecordButtonText;
                if (IO.File.Exists(MovieFilePath))
                {
                    // Within this class, doNotSave is true only after a stream error, and then the
                    // recording is discarded without a dialog.
                    if (!doNotSave)
                    {
                        // The live preview is stopped while the save dialog is open and restarted
                        // afterwards, whether or not the user picked a file.
                        m_wdm.Stop();
                        Win32SaveFileDlg dlog = new Win32SaveFileDlg
                        {
                            DefaultExt = ".wmv",
                            Filter = "(WMV)|*.wmv",
                            OverwritePrompt = true,
                            AddExtension = true,
                            ValidateNames = true
                        };
                        if (dlog.ShowDialog() == true)
                        {
                            var file = dlog.FileName;
                            try
                            {
                                // An existing target is deleted first because File.Move does not
                                // overwrite; any failure in the delete or the move is shown as an
                                // error message.
                                if (IO.File.Exists(file))
                                {
                                    IO.File.Delete(file);
                                }
                                IO.File.Move(MovieFilePath, file);
                            }
                            catch (Exception e)
                            {
                                SuiteProps.ErrorMessageBox(e.Message);
                            }
                        }

                        m_wdm.Start();
                    }

                    try
                    {
                        // After a successful move the temp file is already gone; otherwise this
                        // removes the unsaved recording, ignoring errors.
                        IO.File.Delete(MovieFilePath);
                    }
                    catch { }
                }
            }
        }


        private void OnWdmStatus(WdmDevice wdm, WdmDevice.Status st, string text)
        {
            switch (st)
            {
                // A stream error ends the recording and discards it. US text replaces the status
                // only during a recording, and other statuses are ignored.
                case WdmDevice.Status.StreamError: StopCaptureVideo(true); break;
                case WdmDevice.Status.US: if (IsCapturingVideo == true) StatusText = text; break;
            }
        }

        public void OnWindowLoaded(Decorator decorator)
        {
            m_wdmHwndHost = new WdmHwndHost(decorator);
            m_wdmHwndHost.EWindowCreated -= OnVoHwndCreated;
            m_wdmHwndHost.EWindowCreated += OnVoHwndCreated;
        }

        protected void OnVoHwndCreated(bool created, nint hWnd, nint hParentWnd)
        {
            // The handler detaches itself, so only the first creation notice opens or closes the
            // device. Later reopening goes through Activate or a camera change.
            m_wdmHwndHost.EWindowCreated -= OnVoHwndCreated;
            if (created)
            {
                OpenWdmDevice();
            }
            else
            {
                CloseWdmDevice();
            }
        }
        private void OnVRACommonSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the monitor camera reopens the device; other setting changes are
            // ignored.
            if (e.PropertyName == nameof(VRACommonSettings.MonitorCamera))
            {
                OpenWdmDevice();
            }
        }
        #endregion


        public void Activate()
        {
            // Before the window has loaded, or while its host window is invalid, activation opens
            // nothing.
            if (m_wdmHwndHost != null && m_wdmHwndHost.IsValid())
            {
                OpenWdmDevice();
            }

        }

        public void Deactivate()
        {
            // Stopping first lets a running recording be offered for saving before the device is
            // closed.
            StopCaptureVideo();
            CloseWdmDevice();
        }
    }
}
