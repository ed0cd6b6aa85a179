// Stands in for the Unity engine: plain physics. Rigidbodies fall, fly and roll on colliders in steps of
// 0.02 s, raycasts find the nearest collider, and triggers report what enters them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public struct LayerMask {
		int mask;

		public static implicit operator int(LayerMask layerMask) => layerMask.mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };
	}

	public struct Ray {
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction) {
			this.origin = origin;
			this.direction = direction.normalized;
		}
	}

	public struct RaycastHit {
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
	}

	public class PhysicMaterial : Object {}

	public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }

	public abstract class Collider : Component {
		public bool isTrigger;
		public PhysicMaterial sharedMaterial;

		/// <summary>Where a ray from o along d, in the object's own space, first enters: t along d and the normal there.</summary>
		internal abstract bool LocalCast(Vector3 o, Vector3 d, float maxDistance, out float t, out Vector3 n);

		/// <summary>Whether a sphere at this world point touches the collider.</summary>
		internal abstract bool Touches(Vector3 point, float radius);

		internal bool Cast(Ray ray, float maxDistance, out RaycastHit hit) {
			var t = transform;
			var o = t.InverseTransformPoint(ray.origin);
			hit = default(RaycastHit);
			if (!LocalCast(o, t.InverseTransformPoint(ray.origin + ray.direction) - o, maxDistance, out var d, out var n) || d > maxDistance) {
				return false;
			}
			hit.distance = d;
			hit.point = ray.origin + ray.direction * d;
			hit.normal = (t.rotation * n).normalized;
			hit.collider = this;
			return true;
		}

		/// <summary>The slab test: where the line enters and leaves the box, and the normal of the face it enters by.</summary>
		internal static bool Box(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float enter, out float exit, out Vector3 n) {
			enter = float.NegativeInfinity;
			exit = float.PositiveInfinity;
			n = Vector3.zero;
			for (var i = 0; i < 3; i++) {
				if (d[i] == 0f) {
					if (o[i] < min[i] || o[i] > max[i]) {
						return false;
					}
					continue;
				}
				float a = (min[i] - o[i]) / d[i], b = (max[i] - o[i]) / d[i];
				if (a > b) {
					(a, b) = (b, a);
				}
				if (a > enter) {
					enter = a;
					n = Vector3.zero;
					n[i] = d[i] > 0f ? -1f : 1f;
				}
				exit = Math.Min(exit, b);
			}
			return enter <= exit;
		}
	}

	public class BoxCollider : Collider {
		public Vector3 center, size = Vector3.one;

		internal override bool LocalCast(Vector3 o, Vector3 d, float maxDistance, out float t, out Vector3 n) =>
			Box(o, d, center - size / 2f, center + size / 2f, out t, out _, out n) && t >= 0f;

		internal override bool Touches(Vector3 point, float radius) {
			var p = transform.InverseTransformPoint(point);
			for (var i = 0; i < 3; i++) {
				p[i] = Mathf.Clamp(p[i], center[i] - size[i] / 2f, center[i] + size[i] / 2f);
			}
			return (transform.TransformPoint(p) - point).magnitude <= radius;
		}
	}

	public class SphereCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;

		internal override bool LocalCast(Vector3 o, Vector3 d, float maxDistance, out float t, out Vector3 n) {
			var oc = o - center;
			float a = Vector3.Dot(d, d), b = Vector3.Dot(oc, d), disc = b * b - a * (Vector3.Dot(oc, oc) - radius * radius);
			t = disc < 0f ? -1f : (-b - Mathf.Sqrt(disc)) / a;
			n = (oc + d * t) / radius;
			return t >= 0f;
		}

		internal override bool Touches(Vector3 point, float r) =>
			(transform.TransformPoint(center) - point).magnitude <= r + radius * transform.localScale.x;
	}

	public class MeshCollider : Collider {
		public Mesh sharedMesh;

		/// <summary>The nearest triangle hit, either side; a mesh whose bounds the ray misses is skipped.</summary>
		internal override bool LocalCast(Vector3 o, Vector3 d, float maxDistance, out float t, out Vector3 n) {
			t = float.MaxValue;
			n = Vector3.zero;
			var m = sharedMesh;
			if (m == null || !Box(o, d, m.boundsMin, m.boundsMax, out var enter, out var exit, out _) || exit < 0f || enter > maxDistance) {
				return false;
			}
			Vector3[] v = m.vertices;
			int[] tri = m.triangles;
			for (var i = 0; i + 2 < tri.Length; i += 3) {
				Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a, p = Vector3.Cross(d, e2);
				var det = Vector3.Dot(e1, p);
				if (Math.Abs(det) < 1e-12f) {
					continue;
				}
				var s = o - a;
				var u = Vector3.Dot(s, p) / det;
				var q = Vector3.Cross(s, e1);
				var w = Vector3.Dot(d, q) / det;
				var h = Vector3.Dot(e2, q) / det;
				if (u >= 0f && w >= 0f && u + w <= 1f && h >= 0f && h < t) {
					t = h;
					n = Vector3.Cross(e1, e2);
				}
			}
			if (Vector3.Dot(n, d) > 0f) {
				n = -n;
			}
			return t < float.MaxValue;
		}

		internal override bool Touches(Vector3 point, float radius) => false;
	}

	public class Rigidbody : Component {
		/// <summary>How fast a body touching a surface slows, in units a second a second.</summary>
		const float RollingFriction = 1f;

		public float mass = 1f, drag;
		public bool useGravity = true;
		public Vector3 velocity, angularVelocity;
		public RigidbodyConstraints constraints;
		Vector3 force, contactNormal = Vector3.up;
		readonly HashSet<Collider> inside = new HashSet<Collider>();

		public void AddForce(Vector3 force) {
			this.force += force;
		}

		/// <summary>
		/// Moves the body's sphere (its SphereCollider around its origin, else a point) along its velocity,
		/// stopping at the first surface; touching one, only the velocity along it is kept.
		/// </summary>
		internal void Step(float dt, List<Collider> triggers) {
			if (constraints == RigidbodyConstraints.FreezeAll) {
				force = Vector3.zero;
				return;
			}
			var sphere = GetComponent<SphereCollider>();
			var r = sphere == null ? 0f : sphere.radius;
			velocity += (useGravity ? new Vector3(0f, -9.81f, 0f) : Vector3.zero) * dt + force / mass * dt;
			force = Vector3.zero;
			velocity *= Math.Max(0f, 1f - drag * dt);
			var from = transform.position;
			var move = velocity * dt;
			var p = from + move;
			var touching = false;
			if (move.magnitude > 0f && Physics.Cast(new Ray(from, move), move.magnitude + r, gameObject, out var hit)) {
				p = hit.point + hit.normal * r;
				contactNormal = hit.normal;
				touching = true;
			}
			if (Physics.Cast(new Ray(p + contactNormal * r, -contactNormal), 2f * r + 0.01f, gameObject, out hit)) {
				p = hit.point + hit.normal * r;
				contactNormal = hit.normal;
				touching = true;
			}
			if (touching) {
				velocity -= contactNormal * Math.Min(0f, Vector3.Dot(velocity, contactNormal));
				velocity = velocity.normalized * Math.Max(0f, velocity.magnitude - RollingFriction * dt);
				angularVelocity = r > 0f ? Vector3.Cross(contactNormal, velocity) / r : Vector3.zero;
			} else {
				contactNormal = Vector3.up;
			}
			transform.position = p;

			var own = GetComponent<Collider>();
			var path = p - from;
			inside.IntersectWith(triggers);
			foreach (var t in triggers) {
				if (t.gameObject == gameObject) {
					continue;
				}
				if (!t.Touches(p, r) && !(path.magnitude > 0f && t.Cast(new Ray(from, path), path.magnitude, out _))) {
					inside.Remove(t);
				} else if (inside.Add(t)) {
					foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().ToArray()) {
						if (b.enabledNow) {
							Engine.Send(b, "OnTriggerEnter", own);
						}
					}
				}
			}
		}
	}

	public static class Physics {
		static List<T> Active<T>() => Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();

		/// <summary>The nearest hit on the mask's layers, triggers included.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
			Cast(ray, maxDistance, layerMask, null, out hitInfo);

		/// <summary>The nearest solid surface a body meets: triggers and the body's own colliders are passed over.</summary>
		internal static bool Cast(Ray ray, float maxDistance, GameObject body, out RaycastHit hitInfo) =>
			Cast(ray, maxDistance, ~0, body, out hitInfo);

		static bool Cast(Ray ray, float maxDistance, int layerMask, GameObject body, out RaycastHit hitInfo) {
			hitInfo = default(RaycastHit);
			var found = false;
			foreach (var c in Active<Collider>()) {
				if ((layerMask & (1 << c.gameObject.layer)) != 0 && (body == null || !c.isTrigger && c.gameObject != body)
					&& c.Cast(ray, maxDistance, out var h) && (!found || h.distance < hitInfo.distance)) {
					hitInfo = h;
					found = true;
				}
			}
			return found;
		}

		internal static void Step(float dt) {
			var triggers = Active<Collider>().Where(c => c.isTrigger).ToList();
			foreach (var body in Active<Rigidbody>()) {
				body.Step(dt, triggers);
			}
		}
	}
}
