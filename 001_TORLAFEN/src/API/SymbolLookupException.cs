/*
 * Signals symbol lookup criteria rejected by validation, carrying the reason.
 */
using System;

namespace TORLAFEN.API
{
  internal class SymbolLookupException : Exception
  {
    public SymbolLookupException(string message) : base(message) {}
  }
}
