/*
 * JSON contract that CloudScriptRequestSettings.Serializer supplies to these PlayFab requests.
 */
namespace Galradex.PlayFab.Requests {
	public interface ISerializer {
		T Deserialize<T>(string json);
		string Serialize<T>(T obj);
	}
}
