using UnityEngine;

public class TG_circle_rotation : MonoBehaviour
{
	public float rotateX;
	public float rotateZ;
	public float rotateY = 1;

	// Update is called once per frame
	void Update () {
		// Rotates by these degrees every frame, so the speed depends on the frame rate.
		transform.Rotate(rotateX, rotateY, rotateZ);
	}
}
