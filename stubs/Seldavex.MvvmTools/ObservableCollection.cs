// Stand-in for the suite's MVVM toolkit (Seldavex.MvvmTools): the observable collections.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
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

	/// <summary>
	/// An observable collection that may be changed from any thread: its changes are reported on
	/// the thread that made it.
	/// </summary>
	public class AsyncObservableCollection<T> : ObservableCollection<T>
	{
		private readonly SynchronizationContext m_context = SynchronizationContext.Current;
		private readonly Thread m_thread = Thread.CurrentThread;

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) => OnOwnThread(() => base.OnCollectionChanged(e));

		protected override void OnPropertyChanged(PropertyChangedEventArgs e) => OnOwnThread(() => base.OnPropertyChanged(e));

		private void OnOwnThread(Action report)
		{
			if (m_context == null || Thread.CurrentThread == m_thread) report();
			else m_context.Send(state => report(), null);
		}
	}

	/// <summary>
	/// Follows a source collection, holding each source item converted.
	/// </summary>
	public class ConverterObservableCollection<TSource, T> : ObservableCollection<T>
	{
		private readonly Func<TSource, T> m_converter;
		private readonly bool m_disposeItems;
		private IObservableCollection<TSource> m_source;

		/// <param name="disposeItems">Disposes the converted items that leave the collection.</param>
		public ConverterObservableCollection(IObservableCollection<TSource> source, Func<TSource, T> converter, bool disposeItems)
		{
			m_converter = converter;
			m_disposeItems = disposeItems;
			BaseObservableCollection = source;
		}

		/// <summary>
		/// The source followed; setting another one converts its items anew.
		/// </summary>
		public IObservableCollection<TSource> BaseObservableCollection
		{
			get => m_source;
			set
			{
				if (m_source != null) m_source.CollectionChanged -= OnSourceChanged;
				m_source = value;
				if (m_source != null) m_source.CollectionChanged += OnSourceChanged;
				Rebuild();
			}
		}

		private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					for (var i = 0; i < e.NewItems.Count; i++) Insert(e.NewStartingIndex + i, m_converter((TSource)e.NewItems[i]));
					break;
				case NotifyCollectionChangedAction.Remove:
					for (var i = 0; i < e.OldItems.Count; i++) RemoveConvertedAt(e.OldStartingIndex);
					break;
				case NotifyCollectionChangedAction.Replace:
					RemoveConvertedAt(e.NewStartingIndex);
					Insert(e.NewStartingIndex, m_converter((TSource)e.NewItems[0]));
					break;
				case NotifyCollectionChangedAction.Move:
					Move(e.OldStartingIndex, e.NewStartingIndex);
					break;
				default:
					Rebuild();
					break;
			}
		}

		private void RemoveConvertedAt(int index)
		{
			var item = this[index];
			RemoveAt(index);
			if (m_disposeItems) (item as IDisposable)?.Dispose();
		}

		private void Rebuild()
		{
			while (Count > 0) RemoveConvertedAt(Count - 1);
			if (m_source == null) return;
			foreach (var item in m_source.ToList()) Add(m_converter(item));
		}
	}

	/// <summary>
	/// Follows a source collection, holding the items that pass the filter.
	/// </summary>
	public class FilteredObservableCollection<T> : ObservableCollection<T>
	{
		private readonly IObservableCollection<T> m_source;
		private readonly Func<T, bool> m_filter;

		public FilteredObservableCollection(IObservableCollection<T> source, Func<T, bool> filter)
		{
			m_source = source;
			m_filter = filter;
			m_source.CollectionChanged += (sender, args) => Rebuild();
			Rebuild();
		}

		private void Rebuild()
		{
			SuppressNotifications();
			Clear();
			AddRange(m_source.Where(m_filter));
			SuppressNotifications(false);
		}
	}
}
