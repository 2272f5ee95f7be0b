using Newtonsoft.Json;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.VROA
{
	/// <summary>
	/// A named, ordered list of reward videos, stored as a playlist file in the rewards folder.
	/// </summary>
	public class VRAPlaylist : PropertyChangeHelper
	{
		#region Private Fields

		private string m_playlistName;

		#endregion Private Fields

		#region Constructor

		public VRAPlaylist()
		{
			// Any change to the list, including moves and a batch reported as one Reset, needs
			// saving.
			RewardVideos.CollectionChanged += (sender, args) => IsDirty = true;
		}

		#endregion Constructor

		#region Public Properties

		public string PlaylistName
		{
			get => m_playlistName;
			set
			{
				if (SetProperty(value, ref m_playlistName)) IsDirty = true;
			}
		}

		public ObservableCollection<RewardVideoDTO> RewardVideos { get; } = new ObservableCollection<RewardVideoDTO>();

		/// <summary>
		/// The playlist file's name in the rewards folder; empty until the playlist is first saved.
		/// </summary>
		[JsonIgnore]
		public string FileName { get; set; }

		/// <summary>
		/// True when the name or the videos changed since the playlist was loaded.
		/// </summary>
		[JsonIgnore]
		public bool IsDirty { get; set; }

		#endregion Public Properties
	}
}
