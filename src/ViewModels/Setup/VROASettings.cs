/*
 * Stores the user-specific VROA test settings: stimulus length, response window, non-stimulus
 * rate, reward length and order, automatic recording, and which of the two VROA tests are offered.
 * ShownTestSettings defaults to VROA and TraditionalVROA, and VROAViewModel takes it over at
 * construction. After deserialization, OnDeserialized restores both tests if the loaded list is
 * empty, so loading never leaves the module with no tests to offer.
 */
using System.Runtime.Serialization;
using Common.Config;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Modules.VROAModule.Base;
using Common.Config.Attributes;

namespace Modules.VROAModule.ViewModels.Setup
{
    [UserSpecific]
    public class VROASettings : RootSettings
    {
        private int m_stimulusLength = 2;
        private int m_responseWindow = 1;
        /// <summary>
        /// Starts at 0f, the first of the rates offered below.
        /// </summary>
        private float m_nonStimulusRate;
        private int m_rewardLength = 5;
        private bool m_autoRecord = true;
        private VRARewardOrder m_rewardOrder = VRARewardOrder.FixedLast;
        private ShownTestSettings m_shownTestSettings;
        
        [Group(nameof(Resources.VROATestSettings))]
        [Label(nameof(Resources.VRASettingsStimulusLength))]
        [View(ViewType.ComboBoxView)]
        [AvailableValuesList(2, 4)]
        [DoNotShow]
        public int StimulusLength 
        {
            get { return m_stimulusLength; }
            set { SetProperty(value, ref m_stimulusLength); }
        }

        [Group(nameof(Resources.VROATestSettings))]
        [Label(nameof(Resources.VRASettingsResponseWindow))]
        [View(ViewType.StepView, 1, 6, 1)]
        [DoNotShow]
        public int ResponseWindow
        {
            get { return m_responseWindow; }
            set { SetProperty(value, ref m_responseWindow); }
        }

        [Group(nameof(Resources.VROATestSettings))]
        [Label(nameof(Resources.VRASettingsNonStimulusRate))]
        [View(ViewType.ComboBoxView)]
        [AvailableValuesList(0f, 0.1f, 0.2f, 0.3f)]
        [DoNotShow]
        public float NonStimulusRate
        {
            get { return m_nonStimulusRate; }
            set { SetProperty(value, ref m_nonStimulusRate); }
        }

        [Group(nameof(Resources.VROATestSettings))]
        [Label(nameof(Resources.VRASettingsRewardLength))]
        [View(ViewType.StepView, 
              3, 
              20, 
              1, 
              1, 
              false)]
        public int RewardLength
        {
            get { return m_rewardLength; }
            set { SetProperty(value, ref m_rewardLength); }
        }

        [Group(nameof(Resources.VROATestSettings))]
        [View(ViewType.ComboBoxView)]
        [AvailableValuesList(VRARewardOrder.StimOnly, VRARewardOrder.FixedLast, VRARewardOrder.RandomOrder)]
        [Label(nameof(Resources.VRASettingsRewardOrder))]
        public VRARewardOrder RewardOrder
        {
            get { return m_rewardOrder; }
            set { SetProperty(value, ref m_rewardOrder); }
        }

        [Group(nameof(Resources.VROATestSettings))]
        [Label(nameof(Resources.AutoRecored_Desc))]
        public bool AutoRecord
        {
            get { return m_autoRecord; }
            set { SetProperty(value, ref m_autoRecord); }
        }

        [DoNotShow]
        public ShownTestSettings ShownTestSettings
        {
            // Created on first read, with both test ids passed to the constructor. A loaded value
            // replaces it through the setter, which raises no notification.
            get => m_shownTestSettings ?? (m_shownTestSettings = new ShownTestSettings(TestId.VROA, TestId.TraditionalVROA));
            set => m_shownTestSettings = value;
        }
        
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Reading through the property means that missing stored data first yields the default
            // object. Only an empty TestsToShow list is refilled, so a reduced but non-empty
            // choice made by the user is kept.
            if (ShownTestSettings.TestsToShow.Count == 0)
                ShownTestSettings.TestsToShow.AddRange(TestId.VROA, TestId.TraditionalVROA);
        }
    }
}
