// Stand-in for the camera (WDM), a device: it opens the camera named, starts and stops it and
// captures to a file. It shows no picture and reports no status.
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;

namespace WDM
{
	public class WdmDevice : IDisposable
	{
		public enum PropPages
		{
			PIN,
			MEDIA,
			VPADJUSTS,
			DIALOG
		}

		public enum Status
		{
			US,
			StreamError
		}

		public enum VideoQuality
		{
			MaxAvailable
		}

		public delegate void StatusHandler(WdmDevice wdm, Status status, string text);

		private FileStream m_capture;

		// The camera driver's status reports; the stand-in has no driver to report.
#pragma warning disable CS0067
		public event StatusHandler EStatusEvent;
#pragma warning restore CS0067

		public string CameraName { get; private set; }

		public bool IsRunning { get; private set; }

		/// <summary>
		/// Opens the named camera into the host window; the camera is valid until it is closed, or
		/// until an open fails.
		/// </summary>
		public bool Open(string cameraName, string format, WdmHwndHost host, string companyName, string dataKey)
		{
			var opened = !string.IsNullOrEmpty(cameraName) && host != null;
			CameraName = opened ? cameraName : null;
			return opened;
		}

		public bool IsValid() => CameraName != null;

		public bool Start() => IsRunning = IsValid();

		public void Stop() => IsRunning = false;

		public void Close()
		{
			StopCaptureVideo();
			Stop();
			CameraName = null;
		}

		public void Dispose() => Close();

		public bool HaveProperties(PropPages page) => IsValid();

		/// <summary>
		/// The camera driver shows its own page; the stand-in has none.
		/// </summary>
		public void ShowProperties(PropPages page)
		{
		}

		/// <summary>
		/// Records into the file until StopCaptureVideo.
		/// </summary>
		public bool StartCaptureVideo(string path, VideoQuality quality, bool withAudio)
		{
			if (!IsRunning) return false;
			m_capture = File.Create(path);
			return true;
		}

		public void StopCaptureVideo()
		{
			m_capture?.Dispose();
			m_capture = null;
		}

	}

	/// <summary>
	/// The window that the camera draws into, placed in a decorator of the view.
	/// </summary>
	public class WdmHwndHost
	{
		public delegate void WindowCreatedHandler(bool created, IntPtr hWnd, IntPtr hParentWnd);

		private bool m_isCreated;

		public WdmHwndHost(Decorator decorator)
		{
			decorator.Child = new Border { Background = Brushes.Black };
			if (decorator.IsLoaded) Create();
			else decorator.Loaded += (sender, args) => Create();
			decorator.Unloaded += (sender, args) =>
			{
				m_isCreated = false;
				EWindowCreated?.Invoke(false, IntPtr.Zero, IntPtr.Zero);
			};
		}

		public event WindowCreatedHandler EWindowCreated;

		public bool IsValid() => m_isCreated;

		private void Create()
		{
			m_isCreated = true;
			EWindowCreated?.Invoke(true, IntPtr.Zero, IntPtr.Zero);
		}
	}
}
