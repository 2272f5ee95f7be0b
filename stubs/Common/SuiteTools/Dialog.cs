// Stand-in for the suite's dialog service (Common.SuiteTools): dialogs and windows that show a
// view model's view, message boxes with WPF buttons, and the screen saver switch.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Common.SuiteTools
{
	public static partial class SuiteProps
	{
		private static DialogService s_dialog;

		/// <summary>
		/// Made when first used, since it needs WPF.
		/// </summary>
		public static DialogService Dialog => s_dialog ?? (s_dialog = new DialogService());

		/// <summary>
		/// Shows a message with the given buttons; true when the user accepts it.
		/// </summary>
		public static bool MessageBox(string text, string caption, MessageBoxButton buttons)
		{
			return MessageHandler(text, caption, buttons == MessageBoxButton.OK ? MessageKind.Info : MessageKind.Question);
		}
	}

	/// <summary>
	/// Shows view models in windows.
	/// </summary>
	public class DialogService
	{
		private readonly Dictionary<BaseViewModel, Window> m_windows = new Dictionary<BaseViewModel, Window>();

		/// <summary>
		/// Shows the dialog's view with its buttons until one of them closes it, and returns that
		/// button; closing the window counts as Cancel.
		/// </summary>
		public ButtonType ShowDialog(BaseDialogViewModel viewModel)
		{
			var row = new FrameworkElementFactory(typeof(StackPanel));
			row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
			var buttons = new ItemsControl { ItemsSource = viewModel.Buttons, ItemsPanel = new ItemsPanelTemplate(row), HorizontalAlignment = HorizontalAlignment.Right };
			var button = new FrameworkElementFactory(typeof(Button));
			button.SetBinding(ContentControl.ContentProperty, new Binding(nameof(DialogButton.Text)));
			button.SetBinding(Button.IsDefaultProperty, new Binding(nameof(DialogButton.IsDefault)));
			button.SetBinding(Button.IsCancelProperty, new Binding(nameof(DialogButton.IsCancel)));
			button.SetValue(Button.CommandProperty, viewModel.ButtonCommand);
			button.SetBinding(Button.CommandParameterProperty, new Binding());
			button.SetValue(FrameworkElement.MarginProperty, new Thickness(4));
			button.SetValue(FrameworkElement.MinWidthProperty, 75d);
			buttons.ItemTemplate = new DataTemplate { VisualTree = button };

			var content = new DockPanel { Margin = new Thickness(8) };
			DockPanel.SetDock(buttons, Dock.Bottom);
			content.Children.Add(buttons);
			content.Children.Add(new ContentControl { Content = viewModel.View });

			var window = new Window
			{
				Title = viewModel.Title,
				Content = content,
				DataContext = viewModel,
				SizeToContent = SizeToContent.WidthAndHeight,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				Owner = Application.Current?.MainWindow
			};
			var closedByButton = false;
			var closing = false;
			void OnClosed(ButtonType buttonType)
			{
				closedByButton = true;
				if (!closing) window.Close();
			}
			viewModel.Closed += OnClosed;
			window.Closing += (sender, args) =>
			{
				if (closedByButton) return;
				// The window's close box is the Cancel button; a view model may refuse to close.
				closing = true;
				viewModel.Close(ButtonType.Cancel);
				closing = false;
				args.Cancel = !closedByButton;
			};
			viewModel.Result = ButtonType.None;
			window.ShowDialog();
			viewModel.Closed -= OnClosed;
			return viewModel.Result;
		}

		/// <summary>
		/// Shows the view model in a window of its own (of its WindowsType when it names one) and
		/// tells the callback when the window opens and closes. A window already open comes to the
		/// front.
		/// </summary>
		public void ShowWindow(BaseViewModel viewModel, Action<Window, bool> onOpenChanged)
		{
			if (m_windows.TryGetValue(viewModel, out var open))
			{
				open.Activate();
				return;
			}
			var window = viewModel is IWindowViewModel windowViewModel
				? (Window)Activator.CreateInstance(windowViewModel.WindowsType, viewModel)
				: new Window { Content = viewModel.View, DataContext = viewModel, SizeToContent = SizeToContent.WidthAndHeight };
			window.Owner = Application.Current?.MainWindow;
			m_windows[viewModel] = window;
			window.Loaded += (sender, args) => onOpenChanged?.Invoke(window, true);
			window.Closed += (sender, args) =>
			{
				m_windows.Remove(viewModel);
				onOpenChanged?.Invoke(window, false);
			};
			window.Show();
		}

		/// <summary>
		/// Closes the view model's window, if one is open.
		/// </summary>
		public void CloseWindow(BaseViewModel viewModel)
		{
			if (viewModel != null && m_windows.TryGetValue(viewModel, out var window)) window.Close();
		}

		/// <summary>
		/// Moves the window; with ensureVisible it is kept on the screens.
		/// </summary>
		public void SetPosition(Window window, Point position, bool ensureVisible)
		{
			if (ensureVisible)
			{
				position.X = Math.Max(SystemParameters.VirtualScreenLeft, Math.Min(position.X, SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - 100));
				position.Y = Math.Max(SystemParameters.VirtualScreenTop, Math.Min(position.Y, SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - 100));
			}
			window.Left = position.X;
			window.Top = position.Y;
		}

		public Point GetPosition(Window window) => new Point(window.Left, window.Top);
	}
}

namespace Common
{
	/// <summary>
	/// Keeps the screens on, or lets them sleep again.
	/// </summary>
	public static class DisableScreensaverHelper
	{
		private const uint EsContinuous = 0x80000000;
		private const uint EsDisplayRequired = 0x00000002;

		[DllImport("kernel32.dll")]
		private static extern uint SetThreadExecutionState(uint flags);

		public static void SetKeepScreenOn(bool keepScreenOn)
		{
			SetThreadExecutionState(keepScreenOn ? EsContinuous | EsDisplayRequired : EsContinuous);
		}
	}
}
