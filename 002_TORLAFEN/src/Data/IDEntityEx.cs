/*
 * Base for entities keyed by a TKey primary key, with static helpers that store, remove and
 * bulk-reset them in a cache keyed by that PrimaryKey.
 */
namespace TORLAFEN.Data
{
	using System.Collections.Generic;
	using ProtoSharp.Core;

	public abstract class IDEntityEx<TKey>
	{
		public abstract TKey PrimaryKey
		{
			get;
		}

		public override string ToString()
		{
			return string.Format("{0}#{1}", this.GetType().Name, this.PrimaryKey);
		}

		public static void CacheItem<T>(T item) where T : IDEntityEx<TKey>
		{
			Cache.Put(item.PrimaryKey, item);
		}

		public static void DeleteItem<T>(T item) where T : IDEntityEx<TKey>
		{
			Cache<TKey, T>.Remove(item.PrimaryKey);
		}

		public static void ResetList<T>(IEnumerable<T> list) where T : IDEntityEx<TKey>
		{
			// Clear runs first, so ResetList(null) leaves the cache empty rather than unchanged.
			Cache<TKey, T>.Clear();
			CacheList(list);
		}

		public static void CacheList<T>(IEnumerable<T> list) where T : IDEntityEx<TKey>
		{
			if (null == list) return;
			foreach (T i in list) CacheItem(i);
		}
	}
}
