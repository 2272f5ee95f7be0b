using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Modules.VROAModule.Base.Views
{
	/// <summary>
	/// A borderless window over one screen that plays the reward video. Esc stops the test.
	/// </summary>
	public partial class VROARewardVideoWindow : Window
	{
		private readonly DispatcherTimer m_warningTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };

		public VROARewardVideoWindow(RewardVideoViewModel viewModel)
		{
			InitializeComponent();
			DataContext = viewModel;
			m_warningTimer.Tick += (sender, args) =>
			{
				m_warningTimer.Stop();
				EscapeWarning.Visibility = Visibility.Collapsed;
			};
		}

		/// <summary>
		/// The video; a new one waits, stopped, for PlayVideo.
		/// </summary>
		public Uri Source
		{
			get => Video.Source;
			set
			{
				Video.Source = value;
				StopVideo();
			}
		}

		/// <summary>
		/// Plays the video from its start.
		/// </summary>
		public void PlayVideo()
		{
			Video.Position = TimeSpan.Zero;
			Video.Visibility = Visibility.Visible;
			Video.Play();
		}

		public void StopVideo()
		{
			Video.Stop();
			Video.Visibility = Visibility.Hidden;
		}

		public void CloseVideo()
		{
			Video.Close();
			Close();
		}

		/// <summary>
		/// Tells for a few seconds that Esc stops the test.
		/// </summary>
		public void ShowEscapeWarning()
		{
			EscapeWarning.Visibility = Visibility.Visible;
			m_warningTimer.Start();
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			// Draws without the graphics card where that card fails to show video.
			if (((RewardVideoViewModel)DataContext).ForceSoftwareRendering && PresentationSource.FromVisual(this) is HwndSource source)
				source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
		}
	}
}
