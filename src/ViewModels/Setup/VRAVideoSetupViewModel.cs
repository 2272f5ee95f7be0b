/*
 * Backs the reward video setup dialog. It fills an observable list of reward videos from the
 * playlist manager and exposes add, edit and delete commands for the view built in GenerateView.
 * Add and edit open a details dialog that receives the same manager and list. Delete asks for
 * confirmation first. Closing with OK runs the save step before the base close.
 */
using System.Windows;
using System.Windows.Controls;
using Common.Data.VROA;
using Common.Icons;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.VROAModule.Base;
using Modules.VROAModule.Views.Setup;
using Localization = Common.Localization.Properties;

namespace Modules.VROAModule.ViewModels.Setup
{
    public class VRAVideoSetupViewModel : BaseDialogViewModel
    {
        private readonly VRAPlaylistManager m_playlistManager;
        private RewardVideoDTO m_selectedReward;

        public ObservableCollection<RewardVideoDTO> RewardVideos { get; set; } = new ObservableCollection<RewardVideoDTO>();

        public VRAVideoSetupViewModel(VRAPlaylistManager playlistManager)
        {
            // The list is filled once here from the manager's stored reward titles, and the window
            // title and icon are fixed at construction.
            m_playlistManager = playlistManager;
            AddVideoCommand = new Command(AddVideo);
            EditVideoCommand = new GenericManualCommand<RewardVideoDTO>(EditVideo);
            DeleteVideoCommand = new GenericManualCommand<RewardVideoDTO>(DeleteVideo);

            foreach (var reward in VRAPlaylistManager.LoadRewardTitles())
            {
                RewardVideos.Add(reward);
            }
            Title = VRAResources.VRARewardVideoSetup;
            Icon = new VoVideoIcon();
        }

        public VRAPlaylistManager VRAPlaylistManager => m_playlistManager;

        public RewardVideoDTO SelectedRewardVideo
        {
            get => m_selectedReward;
            set => SetProperty(value, ref m_selectedReward);
        }

        private void AddVideo()
        {
            // Passing null rather than an existing reward is what separates adding from editing,
            // which passes the chosen reward.
            VRAVideoDetailsViewModel newDetail = new VRAVideoDetailsViewModel(m_playlistManager, RewardVideos, null);
            // The new entry becomes the selection only when the dialog ends with OK; a cancelled
            // dialog leaves the selection as it was.
            if (SuiteProps.Dialog.ShowDialog(newDetail).IsOK())
            {
                SelectedRewardVideo = newDetail.VideoReward;
            }
        }

        private void EditVideo(RewardVideoDTO reward)
        {
            SuiteProps.Dialog.ShowDialog(new VRAVideoDetailsViewModel(m_playlistManager, RewardVideos, reward));
        }

        private void DeleteVideo(RewardVideoDTO reward)
        {
            // The && order matters: the manager deletes only after the user confirms, and the
            // entry leaves the list only when the manager returns true, so a failed delete keeps
            // it visible.
            if (SuiteProps.QuestionMessageBox($"{VRAResources.VRARemoveRewardVideoMessage}\n\n{reward.RewardVideoName}\n\n{Resources.Continue_Question}") && VRAPlaylistManager.DeleteReward(reward))
            {
                RewardVideos.Remove(reward);
            }
        }

        private void Save()
        {
         
        }
        public override void Close(ButtonType buttonType = ButtonType.None)
        {
            // Only the OK button leads to Save; every other button closes directly.
            if(buttonType == ButtonType.OK)
            {
                Save();
            }
            base.Close(buttonType);
        }

        #region Commands
        public Command AddVideoCommand { get; }
        public GenericManualCommand<RewardVideoDTO> EditVideoCommand { get; }
        public GenericManualCommand<RewardVideoDTO> DeleteVideoCommand { get; }
        #endregion

        protected override FrameworkElement GenerateView()
        {
            return new VRAVideoSetupView(this);
        }
    }
}
