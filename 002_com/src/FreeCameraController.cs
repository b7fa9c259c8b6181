using UnityEngine;

/// <summary>
/// The console's free camera: while enabled, W/S/A/D move the camera over the field and Q/E
/// lower and raise it.
/// </summary>
public class FreeCameraController : MonoBehaviour
{
	public float speed = 100f;

	public void Update()
	{
		Vector3 move = Vector3.zero;
		if (Input.GetKey(KeyCode.W)) move += transform.forward;
		if (Input.GetKey(KeyCode.S)) move -= transform.forward;
		if (Input.GetKey(KeyCode.D)) move += transform.right;
		if (Input.GetKey(KeyCode.A)) move -= transform.right;
		if (Input.GetKey(KeyCode.E)) move += Vector3.up;
		if (Input.GetKey(KeyCode.Q)) move -= Vector3.up;

		transform.position += move * speed * Time.deltaTime;
	}
}
