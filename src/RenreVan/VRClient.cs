/*
 * Drives gaze input from the camera it sits on. Each frame it applies mouse look when VR is off,
 * raycasts forward, and resolves the hit to the nearest VRInteractable among the object's parents.
 * It then sends ViewBegin/ViewEnd when the viewed object changes, and TouchBegin/TouchEnd when
 * Fire1 changes state. The reticle shader gets a vector of whether an interactable is viewed and a
 * progress value that other scripts set. The optional Overlay child can be tinted and faded by a
 * coroutine, with a scene load after the fade if wanted.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

namespace RenreVan {
	public class VRClient : MonoBehaviour {
		public static VRClient Client;
		
		[Tooltip("Max distance when raycasting interactables.")]
		public float ViewDistance = 1000f;
		[Tooltip("LayerMask when raycasting interactables.")]
		public LayerMask InteractableRaycastLayerMask = ~0;
		[HideInInspector]
		public float ViewedObjectDistance;
		[HideInInspector]
		public GameObject ViewedObject;
		[HideInInspector]
		public VRInteractable ViewedInteractable;
		[HideInInspector]
		public RaycastHit ViewedRaycastHit;
		
		[HideInInspector]
		public bool touching;

		[HideInInspector]
		public bool touchingChanged;

		/// <summary>
		/// Seconds Fire1 has been held, reset to 0 on release.
		/// </summary>
		public float touchingTime;

		[Tooltip("Mouse sensitivity when not in VR.")]
		public float MouseSensitivity = 1f;
		[Tooltip("Reticle color.")]
		public Color ReticleColor = Color.white;
		[Tooltip("Target framerate when not in VR.")]
		public int TargetFramerate = 60;
		
		Transform cameraTransform;
		Material reticleMaterial, overlayMaterial;
		Transform overlay, reticle;
		
		[HideInInspector]
		public bool virtualReality;
		bool touched;
		/// <summary>
		/// -1 means no fade is running; the fade coroutine sets it back to -1 when done.
		/// </summary>
		float lerpOverlayTime = -1f, progress;
		
		static int reticleColorProperty = Shader.PropertyToID("_ReticleColor");
		static int paramsProperty = Shader.PropertyToID("_Params");
		
		static int mainTexProperty = Shader.PropertyToID("_MainTex"),
			tintProperty = Shader.PropertyToID("_Tint");

		void Awake() {
			Client = this;
			
			cameraTransform = transform;

			virtualReality = UnityEngine.VR.VRSettings.enabled;
			if (!virtualReality) {
				Application.targetFrameRate = TargetFramerate;
			}

			Cursor.lockState = CursorLockMode.Locked;
			Cursor.visible = false;
			
			// Initialize reticle.
			reticle = cameraTransform.Find("Reticle");
			if (reticle != null) {
				reticleMaterial = reticle.GetComponent<MeshRenderer>().sharedMaterial;
				reticleMaterial.SetColor(reticleColorProperty, ReticleColor);
				reticleMaterial.SetVector(paramsProperty, Vector2.zero);
			}
			
			// Initialize overlay.
			overlay = cameraTransform.Find("Overlay");
			if (overlay != null) {
				overlayMaterial = overlay.GetComponent<MeshRenderer>().sharedMaterial;

				// This static color survives scene loads, so a scene entered after a fade to an
				// opaque color starts by fading from that color to clear over one second.
				if (lastLerpOverlayColor.a >= 0.99f) {
					LerpOverlayColor(lastLerpOverlayColor, Color.clear, 1f, null);
				}
			}
		}

		static Color lastLerpOverlayColor = Color.clear;

		void Update() {
			if (!virtualReality) {
				var mouseDelta = new Vector2(Input.GetAxis("Mouse Y"), Input.GetAxis("Mouse X"));
				var rotation = cameraTransform.localEulerAngles;
				// localEulerAngles gives pitch in 0 to 360; 350 becomes -10 here, so the clamp to
				// ±89 works on both sides of the horizon.
				if (rotation.x > 180f) {
					// Normalize from 0 to 360 to -180 to 180.
					rotation.x = -(360f - rotation.x);
				}
				rotation.x = Mathf.Clamp(rotation.x - mouseDelta.x * MouseSensitivity, -89f, 89f);
				rotation.y += mouseDelta.y * MouseSensitivity;
				cameraTransform.localRotation = Quaternion.Euler(rotation);
			}

			var isDown = Input.GetAxis("Fire1") > 0f;
			var ray = new Ray(cameraTransform.position, cameraTransform.forward);

			// A ViewDistance of zero or less counts as looking at nothing.
			if (ViewDistance > 0f && Physics.Raycast(ray, out ViewedRaycastHit, ViewDistance,
				    InteractableRaycastLayerMask)) {
				ViewedObjectDistance = ViewedRaycastHit.distance;
				var hitObj = ViewedRaycastHit.collider.gameObject;
				// Colliders on children count as their interactable's object, so moving between
				// them doesn't end the view.
				var hitInteractable = hitObj.GetComponentInParent<VRInteractable>();
				if (hitInteractable != null) {
					hitObj = hitInteractable.gameObject;
				}
				if (hitObj != ViewedObject) {
					// View changed to a different object!
					if (ViewedInteractable != null) {
						// The old target gets TouchEnd before ViewEnd.
						if (touched) {
							ViewedInteractable.TouchEnd();
							touched = false;
						}
						ViewedInteractable.ViewEnd();
					}

					ViewedObject = hitObj;
					ViewedInteractable = hitInteractable;

					if (ViewedInteractable != null) {
						// When the target is too far, ViewedObject still records it, so it isn't
						// checked again until the gaze moves to another object.
						if (ViewedInteractable.MaxInteractionDistance < ViewedObjectDistance) {
							ViewedInteractable = null;
						}
						else {
							ViewedInteractable.ViewBegin();
						}
					}

					if (reticle != null) {
						reticleMaterial.SetVector(paramsProperty, new Vector2(ViewedInteractable == null ? 0f : 1f, progress));
					}
				}
			}
			else if (ViewedObject != null) {
				if (ViewedInteractable != null) {
					if (touched) {
						ViewedInteractable.TouchEnd();
						touched = false;
					}
					ViewedInteractable.ViewEnd();
					ViewedInteractable = null;
				}
				if (reticle != null) {
					reticleMaterial.SetVector(paramsProperty, new Vector2(0f, progress));
				}

				ViewedObject = null;
			}

			// True only on the frame Fire1 changes state. A press therefore reaches only the
			// interactable viewed at that moment, and looking at a target while already holding
			// Fire1 doesn't touch it.
			touchingChanged = touching != isDown;
			if (touchingChanged) {
				if (ViewedInteractable != null) {
					if (isDown) {
						ViewedInteractable.TouchBegin();
						touched = true;
					}
					else {
						ViewedInteractable.TouchEnd();
						touched = false;
					}
				}

				touching = isDown;
				if (!isDown) {
					touchingTime = 0f;
				}
			}

			if (isDown) {
				touchingTime += Time.deltaTime;
			}
		}

		public float GetReticleProgress() {
			return progress;
		}

		public void SetReticleProgress(float p) {
			progress = Mathf.Clamp01(p);
			if (reticle != null) {
				reticleMaterial.SetVector(paramsProperty, new Vector2(ViewedInteractable == null ? 0f : 1f, progress));
			}
		}

		public void ToggleOverlay(bool enabled) {
			if (overlay == null) {
				return;
			}
			overlay.gameObject.SetActive(enabled);
		}

		public void SetOverlay(Texture tex, Color tint) {
			if (overlay == null) {
				return;
			}
			overlayMaterial.SetTexture(mainTexProperty, tex);
			overlayMaterial.SetColor(tintProperty, tint);
		}

		/// <summary>
		/// Needs the Overlay child; unlike the other overlay methods this doesn't check for null.
		/// Starting a new fade stops the running one and takes its place.
		/// </summary>
		public void LerpOverlayColor(Color src, Color dst, float time, System.Action onFinished) {
			// Assumes the Overlay child exists.
			overlayMaterial.SetColor(tintProperty, src);
			overlay.gameObject.SetActive(true);
			lerpOverlayLastTime = Time.timeSinceLevelLoad;
			lerpOverlayTime = time;
			lerpOverlaySrc = src;
			lerpOverlayDst = dst;
			onLerpOverlayFinished = onFinished;
			// Stopping the old coroutine keeps two fades from writing the tint at once; its
			// callback is dropped.
			if (lerpOverlayRoutine != null) {
				StopCoroutine(lerpOverlayRoutine);
			}
			lerpOverlayRoutine = StartCoroutine(lerpOverlayColorProc());
		}
		
		Coroutine lerpOverlayRoutine;
		float lerpOverlayLastTime;
		Color lerpOverlaySrc, lerpOverlayDst;
		System.Action onLerpOverlayFinished;

		IEnumerator lerpOverlayColorProc() {
			while (true) {
				yield return new WaitForEndOfFrame();
				var ctime = Time.timeSinceLevelLoad - lerpOverlayLastTime;
				// Progress is elapsed time over duration. For a 2 second fade, 0.5 seconds in
				// gives 25% of the way to dst. A duration of 0 or less ends on the first check.
				if (ctime >= lerpOverlayTime) {
					break;
				}
				overlayMaterial.SetColor(tintProperty, Color.LerpUnclamped(lerpOverlaySrc, lerpOverlayDst,
					ctime / lerpOverlayTime));
			}

			overlayMaterial.SetColor(tintProperty, lerpOverlayDst);
			lastLerpOverlayColor = lerpOverlayDst;
			// A fully transparent end color also hides the overlay.
			if (lerpOverlayDst.a == 0f) {
				overlay.gameObject.SetActive(false);
			}
			lerpOverlayTime = -1f;
			if (onLerpOverlayFinished != null) {
				onLerpOverlayFinished.Invoke();
			}
		}
		
		int overlayFinishedDstScene;
		
		/// <summary>
		/// The scene loads only when the fade completes; a later fade started before then replaces
		/// the callback.
		/// </summary>
		public void LerpOverlayColorAndLoadScene(Color src, Color dst, float time, int sceneId) {
			overlayFinishedDstScene = sceneId;
			LerpOverlayColor(src, dst, time, onLerpOverlayAndLoadSceneFinish);
		}

		void onLerpOverlayAndLoadSceneFinish() {
			SceneManager.LoadScene(overlayFinishedDstScene);
		}
	}
}
