/*
 * On start, puts the object 20 up and 20 forward, tilts it 90° about X, then swings it by angle
 * around the camera's view axis.
 */
using UnityEngine;

public class NatureParticle : MonoBehaviour
{
	[SerializeField]
	private float angle;
	
	private void Start()
	{
		Transform cam = GameObject.Find("CameraMain").transform;
		
		transform.localPosition =  new Vector3(0, 20.0f, 20.0f);
		transform.localRotation =  Quaternion.Euler(Vector3.right * 90.0f);
		transform.RotateAround(cam.position, cam.forward, angle);
	}
}
