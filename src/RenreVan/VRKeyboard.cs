using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace RenreVan {
	/// <summary>
	/// The in-VR keyboard VRTextInteractable opens below a field: its keys type into inputField, and its preview
	/// shows what is typed, masked in password mode.
	/// </summary>
	public class VRKeyboard : MonoBehaviour {
		public bool password;
		public InputField inputField;
		public UnityAction onDone;
		public Text preview;

		public void UpdatePasswordState() {
			if (preview != null) {
				var typed = inputField == null ? "" : inputField.text;
				preview.text = password ? new string('*', typed.Length) : typed;
			}
		}

		/// <summary>Called by each key button: "Done" calls onDone, "\b" removes the last character, any other key is typed.</summary>
		public void PressKey(string key) {
			if (key == "Done") {
				if (onDone != null) {
					onDone.Invoke();
				}
				return;
			}
			if (key == "\b") {
				if (inputField.text.Length > 0) {
					inputField.text = inputField.text.Substring(0, inputField.text.Length - 1);
				}
			}
			else {
				inputField.text += key;
			}
			UpdatePasswordState();
		}
	}
}
