/*
 * Runs the VROA module view model: the constructor reads VRACommonSettings and VROASettings,
 * builds a playlist manager and two test view models, and registers both tests. Activate starts a
 * remote-control server and IP broadcaster when presentation is not local. It then follows common
 * settings changes so that either service is restarted or rebuilt when its setting changes.
 * Deactivate detaches that handler, stops both services and closes the live video window. The
 * RemoteServer property passes the server's client count on as IsRemoteClientConnected, and the
 * setup view model is created lazily and filtered whenever setup is shown.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SettingsUi.ViewModels;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Common.Icons;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels.Common;
using Modules.AudBaseModule.ViewModels;
using Modules.VROAModule.ViewModels.Setup;
using Modules.VROAModule.Base;
using Modules.VROAModule.Base.Remote;
using Modules.VROAModule.Views;
using Common;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Config.Attributes;

namespace Modules.VROAModule.ViewModels
{
    public class VROAViewModel : BaseAudViewModel
    {
        /// <summary>
        /// Both are added to Tests in the constructor; IsTraditionalVRA compares SelectedTest with
        /// the second one using ==.
        /// </summary>
        private readonly VROATestViewModel m_vraTestViewModel;
        private readonly TraditionalVRATestViewModel m_traditionalVRATestViewModel;
        
        /// <summary>
        /// Created on the first ShowLiveVideo call and reused afterwards; Deactivate closes its
        /// window.
        /// </summary>
        protected VRAVideoViewModel m_vraVideoViewModel;
        private readonly VRAPlaylistManager m_vraPlaylistManager;

        /// <summary>
        /// Set by StartRemoteServer and cleared by StopRemoteServer, in both cases through the
        /// RemoteServer property.
        /// </summary>
        private VRARemoteServer m_remoteServer;
        private IPBroadcaster m_ipBroadcaster;

        private VROASetupViewModel m_setupViewModel;
        public VROAViewModel(Module module) : base(module)
        {
            // Settings are fetched first because KeepScreenOn and ShownTestSettings are read from
            // them further down.
            VRACommonSettings = m_moduleController.SettingsManager.GetSetting<VRACommonSettings>();
            VROASettings = m_moduleController.SettingsManager.GetSetting<VROASettings>();
            
            SettingsViewModelFactory.Resources.Add(VRAResources.ResourceManager);

            m_vraPlaylistManager = new VRAPlaylistManager(false);
            // KeepScreenOn is applied once here. The settings handler below reacts only to
            // IsLocalPresentation, ControlPortNumber and EnableIPBroadcast.
            DisableScreensaverHelper.SetKeepScreenOn(VRACommonSettings.ScreenSettings.KeepScreenOn);

            m_vraTestViewModel = new VROATestViewModel(m_moduleController, this);
            m_traditionalVRATestViewModel = new TraditionalVRATestViewModel(m_moduleController, this);

            // The tests to show come from VROASettings, whose OnDeserialized refills an empty list
            // with both VROA tests.
            ShownTestSettings = VROASettings.ShownTestSettings;
            
            Tests.Add(m_vraTestViewModel);
            Tests.Add(m_traditionalVRATestViewModel);
        }

        protected override void AddActionButtons()
        {
            // Don't show buttons in Simulated mode
            if (!m_hardware.Device.IsSimulated)
            {
                base.AddActionButtons();
            }

            // The monitor-video action is added whether or not the device is simulated, and the
            // toolbar is built after the action list is complete.
            m_actions.Add(new BaseAction(Resources.MonitorVideo_WindowTitle,
                                         new ManualCommand(ShowLiveVideo),
                                         new VoVideoIcon()));
            
            m_tools = new ToolbarView(this);
        }
        
        /// <inheritdoc />
        public override IHardware Hardware
        {
            get { return m_hardware; }
            protected set
            {
                // When the same instance is passed in, the method returns early and skips both the
                // base setter and a redundant Hardware notification.
                if (value == m_hardware)
                    return;

                base.Hardware = value;
                OnPropertyChanged(nameof(Hardware));
            }
        }

        /// <inheritdoc />
        protected override void ActivateHardware(bool suspended)
        {
            base.ActivateHardware(suspended);
            
            // Example: with DefaultOutputType InEar and no in-ear output available, the first
            // available output is selected; with no outputs at all the selection becomes null.
            m_outputsViewModel.SelectedOutputViewModel = m_outputsViewModel.AvailableOutputs.FirstOrDefault(n => n.OutputType == VRACommonSettings.DefaultOutputType) ??
                                                         m_outputsViewModel.AvailableOutputs.FirstOrDefault();
        }

        protected override void OnTestSelected(ITest oldTest, ITest newTest)
        {
            // IsTraditionalVRA depends on SelectedTest, so bindings are told to re-read it on
            // every test change.
            OnPropertyChanged(nameof(IsTraditionalVRA));
        }

        public bool IsTraditionalVRA => SelectedTest == m_traditionalVRATestViewModel;

        private void StartRemoteServer()
        {
            // Nothing starts while presentation is local. A server is created only when none
            // exists, but a broadcaster is created on each call that has broadcasting enabled;
            // both use ControlPortNumber.
            if (VRACommonSettings.IsLocalPresentation == false)
            {
                if (RemoteServer == null)
                {
                    // Assigned through the property so that the ClientCount handler is attached
                    // and IsRemoteClientConnected is raised before the server starts.
                    RemoteServer = new VRARemoteServer(PlaylistManager);
                    RemoteServer.StartServer(VRACommonSettings.ControlPortNumber);
                }
                
                if (VRACommonSettings.EnableIPBroadcast)
                {
                    m_ipBroadcaster = new IPBroadcaster("$VRA");
                    m_ipBroadcaster.StartServer(VRACommonSettings.ControlPortNumber);
                }
            }
        }

        private void StopRemoteServer()
        {
            // The null-conditional calls let this run when nothing was started, and clearing
            // RemoteServer through the property raises its change notifications.
            RemoteServer?.StopServer();
            RemoteServer = null;

            m_ipBroadcaster?.Stop();
            m_ipBroadcaster = null;
        }

        public override void Activate()
        {
            // The IsActive guard keeps a second call from subscribing the handler twice or
            // starting another broadcaster.
            if (IsActive) return;
            
            StartRemoteServer();

            // While this handler is attached, settings changes start, stop or restart the
            // networking services.
            VRACommonSettings.PropertyChanged += OnCommonSettingsPropertyChanged;
            
            base.Activate();
        }

        public override void Deactivate()
        {
            if (!IsActive) return;
            
            // Unsubscribing first means settings changes made while inactive start nothing; the
            // next Activate reads them again through StartRemoteServer.
            VRACommonSettings.PropertyChanged -= OnCommonSettingsPropertyChanged;

            StopRemoteServer();
            
            SuiteProps.Dialog.CloseWindow(m_vraVideoViewModel);
            
            base.Deactivate();
        }

        private void OnCommonSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(VRACommonSettings.IsLocalPresentation):
                    // Goes through the RemoteServer property, so the old server's handler is
                    // detached and the server and IsRemoteClientConnected are raised.
                    if (VRACommonSettings.IsLocalPresentation)
                    {
                        StopRemoteServer();
                    }
                    else
                    {
                        StartRemoteServer();
                    }

                    break;

                // Both services are stopped and, if presentation is remote, started again with the
                // new port.
                case nameof(VRACommonSettings.ControlPortNumber):
                    StopRemoteServer();
                    StartRemoteServer();
                    break;

                // Only the broadcaster is rebuilt and the remote server keeps running. A new
                // broadcaster starts only when broadcasting is on and presentation is remote.
                case nameof(VRACommonSettings.EnableIPBroadcast):
                    m_ipBroadcaster?.Stop();
                    m_ipBroadcaster = null;
                    if (VRACommonSettings.EnableIPBroadcast && !VRACommonSettings.IsLocalPresentation)
                    {
                        m_ipBroadcaster = new IPBroadcaster("$VRA");
                        m_ipBroadcaster.StartServer(VRACommonSettings.ControlPortNumber);
                    }
                    break;
            }
        }
        
        public VRAPlaylistManager PlaylistManager => m_vraPlaylistManager;
        /// <inheritdoc />
        public VROASettings VROASettings { get; }

        /// <inheritdoc />
        public VRACommonSettings VRACommonSettings { get; }

        public VRARemoteServer RemoteServer
        {
            get { return m_remoteServer; }
            // SetProperty is passed a handler, used to track ClientCount on the current server.
            // IsRemoteClientConnected depends on the server, so it is raised with it.
            set
            {
                if (SetProperty(value, ref m_remoteServer, OnVRARemoteServerPropertyChanged))
                {
                    OnPropertyChanged(nameof(IsRemoteClientConnected));
                }
            }
        }
        
        /// <summary>
        /// False when there is no server; otherwise true once the server reports at least one
        /// client.
        /// </summary>
        public bool IsRemoteClientConnected => m_remoteServer != null && m_remoteServer.ClientCount > 0;

        private void OnVRARemoteServerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other server property changes are ignored, since only ClientCount affects
            // IsRemoteClientConnected.
            if (e.PropertyName == nameof(VRARemoteServer.ClientCount))
            {
                OnPropertyChanged(nameof(IsRemoteClientConnected));
            }
        }

        private void ShowLiveVideo()
        {
            // One view model serves every opening of the window: it is activated on each open and
            // deactivated on each close.
            if (m_vraVideoViewModel == null)
            {
                m_vraVideoViewModel = new VRAVideoViewModel(this);
            }
            
            SuiteProps.Dialog.ShowWindow(m_vraVideoViewModel, (window, isOpen) =>
            {
                if (isOpen)
                {
                    // A default position means none has been saved yet, so no position is applied.
                    if (m_windowsPositionSettings.MonitorVideoWindowPosition.Position != default)
                    {
                        SuiteProps.Dialog.SetPosition(window, m_windowsPositionSettings.MonitorVideoWindowPosition.Position, true);
                    }
                    
                    m_vraVideoViewModel.Activate();
                }
                else
                {
                    // The position at closing is saved so that the next opening restores it.
                    m_windowsPositionSettings.MonitorVideoWindowPosition.Position = SuiteProps.Dialog.GetPosition(window);
                    m_vraVideoViewModel.Deactivate();
                }
            });
        }
        
        protected override void ShowSetup(bool show, ISetup selectedSetup = null)
        {
            // Filtering runs only when setup is shown and only after GenerateGeneralSetup has
            // created the setup view model.
            if (show)
                m_setupViewModel?.FilterSetups();
            
            base.ShowSetup(show, selectedSetup);
        }

        protected override void OnTestsToShowCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            base.OnTestsToShowCollectionChanged(sender, args);
        }

        protected override ISetup GenerateGeneralSetup()
        {
            // Created once and cached, so ShowSetup filters the same instance this method returns.
            if (m_setupViewModel == null)
            {
                m_setupViewModel = new VROASetupViewModel(this);
            }
            
            return m_setupViewModel;
        }
    }
}
