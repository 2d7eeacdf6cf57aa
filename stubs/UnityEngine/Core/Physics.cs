// Engine stand-in for UnityEngine.Physics, RaycastHit and colliders: a ray hits the object the host presses;
// Collider.Raycast (this collider only) also hits the collider's own box (its world bounds).
using System;
using System.Collections.Generic;
using System.Linq;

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
			if (target == null || (ray.m_Camera != null && !Sees(ray.m_Camera, target))) return false;
			Collider c = target.GetComponent<Collider>();
			if (c == null || !c.enabled || (only != null && only != c)) return false;
			Vector3 pos = c.transform.position;
			float dist = Math.Max(0f, Vector3.Dot(pos - ray.origin, ray.direction));
			if (dist > maxDistance) return false;
			// a finger on the object, pressed or dragged over it, is over the object itself (on a device the ray meets it there)
			hit = new RaycastHit { collider = c, point = pos, normal = -ray.direction, distance = dist };
			return true;
		}

		// A screen has no positions here: a camera's ray reaches what lies under the camera's own root, or under a root
		// none of whose cameras stands over the object (a popup); a camera stands over what its parent holds (the battle's
		// minimap camera in its UI does not stand over the field's units beside that UI).
		static bool Sees(Camera camera, GameObject target)
		{
			Transform root = target.transform.root;
			return root == camera.transform.root || !root.GetComponentsInChildren<Camera>(true)
				.Any(c => target.transform.IsChildOf(c.transform.parent ?? c.transform));
		}

		// Trigger colliders (isTrigger) that a script moves: each frame, a trigger whose box meets another active collider's
		// box tells both objects' scripts OnTriggerEnter(other) once, until they part; as in Unity, only where one of the
		// two has a Rigidbody.
		static readonly Dictionary<Collider, HashSet<Collider>> s_touching = new Dictionary<Collider, HashSet<Collider>>();

		internal static void Tick()
		{
			List<Collider> all = Engine.SceneObjects().Where(g => g.activeInHierarchy)
				.SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled).ToList();
			foreach (Collider key in s_touching.Keys.Where(k => !all.Contains(k)).ToList()) s_touching.Remove(key);
			foreach (Collider trigger in all.Where(c => c.isTrigger))
			{
				if (!s_touching.TryGetValue(trigger, out HashSet<Collider> touching)) s_touching[trigger] = touching = new HashSet<Collider>();
				Bounds b = trigger.bounds;
				foreach (Collider other in all)
				{
					if (other == trigger || (trigger.attachedRigidbody == null && other.attachedRigidbody == null)) continue;
					if (!b.Intersects(other.bounds)) { touching.Remove(other); continue; }
					if (!touching.Add(other)) continue;
					trigger.gameObject.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
					if (Object.IsAlive(other) && other.gameObject.activeInHierarchy)
						other.gameObject.SendMessage("OnTriggerEnter", trigger, SendMessageOptions.DontRequireReceiver);
				}
			}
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
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) =>
			Physics.HitPressed(ray, maxDistance, this, out hitInfo) || HitBounds(ray, maxDistance, out hitInfo);

		// the ray against the world bounds (slab test): where it enters, with the face's normal
		bool HitBounds(Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = default;
			if (!enabled) return false;
			Bounds b = bounds;
			float near = 0f, far = maxDistance;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				float o = i == 0 ? ray.origin.x : i == 1 ? ray.origin.y : ray.origin.z;
				float d = i == 0 ? ray.direction.x : i == 1 ? ray.direction.y : ray.direction.z;
				float lo = i == 0 ? b.min.x : i == 1 ? b.min.y : b.min.z, hi = i == 0 ? b.max.x : i == 1 ? b.max.y : b.max.z;
				if (Math.Abs(d) < 1e-8f)
				{
					if (o < lo || o > hi) return false;
					continue;
				}
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				if (t1 > near) { near = t1; axis = i; }
				if (t2 < far) far = t2;
				if (near > far) return false;
			}
			Vector3 normal = axis < 0 ? -ray.direction : new Vector3(axis == 0 ? -Math.Sign(ray.direction.x) : 0, axis == 1 ? -Math.Sign(ray.direction.y) : 0, axis == 2 ? -Math.Sign(ray.direction.z) : 0);
			hit = new RaycastHit { collider = this, point = ray.GetPoint(near), normal = normal, distance = near };
			return true;
		}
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
		public override Bounds bounds
		{
			get
			{
				float h = Math.Max(height * 0.5f, radius);
				var size = new Vector3(direction == 0 ? h : radius, direction == 1 ? h : radius, direction == 2 ? h : radius) * 2f;
				return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
			}
		}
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
