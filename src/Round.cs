/*
 * Rotates the object every frame by x, y and z degrees, regardless of frame time.
 */
using UnityEngine;

public class Round : MonoBehaviour
{
    [SerializeField]
    float x = 0.0f;
    [SerializeField]
    float y = 0.0f;
    [SerializeField]
    float z = 0.0f;

    void Update()
    {
        transform.Rotate(x, y, z);
    }
}
