/*
 * Builds string-keyed sorted lists where keys differing only in letter case, like "Rate" and
 * "rate", count as one key.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace TORLAFEN.API.OSM.Info
{
	internal static class SortedListFactory<T>
	{
		internal static SortedList<string, T> CreateSortedList()
		{
			return new SortedList<string, T>(StringComparer.InvariantCultureIgnoreCase);
		}
	}
}
