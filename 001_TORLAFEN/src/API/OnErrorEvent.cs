/*
 * Callback signature passing the Exception when an error is reported.
 */
using System;

namespace TORLAFEN.API
{
	public delegate void OnErrorEvent(Exception ex);
}
