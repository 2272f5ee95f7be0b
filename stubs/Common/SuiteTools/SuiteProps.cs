// Stand-in for the suite's global services (Common.SuiteTools.SuiteProps): configuration, message
// boxes and the wait cursor.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Common.SuiteTools
{
	/// <summary>
	/// The kind of a message box.
	/// </summary>
	public enum MessageKind
	{
		Info,
		Warning,
		Error,
		Question
	}

	/// <summary>
	/// Where the suite keeps its data, and who it is made by.
	/// </summary>
	public class SuiteConfiguration
	{
		public string CompanyName { get; set; } = "HearingSuite";

		public string CompanyDataPath { get; set; } = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HearingSuite");

		public string DataKey { get; set; } = "";

		public IntPtr MainWindowHandle { get; set; }
	}

	public static partial class SuiteProps
	{
		/// <summary>
		/// WPF is not on every machine (Mono has none); without it messages go to the trace.
		/// </summary>
		private static readonly bool s_hasWpf = Type.GetType("System.Windows.MessageBox, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") != null;

		public static SuiteConfiguration Configuration { get; set; } = new SuiteConfiguration();

		/// <summary>
		/// Shows a message (text, caption, kind) and returns the answer to a question. A test sets
		/// its own so that nothing blocks.
		/// </summary>
		public static Func<string, string, MessageKind, bool> MessageHandler { get; set; } = DefaultMessageHandler;

		public static void InfoMessageBox(string text) => MessageHandler(text, "Information", MessageKind.Info);

		public static void WarningMessageBox(string text) => MessageHandler(text, "Warning", MessageKind.Warning);

		public static void ErrorMessageBox(string text) => MessageHandler(text, "Error", MessageKind.Error);

		public static bool QuestionMessageBox(string text) => MessageHandler(text, "Question", MessageKind.Question);

		/// <summary>
		/// Shows the wait cursor until the application is idle again.
		/// </summary>
		public static void StartWaitCursor()
		{
			if (s_hasWpf) SetWpfWaitCursor();
		}

		private static bool DefaultMessageHandler(string text, string caption, MessageKind kind)
		{
			if (s_hasWpf) return ShowWpfMessageBox(text, caption, kind);
			Trace.WriteLine($"{caption}: {text}");
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ShowWpfMessageBox(string text, string caption, MessageKind kind)
		{
			var image = kind == MessageKind.Error ? System.Windows.MessageBoxImage.Error
				: kind == MessageKind.Warning ? System.Windows.MessageBoxImage.Warning
				: kind == MessageKind.Question ? System.Windows.MessageBoxImage.Question
				: System.Windows.MessageBoxImage.Information;
			var buttons = kind == MessageKind.Question ? System.Windows.MessageBoxButton.YesNo : System.Windows.MessageBoxButton.OK;
			var result = System.Windows.MessageBox.Show(text, caption, buttons, image);
			return result == System.Windows.MessageBoxResult.Yes || result == System.Windows.MessageBoxResult.OK;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void SetWpfWaitCursor()
		{
			var dispatcher = System.Windows.Application.Current?.Dispatcher;
			if (dispatcher == null) return;
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
			dispatcher.BeginInvoke(new Action(() => System.Windows.Input.Mouse.OverrideCursor = null), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
		}
	}
}
