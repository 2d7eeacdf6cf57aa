/*
 * An empty MonoBehaviour: Start and Update do nothing, so attaching it adds no behavior.
 */
using UnityEngine;

public class Template : MonoBehaviour {
	void Start () {
	
	}
	
	void Update () {
	
	}
}
