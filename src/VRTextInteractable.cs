/*
 * On touch, focuses the InputField and moves the caret to its end. In VR it also places the
 * assigned keyboard 140 units below the field, wired to the field, and shows it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VR;
using RenreVan;
using System.Collections;

public class VRTextInteractable : VRInteractable {
	public VRKeyboard vrKeyboard;
	public bool scramblePassword;
	
	InputField textInput;
	
	void Start() {
		textInput = GetComponent<InputField>();
	}

	IEnumerator moveTextEndLater() {
		// Waits a frame so the caret move comes after the activation started just before.
		yield return null;
		textInput.MoveTextEnd(false);
	}

	override public void TouchBegin() {
		textInput.ActivateInputField();
		StartCoroutine(moveTextEndLater());
		if (vrKeyboard != null && VRSettings.enabled) {
			// Scrambling applies only to fields of the Password content type with scramblePassword
			// set.
			vrKeyboard.password = textInput.contentType == InputField.ContentType.Password && scramblePassword;
			vrKeyboard.inputField = textInput;
			vrKeyboard.UpdatePasswordState();
			vrKeyboard.onDone = new UnityEngine.Events.UnityAction(closeKeyboard);
			vrKeyboard.gameObject.transform.localPosition = transform.localPosition + Vector3.down * 140f;
			vrKeyboard.gameObject.SetActive(true);
		}
	}
	
	void closeKeyboard() {
		vrKeyboard.gameObject.SetActive(false);
	}
}
