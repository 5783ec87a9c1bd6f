using Galradex.Networking;
using Galradex.Networking.Core;
using PlayFab;
using PlayFab.ClientModels;
using Galradex.PlayFab.Core;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Galradex.PlayFab.Requests {
	/// <summary>
	/// Cloud script request settings.
	/// </summary>
	public static class CloudScriptRequestSettings {
		/// <summary>
		/// Enables or disables debug logs.
		/// </summary>
		public static bool EnableDebugLogs { get; set; }

		/// <summary>
		/// Cloud script revision option.
		/// </summary>
		public static CloudScriptRevisionOption CloudScriptRevisionOption { get; set; }

		/// <summary>
		/// Specific cloud script revision.
		/// </summary>
		public static int? CloudScriptRevisionSpecific { get; set; }

		/// <summary>
		/// Generate PlayStream events for each revision.
		/// </summary>
		public static bool GeneratePlayStreamEvent { get; set; }

		/// <summary>
		/// The serializer used by the request.
		/// </summary>
		public static ISerializer Serializer { get; set; }
	}
}
