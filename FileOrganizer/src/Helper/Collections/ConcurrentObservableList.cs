/*
 * A list of change-notifying items that can be touched from any thread and raises its collection
 * events on one dispatcher thread. Reads such as IndexOf, Contains, Count, CopyTo, the indexer
 * getter and enumeration take the lock on whatever thread calls them. Each mutating member first
 * checks dispatcher access. Off-thread calls are passed synchronously, through Invoke at Send
 * priority, back into the same member on the dispatcher thread. There the member locks, changes
 * the list and raises CollectionChanged before releasing the lock. After deserialization,
 * OnDeserialized must run before use, because it restores the dispatcher and lock fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Threading;

namespace FileOrganizer.Helper.Collections
{
    /// <summary>
    /// One lock guards the inner list. Changes are run on the owning dispatcher's thread so
    /// CollectionChanged fires there. The dispatcher and lock are not serialized; deserializing
    /// makes them anew, as the constructor does.
    /// </summary>
    [Serializable]
    public class ConcurrentObservableList<T> : IList<T>, INotifyCollectionChanged
        where T : INotifyPropertyChanged
    {
        [NonSerialized]
        private Dispatcher dispatcher;
        /// <summary>
        /// The only serialized field; items keep insertion order.
        /// </summary>
        private List<T> list;
        [NonSerialized]
        private object sync;

        public ConcurrentObservableList()
        {
            // Here dispatcher reads the still-null field, so the constructing thread's dispatcher
            // is always used.
            this.dispatcher = dispatcher ?? Dispatcher.CurrentDispatcher;
            this.list = new List<T>();
            this.sync = new object();
        }
        /// <summary>
        /// A call with no arguments binds to the parameterless constructor, so this one runs only
        /// when a dispatcher argument, possibly null, is passed.
        /// </summary>
        public ConcurrentObservableList(Dispatcher dispatcher = null)
        {
            this.dispatcher = dispatcher ?? Dispatcher.CurrentDispatcher;
            this.list = new List<T>();
            this.sync = new object();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // The restored list is bound to the dispatcher of the thread doing the deserializing,
            // which need not be the thread that serialized it.
            this.dispatcher = Dispatcher.CurrentDispatcher;
            this.sync = new object();
        }

        [field: NonSerialized]
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Handlers run while the lock is held. A handler reading the list on the same thread
            // can re-enter because the lock is reentrant.
            lock (this.sync)
            {
                var handler = CollectionChanged;
                if (handler == null)
                    return;

                handler(this, e);
            }
        }

        /// <summary>
        /// Reads do not go through the dispatcher, so they may run on any thread and only wait for
        /// the lock.
        /// </summary>
        public int IndexOf(T item)
        {
            lock (sync)
                return this.list.IndexOf(item);
        }
        public void Insert(int index, T item)
        {
            // On the owning thread the change is made here. Otherwise Invoke blocks the caller
            // until the dispatcher thread has re-entered Insert with the same arguments, and that
            // call passes this check.
            if (dispatcher.CheckAccess())
            {
                lock (sync)
                {
                    this.list.Insert(index, item);
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
                }
            }
            else
                dispatcher.Invoke(new Action<int, T>(this.Insert), DispatcherPriority.Send, index, item);
        }

        public void RemoveAt(int index)
        {
            if (dispatcher.CheckAccess())
            {
                lock (sync)
                {
                    // The item is read before removal because the Remove event must carry it; an
                    // invalid index throws here before anything changes.
                    var old = this.list[index];
                    this.list.RemoveAt(index);
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, old, index));
                }
            }
            else
                dispatcher.Invoke(new Action<int>(this.RemoveAt), DispatcherPriority.Send, index);
        }

        public T this[int index]
        {
            get
            {
                lock (sync)
                {
                    // Out-of-range reads return default instead of throwing.
                    if (index >= 0 && index < this.Count)
                        return this.list[index];
                    else
                        return default;
                }
            }
            set
            {
                if (dispatcher.CheckAccess())
                {
                    lock (sync)
                    {
                        // The old value is captured first so the Replace event carries both items;
                        // unlike the getter, an out-of-range index throws.
                        var old = this.list[index];
                        this.list[index] = value;
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
                    }
                }
                else
                    dispatcher.Invoke(new Action<int, T>((i, item) => this[i] = item), DispatcherPriority.Send, index, value);
            }
        }

        public void Add(T item)
        {
            if (dispatcher.CheckAccess())
            {
                lock (sync)
                {
                    this.list.Add(item);
                    // This event form gives no index, so listeners see a starting index of -1.
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
                }
            }
            else
                dispatcher.Invoke(new Action<T>(this.Add), DispatcherPriority.Send, item);
        }

        public void Clear()
        {
            if (dispatcher.CheckAccess())
            {
                lock (sync)
                {
                    this.list.Clear();
                    // Reset carries no items, so listeners must re-read the whole list.
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
            else
                dispatcher.Invoke(new Action(this.Clear), DispatcherPriority.Send);
        }

        public bool Contains(T item)
        {
            lock (sync)
                return this.list.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (sync)
                this.list.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                lock (sync)
                    return this.list.Count;
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(T item)
        {
            if (dispatcher.CheckAccess())
            {
                lock (sync)
                {
                    // The index is taken before removal, while the item still sits there. Remove
                    // deletes the first equal item, the same one IndexOf finds: removing a from
                    // [a, b, a] reports index 0.
                    var index = this.list.IndexOf(item);
                    var result = this.list.Remove(item);
                    if (result)
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
                    return result;
                }
            }
            else
                return (bool)this.dispatcher.Invoke(new Func<T, bool>(this.Remove), DispatcherPriority.Send, item);
        }

        /// <summary>
        /// Enumerates a copy taken under the lock, so changes made meanwhile by other threads do
        /// not break the iteration.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            // The snapshot costs one full copy per enumeration, and items added after it are not
            // seen.
            lock (sync)
                return new List<T>(this.list).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
