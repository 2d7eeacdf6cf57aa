/*
 * Each frame computes three sine waves a third of a cycle apart with period loopduration, scales
 * them to sum to 1, and sends them to the material's _ChannelFactor.
 */
using UnityEngine;

public class disp : MonoBehaviour {

	public float loopduration = 1.0f;
	
	// Update is called once per frame
	void Update () {
		float t1 = (float)((Mathf.Sin(Time.time / loopduration * 2 * Mathf.PI) * 0.5f) + 0.25f);
		float t2 = (float)((Mathf.Sin((Time.time / loopduration + 2 / 6f) * 2 * Mathf.PI) * 0.5f) + 0.25f);
		float t3 = (float)((Mathf.Sin((Time.time / loopduration + 4 / 6f) * 2 * Mathf.PI) * 0.5f) + 0.25f);
		
		// The three sines cancel out, so their sum is always 0.75 and this factor is always 4/3.
		float 加算 = 1 / (t1 + t2 + t3);
		t1 *= 加算;
		t2 *= 加算;
		t3 *= 加算;
		
		renderer.material.SetVector("_ChannelFactor", new Vector4(t1, t2, t3, 0));
	}
}
