using System;
using System.Collections.Generic;

namespace TORLAFEN.API.Security
{
	/// <summary>
	/// Keeps an application identifier on the identifier stack until the token is disposed.
	/// </summary>
	internal class UUIDToken : IDisposable
	{
		/// <summary>
		/// The stack is owned by the caller and shared; this token only pushes and pops on it.
		/// </summary>
		public readonly Stack<string> appIdentifiers;

		public UUIDToken(Stack<string> identifiers, string identifier)
		{
			// An identifier is checked before the push, so a failed construction leaves the stack
			// unchanged.
			if (string.IsNullOrEmpty(identifier))
				throw new ArgumentException("UUID can not be null or empty string");

			appIdentifiers = identifiers;
			// The push happens in the constructor and the pop in Dispose, so tokens must be
			// disposed in reverse order of creation for each pop to remove its own identifier.
			appIdentifiers.Push(identifier);
		}

		/// <summary>
		/// Removes the identifier pushed by this token.
		/// </summary>
		public void Dispose()
		{
			// Pop removes the top entry, whatever it is; nothing checks that the entry is this
			// token's identifier.
			try
			{
				appIdentifiers.Pop();
			}
			catch (Exception ex)
			{
				// An empty stack, for example after a second Dispose, is reported as a broken
				// stack, with the original error kept as the inner exception.
				throw new Exception("UUID stack is broken", ex);
			}
		}
	}
}
