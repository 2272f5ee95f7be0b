/*
 * Holds the user-specific VRA settings shared by both VROA tests: default output, signal and
 * pulse, weighting, binaural options, remote-presentation networking and screen layout. Stored
 * values go through the base SetProperty, and VROAViewModel listens to the resulting
 * PropertyChanged events to restart its remote server and IP broadcaster. The legacy screen names
 * and the two flags forwarded to ScreenSettings are read from stored data but not written back.
 * OnDeserialized then turns the loaded names into sides on matching entries of
 * ScreenSettings.Screens.
 */
using System.Linq;
using System.Runtime.Serialization;
using Common.Config;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Modules.VROAModule.Base;
using Newtonsoft.Json;
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;

namespace Modules.VROAModule.ViewModels.Setup
{
    [UserSpecific]
    public class VRACommonSettings : RootSettings
    {
        private OutputType m_defaultOutputType = OutputType.InEar;
        private TestAudioMode m_testAudioMode;
        private bool m_ffBinaural;
        private bool m_scoreAlwaysAsBinaural;
        private SignalType m_defaultSignalType = SignalType.Speech;
        private PulseType m_defaultPulseType = PulseType.Walk;
        private ushort m_portNumber = 39063;
        /// <summary>
        /// ControlPortNumber is the value VROAViewModel passes to both the remote server and the IP
        /// broadcaster.
        /// </summary>
        private ushort m_controlPortNumber = 39060;
        private bool m_enableIpBroadcast = true;
        /// <summary>
        /// True by default, so no remote server or IP broadcaster is started until this is switched
        /// off.
        /// </summary>
        private bool m_isLocalPresentation = true;
        private string m_monitorCamera;
        private VRAScreenSettings m_screenSettings;
        
        /// <summary>
        /// The helper type and assembly are given as strings, so renaming or moving
        /// AvailableOutputsHelper is not caught by the compiler. VROAViewModel.ActivateHardware
        /// selects this output, falling back to the first available one.
        /// </summary>
        [Group("Default")]
        [Label(nameof(Resources.DefaultOutput_Desc))]
        [AvailableValuesResolver(nameof(AvailableOutputsHelper.AvailableOutputs), "Common.Config.TestSettings.Common.AvailableOutputsHelper", "Settings.dll")]
        public OutputType DefaultOutputType
        {
            get { return m_defaultOutputType; }
            set { SetProperty(value, ref m_defaultOutputType); }
        }

        [Group(nameof(Resources.VROATestSettings))]
        [Label(nameof(Resources.dBWeighting))]
        [AvailableValuesList(TestAudioMode.Unweighted, TestAudioMode.AWeighted)]
        [AccessLevel(AccessLevel.Manufacturer)]
        public TestAudioMode TestAudioMode
        {
            get { return m_testAudioMode; }
            set { SetProperty(value, ref m_testAudioMode); }
        }

        /// <summary>
        /// The label is looked up in VRAResources rather than the common Resources; VROAViewModel
        /// adds VRAResources.ResourceManager to SettingsViewModelFactory.Resources for such
        /// lookups.
        /// </summary>
        [Group(nameof(Resources.VROATestSettings))]
        [Label(nameof(VRAResources.VRASettingsFreeFieldBinaural), typeof(VRAResources))]
        public bool FFBinaural
        {
            get { return m_ffBinaural; }
            set { SetProperty(value, ref m_ffBinaural); }
        }
        
        [Group(nameof(Resources.VROATestSettings))]
        [Label(nameof(Resources.FreeFieldBinauralScoring))]
        public bool ScoreAlwaysAsBinaural
        {
            get { return m_scoreAlwaysAsBinaural; }
            set { SetProperty(value, ref m_scoreAlwaysAsBinaural); }
        }
        
        [Group("Default")]
        [AvailableValuesList(SignalType.Speech, SignalType.BBN, SignalType.FWN, SignalType.NBN)]
        [View(ViewType.ComboBoxView)]
        [Label(nameof(Resources.DefaultSignal_Desc))]
        public SignalType DefaultSignalType
        {
            get { return m_defaultSignalType; }
            set { SetProperty(value, ref m_defaultSignalType); }
        }

        [Group("Default")]
        [Label(nameof(Resources.DefaultPulseType_Desc))]
        [AvailableValuesList(PulseType.Walk, PulseType.Light)]
        public PulseType DefaultPulseType
        {
            get { return m_defaultPulseType; }
            set { SetProperty(value, ref m_defaultPulseType); }
        }
        
