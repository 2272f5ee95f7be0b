// Stand-in for the suite's MVVM toolkit (Seldavex.MvvmTools): the observable collections.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections.Interfaces
{
	/// <summary>
	/// A list that reports its changes.
	/// </summary>
	public interface IObservableCollection<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged
	{
	}
}

namespace Seldavex.MvvmTools.Collections
{
	/// <summary>
	/// ObservableCollection with batch helpers and a switch to hold notifications back.
	/// </summary>
	public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>, IObservableCollection<T>
	{
		private bool m_suppressNotifications;
		private bool m_changedWhileSuppressed;

		public ObservableCollection() { }

		public ObservableCollection(IEnumerable<T> items) : base(items) { }

		public void AddRange(params T[] items) => AddRange((IEnumerable<T>)items);

		public void AddRange(IEnumerable<T> items)
		{
			foreach (var item in items.ToList()) Add(item);
		}

		/// <summary>
		/// Removes every item that matches; returns how many were removed.
		/// </summary>
		public int RemoveAll(Predicate<T> match)
		{
			var removed = this.Where(x => match(x)).ToList();
			foreach (var item in removed) Remove(item);
			return removed.Count;
		}

		/// <summary>
		/// Holds change notifications back until called with false, which then reports one Reset
		/// when anything changed meanwhile.
		/// </summary>
		public void SuppressNotifications(bool suppress = true)
		{
			m_suppressNotifications = suppress;
			if (!suppress && m_changedWhileSuppressed)
			{
				m_changedWhileSuppressed = false;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
				OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (m_suppressNotifications) m_changedWhileSuppressed = true;
			else base.OnCollectionChanged(e);
		}

		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (!m_suppressNotifications) base.OnPropertyChanged(e);
		}
	}
}
