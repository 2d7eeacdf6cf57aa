// Engine stand-in for UnityEngine.Physics, RaycastHit and colliders: a ray hits the object the host presses.
using System;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform => collider != null ? collider.transform : null;
		public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~4;
		public const int AllLayers = ~0;

		// while Engine.Press holds a target, any ray hits its collider (a placeholder gets a BoxCollider)
		internal static bool HitPressed(Ray ray, float maxDistance, Collider only, out RaycastHit hit)
		{
			hit = default;
			GameObject target = Input.RaycastTarget;
			if (target == null) return false;
			Collider c = target.GetComponent<Collider>();
			if (c == null || !c.enabled || (only != null && only != c)) return false;
			Vector3 pos = c.transform.position;
			float dist = Math.Max(0f, Vector3.Dot(pos - ray.origin, ray.direction));
			if (dist > maxDistance) return false;
			hit = new RaycastHit { collider = c, point = ray.origin + ray.direction * dist, normal = -ray.direction, distance = dist };
			return true;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> HitPressed(ray, maxDistance, null, out hitInfo);
		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> HitPressed(ray, maxDistance, null, out _);
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> HitPressed(new Ray(origin, direction), maxDistance, null, out hitInfo);
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> HitPressed(new Ray(origin, direction), maxDistance, null, out _);
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> HitPressed(ray, maxDistance, null, out RaycastHit hit) ? new[] { hit } : new RaycastHit[0];
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Physics.HitPressed(ray, maxDistance, this, out hitInfo);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;
	}

	public class CharacterController : Collider
	{
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
	}

	public class Rigidbody : Component
	{
		public void WakeUp() { }
	}

	public class Collider2D : Behaviour { }

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		public Vector2 center { get; set; }
	}
}
