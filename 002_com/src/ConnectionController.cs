/// <summary>
/// Empty component.
/// </summary>
public class ConnectionController : UnityEngine.MonoBehaviour
{
}
