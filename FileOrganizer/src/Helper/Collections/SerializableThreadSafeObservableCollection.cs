/*
 * A serializable ObservableCollection that guards every change with a reader-writer lock and hands
 * each change, as a delegate, to the dispatcher's InvokeIfRequired at DataBind priority. The
 * dispatcher and the lock are both marked NonSerialized and are reached through lazy properties,
 * so a deserialized instance rebuilds them on first use. Insert, move and remove drop out-of-range
 * indexes instead of throwing. ToSyncArray takes a copy of the items under the read lock.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Artefact;

namespace FileOrganizer.Helper.Collections
{
	/// <summary>
	/// Thread  safe oberservable collection, Provides full notifications for CollectionChanged
	/// </summary>
	[Serializable]
	public class SerializableThreadSafeObservableCollection<T> : ObservableCollection<T>, IDisposable
	{

		/// <summary>
		/// After deserialization this field is null, and the getter fills it with the dispatcher of
		/// whichever thread reads it first.
		/// </summary>
		[NonSerialized()] private Dispatcher _dispatcher;

		private Dispatcher Dispatcher
		{
			get
			{
				if (_dispatcher is null)
				{
					_dispatcher = Dispatcher.CurrentDispatcher;
				}

				return _dispatcher;
			}
			set
			{
				_dispatcher = value;
			}
		}
		/// <summary>
		/// The getter creates a new lock on first use, so a deserialized instance works even though
		/// the constructor never ran for it.
		/// </summary>
		[NonSerialized()] private System.Threading.ReaderWriterLockSlim _lock;

		private System.Threading.ReaderWriterLockSlim Lock
		{
			get
			{
				if (_lock is null)
				{
					_lock = new System.Threading.ReaderWriterLockSlim();
				}

				return _lock;
			}
			set
			{
				_lock = value;
			}
		}
		public SerializableThreadSafeObservableCollection()
		{
			Dispatcher = Dispatcher.CurrentDispatcher;
			Lock = new System.Threading.ReaderWriterLockSlim();
		}

		protected override void ClearItems() => Dispatcher.InvokeIfRequired(() =>
			{
				Lock.EnterWriteLock();
				try
				{
					base.ClearItems();
				}
				finally
				{
					Lock.ExitWriteLock();
				}
			}, DispatcherPriority.DataBind);

		/// <summary>
		/// An index equal to Count appends and a larger index is ignored: with 3 items,
		/// InsertItem(3, x) adds x at the end, but InsertItem(4, x) does nothing.
		/// </summary>
		protected override void InsertItem(int index, T item) => Dispatcher.InvokeIfRequired(() =>
			{
				if (index > Count)
				{
					return;
				}

				Lock.EnterWriteLock();
				try
				{
					base.InsertItem(index, item);
				}
				finally
				{
					Lock.ExitWriteLock();
				}
			},DispatcherPriority.DataBind);

		/// <summary>
		/// Count is read under the read lock, and that lock is released before the write lock is
		/// taken, because a default ReaderWriterLockSlim throws on an upgrade from read to write.
		/// </summary>
		protected override void MoveItem(int oldIndex, int newIndex) => Dispatcher.InvokeIfRequired(() =>
				{
					Lock.EnterReadLock();
					int count = Count;
					Lock.ExitReadLock();

					if (oldIndex >= count | newIndex >= count | oldIndex == newIndex)
					{
						return;
					}

					Lock.EnterWriteLock();
					try
					{
						base.MoveItem(oldIndex, newIndex);
					}
					finally
					{
						Lock.ExitWriteLock();
					}
				}, DispatcherPriority.DataBind);


		/// <summary>
		/// An index at or beyond Count is ignored.
		/// </summary>
		protected override void RemoveItem(int index) => Dispatcher.InvokeIfRequired(() =>
				{
					if (index >= Count)
					{
						return;
					}

					Lock.EnterWriteLock();
					try
					{
						base.RemoveItem(index);
					}
					finally
					{
						Lock.ExitWriteLock();
					}
				}, DispatcherPriority.DataBind);
		protected override void SetItem(int index, T item) => Dispatcher.InvokeIfRequired(() =>
			{
				Lock.EnterWriteLock();
				try
				{
					base.SetItem(index, item);
				}
				finally
				{
					Lock.ExitWriteLock();
				}
			}, DispatcherPriority.DataBind);

		/// <summary>
		/// The read lock keeps the Count used for the array size in step with what CopyTo copies.
		/// </summary>
		public T[] ToSyncArray()
		{
			Lock.EnterReadLock();
			try
			{
				T[] array = new T[Count];
				CopyTo(array, 0);
				return array;
			}
			finally
			{
				Lock.ExitReadLock();
			}
		}

		#region " IDisposable Support "

		private bool disposedValue = false;        // To detect redundant calls

		/// <summary>
		/// When disposing, the items are cleared first, while the lock still works, and only then
		/// is the lock disposed and the dispatcher dropped.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					ClearItems();
					Lock.Dispose();
					Dispatcher = null;
				}
			}
			disposedValue = true;
		}


		public void Dispose()
		{
			Dispose(true);
		}

		#endregion

	}
}
