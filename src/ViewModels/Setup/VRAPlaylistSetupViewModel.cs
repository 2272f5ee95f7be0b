/*
 * Runs the playlist setup dialog. One VRAPlaylistManager, created in the constructor, holds the
 * playlists and the current selection, and every command acts on that shared selection. The
 * dialogs for adding or editing a playlist and for adding or picking videos receive the same
 * manager, so their changes show up in the collections this view displays. Moving and deleting
 * videos change the selected playlist's RewardVideos directly. When the dialog closes with OK,
 * each playlist marked dirty is saved before the base close runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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

namespace Modules.VROAModule.ViewModels.Setup
{
    /// <summary>
    /// View model for setup dialog
    /// </summary>
    public class VRAPlaylistSetupViewModel : BaseDialogViewModel
    {
        #region Constructors

        /// <summary>
        /// The command bodies are the private methods below; Up and Down share UpDown and differ
        /// only in the step they pass, -1 or +1.
        /// </summary>
        public VRAPlaylistSetupViewModel()
        {
            PlaylistManager = new VRAPlaylistManager(true);
            UpCommand = new ManualCommand(() => UpDown(-1));
            DownCommand = new ManualCommand(() => UpDown(1));
            AddPlaylistCommand = new ManualCommand(AddPlaylist);
            EditPlaylistCommand = new ManualCommand(EditPlaylist);
            DeletePlaylistCommand = new ManualCommand(DeletePlaylist);
            AddVideoFromListCommand = new Command(AddVideoFromList);
            AddNewVideoCommand = new Command(AddNewVideo);
            DeleteVideoCommand = new GenericManualCommand<RewardVideoDTO>(DeleteVideo);
            Title = VRAResources.VRAPlaylistSetup;
            Icon = new VoVideoIcon();
            Buttons = new List<DialogButton> { new DialogButton(ButtonType.OK), new DialogButton(ButtonType.Cancel) };
        }

        #endregion
        #region VievModel Properties, Getters and Setters

        /// <summary>
        /// Manager for all VRA playlists.
        /// </summary>
        public VRAPlaylistManager PlaylistManager { get; }

        private VRAPlaylist SelectedPlaylist => PlaylistManager.SelectedPlaylist;

        private RewardVideoDTO m_selectedReward;
        /// <summary>
        /// Gets/sets the selected video reward.
        /// </summary>
        public RewardVideoDTO SelectedReward
        {
            get => m_selectedReward;
            set => SetProperty(value, ref m_selectedReward);
        }

        /// <summary>
        /// Gives -1 when no playlist is selected, when its RewardVideos is null, or when IndexOf
        /// does not find SelectedReward, so callers need only one check.
        /// </summary>
        private int Index => PlaylistManager.SelectedPlaylist?.RewardVideos?.IndexOf(SelectedReward) ?? (-1);

        #endregion
        #region ViewModel Methods

        /// <summary>
        /// Moved the item selected in the rewards grid up/down by one.
        /// </summary>
        private void UpDown(int direction)
        {
            // The index is read once, so all three checks and the move use the same position.
            var index = Index;

            if (index == -1)
            {
                return;
            }

            if (index == 0 && direction == -1)
            {
                return;
            }

            // The first and last checks stop a move past either end. For example, with three
            // videos, index 2 and direction +1 returns here, while index 1 and direction -1 moves
            // the item to 0.
            if (index == SelectedPlaylist.RewardVideos.Count() - 1 && direction == 1)
            {
                return;
            }

            // Move reorders the same object, so SelectedReward keeps pointing at the moved video.
            SelectedPlaylist.RewardVideos.Move(index, index + direction);
        }

        #endregion
        #region ViewModel Commands

        public ManualCommand UpCommand { get; }

        public ManualCommand DownCommand { get; }

        private void AddPlaylist()
        {
            var playlistDialog = new VRAPlaylistViewModel(PlaylistManager)
            {
                Title = VRAResources.AddNewPlaylist,
                Icon = new LogIcon(),
                Buttons = new List<DialogButton> { new DialogButton(ButtonType.Add), new DialogButton(ButtonType.Close) }
            };

            // On OK, the child dialog's Close has already appended the new playlist to Playlists,
            // so the last entry is the one just created and becomes the selection.
            if (SuiteProps.Dialog.ShowDialog(playlistDialog).IsOK())
            {
                PlaylistManager.SelectedPlaylist = PlaylistManager.Playlists.LastOrDefault();
            }
        }

        public ManualCommand AddPlaylistCommand { get; }

        private void EditPlaylist()
        {
            // PlaylistName starts as a copy of the current name, so typing does not rename the
            // playlist; the rename happens only on Apply through the manager. Playlist is passed
            // so that duplicate-name validation can skip the playlist itself.
            var playlistDialog = new VRAPlaylistViewModel(PlaylistManager)
            {
                Title = VRAResources.EditPlaylist,
                Icon = new LogIcon(),
                Buttons = new List<DialogButton> { new DialogButton(ButtonType.Apply), new DialogButton(ButtonType.Close) },
                PlaylistName = SelectedPlaylist.PlaylistName,
                Playlist = SelectedPlaylist
            };

            SuiteProps.Dialog.ShowDialog(playlistDialog);
        }

        public ManualCommand EditPlaylistCommand { get; }

        private void DeletePlaylist()
        {
            // The confirmation text shows the selected playlist's name between the message and the
            // continue question.
            if (SuiteProps.QuestionMessageBox($"{VRAResources.VRARemovePlaylistMessage}\n\n{PlaylistManager.SelectedPlaylist.PlaylistName}\n\n{Resources.Continue_Question}"))
            {
                try
                {
                    PlaylistManager.DeletePlaylist(PlaylistManager.SelectedPlaylist);
                }
                catch (Exception ex)
                {
                    // A failure in the manager is shown as a warning, and the dialog stays open
                    // with the playlist list unchanged.
                    SuiteProps.WarningMessageBox(ex.Message);
                }
            }
        }

        public ManualCommand DeletePlaylistCommand { get; }

        private void AddVideoFromList()
        {
            SuiteProps.Dialog.ShowDialog(new VRARewardVideoSelectorViewModel(PlaylistManager, SelectedPlaylist));
        }

        public Command AddVideoFromListCommand { get; }

        private void AddNewVideo()
        {
            // Passing null for both arguments makes the details dialog load the reward library
            // itself and start a new, empty reward.
            var detailsDialog = new VRAVideoDetailsViewModel(PlaylistManager, null, null);

            if (SuiteProps.Dialog.ShowDialog(detailsDialog).IsOK())
            {
                // The validated new reward is added to the end of the selected playlist and then
                // selected, so it is highlighted in the grid.
                SelectedPlaylist.RewardVideos.Add(detailsDialog.VideoReward);
                SelectedReward = detailsDialog.VideoReward;
            }
        }

        public Command AddNewVideoCommand { get; }

        private void DeleteVideo(RewardVideoDTO videoDetails)
        {
            if (SuiteProps.QuestionMessageBox($"{string.Format(VRAResources.VRARemoveRewardVideoMessage, videoDetails.RewardVideoName)}\n\n{Resources.Continue_Question}"))
            {
                // This removes the entry only from the selected playlist's RewardVideos; the
                // reward library is not touched here.
                SelectedPlaylist.RewardVideos.Remove(videoDetails);
            }
        }

        public GenericManualCommand<RewardVideoDTO> DeleteVideoCommand { get; }

        #endregion
        #region base overrides

        public override void Close(ButtonType buttonType = ButtonType.Cancel)
        {
            // Only OK saves. Any other button closes without calling SavePlaylist, and playlists
            // that are not dirty are skipped.
            if (buttonType == ButtonType.OK)
            {
                foreach (var playlist in PlaylistManager.Playlists)
                {
                    if (playlist.IsDirty)
                    {
                        PlaylistManager.SavePlaylist(playlist);
                    }
                }
            }

            base.Close(buttonType);
        }

        protected override System.Windows.FrameworkElement GenerateView()
        {
            return new VRAPlaylistSetupView(this);
        }

        #endregion
    }
}
