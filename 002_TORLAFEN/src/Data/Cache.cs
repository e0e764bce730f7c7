namespace TORLAFEN.Data
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Entry point of the per-type caches: Put files an item in Cache&lt;TKey, T&gt;.
	/// </summary>
	public static class Cache
	{
		public static void Put<TKey, T>(TKey key, T item)
		{
			Cache<TKey, T>.Put(key, item);
		}
	}

	/// <summary>
	/// Process-wide cache of the T items by key. Access is locked, so it may be used from the
	/// reader and the client threads at once.
	/// </summary>
	public static class Cache<TKey, T>
	{
		private static readonly Dictionary<TKey, T> items = new Dictionary<TKey, T>();

		public static void Put(TKey key, T item)
		{
			lock (items) items[key] = item;
		}

		public static bool TryGet(TKey key, out T item)
		{
			lock (items) return items.TryGetValue(key, out item);
		}

		/// <summary>
		/// The item under key, or the default of T when none is cached.
		/// </summary>
		public static T Get(TKey key)
		{
			T item;
			TryGet(key, out item);
			return item;
		}

		public static void Remove(TKey key)
		{
			lock (items) items.Remove(key);
		}

		public static void Clear()
		{
			lock (items) items.Clear();
		}
	}

	/// <summary>
	/// Compares T values by a key taken from each, e.g. by ID.
	/// </summary>
	public class EqualityByComparer<T, K> : IEqualityComparer<T>
	{
		private readonly Func<T, K> keySelector;
		private readonly IEqualityComparer<K> keyComparer = EqualityComparer<K>.Default;

		public EqualityByComparer(Func<T, K> keySelector)
		{
			if (keySelector == null) throw new ArgumentNullException("keySelector");
			this.keySelector = keySelector;
		}

		public bool Equals(T x, T y)
		{
			if (ReferenceEquals(x, y)) return true;
			if (x == null || y == null) return false;
			return keyComparer.Equals(keySelector(x), keySelector(y));
		}

		public int GetHashCode(T obj)
		{
			if (obj == null) return 0;
			K key = keySelector(obj);
			return key == null ? 0 : keyComparer.GetHashCode(key);
		}
	}
}
