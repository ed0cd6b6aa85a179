/*
 * Drags the parent Scrollbar by turning the head left or right while touching. Each frame it
 * scales the yaw change by sensitivity.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;

namespace RenreVan {
	public class VRScrollHandle : VRInteractable {
		public UnityEvent onChange;
		public float sensitivity = 0.1f;
		
		Scrollbar scrollbar;
		
		bool dragging, stillDragging = false;

		void Awake() {
			scrollbar = GetComponentInParent<Scrollbar>();
		}

		IEnumerator drag() {
			var ctransform = VRClient.Client.transform;
			var lastY = ctransform.localEulerAngles.y;
			var lastValue = scrollbar.value;
			var nstep = scrollbar.numberOfSteps;
			// With 5 steps the step size is 0.25.
			var ssz = 1f / (nstep > 1 ? nstep - 1 : 1);
			var ssum = 0f;
			while (dragging) {
				var currY = ctransform.localEulerAngles.y;
				var delta = Mathf.DeltaAngle(lastY, currY) * sensitivity;
				var newValue = lastValue;

				if (nstep > 1) {
					// Stepped bars move one step after the scaled yaw adds up past ±1; with
					// sensitivity 0.1 that is a turn of more than 10 degrees. The sum then resets.
					ssum += delta;
					if (ssum > 1f) {
						newValue = Mathf.Clamp01(lastValue + ssz);
						ssum = 0f;
					}
					else if (ssum < -1f) {
						newValue = Mathf.Clamp01(lastValue - ssz);
						ssum = 0f;
					}
				}
				else {
					// Continuous bars follow yaw directly; at sensitivity 0.1, a 10 degree turn
					// covers the whole range.
					newValue = Mathf.Clamp01(lastValue + delta);
				}

				if (newValue != lastValue) {
					scrollbar.value = newValue;
					if (onChange != null) {
						onChange.Invoke();
					}
					lastValue = newValue;
				}
				
				lastY = currY;
				yield return null;
			}

			stillDragging = false;
			yield return null;
		}
		
		override public void TouchBegin() {
			// stillDragging blocks a new drag until the previous coroutine has left its loop.
			if (stillDragging || scrollbar == null) {
				return;
			}
			
			stillDragging = dragging = true;
			StartCoroutine(drag());
		}
		
		override public void TouchEnd() {
			dragging = false;
		}
	}
}
