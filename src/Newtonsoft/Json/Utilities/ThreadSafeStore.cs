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
            TValue local = default(TValue);
            bool flag = this._store.TryGetValue(key, out local);
            if (flag)
            {
                return local;
            }
            return this.AddValue(key);
        }

        private TValue AddValue(TKey key)
        {
            TValue local = this._creator(key);
            object @lock = this._lock;
            lock (@lock)
            {
                TValue local2;
                if (this._store == null)
                {
                    this._store = new Dictionary<TKey, TValue>();
                    this._store[key] = local;
                    return local;
                }
                bool flag = this._store.TryGetValue(key, out local2);
                if (flag)
                {
                    return local2;
                }
                Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>(this._store);
                dictionary[key] = local;
                this._store = dictionary;
            }
            return local;
        }
    }
}
