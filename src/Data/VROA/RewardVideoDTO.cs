using System;
using System.IO;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.VROA
{
	/// <summary>
	/// One reward video: the name shown for it and where its file is. Playlist files and the
	/// legacy title list store it as JSON.
	/// </summary>
	public class RewardVideoDTO : PropertyChangeHelper
	{
		#region Private Fields

		private string m_rewardVideoName;
		private string m_rewardVideoPath;
		private Uri m_rewardVideoPathUri;
		private long m_fileSize;

		#endregion Private Fields

		#region Public Properties

		/// <summary>
		/// The name shown for the video.
		/// </summary>
		public string RewardVideoName
		{
			get => m_rewardVideoName;
			set => SetProperty(value, ref m_rewardVideoName);
		}

		/// <summary>
		/// The video's file name; bare for a video in the rewards folder.
		/// </summary>
		public string RewardVideoPath
		{
			get => m_rewardVideoPath;
			set => SetProperty(value, ref m_rewardVideoPath);
		}

		/// <summary>
		/// The video's full location; null in a saved playlist for a video in the rewards folder.
		/// </summary>
		public Uri RewardVideoPathUri
		{
			get => m_rewardVideoPathUri;
			set => SetProperty(value, ref m_rewardVideoPathUri);
		}

		/// <summary>
		/// Size of the video file in bytes, read only when the library is listed with sizes.
		/// </summary>
		[JsonIgnore]
		public long FileSize
		{
			get => m_fileSize;
			set => SetProperty(value, ref m_fileSize);
		}

		#endregion Public Properties

		#region Equality

		/// <summary>
		/// Two rewards are the same when they share the shown name or the video file (both compared
		/// ignoring case), which is what the library may not hold twice.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is RewardVideoDTO other &&
				(ReferenceEquals(this, other) || SameText(RewardVideoName, other.RewardVideoName) || SameText(VideoFileName, other.VideoFileName));
		}

		/// <summary>
		/// Equal rewards may differ in their name or in their file, so neither can be hashed.
		/// </summary>
		public override int GetHashCode() => 0;

		private string VideoFileName => Path.GetFileName(RewardVideoPathUri?.LocalPath ?? RewardVideoPath ?? "");

		private static bool SameText(string a, string b)
		{
			return !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		#endregion Equality
	}
}
