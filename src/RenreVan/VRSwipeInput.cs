/*
 * Sorts a held mouse drag into one of four swipe codes. The code comes from the direction between
 * where button 0 was pressed and where it is now.
 */
using UnityEngine;

namespace RenreVan {
	public class VRSwipeInput : MonoBehaviour {
		public const int SWIPE_NONE = 0, SWIPE_LEFT = 1, SWIPE_RIGHT = 2, SWIPE_UP = 3, SWIPE_DOWN = 4;

		/// <summary>
		/// These statics are shared by all instances. Update resets Swipe every frame, so it stays
		/// SWIPE_NONE except while the button is held.
		/// </summary>
		public static int Swipe = 0;
		public static Vector2 SwipeDirection = Vector2.zero;
		
		Vector2 downPosition;
		bool cursorDown, virtualReality;

		void OnEnable() {
			cursorDown = false;
			virtualReality = UnityEngine.VR.VRSettings.enabled;
		}

		void Update() {
			Swipe = SWIPE_NONE;
			var mouseState = Input.GetMouseButton(0);
			var mousePos = (Vector2) Input.mousePosition;
			// On the press or release frame only the position is recorded, and no swipe is
			// reported.
			if (cursorDown != mouseState) {
				downPosition = mousePos;
				cursorDown = mouseState;
			}
			else if (mouseState) {
				SwipeDirection = mousePos - downPosition;
				SwipeDirection.Normalize();
				// The larger axis decides; positive x gives SWIPE_RIGHT and negative x gives
				// SWIPE_LEFT.
				if (SwipeDirection.x * SwipeDirection.x > SwipeDirection.y * SwipeDirection.y) {
					if (SwipeDirection.x > 0f) {
						Swipe = SWIPE_RIGHT;
					}
					else {
						Swipe = SWIPE_LEFT;
					}
				}
				else {
					if (SwipeDirection.y > 0f) {
						Swipe = SWIPE_UP;
					}
					else {
						Swipe = SWIPE_DOWN;
					}
				}
			}
		}
	}
}
