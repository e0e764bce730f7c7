using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using TORLAFEN.ContinuousContracts;
using TORLAFEN.Data;
using TORLAFEN.Protocol;

namespace TORLAFEN {
	/// <summary>
	/// Helpers shared by the data model and the API: sequence helpers in the style of List and
	/// LINQ (usable where System.Linq is not imported), number, string and order-side helpers.
	/// The sequence helpers are lazy unless they build a list or dictionary, and accept null only
	/// where the name says so (NotNull, ForEachOrNull, FirstOrNull).
	/// </summary>
	public static class Tools {
		#region Sequences

		/// <summary>The sequence, or an empty one for null.</summary>
		public static IEnumerable<T> NotNull<T>(this IEnumerable<T> items) {
			return items ?? Empty<T>();
		}

		public static IEnumerable NotNull(this IEnumerable items) {
			return items ?? Empty<object>();
		}

		public static IEnumerable<T> Empty<T>() {
			return new T[0];
		}

		/// <summary>A sequence of the one item.</summary>
		public static IEnumerable<T> Single<T>(this T item) {
			return new[] { item };
		}

		/// <summary>Calls action for each item; does nothing for null.</summary>
		public static void ForEachOrNull<T>(this IEnumerable<T> items, Action<T> action) {
			if (items == null)
				return;
			foreach (var item in items)
				action(item);
		}

		public static IEnumerable<T> Filter<T>(this IEnumerable<T> items, Predicate<T> predicate) {
			foreach (var item in items)
				if (predicate(item))
					yield return item;
		}

		public static IEnumerable<R> Convert<T, R>(this IEnumerable<T> items, Converter<T, R> converter) {
			foreach (var item in items)
				yield return converter(item);
		}

		public static IEnumerable<R> Select<T, R>(this IEnumerable<T> items, System.Func<T, R> selector) {
			foreach (var item in items)
				yield return selector(item);
		}

		/// <summary>The selected values of the items that pass the predicate.</summary>
		public static IEnumerable<R> Select<T, R>(this IEnumerable<T> items, System.Func<T, bool> predicate, System.Func<T, R> selector) {
			foreach (var item in items)
				if (predicate(item))
					yield return selector(item);
		}

		public static IEnumerable<R> SelectMany<T, R>(this IEnumerable<T> items, System.Func<T, IEnumerable<R>> selector) {
			foreach (var item in items)
				foreach (var result in selector(item))
					yield return result;
		}

		/// <summary>The sequences one after the other.</summary>
		public static IEnumerable<T> Concat<T>(params IEnumerable<T>[] sequences) {
			foreach (var sequence in sequences)
				foreach (var item in sequence)
					yield return item;
		}

		public static IEnumerable<T> Skip<T>(IEnumerable<T> items, int count) {
			foreach (var item in items)
				if (count-- <= 0)
					yield return item;
		}

		public static IEnumerable<T> Distinct<T>(this IEnumerable<T> items) {
			var seen = new HashSet<T>();
			foreach (var item in items)
				if (seen.Add(item))
					yield return item;
		}

		/// <summary>
		/// Groups by key, in the order the keys first appear; Left is the key, Right the items.
		/// </summary>
		public static IEnumerable<Pair<K, IList<T>>> GroupBy<K, T>(this IEnumerable<T> items, System.Func<T, K> keySelector) {
			var groups = new Dictionary<K, IList<T>>();
			var keys = new List<K>();
			foreach (var item in items) {
				var key = keySelector(item);
				IList<T> group;
				if (!groups.TryGetValue(key, out group)) {
					groups.Add(key, group = new List<T>());
					keys.Add(key);
				}
				group.Add(item);
			}
			foreach (var key in keys)
				yield return new Pair<K, IList<T>>(key, groups[key]);
		}

		public static bool Any<T>(this IEnumerable<T> items, System.Func<T, bool> predicate) {
			foreach (var item in items)
				if (predicate(item))
					return true;
			return false;
		}

		public static bool All<T>(this IEnumerable<T> items, System.Func<T, bool> predicate) {
			foreach (var item in items)
				if (!predicate(item))
					return false;
			return true;
		}

