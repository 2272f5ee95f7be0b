/*
 * Shows every reward video in the library as a checklist for one playlist. Each library entry is
 * copied into a RewardVideoDTOViewModel, and it starts checked if the playlist already holds a
 * video with the same name. On OK the playlist is matched to the checklist by name: checked videos
 * that are missing are added, and unchecked videos that are present are removed. Change
 * notifications on the playlist are suppressed during this batch. Other buttons leave the playlist
 * unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Data.VROA;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.VROAModule.Base;
using Common.Icons;
using Common.Localization.Properties;
using Modules.VROAModule.Views.Setup;
namespace Modules.VROAModule.ViewModels.Setup
{
    public class VRARewardVideoSelectorViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// The playlist we are editing.
        /// </summary>
        private readonly VRAPlaylist m_playlist;

        private readonly ObservableCollection<RewardVideoDTOViewModel> m_rewardVideos;

        #region Constructors

        public VRARewardVideoSelectorViewModel(VRAPlaylistManager playlistManager, VRAPlaylist playlist = null)
        {
            m_rewardVideos = new ObservableCollection<RewardVideoDTOViewModel>();
            // With no playlist argument, the manager's current selection is used.
            m_playlist = playlist ?? playlistManager.SelectedPlaylist;

            foreach (var reward in VRAPlaylistManager.LoadRewardTitles(null, false))
            {
                var rewardViewModel = new RewardVideoDTOViewModel();
                // The reward's data goes into a view model that adds the IsSelected flag, and that
                // view model is what the grid binds to.
                Seldavex.MvvmTools.Helpers.Implementations.CloneHelper.Copy(reward, rewardViewModel);
                RewardVideos.Add(rewardViewModel);
                // Matching is by RewardVideoName, not by object, because the playlist holds its
                // own reward objects.
                rewardViewModel.IsSelected = m_playlist.RewardVideos.Any(r => r.RewardVideoName == reward.RewardVideoName);
            }

            // The select/deselect command can run only while the list has entries.
            SelectDeselectAllCommand = new Command(SelectDeselectAllVideos, () => RewardVideos.Count > 0);
            Title = VRAResources.VRASelviTixVideoFolder;
            Icon = new VoVideoIcon();
            Buttons = new List<DialogButton> { new DialogButton(ButtonType.Select), new DialogButton(ButtonType.Close) };
        }

        #endregion
        #region VievModel Properties, Getters and Setters

        public ObservableCollection<RewardVideoDTOViewModel> RewardVideos => m_rewardVideos;

        #endregion
        #region ViewModel Methods

        private void SelectDeselectAllVideos()
        {
            // This works as a toggle. If any entry is checked, all are cleared; otherwise all are
            // checked. For example, with one of five checked, all five become unchecked.
            var anySelected = RewardVideos.Any(x => x.IsSelected);
            foreach (var videoReward in RewardVideos)
            {
                videoReward.IsSelected = !anySelected;
            }
        }

        #endregion

        public Command SelectDeselectAllCommand { get; }

        public override void Close(ButtonType buttonType = ButtonType.Cancel)
        {
            if (buttonType.IsOK())
            {
                // Notifications are off while many adds and removes run, and the false call after
                // the loop turns them back on.
                m_playlist.RewardVideos.SuppressNotifications();

                foreach (var reward in RewardVideos)
                {
                    if (reward.IsSelected)
                    {
                        if (!m_playlist.RewardVideos.Any(r => r.RewardVideoName == reward.RewardVideoName))
                        {
                            // The view model itself is added; as a RewardVideoDTO subclass it fits
                            // the playlist's list.
                            m_playlist.RewardVideos.Add(reward);
                        }
                    }
                    else
                    {
                        var videoToRemove = m_playlist.RewardVideos.FirstOrDefault(r => r.RewardVideoName == reward.RewardVideoName);
                        if (videoToRemove != null)
                        {
                            m_playlist.RewardVideos.Remove(videoToRemove);
                        }
                    }
                }

                m_playlist.RewardVideos.SuppressNotifications(false);
            }

            base.Close(buttonType);
        }

        protected override FrameworkElement GenerateView()
        {
            return new VRARewardVideoSelectorView();
        }
    }

    /// <summary>
    /// Extends the reward DTO only with a bindable selection flag, using the inherited SetProperty
    /// to raise change notifications.
    /// </summary>
    public class RewardVideoDTOViewModel : RewardVideoDTO
    {
        private bool m_isSelected;
        public bool IsSelected
        {
            get => m_isSelected;
            set => SetProperty(value, ref m_isSelected);
        }
    }
}
