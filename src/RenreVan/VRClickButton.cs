/*
 * Calls OnClick as soon as VRClient reports a touch begin.
 */
using UnityEngine;
using UnityEngine.Events;

namespace RenreVan {
	public class VRClickButton : VRInteractable {
		public UnityEvent OnClick;
		
		override public void TouchBegin() {
			if (OnClick != null) {
				OnClick.Invoke();
			}
		}
	}
}
