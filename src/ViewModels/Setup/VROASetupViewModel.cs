using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi.ViewModels;
using Common.SuiteTools;
using Modules.VROAModule.Base;
using Modules.VROAModule.Views.Setup;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.ViewModels.Setup
{
    /// <summary>
    /// The module's setup page: where the rewards are shown (the screens of this computer or a
    /// presentation display), the ports and discovery, the monitor camera, the side of each screen,
    /// the generic pages of the settings, and the way into the playlist and reward video dialogs.
    /// </summary>
    public class VROASetupViewModel : BaseViewModel, ISetup
    {
        private readonly VROAViewModel m_vroaViewModel;
        private bool m_isVROATest;

        public VROASetupViewModel(VROAViewModel vroaViewModel)
        {
            m_vroaViewModel = vroaViewModel;
            CommonSettingsPage = SettingsViewModelFactory.Create(VRACommonSettings, VRAResources.VRAPresentation);
            TestSettingsPage = SettingsViewModelFactory.Create(VROASettings, Resources.VROATestSettings);
            ScreenSettingsPage = SettingsViewModelFactory.Create(VRACommonSettings.ScreenSettings, VRAResources.VRAScreens);
            PlaylistSetupCommand = new ManualCommand(() => SuiteProps.Dialog.ShowDialog(new VRAPlaylistSetupViewModel()));
            RewardVideoSetupCommand = new ManualCommand(() => SuiteProps.Dialog.ShowDialog(new VRAVideoSetupViewModel(m_vroaViewModel.PlaylistManager)));
            FilterSetups();
        }

        public string Title => Resources.Setup;

        public VRACommonSettings VRACommonSettings => m_vroaViewModel.VRACommonSettings;

        public VROASettings VROASettings => m_vroaViewModel.VROASettings;

        public SettingsPageViewModel CommonSettingsPage { get; }

        public SettingsPageViewModel TestSettingsPage { get; }

        public SettingsPageViewModel ScreenSettingsPage { get; }

        /// <summary>
        /// The sides that a screen can be given; a screen given All shows every reward.
        /// </summary>
        public IEnumerable<ScreenSide> ScreenSides { get; } = new[] { ScreenSide.None, ScreenSide.Left, ScreenSide.Right, ScreenSide.Center, ScreenSide.All };

        /// <summary>
        /// True while the VROA test is selected, which alone talks to the VROA application.
        /// </summary>
        public bool IsVROATest
        {
            get => m_isVROATest;
            private set => SetProperty(value, ref m_isVROATest);
        }

        public ManualCommand PlaylistSetupCommand { get; }

        public ManualCommand RewardVideoSetupCommand { get; }

        /// <summary>
        /// Offers what fits the selected test, and adds the monitors connected since the last time
        /// to the screens that can be given a side.
        /// </summary>
        public void FilterSetups()
        {
            IsVROATest = !m_vroaViewModel.IsTraditionalVRA;
            var screens = VRACommonSettings.ScreenSettings.Screens;
            foreach (var screen in Screen.AllScreens.Where(s => screens.All(known => known.ScreenName != s.DeviceName)))
            {
                screens.Add(new ScreenInformation(ScreenSide.None, screen.DeviceName));
            }
        }

        protected override FrameworkElement GenerateView()
        {
            return new VROASetupView(this);
        }
    }
}
