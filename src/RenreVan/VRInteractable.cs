/*
 * Base for gaze targets; VRClient calls these hooks, and subclasses override the ones they need.
 */
using UnityEngine;

namespace RenreVan {
	public class VRInteractable : MonoBehaviour {
		[Tooltip("Maximum distance VRClient can interact from.")]
		public float MaxInteractionDistance = 1000f;
		
		virtual public void TouchBegin() {}
		virtual public void TouchEnd() {}

		virtual public void ViewBegin() {}
		virtual public void ViewEnd() {}
	}
}
