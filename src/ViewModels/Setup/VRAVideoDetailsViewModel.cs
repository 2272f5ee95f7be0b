/*
 * Edits a single reward video in the library, either a new one or an existing one. With no
 * editReward a new DTO is created. Otherwise the matching entry in the list is edited in place,
 * and its name and path are stored so that closing without OK restores them. On OK the manager
 * validates the reward against the whole list. A new reward is then stored through
 * VRAPlaylistManager.AddReward and appended to the list, while an existing one goes through
 * ChangeReward. BrowseFolder fills in the video path from an mp4 file picker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Common.Data.VROA;
using Common.Icons;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Microsoft.Win32;
using Modules.VROAModule.Base;
using Modules.VROAModule.Views.Setup;

namespace Modules.VROAModule.ViewModels.Setup
{
    /// <summary>
    /// View model for the video details dialog
    /// </summary>
    public class VRAVideoDetailsViewModel : BaseDialogViewModel
    {
        private readonly VRAPlaylistManager m_playlistManager;
        #region Constructors

        public VRAVideoDetailsViewModel(VRAPlaylistManager playlistManager, IList<RewardVideoDTO> allRewards, RewardVideoDTO editReward)
        {
            IsNew = editReward == null;
            // A null list makes the dialog load the full reward library itself, so validation
            // always has a list to compare against.
            m_allVideoRewards = allRewards ?? VRAPlaylistManager.LoadRewardTitles(null, false);
            m_playlistManager = playlistManager;

            if (editReward != null)
            {
                // First throws if no entry equals editReward, so the reward being edited must be
                // in the list.
                m_reward = m_allVideoRewards.First(r => r.Equals(editReward));
                // The entry is edited in place, so its values are kept for an edit that is cancelled.
                m_originalName = m_reward.RewardVideoName;
                m_originalPathUri = m_reward.RewardVideoPathUri;
            }
            else
            {
                m_reward = new RewardVideoDTO();
            }

            BrowseFolderCommand = new ManualCommand(BrowseFolder);

            Title = VRAResources.VRAAddNewVideo;
            Icon = new VoVideoIcon();
            // The first button is Add for a new reward and Apply for an edit.
            Buttons = new List<DialogButton> { new DialogButton(IsNew ? ButtonType.Add : ButtonType.Apply), new DialogButton(ButtonType.Close) };
        }

        #endregion
        #region VievModel Properties, Getters and Setters

        private RewardVideoDTO m_reward;
        private IList<RewardVideoDTO> m_allVideoRewards;
        private string m_originalName;
        private Uri m_originalPathUri;

        public bool IsNew { get; }

        /// <summary>
        /// The selected video reward.
        /// </summary>
        public RewardVideoDTO VideoReward
        {
            get => m_reward;
            set => SetProperty(value, ref m_reward);
        }

        #endregion
        #region ViewModel Methods

        public override void Close(ButtonType buttonType = ButtonType.Cancel)
        {
            if (buttonType.IsOK())
            {
                // A failed validation returns before base.Close, so the dialog stays open with the
                // entered values.
                if (!m_playlistManager.ValidateReward(m_reward, m_allVideoRewards))
                {
                    return;
                }

                if (IsNew)
                {
                    VRAPlaylistManager.AddReward(m_reward);
                    // The list is shared with the caller, so a later dialog that uses it will see
                    // the new reward as existing.
                    m_allVideoRewards.Add(m_reward);
                }
                else
                {
                    VRAPlaylistManager.ChangeReward(m_reward);
                }
            }
            else if (!IsNew)
            {
                // A cancelled edit leaves the library entry as it was.
                m_reward.RewardVideoName = m_originalName;
                m_reward.RewardVideoPathUri = m_originalPathUri;
            }

            base.Close(buttonType);
        }

        private void BrowseFolder()
        {
            var fileDialog = new OpenFileDialog
            {
                DefaultExt = ".mp4",
                Filter = $"{VRAResources.VRAVideoFilesString} (*.mp4)|*.mp4",
                CheckFileExists = true,
                Title = VRAResources.VRASelectFile
            };

            // ShowDialog returns a nullable bool, so a cancel, whether null or false, leaves the
            // path as it was.
            if (fileDialog.ShowDialog() == true)
            {
                var file = new FileInfo(fileDialog.FileName);
                // The limit is 10,000,000 bytes. A 12,000,000-byte file asks for confirmation, and
                // declining returns without setting the path; smaller files are accepted without
                // asking.
                if (file.Length > 10000000L)
                {
                    if (!SuiteProps.QuestionMessageBox($"{VRAResources.VRANewVideoFileSizeError}\n\n{Resources.ContinueAnyway_Question}"))
                    {
                        return;
                    }
                }

                VideoReward.RewardVideoPathUri = new Uri(fileDialog.FileName);
            }
        }

        #endregion

        public ManualCommand BrowseFolderCommand { get; }

        protected override FrameworkElement GenerateView()
        {
            return new VRAVideoDetailsView(this);
        }
    }
}