        [DoNotShow]
        [Label("LocalPresentation")]
        public bool IsLocalPresentation 
        {
            get => m_isLocalPresentation;
            set => SetProperty(value, ref m_isLocalPresentation);
        }

        [DoNotShow]
        public ushort PortNumber 
        {
            get => m_portNumber; 
            set => SetProperty(value, ref m_portNumber); 
        }

        [DoNotShow]
        public ushort ControlPortNumber 
        {
            get => m_controlPortNumber; 
            set => SetProperty(value, ref m_controlPortNumber); 
        }
        
        [DoNotShow]
        public bool EnableIPBroadcast 
        {
            get => m_enableIpBroadcast; 
            set => SetProperty(value, ref m_enableIpBroadcast); 
        }
        
        [DoNotShow]
        public string MonitorCamera 
        {
            get => m_monitorCamera; 
            set => SetProperty(value, ref m_monitorCamera); 
        }

        [DoNotShow]
        public VRAScreenSettings ScreenSettings
        {
            // Created on first read, so KeepScreenOn, ForceSoftwareRendering and OnDeserialized
            // never see null. The setter assigns directly and raises no change notification.
            get { return m_screenSettings ?? (m_screenSettings = new VRAScreenSettings()); }
            set { m_screenSettings = value; }
        }
        
        [DoNotShow][JsonProperty(Order = 100)]
        public string PrimaryScreenName { get; set; }

        [DoNotShow][JsonProperty(Order = 101)]
        public string CenterScreenName { get; set; }

        [DoNotShow][JsonProperty(Order = 102)]
        public string LeftScreenName { get; set; }

        [DoNotShow][JsonProperty(Order = 103)]
        public string RightScreenName { get; set; }

        // this is required to hide the the property onto persistence
        public bool ShouldSerializePrimaryScreenName() { return false; }
        /// <summary>
        /// Newtonsoft.Json calls ShouldSerialize&lt;Name&gt; before writing each property, so these
        /// names can still be read from stored data but are never written back.
        /// </summary>
        public bool ShouldSerializeCenterScreenName() { return false; }
        public bool ShouldSerializeLeftScreenName() { return false; }
        public bool ShouldSerializeRightScreenName() { return false; }

        [DoNotShow][JsonProperty(Order = 105)]
        public bool KeepScreenOn
        {
            // Forwards to the nested screen settings, creating them if needed. A top-level
            // KeepScreenOn value in stored data therefore ends up in ScreenSettings.KeepScreenOn,
            // which VROAViewModel reads at construction.
            get => ScreenSettings.KeepScreenOn;
            set => ScreenSettings.KeepScreenOn = value;
        }
        // this is required to hide the the property onto persistence
        public bool ShouldSerializeKeepScreenOn() { return false; }

        [DoNotShow][JsonProperty(Order = 106)]
        public bool ForceSoftwareRendering
        {
            get => ScreenSettings.ForceSoftwareRendering;
            set => ScreenSettings.ForceSoftwareRendering = value;
        }
        // this is required to hide the the property onto persistence
        public bool ShouldSerializeForceSoftwareRendering() { return false; }

        /// <summary>
        /// Newtonsoft.Json honours this System.Runtime.Serialization callback, so it runs after the
        /// legacy screen names have been read.
        /// </summary>
        [OnDeserialized]
        [System.Obsolete]
        internal void OnDeserialized(StreamingContext context)
        {
            // Sets the side on the first screen whose ScreenName equals name. The static
            // object.Equals compares null screens and names without throwing, and an unmatched
            // name changes nothing.
            void _Assign(string name, ScreenSide side)
            {
                var screen = ScreenSettings.Screens.FirstOrDefault(s => Equals(s?.ScreenName, name));
                if (screen != null)
                {
                    screen.ScreenSide = side;
                }
            }
            
            // Applied in this order, so a name stored for several sides ends up with the last one:
            // a display named in both CenterScreenName and RightScreenName becomes Right.
            // PrimaryScreenName is not mapped to any side.
            _Assign(CenterScreenName, ScreenSide.Center);
            _Assign(LeftScreenName, ScreenSide.Left);
            _Assign(RightScreenName, ScreenSide.Right);
        } 
    }
}
