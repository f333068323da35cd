// Stand-in for the engine's physics, plain: sphere, box and capsule colliders; Physics.Raycast/RaycastAll against
// them with layer masks (not those the ray starts inside); trigger enter/stay/exit and collision enter/stay when
// colliders overlap (one of them with a rigidbody, as in the engine); a Rigidbody moves by its velocity and gravity
// (a kinematic one by its transform only) and rests on box colliders. No other collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }

		public Rigidbody rigidbody
		{
			get { return collider != null ? collider.attachedRigidbody : null; }
		}

		public Transform transform
		{
			get { return collider != null ? collider.transform : null; }
		}
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Collider thisCollider { get; internal set; }
		public Collider otherCollider { get; internal set; }
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public ContactPoint[] contacts { get; internal set; }
		public Vector3 relativeVelocity { get; internal set; }

		public GameObject gameObject
		{
			get { return collider.gameObject; }
		}

		public Transform transform
		{
			get { return collider.transform; }
		}

		public Rigidbody rigidbody
		{
			get { return collider.attachedRigidbody; }
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		/// <summary>
		/// Nothing in this stub reads angularVelocity or freezeRotation, so bodies never turn by
		/// themselves, unlike in Unity's physics.
		/// </summary>
		public Vector3 angularVelocity;
		public bool isKinematic;
		public bool useGravity = true;
		public float mass = 1f;
		public float drag;
		public bool freezeRotation;

		public Vector3 position
		{
			get { return transform.position; }
			// Moves the transform at once; in Unity a Rigidbody.position that is set reaches the
			// Transform only after the next physics step.
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic) return;
			// Velocity changes at once here; in Unity an added force shows in velocity only after
			// the next physics step.
			switch (mode)
			{
				case ForceMode.Force:
					velocity += force * (Time.fixedDeltaTime / Mathf.Max(mass, 1e-4f));
					break;
				case ForceMode.Acceleration:
					velocity += force * Time.fixedDeltaTime;
					break;
				case ForceMode.Impulse:
					velocity += force / Mathf.Max(mass, 1e-4f);
					break;
				case ForceMode.VelocityChange:
					velocity += force;
					break;
			}
		}

		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force)
		{
			AddForce(new Vector3(x, y, z), mode);
		}

		public void MovePosition(Vector3 p)
		{
			// Moves at once; Unity's MovePosition takes effect during the next physics step.
			transform.position = p;
		}

		public void MoveRotation(Quaternion q)
		{
			transform.rotation = q;
		}

		public void Sleep()
		{
			// Only zeroes velocity: the next Step adds gravity again, whereas Unity keeps a
			// sleeping body still until something wakes it.
			velocity = Vector3.zero;
		}

		/// <summary>
		/// An empty body: nothing sleeps in this stub, because Step moves every non-kinematic body
		/// on each step, so there is nothing to wake.
		/// </summary>
		public void WakeUp()
		{
		}
	}

	public class Collider : Component
	{
		[SerializeField]
		private bool m_Enabled = true;
		public bool isTrigger;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		internal bool Live
		{
			get { return m_Enabled && !destroyed && gameObject.activeInHierarchy; }
		}

		/// <summary>The world-space box around the collider.</summary>
		public Bounds bounds
		{
			get
			{
				Vector3 ext = WorldExtents();
				return new Bounds(WorldCenter(), ext * 2f);
			}
		}

		public Vector3 ClosestPointOnBounds(Vector3 p)
		{
			return bounds.ClosestPoint(p);
		}

		internal virtual Vector3 WorldCenter()
		{
			return transform.position;
		}

		internal virtual Vector3 WorldExtents()
		{
			return Vector3.zero;
		}

		internal static float MaxAbs(Vector3 v)
		{
			return Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z)));
		}

		/// <summary>The ray's first hit with this collider within maxDistance.</summary>
		internal virtual bool Intersect(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			return false;
		}

		/// <summary>The collider as a segment with a radius (spheres and capsules); boxes have none.</summary>
		internal virtual bool AsCapsule(out Vector3 a, out Vector3 b, out float radius)
		{
			a = b = WorldCenter();
			radius = 0f;
			return false;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal override Vector3 WorldCenter()
		{
			return transform.TransformPoint(center);
		}

		internal float WorldRadius()
		{
			return radius * MaxAbs(transform.lossyScale);
		}

		internal override Vector3 WorldExtents()
		{
			float r = WorldRadius();
			return new Vector3(r, r, r);
		}

		internal override bool AsCapsule(out Vector3 a, out Vector3 b, out float r)
		{
			a = b = WorldCenter();
			r = WorldRadius();
			return true;
		}

		internal override bool Intersect(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
		{
			return Shapes.RaySphere(origin, dir, WorldCenter(), WorldRadius(), maxDistance, out distance, out normal);
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		internal override Vector3 WorldCenter()
		{
			return transform.TransformPoint(center);
		}

		internal override bool AsCapsule(out Vector3 a, out Vector3 b, out float r)
		{
			Vector3 scale = transform.lossyScale;
			Vector3 axisLocal = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
			float axisScale = Mathf.Abs(direction == 0 ? scale.x : direction == 2 ? scale.z : scale.y);
			float radialScale = direction == 0 ? Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)) : direction == 2 ? Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y)) : Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));
			r = radius * radialScale;
			float half = Mathf.Max(0f, height * axisScale * 0.5f - r);
			Vector3 c = WorldCenter();
			Vector3 axis = transform.rotation * axisLocal;
			a = c - axis * half;
			b = c + axis * half;
			return true;
		}

		internal override Vector3 WorldExtents()
		{
			AsCapsule(out Vector3 a, out Vector3 b, out float r);
			Vector3 d = b - a;
			return new Vector3(Mathf.Abs(d.x) * 0.5f + r, Mathf.Abs(d.y) * 0.5f + r, Mathf.Abs(d.z) * 0.5f + r);
		}

		internal override bool Intersect(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
		{
			AsCapsule(out Vector3 a, out Vector3 b, out float r);
			return Shapes.RayCapsule(origin, dir, a, b, r, maxDistance, out distance, out normal);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override Vector3 WorldCenter()
		{
			return transform.TransformPoint(center);
		}

		internal Vector3 HalfExtents()
		{
			Vector3 s = transform.lossyScale;
			return new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) * 0.5f;
		}

		internal override Vector3 WorldExtents()
		{
			Vector3 h = HalfExtents();
			Quaternion q = transform.rotation;
			Vector3 x = q * new Vector3(h.x, 0, 0), y = q * new Vector3(0, h.y, 0), z = q * new Vector3(0, 0, h.z);
			return new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x), Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
		}

		/// <summary>A point in the box's own frame (unscaled, unrotated, centred).</summary>
		internal Vector3 ToLocal(Vector3 p)
		{
			return Quaternion.Inverse(transform.rotation) * (p - WorldCenter());
		}

		internal Vector3 ToWorld(Vector3 local)
		{
			return WorldCenter() + transform.rotation * local;
		}

		internal override bool Intersect(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
		{
			Quaternion inv = Quaternion.Inverse(transform.rotation);
			bool hit = Shapes.RayBox(inv * (origin - WorldCenter()), inv * dir, HalfExtents(), maxDistance, out distance, out Vector3 n);
			normal = transform.rotation * n;
			return hit;
		}

		/// <summary>The closest point of the box to p, and whether p is inside.</summary>
		internal Vector3 ClosestPoint(Vector3 p, out bool inside)
		{
			Vector3 l = ToLocal(p), h = HalfExtents();
			Vector3 c = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
			inside = c == l;
			return ToWorld(c);
		}
	}

	/// <summary>
	/// A MeshCollider here is a box of size, by default one, around its center, unlike Unity, which
	/// collides with the mesh's own shape.
	/// </summary>
	public class MeshCollider : BoxCollider
	{
	}

	internal static class Shapes
	{
		internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, float max, out float t, out Vector3 n)
		{
			t = 0f;
			n = Vector3.zero;
			Vector3 m = o - c;
			float b = Vector3.Dot(m, d);
			float cc = Vector3.Dot(m, m) - r * r;
			if (cc > 0f && b > 0f) return false;
			float disc = b * b - cc;
			if (disc < 0f) return false;
			t = -b - Mathf.Sqrt(disc);
			if (t < 0f) t = 0f;
			if (t > max) return false;
			n = (o + d * t - c).normalized;
			return true;
		}

		internal static bool RayBox(Vector3 o, Vector3 d, Vector3 h, float max, out float t, out Vector3 n)
		{
			float tmin = 0f, tmax = max;
			n = Vector3.zero;
			t = 0f;
			Vector3 nmin = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				float oi = o[i], di = d[i], hi = h[i];
				if (Mathf.Abs(di) < 1e-8f)
				{
					if (oi < -hi || oi > hi) return false;
					continue;
				}
				float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
				Vector3 axis = Vector3.zero;
				axis[i] = -1f;
				if (t1 > t2)
				{
					float tmp = t1;
					t1 = t2;
					t2 = tmp;
					axis[i] = 1f;
				}
				if (t1 > tmin)
				{
					tmin = t1;
					nmin = axis;
				}
				tmax = Mathf.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			t = tmin;
			n = nmin == Vector3.zero ? -d.normalized : nmin;
			return true;
		}

		internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, float max, out float t, out Vector3 n)
		{
			// March along the ray to the first point within r of the segment, then refine (plain and robust).
			t = 0f;
			n = Vector3.zero;
			float best = float.MaxValue;
			bool hit = RaySphere(o, d, a, r, max, out float ta, out Vector3 na);
			if (hit) { best = ta; n = na; }
			if (RaySphere(o, d, b, r, max, out float tb, out Vector3 nb) && tb < best) { best = tb; n = nb; hit = true; }
			Vector3 axis = b - a;
			float len = axis.magnitude;
			if (len > 1e-6f)
			{
				Vector3 u = axis / len;
				Vector3 dp = d - u * Vector3.Dot(d, u);
				Vector3 op = (o - a) - u * Vector3.Dot(o - a, u);
				float qa = Vector3.Dot(dp, dp), qb = Vector3.Dot(op, dp), qc = Vector3.Dot(op, op) - r * r;
				if (qa > 1e-10f)
				{
					float disc = qb * qb - qa * qc;
					if (disc >= 0f)
					{
						float tc = (-qb - Mathf.Sqrt(disc)) / qa;
						if (tc < 0f && qc <= 0f) tc = 0f;
						if (tc >= 0f && tc <= max && tc < best)
						{
							Vector3 p = o + d * tc;
							float s = Vector3.Dot(p - a, u);
							if (s >= 0f && s <= len)
							{
								best = tc;
								n = (p - (a + u * s)).normalized;
								hit = true;
							}
						}
					}
				}
			}
			t = best;
			return hit;
		}

		/// <summary>The closest points of two segments.</summary>
		internal static void ClosestSegments(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
		{
			Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
			float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
			float s, t;
			if (a < 1e-10f && e < 1e-10f)
			{
				c1 = p1;
				c2 = p2;
				return;
			}
			if (a < 1e-10f)
			{
				s = 0f;
				t = Mathf.Clamp01(f / e);
			}
			else
			{
				float c = Vector3.Dot(d1, r);
				if (e < 1e-10f)
				{
					t = 0f;
					s = Mathf.Clamp01(-c / a);
				}
				else
				{
					float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
					s = denom > 1e-10f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
					t = (b * s + f) / e;
					if (t < 0f)
					{
						t = 0f;
						s = Mathf.Clamp01(-c / a);
					}
					else if (t > 1f)
					{
						t = 1f;
						s = Mathf.Clamp01((b - c) / a);
					}
				}
			}
			c1 = p1 + d1 * s;
			c2 = p2 + d2 * t;
		}

		/// <summary>Whether two colliders overlap (within slack), with a contact point and the normal from b to a.</summary>
		internal static bool Overlap(Collider a, Collider b, float slack, out Vector3 point, out Vector3 normal)
		{
			point = normal = Vector3.zero;
			bool ca = a.AsCapsule(out Vector3 a0, out Vector3 a1, out float ra);
			bool cb = b.AsCapsule(out Vector3 b0, out Vector3 b1, out float rb);
			if (ca && cb)
			{
				ClosestSegments(a0, a1, b0, b1, out Vector3 pa, out Vector3 pb);
				Vector3 d = pa - pb;
				if (d.magnitude > ra + rb + slack) return false;
				normal = d.magnitude > 1e-6f ? d.normalized : Vector3.up;
				point = pb + normal * rb;
				return true;
			}
			if (ca && b is BoxCollider box) return CapsuleBox(a0, a1, ra, box, slack, out point, out normal);
			if (cb && a is BoxCollider boxA)
			{
				bool hit = CapsuleBox(b0, b1, rb, boxA, slack, out point, out normal);
				normal = -normal;
				return hit;
			}
			if (a is BoxCollider x && b is BoxCollider y) return BoxBox(x, y, slack, out point, out normal);
			return false;
		}

		private static bool CapsuleBox(Vector3 a0, Vector3 a1, float r, BoxCollider box, float slack, out Vector3 point, out Vector3 normal)
		{
			// The segment point nearest the box, found by sampling and refining.
			float best = float.MaxValue;
			Vector3 bestCore = a0, bestBox = a0;
			bool bestInside = false;
			const int Samples = 8;
			for (int i = 0; i <= Samples; i++)
			{
				Vector3 core = Vector3.Lerp(a0, a1, i / (float)Samples);
				Vector3 cp = box.ClosestPoint(core, out bool inside);
				float dist = inside ? -1f : (core - cp).magnitude;
				if (dist < best)
				{
					best = dist;
					bestCore = core;
					bestBox = cp;
					bestInside = inside;
				}
			}
			point = bestBox;
			normal = Vector3.up;
			if (bestInside)
			{
				// Out through the nearest face.
				Vector3 l = box.ToLocal(bestCore), h = box.HalfExtents();
				int axis = 0;
				float least = float.MaxValue;
				for (int i = 0; i < 3; i++)
				{
					float pen = h[i] - Mathf.Abs(l[i]);
					if (pen < least)
					{
						least = pen;
						axis = i;
					}
				}
				Vector3 n = Vector3.zero;
				n[axis] = l[axis] >= 0f ? 1f : -1f;
				normal = box.transform.rotation * n;
				Vector3 face = l;
				face[axis] = h[axis] * n[axis];
				point = box.ToWorld(face);
				return true;
			}
			if (best > r + slack) return false;
			normal = best > 1e-6f ? (bestCore - bestBox) / best : Vector3.up;
			return true;
		}

		private static bool BoxBox(BoxCollider a, BoxCollider b, float slack, out Vector3 point, out Vector3 normal)
		{
			point = normal = Vector3.zero;
			Vector3 ha = a.HalfExtents() + Vector3.one * slack, hb = b.HalfExtents();
			Quaternion qa = a.transform.rotation, qb = b.transform.rotation;
			Vector3[] axA = { qa * Vector3.right, qa * Vector3.up, qa * Vector3.forward };
			Vector3[] axB = { qb * Vector3.right, qb * Vector3.up, qb * Vector3.forward };
			Vector3 t = a.WorldCenter() - b.WorldCenter();
			List<Vector3> axes = new List<Vector3>(axA);
			axes.AddRange(axB);
			foreach (Vector3 u in axA)
			{
				foreach (Vector3 v in axB)
				{
					Vector3 c = Vector3.Cross(u, v);
					if (c.sqrMagnitude > 1e-8f) axes.Add(c.normalized);
				}
			}
			float least = float.MaxValue;
			foreach (Vector3 axis in axes)
			{
				float pa = 0f, pb = 0f;
				for (int i = 0; i < 3; i++)
				{
					pa += Mathf.Abs(Vector3.Dot(axA[i], axis)) * ha[i];
					pb += Mathf.Abs(Vector3.Dot(axB[i], axis)) * hb[i];
				}
				float dist = Vector3.Dot(t, axis);
				float overlap = pa + pb - Mathf.Abs(dist);
				if (overlap < 0f) return false;
				if (overlap < least)
				{
					least = overlap;
					normal = dist >= 0f ? axis : -axis;
				}
			}
			point = b.ClosestPoint(a.WorldCenter(), out bool _);
			return true;
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public const int AllLayers = -1;
		public const int IgnoreRaycastLayer = 1 << 2;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
		public static bool queriesHitTriggers { get; set; } = true;

		private static readonly HashSet<(Collider, Collider)> Triggers = new HashSet<(Collider, Collider)>();
		private static readonly HashSet<(Collider, Collider)> Collisions = new HashSet<(Collider, Collider)>();

		private static List<Collider> LiveColliders()
		{
			return Engine.FindComponents(typeof(Collider)).Cast<Collider>().Where(c => c.Live).ToList();
		}

		public static bool Raycast(Vector3 origin, Vector3 direction)
		{
			return Raycast(origin, direction, out RaycastHit _, Mathf.Infinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(origin, direction, out RaycastHit _, maxDistance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask, query);
			if (hits.Length == 0)
			{
				hitInfo = default(RaycastHit);
				return false;
			}
			hitInfo = hits[0];
			return true;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			if (direction.sqrMagnitude < 1e-12f) return hits.ToArray();
			Vector3 dir = direction.normalized;
			bool triggers = query == QueryTriggerInteraction.Collide || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
			foreach (Collider c in LiveColliders())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (c.isTrigger && !triggers) continue;
				// As in the engine, a ray does not hit a collider that it starts inside (the shapes give those 0).
				if (c.Intersect(origin, dir, maxDistance, out float t, out Vector3 n) && t > 0f)
				{
					hits.Add(new RaycastHit { point = origin + dir * t, normal = n, distance = t, collider = c });
				}
			}
			// Sorted nearest first here; Unity's RaycastAll gives its hits in no set order.
			return hits.OrderBy(h => h.distance).ToArray();
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);
		}

		internal static void Clear()
		{
			Triggers.Clear();
			Collisions.Clear();
		}

		/// <summary>One fixed step: rigidbodies move and rest on boxes, then triggers and collisions are reported.</summary>
		internal static void Step(float dt)
		{
			List<Collider> colliders = new List<Collider>();
			List<Rigidbody> bodies = new List<Rigidbody>();
			foreach (Component c in Engine.FindComponents(typeof(Component)))
			{
				if (c is Collider collider)
				{
					if (collider.Live) colliders.Add(collider);
				}
				else if (c is Rigidbody rigidbody)
				{
					bodies.Add(rigidbody);
				}
			}
			// Each collider's body, found once: no game code runs before the messages at the end.
			Rigidbody[] bodyOf = colliders.Select(c => c.attachedRigidbody).ToArray();
			foreach (Rigidbody rb in bodies)
			{
				if (rb.isKinematic) continue;
				if (rb.useGravity) rb.velocity += gravity * dt;
				if (rb.drag > 0f) rb.velocity *= Mathf.Clamp01(1f - rb.drag * dt);
				rb.transform.position += rb.velocity * dt;
				Rest(rb, colliders, bodyOf);
			}
			HashSet<(Collider, Collider)> triggers = new HashSet<(Collider, Collider)>();
			HashSet<(Collider, Collider)> collisions = new HashSet<(Collider, Collider)>();
			List<Action> messages = new List<Action>();
			for (int i = 0; i < colliders.Count; i++)
			{
				Collider a = colliders[i];
				Rigidbody body = bodyOf[i];
				if (body == null) continue;
				for (int j = 0; j < colliders.Count; j++)
				{
					Collider b = colliders[j];
					Rigidbody other = bodyOf[j];
					if (a == b || body == other) continue;
					// Each pair once: when both have bodies, from the one with the lower id.
					if (other != null && b.GetInstanceID() < a.GetInstanceID()) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!Shapes.Overlap(a, b, trigger ? 0f : 0.01f, out Vector3 point, out Vector3 normal)) continue;
					(Collider, Collider) key = (a, b);
					if (trigger)
					{
						triggers.Add(key);
						string msg = Triggers.Contains(key) ? "OnTriggerStay" : "OnTriggerEnter";
						messages.Add(() => SendPair(a, b, msg, b, a));
					}
					else if (!body.isKinematic || (other != null && !other.isKinematic))
					{
						collisions.Add(key);
						string msg = Collisions.Contains(key) ? "OnCollisionStay" : "OnCollisionEnter";
						Vector3 rel = body.velocity - (other != null ? other.velocity : Vector3.zero);
						// Each Collision carries a single contact point, where Unity may report
						// several.
						Collision toA = new Collision { collider = b, relativeVelocity = rel, contacts = new[] { new ContactPoint { point = point, normal = normal, thisCollider = a, otherCollider = b } } };
						Collision toB = new Collision { collider = a, relativeVelocity = -rel, contacts = new[] { new ContactPoint { point = point, normal = -normal, thisCollider = b, otherCollider = a } } };
						messages.Add(() => SendPair(a, b, msg, toA, toB));
					}
				}
			}
			foreach ((Collider, Collider) gone in Triggers.Where(k => !triggers.Contains(k)).ToList())
			{
				if (gone.Item1.Live && gone.Item2.Live) messages.Add(() => SendPair(gone.Item1, gone.Item2, "OnTriggerExit", gone.Item2, gone.Item1));
			}
			Triggers.Clear();
			Triggers.UnionWith(triggers);
			// Pairs that stop touching are dropped with no message: this stub never sends
			// OnCollisionExit, unlike Unity.
			Collisions.Clear();
			Collisions.UnionWith(collisions);
			foreach (Action m in messages) m();
		}

		private static void SendPair(Collider a, Collider b, string message, object toA, object toB)
		{
			Send(a, message, toA);
			Send(b, message, toB);
		}

		private static void Send(Collider c, string message, object arg)
		{
			if (Object.IsNull(c) || !c.gameObject.activeInHierarchy) return;
			Messages.SendToObject(c.gameObject, message, arg, false);
			Rigidbody rb = c.attachedRigidbody;
			if (rb != null && rb.gameObject != c.gameObject && rb.gameObject.activeInHierarchy) Messages.SendToObject(rb.gameObject, message, arg, false);
		}

		/// <summary>Pushes a body's spheres and capsules out of the boxes they sink into and stops it moving into them.</summary>
		private static void Rest(Rigidbody rb, List<Collider> colliders, Rigidbody[] bodyOf)
		{
			foreach (Collider own in rb.GetComponentsInChildren<Collider>())
			{
				if (!own.Live || own.isTrigger || own.attachedRigidbody != rb || !own.AsCapsule(out Vector3 _, out Vector3 _, out float radius)) continue;
				for (int i = 0; i < colliders.Count; i++)
				{
					Collider other = colliders[i];
					if (!(other is BoxCollider box) || other.isTrigger || !other.Live || bodyOf[i] == rb) continue;
					if (bodyOf[i] != null && !bodyOf[i].isKinematic) continue;
					own.AsCapsule(out Vector3 a0, out Vector3 a1, out float r);
					if (!Shapes.Overlap(own, box, 0f, out Vector3 point, out Vector3 normal)) continue;
					// How far the shape sinks along the normal: from its deepest core point to the surface.
					float depth = 0f;
					foreach (Vector3 core in new[] { a0, a1, (a0 + a1) * 0.5f })
					{
						Vector3 cp = box.ClosestPoint(core, out bool inside);
						float d = inside ? r + Vector3.Dot(point - core, normal) : r - (core - cp).magnitude;
						depth = Mathf.Max(depth, d);
					}
					if (depth <= 0f) continue;
					rb.transform.position += normal * depth;
					float into = Vector3.Dot(rb.velocity, normal);
					if (into < 0f) rb.velocity -= normal * into;
				}
			}
		}
	}
}

namespace UnityEngine
{
	/// <summary>A joint between two bodies: only held (the stand-in's physics has no joints).</summary>
	public class Joint : Component
	{
		public Rigidbody connectedBody;
		/// <summary>
		/// Nothing reads breakForce, so a joint never breaks here, unlike Unity, which breaks it
		/// past this force and sends OnJointBreak.
		/// </summary>
		public float breakForce = Mathf.Infinity;
	}

	public class CharacterJoint : Joint
	{
	}
}