		/// <summary>Whether any item passes the predicate.</summary>
		public static bool Contains<T>(IEnumerable<T> items, Predicate<T> predicate) {
			foreach (var item in items)
				if (predicate(item))
					return true;
			return false;
		}

		public static int Sum<T>(this IEnumerable<T> items, System.Func<T, int> selector) {
			int sum = 0;
			foreach (var item in items)
				sum += selector(item);
			return sum;
		}

		public static double Sum<T>(this IEnumerable<T> items, System.Func<T, double> selector) {
			double sum = 0;
			foreach (var item in items)
				sum += selector(item);
			return sum;
		}

		/// <summary>The first item, or the default (null) when there is none.</summary>
		public static T FirstOrNull<T>(this IEnumerable<T> items) {
			if (items != null)
				foreach (var item in items)
					return item;
			return default(T);
		}

		public static T FirstOrNull<T>(this IEnumerable<T> items, Predicate<T> predicate) {
			if (items != null)
				foreach (var item in items)
					if (predicate(item))
						return item;
			return default(T);
		}

		/// <summary>The last item; throws for an empty sequence.</summary>
		public static T Last<T>(IEnumerable<T> items) {
			var list = items as IList<T> ?? ToList(items);
			if (list.Count == 0)
				throw new InvalidOperationException("Sequence contains no elements");
			return list[list.Count - 1];
		}

		public static List<T> ToList<T>(this IEnumerable<T> items) {
			return new List<T>(items);
		}

		public static T[] ToArray<T>(this IEnumerable<T> items) {
			return new List<T>(items).ToArray();
		}

		/// <summary>The items keyed by keySelector; throws on a repeated key.</summary>
		public static Dictionary<K, T> ToDictionary<T, K>(this IEnumerable<T> items, System.Func<T, K> keySelector) {
			var result = new Dictionary<K, T>();
			foreach (var item in items)
				result.Add(keySelector(item), item);
			return result;
		}

		/// <summary>The sequence itself when it is already a List, otherwise a new List of it.</summary>
		public static List<T> AsList<T>(this IEnumerable<T> items) {
			return items as List<T> ?? new List<T>(items);
		}

		/// <summary>Removes the items that pass the predicate from the list and returns them.</summary>
		public static List<T> Extract<T>(this List<T> list, Predicate<T> predicate) {
			var extracted = list.FindAll(predicate);
			list.RemoveAll(predicate);
			return extracted;
		}

		#endregion

		#region Numbers and dates

		public const double DefaultEpsilon = 1e-9;

		public static bool EqualDouble(double a, double b) {
			return EqualDouble(a, b, DefaultEpsilon);
		}

		public static bool EqualDouble(double a, double b, double epsilon) {
			return Math.Abs(a - b) <= epsilon;
		}

		/// <summary>Null for a zero value, so a missing price is not shown as 0.</summary>
		public static double? NullifyZero(double? value) {
			return value.HasValue && EqualDouble(value.Value, 0) ? null : value;
		}

		/// <summary>The business day of a local time for a market that closes at closeTime.</summary>
		public static DateTime GetBusinessDay(this DateTime timestamp, TimeSpan closeTime) {
			return BaseContract.GetBusinessDay(timestamp, closeTime, TimeSpan.Zero);
		}

		/// <summary>The days-long window that ends at end.</summary>
		public static Range GetLimitedRange(DateTime end, int days) {
			return new Range(end.AddDays(-days), end);
		}

		#endregion

		#region Strings

		/// <summary>The string cut to at most maxLength characters; null stays null.</summary>
		public static string StrLimit(string value, int maxLength) {
			return value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
		}

