/*
 * Adds a KeepScreenOn flag, true by default, to BaseScreenSettings. VRACommonSettings holds one
 * instance, and VROAViewModel applies the flag when it is constructed.
 */
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Modules.VROAModule.Base;

namespace Modules.VROAModule.ViewModels.Setup
{
    public class VRAScreenSettings : BaseScreenSettings
    {
        private bool m_keepScreenOn = true;
        
        [Group(nameof(Resources.VROATestSettings))]
        [Label(nameof(Resources.VRASettingsKeepScreenOn))]
        public bool KeepScreenOn
        {
            get { return m_keepScreenOn; }
            set { SetProperty(value, ref m_keepScreenOn); }
        }
    }
}
