// Stands in for the Unity engine: objects, components, the transform hierarchy and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name;
		internal bool destroyed;

		/// <summary>Destroys the object at the end of the frame.</summary>
		public static void Destroy(Object obj) {
			if (obj != null) {
				Engine.destroyQueue.Add(obj);
			}
		}

		public static void DestroyImmediate(Object obj) {
			if (obj != null) {
				Engine.DestroyNow(obj);
			}
		}

		/// <summary>A copy of the object with copies of its components and their field values.</summary>
		public static GameObject Instantiate(GameObject original) {
			var copy = new GameObject(original.name + "(Clone)") { layer = original.layer };
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localRotation = original.transform.localRotation;
			copy.transform.localScale = original.transform.localScale;
			copy.SetActive(original.activeSelf);
			// Only this object's own components are copied, not its children, unlike Unity, which
			// clones the whole hierarchy.
			foreach (var c in original.components.ToArray()) {
				if (c is Transform) {
					continue;
				}
				copy.AddComponent(c.GetType(), cc => {
					for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType) {
						foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
							f.SetValue(cc, f.GetValue(c));
						}
					}
				});
			}
			return copy;
		}
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		public readonly Transform transform;
		public int layer;
		bool active = true;

		public GameObject() : this("New Game Object") {}

		public GameObject(string name) {
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			Engine.objects.Add(this);
		}

		public GameObject gameObject => this;
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		/// <summary>The first active object with this name.</summary>
		public static GameObject Find(string name) => Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

		public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T), null);

		internal Component AddComponent(Type type, Action<Component> fill) {
			var c = (Component) Activator.CreateInstance(type);
			c.gameObject = this;
			fill?.Invoke(c);
			components.Add(c);
			if (c is MonoBehaviour b) {
				Engine.behaviours.Add(b);
				if (!Engine.loading && activeInHierarchy) {
					Engine.Wake(b);
				}
			}
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public T GetComponentInParent<T>() {
			for (var t = transform; t != null; t = t.parent) {
				var c = t.gameObject.GetComponent<T>();
				if (c != null) {
					return c;
				}
			}
			return default(T);
		}

		/// <summary>Behaviours that become active get Awake and OnEnable; those that stop get OnDisable.</summary>
		public void SetActive(bool value) {
			var was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy && !Engine.loading) {
				Engine.Walk(transform, value ? (Action<MonoBehaviour>) Engine.Wake : Engine.Sleep);
			}
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
	}

	public class Transform : Component {
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		internal readonly List<Transform> children = new List<Transform>();

		internal Transform parent { get; private set; }

		public Vector3 position {
			get => parent == null ? localPosition : parent.TransformPoint(localPosition);
			set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
		}

		public Quaternion rotation {
			get => parent == null ? localRotation : parent.rotation * localRotation;
			set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
		}

		public Vector3 localEulerAngles {
			get => localRotation.eulerAngles;
			set => localRotation = Quaternion.Euler(value);
		}

		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;

		internal Vector3 TransformPoint(Vector3 p) {
			p = localPosition + localRotation * Vector3.Scale(localScale, p);
			return parent == null ? p : parent.TransformPoint(p);
		}

		internal Vector3 InverseTransformPoint(Vector3 p) {
			if (parent != null) {
				p = parent.InverseTransformPoint(p);
			}
			p = Quaternion.Inverse(localRotation) * (p - localPosition);
			return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		/// <summary>The direct child with this name, active or not.</summary>
		public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);

		public void SetParent(Transform p, bool worldPositionStays) {
			Vector3 pos = position;
			Quaternion rot = rotation;
			parent?.children.Remove(this);
			parent = p;
			p?.children.Add(this);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
			}
		}
	}

	public class MonoBehaviour : Component {
		internal bool awoken, enabledNow, started;

		/// <summary>Runs the routine at once up to its first yield; the frame step resumes it.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			var r = new Engine.Routine { owner = this, body = routine };
			Engine.routines.Add(r);
			r.Advance();
			return new Coroutine { routine = r };
		}

		public void StopCoroutine(Coroutine routine) {
			routine.routine.done = true;
		}

		public void StopAllCoroutines() {
			foreach (var r in Engine.routines) {
				if (r.owner == this) {
					r.done = true;
				}
			}
		}
	}

	public sealed class Coroutine {
		internal Engine.Routine routine;
	}

	public sealed class WaitForSeconds {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame {}

	public class HideInInspector : Attribute {}

	public class TooltipAttribute : Attribute {
		public TooltipAttribute(string tooltip) {}
	}

	public class SpaceAttribute : Attribute {
		public SpaceAttribute(float height) {}
	}

	public class RangeAttribute : Attribute {
		public RangeAttribute(float min, float max) {}
	}
}
