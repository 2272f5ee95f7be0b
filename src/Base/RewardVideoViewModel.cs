/*
 * Wraps one topmost reward-video window sized to a single screen's working area, and keeps that
 * window's source matched to the playlist manager's selected path. The constructor builds the
 * window, subscribes to the manager's PropertyChanged, and then copies the current path, so later
 * selection changes reach the window through the handler. Play, stop and close calls pass straight
 * to the window, and the close command runs the supplied stop action.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Common.Interfaces.Enums;
using Modules.VROAModule.Base.Views;
using Seldavex.MvvmTools.Commands;

namespace Modules.VROAModule.Base
{
	public class RewardVideoViewModel : BaseViewModel
	{
		private readonly VRAPlaylistManager m_playlistManager;

		private readonly ScreenInformation m_screenInformation;
		private VROARewardVideoWindow m_rewardVideo;
		private bool m_forceSoftwareRendering;


		public RewardVideoViewModel(ScreenInformation screenInfo, Action stopVROA, VRAPlaylistManager playlistManager)
		{
			m_playlistManager = playlistManager;
			m_screenInformation = screenInfo;

			SetupVROARewardVideo(screenInfo.Screen.WorkingArea);
			playlistManager.PropertyChanged += OnPlaylistManagerPropertyChanged;
			// The current path is copied once here, because the handler only sees later changes.
			RewardVideo.Source = m_playlistManager.SelectedPath;

			CloseCommand = new ManualCommand(stopVROA.Invoke);
		}

		public ScreenInformation ScreenInformation => m_screenInformation;

		public VROARewardVideoWindow RewardVideo => m_rewardVideo;

		public bool IsPrimary => m_screenInformation.Screen.Primary;

		public bool CanPlay(ScreenSide screenSide)
		{
			return m_screenInformation.ScreenSide.Includes(screenSide);
		}

		public void PlayVideo()
		{
			RewardVideo?.PlayVideo();
		}

		public void StopVideo()
		{
			RewardVideo?.StopVideo();
		}

		public void CloseVideo()
		{
			RewardVideo?.CloseVideo();
		}


		private void OnPlaylistManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Changing the selected playlist also lands here, because the manager's
			// SelectedPlaylist setter assigns SelectedPath.
			if (args.PropertyName == nameof(VRAPlaylistManager.SelectedPath))
			{
				RewardVideo.Source = m_playlistManager.SelectedPath;
			}
		}

		private void SetupVROARewardVideo(System.Drawing.Rectangle workingArea)
		{
			m_rewardVideo = new VROARewardVideoWindow(this);
			// Manual placement lets Left and Top take effect, so the window covers the working
			// area, which leaves out the taskbar.
			m_rewardVideo.WindowStartupLocation = WindowStartupLocation.Manual;
			m_rewardVideo.Left = workingArea.Left;
			m_rewardVideo.Top = workingArea.Top;
			m_rewardVideo.Width = workingArea.Width;
			m_rewardVideo.Height = workingArea.Height;
			m_rewardVideo.Topmost = true;
		}

		public bool ForceSoftwareRendering
		{
			get => m_forceSoftwareRendering;
			set => SetProperty(value, ref m_forceSoftwareRendering);
		}

		public ICommand CloseCommand { get; set; }

		protected override FrameworkElement GenerateView()
		{
			// The view is the window that the source handler and the play calls update.
			return RewardVideo;
		}
	}
}
