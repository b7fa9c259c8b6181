/*
 * Moves the level's main camera to named key positions with iTween, or stops it and resets it to
 * the origin.
 */
using UnityEngine;

[System.Serializable]
public class KeyPosition
{

	public string name;
	public Vector3 point;
	public float time = 1;


}

public class Menu3DCameraManager : MonoBehaviour
{
	private Camera _camera;
	private Transform _cameraTransform;
	private AnimatorComponent _cameraAnimator;
	private GameObject _containerCam;

	public KeyPosition[] array;

	void Awake ()
	{
		_camera = LevelManager.Instance.MainCamera;
	}

	/// <summary>
	/// Takes the first entry whose name matches target exactly and moves over that entry's time
	/// value; an unknown name does nothing.
	/// </summary>
	public void CameraFly (string target)
	{
		foreach (var t in array) {
			if (t.name.Equals (target)) {
				iTween.MoveTo (_camera.gameObject, t.point, t.time);
				break;
			}
		}
	}

	public void UnholdCamera ()
	{
		iTween.Stop (_camera.gameObject);
		_camera.transform.position = new Vector3(0f,0f,0f);
	}
}
