/*
 * Each frame, widens this pin's capsule collider linearly with zoom, from 0.5 at zoom 0 to 2.4 at
 * zoom 1.
 */
using UnityEngine;

public class MultiSelectPin : MonoBehaviour {

    float defaultRadius = 0.5f;
    [SerializeField]
    CapsuleCollider collider;

    void Update()
    {
        float maxRadius = 2.4f;
        float zoomPer = BattleCameraMain.I.zoomPercent;

        collider.radius = (maxRadius - defaultRadius) * zoomPer + defaultRadius;
    }
}
