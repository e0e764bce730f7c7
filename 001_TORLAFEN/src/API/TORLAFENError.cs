/*
 * Exception that carries the related Trader alongside its message; NamespaceDoc is an empty class.
 */
namespace TORLAFEN.API
{
	using System;

	public class TORLAFENError : Exception
	{
		public readonly Trader Trader;

		internal TORLAFENError(Trader trader, string message)
			: base(message)
		{
			Trader = trader;
		}
	}


	/// <summary>
	/// NamespaceDoc
	/// </summary>
	internal class NamespaceDoc
	{
	}
}
