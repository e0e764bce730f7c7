using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace TORLAFEN.Data
{
	public enum Severity
	{
		Dbg = 0,
		Info,
		Warning,
		Err,
	}

	/// <summary>
	/// Log of the data library. Lines go to System.Diagnostics.Trace (category = severity), prefixed
	/// with the values pushed on this thread's context stacks, e.g. the client a message belongs to.
	/// </summary>
	public static class Log
	{
		public static void WriteLine(Severity severity, string format, params object[] args)
		{
			string text = args == null || args.Length == 0 ? format : string.Format(format, args);
			string context = ThreadContext.Stacks.Describe();
			Trace.WriteLine(string.Format("{0:HH:mm:ss.fff}\t[{1}]\t{2}{3}", DateTime.Now, Thread.CurrentThread.ManagedThreadId, context, text), severity.ToString());
		}

		/// <summary>
		/// Per-thread context values, pushed for the duration of a <c>using</c> block:
		/// <c>using (Log.ThreadContext.Stacks["client"].Push(client)) { ... }</c>.
		/// </summary>
		public static class ThreadContext
		{
			[ThreadStatic]
			private static ContextStacks _stacks;

			public static ContextStacks Stacks
			{
				get { return _stacks ?? (_stacks = new ContextStacks()); }
			}
		}

		public sealed class ContextStacks
		{
			private readonly Dictionary<string, ContextStack> _stacks = new Dictionary<string, ContextStack>();

			internal ContextStacks() { }

			public ContextStack this[string name]
			{
				get
				{
					ContextStack stack;
					if (!_stacks.TryGetValue(name, out stack))
						_stacks[name] = stack = new ContextStack();
					return stack;
				}
			}

			internal string Describe()
			{
				var sb = new StringBuilder();
				foreach (var pair in _stacks)
					if (pair.Value.Count > 0)
						sb.AppendFormat("{0}={1} ", pair.Key, pair.Value.Peek());
				return sb.ToString();
			}
		}

		public sealed class ContextStack
		{
			private readonly Stack<object> _values = new Stack<object>();

			internal ContextStack() { }

			public int Count { get { return _values.Count; } }

			public object Peek()
			{
				return _values.Count > 0 ? _values.Peek() : null;
			}

			/// <summary>
			/// Pushes a value; disposing the result pops it again.
			/// </summary>
			public IDisposable Push(object value)
			{
				_values.Push(value);
				return new Popper(_values, _values.Count);
			}

			private sealed class Popper : IDisposable
			{
				private readonly Stack<object> _values;
				private readonly int _depth;
				private bool _disposed;

				public Popper(Stack<object> values, int depth)
				{
					_values = values;
					_depth = depth;
				}

				public void Dispose()
				{
					if (_disposed)
						return;
					_disposed = true;
					// Pops down to the level before the matching Push, also when inner pushes were
					// not disposed.
					while (_values.Count >= _depth)
						_values.Pop();
				}
			}
		}
	}
}
