using Newtonsoft.Json;

namespace Galradex.PlayFab.Requests {
	/// <summary>
	/// ISerializer over Newtonsoft.Json; text it cannot read or write gives null.
	/// </summary>
	public class JsonNetSerializer : ISerializer {
		public T Deserialize<T>(string json) {
			try {
				return JsonConvert.DeserializeObject<T>(json);
			}
			catch (JsonException) {
				return default(T);
			}
		}

		public string Serialize<T>(T obj) {
			try {
				return JsonConvert.SerializeObject(obj);
			}
			catch (JsonException) {
				return null;
			}
		}
	}
}
