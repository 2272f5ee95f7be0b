using Common.Data.VROA;
using Common.SuiteTools;
using Common.Localization.Properties;
using Microsoft.Win32;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Collections.Specialized;

namespace Modules.VROAModule.Base
{
	/// <summary>
	/// Keeps the reward playlists for one session and tracks the chosen playlist and video.
	/// Playlist files hold bare video file names, which are expanded to full URIs against the
	/// rewards folder on load and stripped back on save.
	/// </summary>
	public class VRAPlaylistManager : PropertyChangeHelper
	{
		#region Public Constants

		public const string PlaylistFileExtension = ".vrapl";

		#endregion Public Constants

		#region Private Fields

		/// <summary>
		/// Both folder paths are cached once per process, so after IsClient changes they keep
		/// pointing at the old folder until the process restarts.
		/// </summary>
		private static string m_baseRewardsFolderPath = null;
		private static string m_rewardsFolderPath = null;

		private ObservableCollection<VRAPlaylist> m_playLists;
		private VRAPlaylist m_selectedPlaylist = null;
		private Uri m_selectedPath;

		#endregion Private Fields

		#region Constructor

		public VRAPlaylistManager(bool load = false)
		{
			Playlists = new ObservableCollection<VRAPlaylist>();
			if (load) Load();
		}

		#endregion Constructor

		#region Public Properties

		public static bool IsClient { get; set; } = false;

		/// <summary>
		/// Full path to where VRA rewards are stored on this machine
		/// </summary>
		public static string BaseRewardsFolderPath
		{
			get
			{
				if (m_baseRewardsFolderPath != null) return m_baseRewardsFolderPath;

				///
				/// First check the registry for a user-specified value
				///
				using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + SuiteProps.Configuration.CompanyName))
				{
					// A registry value that is not a string is ignored, and the default under
					// CompanyDataPath is used.
					if (key?.GetValue("VROAMediaPath") is string path)
					{
						m_baseRewardsFolderPath = path;
					}
					else
					{
						m_baseRewardsFolderPath = Path.Combine(SuiteProps.Configuration.CompanyDataPath, @"VROA\Rewards");
					}
				}

				///
				/// Make sure the folder exists
				///
				FileHelper.CreateDirectory(m_baseRewardsFolderPath, false);

