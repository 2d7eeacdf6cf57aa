using UnityEngine;

public class BattleCameraSub : MonoBehaviour
{
	public bool isEnable
	{
		get { return( camera.enabled ); }
	}
	public void EnableCamera( bool enable )
	{
		camera.enabled = enable;
	}

	// Use this for initialization
	void Start ()
	{
		// Starts disabled so nothing renders until EnableCamera(true) is called.
		EnableCamera( false );
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Assumes this object's parent has a camera; a missing parent or parent camera throws
		// every frame.
		Camera parent = transform.parent.camera;
		
		transform.position = parent.transform.position;
		transform.rotation = parent.transform.rotation;
		camera.fieldOfView = parent.fieldOfView;
	}
}
