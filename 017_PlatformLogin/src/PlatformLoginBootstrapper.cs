using UnityEngine;

public sealed class PlatformLoginBootstrapper : MonoBehaviour
{
}
