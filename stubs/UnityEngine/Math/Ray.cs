// Stand-in for UnityEngine.Ray and UnityEngine.Plane (engine stand-in).
using System;

namespace UnityEngine
{
	public struct Ray
	{
		Vector3 m_Origin, m_Direction;
		// the camera a ray from the screen comes from (Camera.ScreenPointToRay)
		internal Camera m_Camera;

		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

		public Vector3 origin { get => m_Origin; set => m_Origin = value; }
		public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
		public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;
		public override string ToString() => "Origin: " + m_Origin + ", Dir: " + m_Direction;
	}

	public struct Plane
	{
		Vector3 m_Normal; float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }

		public Vector3 normal => m_Normal;
		public float distance => m_Distance;
		public float GetDistanceToPoint(Vector3 p) => Vector3.Dot(m_Normal, p) + m_Distance;

		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_Normal), ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			// A ray counts as parallel to the plane here once the dot product is under 1E-12;
			// Unity tests it with Mathf.Approximately against zero, a far smaller cutoff.
			if (Math.Abs(vdot) < 1E-12f) { enter = 0f; return false; }
			enter = ndot / vdot;
			return enter > 0f;
		}
	}
}
