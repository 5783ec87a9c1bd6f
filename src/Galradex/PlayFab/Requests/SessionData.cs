namespace Galradex.PlayFab.Requests
{
	/// <summary>
	///To be used by other request types for transactions calls.
	/// </summary>
	internal static class SessionData
	{
		/// <summary>
		/// This is null until GenerateSessionIdRequest succeeds.
		/// </summary>
		public static string SessionId { get; set; }
	}
}
