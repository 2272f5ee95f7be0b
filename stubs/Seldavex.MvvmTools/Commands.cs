// Stand-in for the suite's MVVM toolkit (Seldavex.MvvmTools): commands.
using System;
using System.Threading;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Commands
{
	/// <summary>
	/// A command whose can-execute state is asked again when Update is called.
	/// </summary>
	public class ManualCommand : ICommand
	{
		private readonly Action<object> m_execute;
		private readonly Func<object, bool> m_canExecute;
		private readonly SynchronizationContext m_context = SynchronizationContext.Current;
		private readonly Thread m_thread = Thread.CurrentThread;

		public ManualCommand(Action execute, Func<bool> canExecute = null)
			: this(parameter => execute(), canExecute == null ? (Func<object, bool>)null : parameter => canExecute())
		{
		}

		protected ManualCommand(Action<object> execute, Func<object, bool> canExecute)
		{
			m_execute = execute;
			m_canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter) => m_canExecute?.Invoke(parameter) ?? true;

		public void Execute(object parameter)
		{
			if (CanExecute(parameter)) m_execute(parameter);
		}

		/// <summary>
		/// Tells the bound controls to ask CanExecute again, on the thread that made the command.
		/// </summary>
		public void Update()
		{
			if (m_context == null || Thread.CurrentThread == m_thread) CanExecuteChanged?.Invoke(this, EventArgs.Empty);
			else m_context.Post(state => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
		}
	}

	/// <summary>
	/// A command that WPF asks again whenever the input changes.
	/// </summary>
	public class Command : ManualCommand, ICommand
	{
		public Command(Action execute, Func<bool> canExecute = null) : base(execute, canExecute)
		{
		}

		protected Command(Action<object> execute, Func<object, bool> canExecute) : base(execute, canExecute)
		{
		}

		event EventHandler ICommand.CanExecuteChanged
		{
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}
	}

	/// <summary>
	/// A manual command that takes a parameter of type T, and cannot execute without one. WPF does
	/// not ask a command again when only its parameter changes, so the controls also ask it again
	/// whenever the input changes.
	/// </summary>
	public class GenericManualCommand<T> : ManualCommand, ICommand
	{
		public GenericManualCommand(Action<T> execute, Func<T, bool> canExecute = null)
			: base(parameter => execute((T)parameter), GenericCommand<T>.WithParameter(canExecute))
		{
		}

		event EventHandler ICommand.CanExecuteChanged
		{
			add
			{
				CanExecuteChanged += value;
				CommandManager.RequerySuggested += value;
			}
			remove
			{
				CanExecuteChanged -= value;
				CommandManager.RequerySuggested -= value;
			}
		}
	}

	/// <summary>
	/// A command that takes a parameter of type T, and cannot execute without one.
	/// </summary>
	public class GenericCommand<T> : Command
	{
		public GenericCommand(Action<T> execute, Func<T, bool> canExecute = null)
			: base(parameter => execute((T)parameter), WithParameter(canExecute))
		{
		}

		/// <summary>
		/// True for a parameter of type T that canExecute, when given, accepts.
		/// </summary>
		internal static Func<object, bool> WithParameter(Func<T, bool> canExecute) => parameter => parameter is T value && (canExecute?.Invoke(value) ?? true);
	}
}
