// Stands in for the Unity engine: cameras, lights, materials, shaders, textures, meshes, particles, audio
// and gizmos. Nothing is drawn or heard; each keeps the values it is given for a reader.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine {
	public class Camera : Component {
		public float fieldOfView = 60f;
		public int cullingMask = -1;

		/// <summary>The first camera on an active object.</summary>
		public static Camera main {
			get {
				// Any camera on an active object can be returned, unlike Unity, which returns only
				// a camera tagged MainCamera.
				foreach (var g in Engine.objects) {
					var c = g.GetComponent<Camera>();
					if (c != null && g.activeInHierarchy) {
						return c;
					}
				}
				return null;
			}
		}

		public void CopyFrom(Camera other) {
			fieldOfView = other.fieldOfView;
			cullingMask = other.cullingMask;
		}

		/// <summary>Counts a render on the cubemap for each face the mask selects.</summary>
		public bool RenderToCubemap(RenderTexture cubemap, int faceMask) {
			for (var i = 0; i < 6; i++) {
				if ((faceMask & (1 << i)) != 0) {
					cubemap.renders++;
				}
			}
			return true;
		}
	}

	public class Light : Component {
		public Color color = Color.white;
		public float intensity = 1f;
	}

	public class Material : Object {
		readonly Dictionary<int, object> values = new Dictionary<int, object>();

		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { values[nameID] = value; }
		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { values[nameID] = value; }
		public void SetFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
		public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { values[nameID] = value; }

		T Get<T>(string name) => values.TryGetValue(Shader.PropertyToID(name), out var v) ? (T) v : default(T);
		public Color GetColor(string name) => Get<Color>(name);
		public Vector4 GetVector(string name) => Get<Vector4>(name);
		public float GetFloat(string name) => Get<float>(name);
		public Texture GetTexture(string name) => Get<Texture>(name);
	}

	public static class Shader {
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Material globals = new Material();

		public static int PropertyToID(string name) {
			if (!ids.TryGetValue(name, out var id)) {
				ids[name] = id = ids.Count + 1;
			}
			return id;
		}

		public static void SetGlobalTexture(string name, Texture value) { globals.SetTexture(name, value); }
		public static void SetGlobalColor(string name, Color value) { globals.SetColor(name, value); }
		public static void SetGlobalVector(string name, Vector4 value) { globals.SetVector(name, value); }
		public static Texture GetGlobalTexture(string name) => globals.GetTexture(name);
		public static Color GetGlobalColor(string name) => globals.GetColor(name);
		public static Vector4 GetGlobalVector(string name) => globals.GetVector(name);
	}

	public class Texture : Object {}

	public enum RenderTextureFormat { ARGB32 }

	public enum TextureWrapMode { Repeat, Clamp }

	public class RenderTexture : Texture {
		public readonly int width, height;
		public bool isCubemap, useMipMap;
		public TextureWrapMode wrapMode;
		/// <summary>Stand-in only: how many faces or blits were rendered into it.</summary>
		public int renders;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) {
			this.width = width;
			this.height = height;
		}
	}

	public static class Graphics {
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) {
			dest.renders++;
		}
	}

	public class Mesh : Object {
		public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public Vector4[] tangents = new Vector4[0];
		public int[] triangles = new int[0];
		internal Vector3 boundsMin, boundsMax;

		public int vertexCount => vertices.Length;

		/// <summary>As in Unity, vertices fewer than the triangles use are refused with an error.</summary>
		public void SetVertices(List<Vector3> inVertices) {
			if (System.Array.Exists(triangles, i => i >= inVertices.Count)) {
				System.Console.Error.WriteLine("Mesh.vertices is too small: the triangles use more.");
				return;
			}
			vertices = inVertices.ToArray();
		}
		public void SetNormals(List<Vector3> inNormals) { normals = inNormals.ToArray(); }
		public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }
		/// <summary>
		/// The submesh argument is ignored and every call replaces the single triangle list, while
		/// Unity sets only the given submesh.
		/// </summary>
		public void SetTriangles(List<int> inTriangles, int submesh) { triangles = inTriangles.ToArray(); }
		public void UploadMeshData(bool markNoLongerReadable) {}

		public void Clear() {
			vertices = normals = new Vector3[0];
			uv = new Vector2[0];
			colors = new Color[0];
			tangents = new Vector4[0];
			triangles = new int[0];
		}

		public void RecalculateBounds() {
			boundsMin = boundsMax = vertices.Length > 0 ? vertices[0] : Vector3.zero;
			foreach (var v in vertices) {
				for (var i = 0; i < 3; i++) {
					boundsMin[i] = System.Math.Min(boundsMin[i], v[i]);
					boundsMax[i] = System.Math.Max(boundsMax[i], v[i]);
				}
			}
		}
	}

	public class MeshFilter : Component {
		public Mesh sharedMesh;
	}

	public class MeshRenderer : Component {
		public Material sharedMaterial;
		public bool useLightProbes, receiveShadows;
		public ReflectionProbeUsage reflectionProbeUsage;
		public ShadowCastingMode shadowCastingMode;
	}

	public class ParticleSystem : Component {
		public float startSpeed;
		public Color startColor;
		MinMaxCurve rate;

		public EmissionModule emission => new EmissionModule(this);

		/// <summary>Writes through to its particle system, as in Unity.</summary>
		public struct EmissionModule {
			readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system) { this.system = system; }

			public MinMaxCurve rate {
				get => system.rate;
				set => system.rate = value;
			}
		}

		public struct MinMaxCurve {
			public float constant;

			public MinMaxCurve(float constant) { this.constant = constant; }
		}
	}

	public class AudioSource : Component {
		public float volume = 1f, pitch = 1f;

		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public static class Gizmos {
		public static Color color;

		/// <summary>Draws nothing: gizmos show only in the editor.</summary>
		public static void DrawWireCube(Vector3 center, Vector3 size) {}
	}
}

namespace UnityEngine.Rendering {
	public enum ShadowCastingMode { Off, On }

	public enum ReflectionProbeUsage { Off, BlendProbes }
}