		/// <summary>"StopLimitOrder" → "Stop Limit Order", "GTCOrder" → "GTC Order".</summary>
		public static string ExpandCamelCasing(string value) {
			if (string.IsNullOrEmpty(value))
				return value;
			var sb = new StringBuilder(value.Length + 8);
			for (int i = 0; i < value.Length; i++) {
				char c = value[i];
				if (i > 0 && char.IsUpper(c) && value[i - 1] != ' '
					&& (!char.IsUpper(value[i - 1]) || (i + 1 < value.Length && char.IsLower(value[i + 1]))))
					sb.Append(' ');
				sb.Append(c == '_' ? ' ' : c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// The first letter and the first letter of each following word, upper case:
		/// "CalendarSpread" → "CS", "BUY_WRITE" → "BW", "BUTTERFLY" → "B".
		/// </summary>
		public static string MakeAbbrev(string value) {
			var sb = new StringBuilder();
			if (string.IsNullOrEmpty(value))
				return string.Empty;
			for (int i = 0; i < value.Length; i++) {
				char c = value[i];
				if (!char.IsLetterOrDigit(c))
					continue;
				bool wordStart = i == 0 || !char.IsLetterOrDigit(value[i - 1]) || (char.IsUpper(c) && char.IsLower(value[i - 1]));
				if (wordStart)
					sb.Append(char.ToUpperInvariant(c));
			}
			return sb.ToString();
		}

		/// <summary>
		/// The public fields and properties of an object, for the log: {Type A=1 B={Type …}}.
		/// Null members are left out, lists show their count and first items; passwords are hidden.
		/// </summary>
		public static string DumpFields<T>(this T data) {
			var sb = new StringBuilder();
			Dump(sb, data, 0);
			return sb.ToString();
		}

		private static void Dump(StringBuilder sb, object data, int depth) {
			if (data == null) {
				sb.Append("null");
				return;
			}
			var type = data.GetType();
			if (type.IsPrimitive || type.IsEnum || data is string || data is DateTime || data is decimal || data is TimeSpan) {
				sb.Append(data);
				return;
			}
			if (depth > 4) {
				sb.Append(type.Name);
				return;
			}
			var list = data as ICollection;
			if (data is IEnumerable) {
				sb.Append('[');
				if (list != null)
					sb.Append(list.Count).Append(':');
				int n = 0;
				foreach (var item in (IEnumerable)data) {
					if (n++ == 10) {
						sb.Append(" …");
						break;
					}
					sb.Append(' ');
					Dump(sb, item, depth + 1);
				}
				sb.Append(" ]");
				return;
			}
			sb.Append('{').Append(type.Name);
			foreach (var member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance)) {
				object value;
				var field = member as FieldInfo;
				var property = member as PropertyInfo;
				if (field != null)
					value = field.GetValue(data);
				else if (property != null && property.CanRead && property.GetIndexParameters().Length == 0) {
					try { value = property.GetValue(data, null); }
					catch (Exception) { continue; }
				}
				else
					continue;
				if (value == null)
					continue;
				sb.Append(' ').Append(member.Name).Append('=');
				if (member.Name.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0)
					sb.Append("***");
				else
					Dump(sb, value, depth + 1);
			}
			sb.Append('}');
		}

		#endregion

		#region Orders and requests

		public static bool IsBuySide(OrderSide side) {
			return side == OrderSide.Buy || side == OrderSide.BuyToCover || side == OrderSide.BID;
		}

		public static bool IsShortSide(OrderSide side) {
			return side == OrderSide.SellShort;
		}

		/// <summary>Whether the side opens a position (buy, sell short) rather than closing one.</summary>
		public static bool IsOpenSide(OrderSide side) {
			return side == OrderSide.Buy || side == OrderSide.SellShort;
		}

		/// <summary>
		/// A request the server can take: a contract, a subscription ID and non-negative sizes;
		/// a one-shot request also needs a bar count or a start not after its end.
		/// </summary>
		public static bool ValidPriceRequest(PriceRequest request) {
			if (request == null || request.ContractID == 0 || request.SubscriptionID <= 0 || request.Interval < 0 || request.Amount < 0)
				return false;
			if (request.Subscribe == SubscribeType.once)
				return request.Amount > 0 || request.StartDate <= request.EndDate;
			return true;
		}

		/// <summary>
		/// Encrypts data to the RSA key in blocks small enough for PKCS#1 v1.5 padding.
		/// </summary>
		public static IEnumerable<byte[]> RSAChunkEncrypt(RSACryptoServiceProvider rsa, byte[] data) {
			int chunk = rsa.KeySize / 8 - 11;
			var result = new List<byte[]>();
			for (int offset = 0; offset < data.Length; offset += chunk) {
				var part = new byte[Math.Min(chunk, data.Length - offset)];
				Array.Copy(data, offset, part, 0, part.Length);
				result.Add(rsa.Encrypt(part, false));
			}
			return result;
		}

		#endregion
	}
}
