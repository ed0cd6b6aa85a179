/*
 * Fires OnClick after the gaze rests on this object for RequiredLookTime seconds. While waiting,
 * it shows the elapsed fraction on VRClient's reticle.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

namespace RenreVan {
	public class VRLookButton : VRInteractable {
		public UnityEvent OnClick;
		public float RequiredLookTime = 1f;

		float lookStartTime = -1f;

		IEnumerator timedClick() {
			var dtime = 0f;
			while (dtime < RequiredLookTime) {
				// With RequiredLookTime 2, one second of looking shows progress 0.5.
				VRClient.Client.SetReticleProgress(dtime / RequiredLookTime);
				dtime = Time.time - lookStartTime;
				yield return new WaitForEndOfFrame();
			}

			if (OnClick != null) {
				OnClick.Invoke();
			}
			
			VRClient.Client.SetReticleProgress(0f);
		}

		override public void ViewBegin() {
			// lookStartTime stays set after a click, so looking again needs a ViewEnd first.
			if (lookStartTime > -1f) {
				return;
			}
			lookStartTime = Time.time;
			StartCoroutine(timedClick());
		}

		override public void ViewEnd() {
			StopAllCoroutines();
			lookStartTime = -1f;
			VRClient.Client.SetReticleProgress(0f);
		}
	}
}
