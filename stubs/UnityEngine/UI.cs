// Stands in for the Unity engine: the UI components and events the scripts use. A Text shows what it is
// set to on standard output, as "NAME: text".
using System;

namespace UnityEngine.UI {
	public class Text : MonoBehaviour {
		string shown = "";

		public string text {
			get => shown;
			set {
				if (value != shown) {
					shown = value;
					Console.WriteLine(gameObject.name + ": " + value);
				}
			}
		}
	}

	public class Scrollbar : MonoBehaviour {
		/// <summary>Above 1, the value snaps to that many evenly spaced steps.</summary>
		public int numberOfSteps;
		float current;

		public float value {
			get => numberOfSteps > 1 ? (float) Math.Round(current * (numberOfSteps - 1)) / (numberOfSteps - 1) : current;
			set => current = Mathf.Clamp01(value);
		}
	}

	public class InputField : MonoBehaviour {
		public enum ContentType { Standard, Password }

		public string text = "";
		public ContentType contentType;
		public int caretPosition;

		public bool isFocused { get; private set; }

		public void ActivateInputField() {
			isFocused = true;
		}

		public void MoveTextEnd(bool shift) {
			caretPosition = text.Length;
		}
	}
}

namespace UnityEngine.Events {
	public delegate void UnityAction();

	public class UnityEvent {
		UnityAction calls;

		public void AddListener(UnityAction call) {
			calls += call;
		}

		public void Invoke() {
			calls?.Invoke();
		}
	}
}
