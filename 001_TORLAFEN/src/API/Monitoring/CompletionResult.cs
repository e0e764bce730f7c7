using System;

namespace TORLAFEN.API.Monitoring
{
	/// <summary>
	/// Outcome of a rule request sent to the server: success, or the server's reason for failing.
	/// </summary>
	[Serializable]
	public class CompletionResult
	{
		public bool Success { get; internal set; }

		/// <summary>Null on success.</summary>
		public string FailureMessage { get; internal set; }

		public override string ToString()
		{
			return Success ? "Success" : "Failed: " + FailureMessage;
		}
	}
}