				return m_baseRewardsFolderPath;
			}
		}

		/// <summary>
		/// Full path to where VRA rewards are stored on this machine, typically ...\ProgramData\VROA\Rewards,
		/// with an additional "Client" subdirectory if IsClient is set.
		/// </summary>
		public static string RewardsFolderPath
		{
			get
			{
				if (m_rewardsFolderPath != null) return m_rewardsFolderPath;

				///
				/// Server: use base folder
				/// Client: use [BaseFolder]\Client
				///
				if (IsClient)
				{
					// Example: a base folder of C:\ProgramData\VROA\Rewards gives
					// C:\ProgramData\VROA\Rewards\Client.
					m_rewardsFolderPath = Path.Combine(BaseRewardsFolderPath, "Client");

					///
					/// Make sure the folder exists
					///
					FileHelper.CreateDirectory(m_rewardsFolderPath, false);
				}
				else
				{
					m_rewardsFolderPath = BaseRewardsFolderPath;
				}

				return m_rewardsFolderPath;
			}
		}

		/// <summary>
		/// Resets the manager to load the rewards next time.  This is
		/// necessary when switching between server and client.
		/// </summary>
		public void Reset()
		{
			// Clearing raises a Reset event, so the selection falls back to null; Load only reads
			// files again when the list is empty.
			Playlists.Clear();
		}

		public ObservableCollection<VRAPlaylist> Playlists
		{
			get => m_playLists;
			set
			{
				if (value == m_playLists) return;
				// Unhook the old collection before swapping, or a replaced list would still move
				// the selection when it changes.
				if (m_playLists != null) m_playLists.CollectionChanged -= OnPlaylistCollectionChanged;
				SetProperty(value, ref m_playLists);
				if (m_playLists != null) m_playLists.CollectionChanged += OnPlaylistCollectionChanged;
			}
		}

		private void OnPlaylistCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
					// Only a removed or replaced selected playlist moves the selection, to the
					// first one left or to null when none remain.
					if (e.OldItems.Contains(SelectedPlaylist))
						SelectedPlaylist = m_playLists?.FirstOrDefault();
					break;
				case NotifyCollectionChangedAction.Reset:
					SelectedPlaylist = m_playLists?.FirstOrDefault();
					break;
			}
		}

		public VRAPlaylist SelectedPlaylist
		{
			get => m_selectedPlaylist;
			set
			{
				// A new playlist resets the current video to its first entry, or null when it has
				// none.
				if (SetProperty(value, ref m_selectedPlaylist))
					SelectedPath = m_selectedPlaylist?.RewardVideos?.FirstOrDefault()?.RewardVideoPathUri;
			}
		}

		public Uri SelectedPath
		{
			get => m_selectedPath;
			set => SetProperty(value, ref m_selectedPath);
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Loads the playlists and videos. 
		/// </summary>
		public void Load()
		{
			// Force a reload to handle server/client change by clearing playlists

			if (Playlists != null && Playlists.Count > 0) return;

			// Reading this property creates the folder, so the check below only fails when that
			// creation did not take effect.
			string rewardsFolder = RewardsFolderPath;

			///
			/// Make sure the folder exists
			///
			if (!Directory.Exists(rewardsFolder))
			{
				SuiteProps.ErrorMessageBox(VRAResources.VRACannotLoadVideos);
				return;
			}

			///
			/// Search the folder for any included playlists -- read in the playlist file and make it a
			/// playlist object for use in this session.  NOTE: Existence of the playlist does not imply
			/// the existence of the underlying video!
			///
			foreach (var f in Directory.EnumerateFiles(rewardsFolder, "*" + PlaylistFileExtension))
			{
				try
				{
					VRAPlaylist playlist = new VRAPlaylist();
					// A file that fails to parse is skipped by the catch below and does not stop
					// the others from loading.
					JsonTools.Load(playlist, f);

					// Expand the video file names to full paths

					ExpandVideoPaths(playlist.RewardVideos, RewardsFolderPath);

					playlist.FileName = Path.GetFileName(f);
					// Drops entries with no path and local files that no longer exist. Non-file
					// URIs are kept without checking.
					playlist.RewardVideos.RemoveAll(x => x?.RewardVideoPathUri == null || (x.RewardVideoPathUri.IsFile && !File.Exists(x.RewardVideoPathUri.LocalPath)));
					// Marked clean after the fix-ups above, so trimming missing videos alone does
					// not mark the playlist as changed.
					playlist.IsDirty = false;
					Playlists.Add(playlist);
				}
				catch (Exception)
				{
					// Continue loading the remaining playlists
				}
			}

			if (!Playlists.Any())
			{
				// Only when no playlist file loaded, or none was usable; this builds a default one
				// from the videos in the folder.
				MakeDefaultPlaylist();
			}

			SelectedPlaylist = Playlists.FirstOrDefault();
			if (SelectedPlaylist == null)
				SuiteProps.WarningMessageBox(VRAResources.VRACannotLoadVideos);
		}

		/// <summary>
		/// Save the list of rewards into the specified folder
		/// <param name="dir">The folder to use (or default client/server base otherwise)</param>
		/// </summary>
		public static void SaveRewardTitles(IEnumerable<RewardVideoDTO> rewards, string dir = null)
		{
			dir = dir ?? RewardsFolderPath;
			FileHelper.CreateDirectory(dir, false);
			// Runs before the loop so that RewardVideoPath holds a bare file name and each .txt
			// file is written beside its video.
			SimplifyVideoPaths(rewards, dir);

			foreach (var r in rewards)
				SaveRewardName(r, dir);
		}

		private static void ConvertRewardTitles(string dir)
		{
			var rewards = new List<RewardVideoDTO>();
			// Reads the older single-file title list in the folder, if one exists, and rewrites it
			// as one .txt file per video.
			if (JsonTools.Load(rewards, Path.Combine(dir, "RewardTitles.json")))
				SaveRewardTitles(rewards, dir);
		}

		/// <summary>
		/// Load the list of rewards from a specified dir, or use the default rewards folder if not specified.
		/// </summary>
		/// <param name="dir"></param>
		/// <returns></returns>
		public static IList<RewardVideoDTO> LoadRewardTitles(string dir = null, bool useFileSize = false)
		{
			dir = dir ?? RewardsFolderPath;
			if (!Directory.Exists(dir))
			{
				SuiteProps.WarningMessageBox(VRAResources.VRACannotLoadVideos);
				return null;
			}

			SuiteProps.StartWaitCursor();

			List<RewardVideoDTO> videos = new List<RewardVideoDTO>();

			// Convert legacy format if needed

			if (!Directory.EnumerateFiles(dir, "*.txt").Any())
				ConvertRewardTitles(dir);

			foreach (var vf in Directory.EnumerateFiles(dir, "*.mp4"))
			{
				///
				/// We use the display name from the .txt file
				///
				var rvPath = Path.GetFileName(vf);
				// The display name comes from <video>.mp4.txt, for example clip.mp4 uses
				// clip.mp4.txt. If that file is missing, empty or unreadable, the name falls back
				// to the file name without its extension, here clip.
				string displayName = null;
				try
				{
					var txtfile = Path.Combine(dir, rvPath + ".txt");
					if (File.Exists(txtfile)) displayName = File.ReadAllText(txtfile).Trim();
				}
				catch { }

				///
				/// Use file name if we don't have a display name yet
				///
				if (string.IsNullOrEmpty(displayName)) displayName = Path.GetFileNameWithoutExtension(rvPath);

				var rv = new RewardVideoDTO()
				{
					RewardVideoPath = rvPath,
					RewardVideoName = displayName
				};
				videos.Add(rv);
			}

			// Convert paths from names to URIs

			ExpandVideoPaths(videos, dir);

			if (useFileSize)
			{
				foreach (var rv in videos)
					rv.FileSize = FileHelper.GetFileSize(rv.RewardVideoPathUri.LocalPath);
			}

			return videos;
		}

		#endregion Public Methods

		#region Private Methods

		private void MakeDefaultPlaylist()
		{
			// May return null when the folder is missing, and the loop below does not check for
			// that.
			var rewards = LoadRewardTitles(); // No file size: we're not doing anything with it
			var defaultPlaylist = new VRAPlaylist { PlaylistName = "Default" };

			foreach (var reward in rewards)
			{
				if (!reward.RewardVideoPathUri.IsFile || File.Exists(reward.RewardVideoPathUri.LocalPath))
				{
					defaultPlaylist.RewardVideos.Add(new RewardVideoDTO()
					{
						RewardVideoName = reward.RewardVideoName,
						RewardVideoPathUri = reward.RewardVideoPathUri,
					});
				}
			}

			if (defaultPlaylist.RewardVideos.Any())
			{
				Playlists.Add(defaultPlaylist);
			}
		}

		private static void SimplifyVideoPaths(IEnumerable<RewardVideoDTO> rewards, string dir = null)
		{
			foreach (var rv in rewards)
			{
				if (rv.RewardVideoPathUri != null)
				{
					// The full path lets a relative or differently written path still match the
					// folder; the comparison ignores case.
					var videoDir = Path.GetDirectoryName(Path.GetFullPath(rv.RewardVideoPathUri.LocalPath)); // Always use the full path!
					if (videoDir.Equals(dir ?? RewardsFolderPath, StringComparison.OrdinalIgnoreCase))
					{
						// Only videos inside the rewards folder lose their folder part. Videos
						// elsewhere keep their full URI.
						rv.RewardVideoPath = Path.GetFileName(rv.RewardVideoPathUri.LocalPath);
						rv.RewardVideoPathUri = null;
					}
				}
			}
		}

		private static void ExpandVideoPaths(IEnumerable<RewardVideoDTO> rewards, string dir)
		{
			if (rewards == null) return;

			foreach (var rv in rewards)
			{
				// First decode pathless file name vs path
				if (rv.RewardVideoPathUri == null)
				{
					if (!string.IsNullOrEmpty(rv.RewardVideoPath))
						rv.RewardVideoPathUri = new Uri(Path.IsPathRooted(rv.RewardVideoPath) ? rv.RewardVideoPath : Path.Combine(dir, rv.RewardVideoPath));
				}
				else
				{
					if (!rv.RewardVideoPathUri.IsAbsoluteUri)
						rv.RewardVideoPathUri = new Uri(Path.Combine(dir, rv.RewardVideoPathUri.OriginalString));

					// Keeps the bare name in step with the URI so the entry can be saved again in
					// either form.
					rv.RewardVideoPath = Path.GetFileName(rv.RewardVideoPathUri.LocalPath);
				}
			}
		}

		public void Select(int rewardId)
		{
			// rewardId is a zero-based index into the selected playlist; any value outside 0 to
			// Count-1 shows an error, and the selection stays as it was.
			if (SelectedPlaylist?.RewardVideos == null || rewardId < 0 || rewardId >= SelectedPlaylist.RewardVideos.Count)
			{
				SuiteProps.ErrorMessageBox(VRAResources.InvalidReward + " " + rewardId + "\n\n" + "(" + VRAResources.VRARewardVideoSetupInfo + ")");
				return;
			}

			SelectedPath = SelectedPlaylist?.RewardVideos?.ElementAt(rewardId)?.RewardVideoPathUri;
		}

		public void Select(string fileName)
		{
			SelectedPath = new Uri(Path.Combine(RewardsFolderPath, fileName));
		}

		/// <summary>
		/// Enumerates from the video folder for any MP4 files and provides the reward URI for each.
		/// </summary>
		/// <param name="dir">The folder used, or the default video folder if not specified.</param>
		/// <returns>Returns an IEnumerable of Uri</returns>
		public IEnumerable<Uri> EnumerateVideoFiles(string dir = null)
		{
			try
			{
				return Directory.EnumerateFiles(dir ?? RewardsFolderPath, "*.mp4").Select(f => new Uri(f, UriKind.Absolute));
			}
			catch { }
			return null;
		}

		/// <summary>
		/// Saves the playlist.
		/// </summary>
		/// <param name="playlist">The playlist definition</param>
		public void SavePlaylist(VRAPlaylist playlist)
		{
			// Strip off the paths, they will be regenerated on load

			SimplifyVideoPaths(playlist.RewardVideos);

			// The file name is fixed the first time the playlist is saved. Renaming the playlist
			// later does not change it unless RenamePlaylist is used.
			if (string.IsNullOrEmpty(playlist.FileName))
			{
				playlist.FileName = FileHelper.GetSafeFileName(playlist.PlaylistName, false) + PlaylistFileExtension;
			}

			/// Save it to the rewards folder (client or server mode)
			JsonTools.Save(playlist, Path.ChangeExtension(Path.Combine(RewardsFolderPath, playlist.FileName), PlaylistFileExtension), JsonTools.Flags.Secured);
		}

		public void RenamePlaylist(VRAPlaylist playlist, string newName)
		{
			// A stored file is moved to the new name; a failed move keeps the old file name. The
			// playlist is renamed in every case, stored or not.
			if (Equals(playlist.PlaylistName, newName)) return;

			if (!string.IsNullOrEmpty(playlist.FileName))
			{
				var oldPath = Path.Combine(RewardsFolderPath, playlist.FileName);
				if (File.Exists(oldPath))
				{
					try
					{
						var newPath = Path.Combine(RewardsFolderPath, FileHelper.GetSafeFileName(newName, false) + PlaylistFileExtension);
						File.Move(oldPath, newPath);
						playlist.FileName = Path.GetFileName(newPath);
					}
					catch { }
				}
			}
			playlist.PlaylistName = newName;
		}
		/// <summary>
		/// Deletes the playlist.
		/// </summary>
		/// <param name="playlist">The playlist.</param>
		public void DeletePlaylist(VRAPlaylist playlist)
		{
			if (!string.IsNullOrEmpty(playlist.FileName))
			{
				var path = Path.Combine(RewardsFolderPath, playlist.FileName);
				// Throws before the list is touched, so a playlist whose file is already gone
				// stays in the list.
				if (!File.Exists(path)) throw new FileNotFoundException(null, playlist.FileName);
				File.Delete(path);
			}

			m_playLists.Remove(playlist);
			if (SelectedPlaylist == playlist)
			{
				SelectedPlaylist = m_playLists.FirstOrDefault();
			}
		}

		/// <summary>
		/// Validate the reward name and file
		/// </summary>
		/// <param name="reward"></param>
		/// <returns>True if validation succeeds</returns>
		public bool ValidateReward(RewardVideoDTO reward, IList<RewardVideoDTO> allRewards = null)
		{
			allRewards = allRewards ?? LoadRewardTitles();

			/// Validate the input before saving or performing operations on the file system
			try
			{
				// GetFullPath throws on malformed paths; the catch below reports that as the same
				// empty-path error.
				if (reward?.RewardVideoPathUri == null ||
					string.IsNullOrEmpty(Path.GetFullPath(reward.RewardVideoPathUri.LocalPath)))
				{
					SuiteProps.ErrorMessageBox(VRAResources.VRAVideoNamePathEmptyError);
					return false;
				}
			}
			catch
			{
				SuiteProps.ErrorMessageBox(VRAResources.VRAVideoNamePathEmptyError);
				return false;
			}

			// Check for dup name and path

			if (allRewards.Where(r => r != reward).Any(r => r.Equals(reward)))
			{
				SuiteProps.ErrorMessageBox(VRAResources.VRADuplicateVideoNameError);
				return false;
			}

			return true;
		}

		public static void SaveRewardName(RewardVideoDTO reward, string dir = null)
		{
			dir = dir ?? RewardsFolderPath;
			try
			{
				///
				/// Save off the reward name as basename(video).txt
				///
				File.WriteAllText(Path.Combine(dir, Path.GetFileName(reward.RewardVideoPath) + ".txt"), reward.RewardVideoName);
			}
			catch (Exception ex)
			{
				SuiteProps.WarningMessageBox(ex.Message);
			}
		}

		/// <summary>
		/// Saves rewardName++video.mp4 to the rewards folder.
		/// </summary>
		/// <param name="reward">The reward</param>
		/// <returns>True if sucessful</returns>
		public static bool AddReward(RewardVideoDTO reward, string fileName = null, bool useRewardName = true, bool deleteOriginal = false)
		{
			try
			{
				var rpath = reward.RewardVideoPathUri?.LocalPath;
				var targetPath = Path.Combine(RewardsFolderPath, fileName ?? Path.GetFileName(rpath));
				if (deleteOriginal)
				{
					// Moving onto an existing file throws, so the old target is deleted first;
					// without deleteOriginal, Copy overwrites it.
					if (File.Exists(targetPath))
						File.Delete(targetPath);
					File.Move(rpath, targetPath);
				}
				else
				{
					File.Copy(rpath, targetPath, true);
				}
				reward.RewardVideoPathUri = new Uri(targetPath, UriKind.Absolute);
				reward.RewardVideoPath = Path.GetFileName(reward.RewardVideoPathUri.LocalPath);
				if (useRewardName)
					SaveRewardName(reward);
				return true;
			}
			catch (Exception ex)
			{
				SuiteProps.WarningMessageBox(ex.Message);
			}
			return false;
		}

		public static bool ChangeReward(RewardVideoDTO reward)
		{
			try
			{
				var rewardPath = reward.RewardVideoPathUri?.LocalPath;
				var targetPath = Path.Combine(RewardsFolderPath, Path.GetFileName(rewardPath));
				// When the source is already the target file, copying is skipped, since copying a
				// file onto itself would fail.
				if (!Path.GetFullPath(rewardPath).Equals(Path.GetFullPath(targetPath), StringComparison.InvariantCultureIgnoreCase))
					File.Copy(rewardPath, targetPath, true);
				reward.RewardVideoPathUri = new Uri(targetPath, UriKind.Absolute);
				reward.RewardVideoPath = Path.GetFileName(reward.RewardVideoPathUri.LocalPath);
				SaveRewardName(reward);
				return true;
			}
			catch (Exception ex)
			{
				SuiteProps.WarningMessageBox(ex.Message);
			}
			return false;
		}

		public static bool DeleteReward(RewardVideoDTO reward)
		{
			var rewardPath = reward.RewardVideoPathUri?.LocalPath ?? Path.Combine(RewardsFolderPath, reward.RewardVideoPath);
			try
			{
				var success = false;
				if (File.Exists(rewardPath))
				{
					File.Delete(rewardPath);
					success = true;
				}

				// Also removes the display-name file, <video>.mp4.txt. The result reflects only
				// whether the video itself existed.
				rewardPath += ".txt";
				if (File.Exists(rewardPath))
					File.Delete(rewardPath);

				return success;
			}
			catch (Exception ex)
			{
				SuiteProps.WarningMessageBox(ex.Message);
			}
			return false;
		}

		public static Stream OpenFile(string fileName)
		{
			try
			{
				// A rooted fileName replaces the folder in Path.Combine.
				fileName = Path.Combine(RewardsFolderPath, fileName);
				if (!File.Exists(fileName))
					return null;
				return File.OpenRead(Path.Combine(RewardsFolderPath, fileName));
			}
			catch (Exception)
			{
				throw;
			}
		}

		public void Reload()
		{
			// The file name and video are saved before clearing, because the Reset event clears
			// the selection; with no playlist selected, the first one loaded is taken.
			var fileName = SelectedPlaylist?.FileName;
			var filePath = SelectedPath;

			Playlists.Clear();
			Load();
			SelectedPlaylist = m_playLists.FirstOrDefault(pl => pl.FileName == fileName) ?? m_playLists.FirstOrDefault();
			// Null when the previous video is no longer in the reloaded playlist.
			SelectedPath = SelectedPlaylist?.RewardVideos?.FirstOrDefault(r => r.RewardVideoPathUri.Equals(filePath))?.RewardVideoPathUri;
		}

		#endregion Private Methods
	}
}
