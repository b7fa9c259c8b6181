/*
 * A MonoBehaviour that holds only a private session flag, initially false.
 */
using UnityEngine;

public class CameraMediator : MonoBehaviour
{
  private bool _isSession = false;

}
