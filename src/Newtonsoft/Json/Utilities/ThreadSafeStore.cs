/*
 * Caches the values a creator function makes for each key, and can be read from several threads
 * without locking. A writer copies the whole dictionary, adds the new entry and swaps the
 * reference under a lock. Because of this, readers never see a dictionary while it is being
 * changed.
 */
namespace Newtonsoft.Json.Utilities
{
    using System;
    using System.Collections.Generic;

    internal class ThreadSafeStore<TKey, TValue>
    {
        private Dictionary<TKey, TValue> _store;
        private readonly object _lock;
        private readonly Func<TKey, TValue> _creator;

        public ThreadSafeStore(Func<TKey, TValue> creator)
        {
            if (creator == null)
            {
                throw new ArgumentNullException("creator");
            }
            this._lock = new object();
            this._creator = creator;
        }

        public TValue Get(TKey key)
        {
            if (this._store == null)
            {
                return this.AddValue(key);
            }
            TValue value;
            if (this._store.TryGetValue(key, out value))
            {
                return value;
            }
            return this.AddValue(key);
        }

        /// <summary>
        /// The creator runs outside the lock, so two threads may each build a value for the same
        /// key. The first value stored wins, and the later caller returns that stored value instead
        /// of its own.
        /// </summary>
        private TValue AddValue(TKey key)
        {
            TValue value = this._creator(key);
            lock (this._lock)
            {
                TValue storedValue;
                if (this._store == null)
                {
                    this._store = new Dictionary<TKey, TValue>();
                    this._store[key] = value;
                    return value;
                }
                if (this._store.TryGetValue(key, out storedValue))
                {
                    return storedValue;
                }
                Dictionary<TKey, TValue> newStore = new Dictionary<TKey, TValue>(this._store);
                newStore[key] = value;
                this._store = newStore;
            }
            return value;
        }
    }
}
