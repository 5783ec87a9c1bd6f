using UnityEngine;

public class CoroutineHost : MonoBehaviour
{
  public static CoroutineHost Instance { get; private set; }

  /// <summary>
  /// Unity runs this after the first scene loads, creating Instance automatically.
  /// </summary>
  [RuntimeInitializeOnLoadMethod]
  private static void SpawnInstance()
  {
    Instance = new GameObject(nameof(CoroutineHost), typeof(CoroutineHost)).GetComponent<CoroutineHost>();
    // Survives scene changes, so coroutines started on Instance keep running.
    DontDestroyOnLoad(Instance.gameObject);
  }
}
