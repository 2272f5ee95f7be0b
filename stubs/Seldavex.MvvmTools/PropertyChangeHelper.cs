// Stand-in for the suite's MVVM toolkit (Seldavex.MvvmTools): property change notification.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
	/// <summary>
	/// Base for objects that raise PropertyChanged when a property takes a new value.
	/// </summary>
	public class PropertyChangeHelper : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Stores the value and raises the change; returns false when the value was already there.
		/// </summary>
		protected bool SetProperty<T>(T value, ref T field, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value)) return false;
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}

		/// <summary>
		/// As SetProperty, and moves the handler from the old value's PropertyChanged to the new one's.
		/// </summary>
		protected bool SetProperty<T>(T value, ref T field, PropertyChangedEventHandler handler, [CallerMemberName] string propertyName = null)
			where T : class, INotifyPropertyChanged
		{
			var old = field;
			if (!SetProperty(value, ref field, propertyName)) return false;
			if (old != null) old.PropertyChanged -= handler;
			if (value != null) value.PropertyChanged += handler;
			return true;
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
