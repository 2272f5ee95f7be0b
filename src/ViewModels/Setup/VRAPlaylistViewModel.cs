/*
 * Handles both the add and the rename dialog for a playlist; the button that closes it decides the
 * action. Add appends a new playlist with the entered name to the shared manager, Apply renames
 * Playlist through the manager, and Delete removes Playlist. Add and Apply validate the name first
 * and keep the dialog open if it fails. The caller sets PlaylistName, and for an edit also
 * Playlist.
 */
using System;
using System.Linq;
using System.Windows;
using Common.Data.VROA;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.VROAModule.Base;
using Modules.VROAModule.Views.Setup;

namespace Modules.VROAModule.ViewModels.Setup
{
    /// <summary>
    /// View model for the playlist dialog
    /// </summary>
    public class VRAPlaylistViewModel : BaseDialogViewModel
    {
        private readonly VRAPlaylistManager m_playlistManager;

        #region Constructors

        public VRAPlaylistViewModel(VRAPlaylistManager playlistManager)
        {
            m_playlistManager = playlistManager;
        }

        #endregion
        #region VievModel Properties, Getters and Setters

        private string m_playlistName;
        /// <summary>
        /// The name of the playlist.
        /// </summary>
        public string PlaylistName
        {
            get => m_playlistName;
            set => SetProperty(value, ref m_playlistName);
        }

        private VRAPlaylist m_playlist;
        /// <summary>
        /// The playlist being edited; it stays null when adding.
        /// </summary>
        public VRAPlaylist Playlist
        {
            get => m_playlist;
            set => SetProperty(value, ref m_playlist);
        }

        #endregion

        #region base overrides

        public override void Close(ButtonType buttonType = ButtonType.Cancel)
        {
            switch (buttonType)
            {
                case ButtonType.Add:
                    // Returning before base.Close keeps the dialog open so the name can be
                    // corrected after the error box.
                    if (!PlaylistValidation()) return;
                    m_playlistManager.Playlists.Add(new VRAPlaylist { PlaylistName = PlaylistName });
                    break;
                case ButtonType.Apply:
                    if (!PlaylistValidation()) return;
                    m_playlistManager.RenamePlaylist(Playlist, PlaylistName);
                    break;
                case ButtonType.Delete:
                    m_playlistManager.DeletePlaylist(Playlist);
                    break;
            }

            base.Close(buttonType);
        }

        #endregion

        private bool PlaylistValidation()
        {
            // A null or empty name is rejected; a name of only spaces passes this check.
            if (string.IsNullOrEmpty(PlaylistName))
            {
                SuiteProps.ErrorMessageBox(VRAResources.VRAPlaylistNamePathEmptyError);
                return false;
            }

            // The comparison ignores case using invariant culture and skips Playlist itself. With
            // an existing "Morning", adding "morning" fails, but renaming "Morning" to "MORNING"
            // passes. When adding, Playlist is null, so every playlist is compared.
            if (m_playlistManager.Playlists.Where(x => x != Playlist).Any(x => x.PlaylistName.Equals(PlaylistName, StringComparison.InvariantCultureIgnoreCase)))
            {
                SuiteProps.ErrorMessageBox(VRAResources.VRADuplicatePlaylistNameError);
                return false;
            }

            return true;
        }

        protected override FrameworkElement GenerateView()
        {
            return new VRAPlaylistView();
        }
    }
}
