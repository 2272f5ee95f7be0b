// Stand-in for the suite's MVVM toolkit (Seldavex.MvvmTools): view model and dialog bases, dialog
// buttons, and small helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
	public enum ButtonType
	{
		None,
		OK,
		Cancel,
		Close,
		Add,
		Apply,
		Delete,
		Select,
		Yes,
		No
	}

	public static class ButtonTypeExtensions
	{
		/// <summary>
		/// True for the buttons that accept the dialog.
		/// </summary>
		public static bool IsOK(this ButtonType buttonType)
		{
			return buttonType == ButtonType.OK || buttonType == ButtonType.Add || buttonType == ButtonType.Apply
				|| buttonType == ButtonType.Select || buttonType == ButtonType.Yes;
		}
	}

	/// <summary>
	/// A view model shown in a window of its own type.
	/// </summary>
	public interface IWindowViewModel
	{
		Type WindowsType { get; }
	}
}

namespace Seldavex.MvvmTools.Helpers.Implementations
{
	/// <summary>
	/// A view model that makes its view when first asked for it.
	/// </summary>
	public class BaseViewModel : PropertyChangeHelper
	{
		private FrameworkElement m_view;

		public FrameworkElement View => m_view ?? (m_view = GenerateView());

		protected virtual FrameworkElement GenerateView()
		{
			return null;
		}
	}

	/// <summary>
	/// A button at the foot of a dialog; it closes the dialog with its type.
	/// </summary>
	public class DialogButton
	{
		public DialogButton(ButtonType buttonType)
		{
			ButtonType = buttonType;
		}

		public ButtonType ButtonType { get; }

		public string Text => ButtonType.ToString();

		public bool IsDefault => ButtonType.IsOK();

		public bool IsCancel => ButtonType == ButtonType.Cancel || ButtonType == ButtonType.Close;
	}

	/// <summary>
	/// A view model shown as a dialog with a title, an icon and buttons.
	/// </summary>
	public class BaseDialogViewModel : BaseViewModel
	{
		private string m_title;

		public BaseDialogViewModel()
		{
			ButtonCommand = new GenericManualCommand<DialogButton>(button => Close(button.ButtonType));
		}

		/// <summary>
		/// Raised with the button that closed the dialog.
		/// </summary>
		public event Action<ButtonType> Closed;

		public string Title
		{
			get => m_title;
			set => SetProperty(value, ref m_title);
		}

		public object Icon { get; set; }

		public List<DialogButton> Buttons { get; set; } = new List<DialogButton> { new DialogButton(ButtonType.OK), new DialogButton(ButtonType.Cancel) };

		public GenericManualCommand<DialogButton> ButtonCommand { get; }

		/// <summary>
		/// The button that closed the dialog last.
		/// </summary>
		public ButtonType Result { get; internal set; }

		public virtual void Close(ButtonType buttonType = ButtonType.Cancel)
		{
			Result = buttonType;
			Closed?.Invoke(buttonType);
		}
	}

	public static class CloneHelper
	{
		/// <summary>
		/// Copies every readable and writable public property of source onto target.
		/// </summary>
		public static void Copy(object source, object target)
		{
			foreach (var property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
						 .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
			{
				var targetProperty = target.GetType().GetProperty(property.Name);
				if (targetProperty?.CanWrite == true && targetProperty.PropertyType.IsAssignableFrom(property.PropertyType))
					targetProperty.SetValue(target, property.GetValue(source));
			}
		}
	}

	/// <summary>
	/// Hands the latest value to UpdateAction at most once an interval.
	/// </summary>
	public class IntervalUpdater<T>
	{
		private readonly DispatcherTimer m_timer;
		private T m_value;
		private bool m_pending;

		public IntervalUpdater()
		{
			m_timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
			m_timer.Tick += (sender, args) =>
			{
				m_timer.Stop();
				if (m_pending) Flush();
			};
		}

		public Action<T> UpdateAction { get; set; }

		public T Value
		{
			get => m_value;
			set
			{
				m_value = value;
				m_pending = true;
				if (!m_timer.IsEnabled)
				{
					Flush();
					m_timer.Start();
				}
			}
		}

		private void Flush()
		{
			m_pending = false;
			UpdateAction?.Invoke(m_value);
		}
	}

	/// <summary>
	/// Shows the wait cursor while it lives.
	/// </summary>
	public class WaitCursor : IDisposable
	{
		private readonly Cursor m_previous;

		public WaitCursor()
		{
			m_previous = Mouse.OverrideCursor;
			Mouse.OverrideCursor = Cursors.Wait;
		}

		public void Dispose()
		{
			Mouse.OverrideCursor = m_previous;
		}
	}
}

namespace Seldavex.MvvmTools.Helpers
{
	public static class KeyboardHelper
	{
		public static bool IsCtrlDown => Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
	}
}
