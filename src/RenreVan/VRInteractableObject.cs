using UnityEngine;
using UnityEngine.Events;

namespace RenreVan {
	/* Easy way to make an object interactive from gaze. Need anything more advanced? Derive from VRInteractable. */
	public class VRInteractableObject : VRInteractable {
		/// <summary>
		/// Each event is invoked with no null check, so all four must be assigned; an empty event
		/// is fine.
		/// </summary>
		public UnityEvent OnViewBegin, OnViewEnd, OnTouchBegin, OnTouchEnd;

		override public void ViewBegin() {
			OnViewBegin.Invoke();
		}

		override public void ViewEnd() {
			OnViewEnd.Invoke();
		}
		
		override public void TouchBegin() {
			OnTouchBegin.Invoke();
		}

		override public void TouchEnd() {
			OnTouchEnd.Invoke();
		}
	}
}
