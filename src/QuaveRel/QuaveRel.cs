/*
 * Keeps a reflection texture and global fog values up to date for shaders. On enable it creates a
 * cubemap and a texture four times its size, with mipmaps, and publishes the larger one as the
 * global _ELReflection. It also adds a hidden camera copied from the main camera, and an origin
 * object parented to that camera. A coroutine renders the cubemap one face at a time from that
 * origin, then blits it through reflectionShader into the published texture. Disabling stops the
 * coroutine and destroys everything it created, so the next enable rebuilds it all.
 */
using System.Collections;
using UnityEngine;

namespace QuaveRel {
	public class QuaveRel : MonoBehaviour {
		/// <summary>
		/// Points to the most recently enabled instance.
		/// </summary>
		public static QuaveRel quaveRel;
		
		[HideInInspector]
		public Material reflectionShader;

		[HideInInspector]
		public Transform reflectionOrigin;
		Camera reflectionCamera;
		RenderTexture reflectionCubemap, reflectionTexture;
		[Space(20f)]
		public int reflectionResolution = 32;
		public LayerMask reflectionCullingMask = ~0;
		public float reflectionUpdateDelay = 0.1f;
		[Range(0f, 1f)]
		public float reflectionUpdateSmoothness = 0.9f;
		
		[Space(20f)]
		public Color fogColor = Color.black;
		public float fogDepth = 1000f;
		[Range(0f, 1f)]
		public float fogIntensity = 1f;
		public float fogPower = 1f;

		void OnEnable() {
			quaveRel = this;
			
			// Initialize reflection resources.
			reflectionCubemap = new RenderTexture(
				reflectionResolution, reflectionResolution, 0, RenderTextureFormat.ARGB32
			);
			reflectionCubemap.isCubemap = true;

			reflectionTexture = new RenderTexture(
				reflectionResolution * 4,
				reflectionResolution * 4,
				0, RenderTextureFormat.ARGB32
			);
			reflectionTexture.useMipMap = true;
			reflectionTexture.wrapMode = TextureWrapMode.Repeat;
			
			// A 32 resolution gives a 128 by 128 texture here.
			Shader.SetGlobalTexture("_ELReflection", reflectionTexture);
			
			// Camera.main must exist when this runs, since its settings and transform are used
			// directly.
			var mainCamera = Camera.main;
			var reflectionObj = new GameObject("ELReflectionCamera");
			// The camera stays inactive, so it renders only through RenderToCubemap and never as a
			// scene camera.
			reflectionObj.SetActive(false);
			reflectionCamera = reflectionObj.AddComponent<Camera>();
			reflectionCamera.CopyFrom(mainCamera);
			reflectionCamera.cullingMask = (int) reflectionCullingMask;

			reflectionOrigin = new GameObject("ELReflectionOrigin").transform;
			reflectionOrigin.SetParent(mainCamera.transform, false);
			ApplySettings();
			// Started on each enable, as OnDisable stops it.
			StartCoroutine(autoUpdateReflection());
		}

		void OnDisable() {
			StopAllCoroutines();
			Destroy(reflectionCamera.gameObject);
			if (reflectionOrigin != null) {
				Destroy(reflectionOrigin.gameObject);
			}
			DestroyImmediate(reflectionCubemap);
			DestroyImmediate(reflectionTexture);
		}
		
		IEnumerator autoUpdateReflection() {
			while (true) {
				// A cycle has seven waits, six faces and one blit, so one full refresh takes about
				// reflectionUpdateDelay; with 0.1 each wait is about 0.014 seconds.
				var delay = reflectionUpdateDelay / 7f;
				reflectionCamera.transform.position = reflectionOrigin.position;
				for (var i = 0; i < 6; i++) {
					// Bits 0 to 5 select one cubemap face each, so the six passes cover all faces.
					reflectionCamera.RenderToCubemap(reflectionCubemap, 1 << i);
					yield return new WaitForSeconds(delay);
				}
				
				reflectionShader.SetTexture("_MainCube", reflectionCubemap);
				// The default smoothness of 0.9 passes 0.1 as _Alpha.
				reflectionShader.SetFloat("_Alpha", 1f - reflectionUpdateSmoothness);
				Graphics.Blit(null, reflectionTexture, reflectionShader, 0);
				
				yield return new WaitForSeconds(delay);
			}
		}

		/// <summary>
		/// The fog fields reach shaders only through this call, so call it again after changing
		/// them at runtime.
		/// </summary>
		public void ApplySettings() {
			Shader.SetGlobalColor("_ELFogColor", fogColor);
			Shader.SetGlobalVector("_ELFogParams", new Vector3(fogDepth, fogIntensity, fogPower));
		}
	}
}
