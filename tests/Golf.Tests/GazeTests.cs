using System.Collections.Generic;
using RenreVan;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.VR;
using Xunit;

/// <summary>The RenreVan gaze toolkit: looking, touching, buttons, scroll handles, swipes and text fields.</summary>
public class GazeTests {
	/// <summary>
	/// Shared by every test and cleared at its start; the assertions check the exact order of the
	/// entries.
	/// </summary>
	static readonly List<string> events = new List<string>();

	static UnityEvent Logged(string what) {
		var e = new UnityEvent();
		e.AddListener(() => events.Add(what));
		return e;
	}

	/// <summary>
	/// With partCollider the collider sits on a child while the interactable stays on the parent.
	/// Both get the layer, so the mask check still sees the child.
	/// </summary>
	static void Target(string name, Vector3 position, int layer, float reach, bool partCollider = false) {
		var g = new GameObject(name) { layer = layer };
		g.transform.localPosition = position;
		var body = g;
		if (partCollider) {
			body = new GameObject(name + " part") { layer = layer };
			body.transform.SetParent(g.transform, false);
		}
		body.AddComponent<BoxCollider>();
		var target = g.AddComponent<VRInteractableObject>();
		target.MaxInteractionDistance = reach;
		target.OnViewBegin = Logged(name + " view");
		target.OnViewEnd = Logged(name + " unview");
		target.OnTouchBegin = Logged(name + " touch");
		target.OnTouchEnd = Logged(name + " untouch");
	}

	[Fact]
	public void J12_J17_GazeViewsAndTouchesTheNearestInteractableOnTheMask() {
		events.Clear();
		Play.Scene(() => {
			// Only layer 5 is cast against, so "Masked" is never viewed, though at z 3 it is
			// nearer than "Near".
			new GameObject("Eye").AddComponent<VRClient>().InteractableRaycastLayerMask = 1 << 5;
			Target("Near", new Vector3(0f, 0f, 5f), 5, 1000f);
			Target("Masked", new Vector3(0f, 0f, 3f), 0, 1000f);
			// Viewable at x 5 but beyond its reach of 2, so it is viewed without being
			// interactable.
			Target("Far", new Vector3(5f, 0f, 0f), 5, 2f);
			Target("Whole", new Vector3(-5f, 0f, 0f), 5, 1000f, true);
		});
		var client = VRClient.Client;
		Engine.Step();
		Assert.Equal("Near", client.ViewedObject.name);
		// The eye is at the origin, so the hit is on the near face of the unit box centred at z 5:
		// 5 - 0.5 = 4.5.
		Assert.Equal(4.5f, client.ViewedObjectDistance, 3);
		Program.Fire(1f);
		Assert.True(client.touching && client.touchingChanged);
		Engine.Step();
		Assert.False(client.touchingChanged);
		// Two frames of 1/60 s, one from the press and one from the step.
		Assert.Equal(2f / 60f, client.touchingTime, 4);
		Program.Fire(0f);
		Assert.False(client.touching);
		Assert.Equal(0f, client.touchingTime);

		// Turning away while held ends the touch, then the view; out of reach is viewed, not interactable.
		Program.Fire(1f);
		Program.Look(90f, 0f);
		Assert.Equal("Far", client.ViewedObject.name);
		Assert.Null(client.ViewedInteractable);
		// The held touch ends before the view does.
		Assert.Equal(new[] { "Near view", "Near touch", "Near untouch", "Near touch", "Near untouch", "Near unview" }, events);

		// A collider on a part stands for its interactable: a held touch goes on.
		Program.Fire(0f);
		events.Clear();
		Program.Look(-180f, 0f);
		Program.Fire(1f);
		Play.Seconds(0.1f);
		Assert.Equal("Whole", client.ViewedObject.name);
		Assert.Equal(new[] { "Whole view", "Whole touch" }, events);
		Program.Fire(0f);

		Program.Look(0f, -500f);
		// Pitch is clamped at 89 degrees however far the look goes down.
		Assert.Equal(89f, client.transform.localEulerAngles.x, 2);
	}

	[Fact]
	public void J14_AClickButtonFiresOnPress() {
		var game = Play.Course();
		Play.Seconds(1f);
		Program.Aim("MenuButton");
		Program.Fire(1f);
		Assert.True(game.menu.activeSelf);
	}

	[Fact]
	public void J15_ALookButtonFiresAfterItsLookTimeUnlessTheGazeLeaves() {
		var game = Play.Course();
		game.ScoreHole();
		Play.Until(() => game.endMenu.activeSelf);
		Play.Seconds(1f);
		// _Params.x is 1 while a look button is gazed at, and .y rises with gaze time.
		var reticle = VRClient.Client.transform.Find("Reticle").GetComponent<MeshRenderer>().sharedMaterial;
		Program.Aim("Next");
		Play.Seconds(0.5f);
		Assert.Equal(1f, reticle.GetVector("_Params").x);
		Assert.InRange(reticle.GetVector("_Params").y, 0.4f, 0.6f);
		Program.Look(0f, 40f);
		Play.Seconds(1f);
		Assert.Equal(0f, reticle.GetVector("_Params").y);
		// The button never fired: leaving reset its progress to 0, and the course is the same.
		Assert.Same(game, Game.game);

		Program.Aim("Next");
		// Long enough for the look time. Firing loads a new course, so Game.game changes.
		Play.Seconds(2.2f);
		Assert.NotSame(game, Game.game);
	}

	[Fact]
	public void J16_AHeldScrollHandleStepsPerTenDegreesOrMovesContinuously() {
		var game = Play.Menu();
		Program.Aim("FieldOfViewHandle");
		Program.Fire(1f);
		Program.Look(-6f, 0f);
		// 6 degrees is under one 10-degree step, so nothing moves yet.
		Assert.Equal(1f, game.fieldOfView.value);
		Program.Look(-6f, 0f);
		// 12 degrees in total crosses one step down, to 8 of 9 steps.
		Assert.Equal(8f / 9f, game.fieldOfView.value, 5);
		Program.Fire(0f);
		// The step index is saved on release.
		Assert.Equal(8, PlayerPrefs.GetInt("fv"));

		Program.Aim("MouseSensitivityHandle");
		Program.Fire(1f);
		Program.Look(1f, 0f);
		Assert.Equal(0.3f, game.mouseSensitivity.value, 4);
		// Dividing by the sensitivity makes the head turn 15 degrees, which drives the value to
		// its floor of 0, where the sensitivity is 1.
		Program.Look(-15f / VRClient.Client.MouseSensitivity, 0f);
		Assert.Equal(0f, game.mouseSensitivity.value);
		Assert.Equal(1f, VRClient.Client.MouseSensitivity);
	}

	[Fact]
	public void J18_AHeldDragGivesItsDirection() {
		Play.Scene(() => new GameObject("Swipe").AddComponent<VRSwipeInput>());
		Input.mousePosition = new Vector3(100f, 100f, 0f);
		Program.Fire(1f);
		var swipes = new List<int>();
		// The larger axis of each move decides the direction. For example, (160,110) against
		// (100,100) is 60 across and 10 up, so it reads as right.
		foreach (var to in new[] { new Vector3(160f, 110f, 0f), new Vector3(40f, 90f, 0f), new Vector3(100f, 160f, 0f), new Vector3(110f, 40f, 0f) }) {
			Input.mousePosition = to;
			Engine.Step();
			swipes.Add(VRSwipeInput.Swipe);
		}
		Assert.Equal(new[] { VRSwipeInput.SWIPE_RIGHT, VRSwipeInput.SWIPE_LEFT, VRSwipeInput.SWIPE_UP, VRSwipeInput.SWIPE_DOWN }, swipes);
		Program.Fire(0f);
		Assert.Equal(VRSwipeInput.SWIPE_NONE, VRSwipeInput.Swipe);
	}

	[Fact]
	public void J19_InVRATouchedFieldOpensTheKeyboardBelowItWhichTypesAndMasks() {
		VRKeyboard keyboard = null;
		InputField field = null, plain = null;
		// VRSettings.enabled is global, so the finally block turns it off again for the other
		// tests.
		VRSettings.enabled = true;
		try {
			Play.Scene(() => {
				new GameObject("Eye").AddComponent<VRClient>();
				var board = new GameObject("Keyboard");
				board.SetActive(false);
				keyboard = board.AddComponent<VRKeyboard>();
				keyboard.preview = new GameObject("Preview").AddComponent<Text>();
				InputField Field(string name, float x, string text, bool password) {
					var box = new GameObject(name);
					box.transform.localPosition = new Vector3(x, 0f, 5f);
					box.AddComponent<BoxCollider>();
					var input = box.AddComponent<InputField>();
					input.text = text;
					if (password) {
						input.contentType = InputField.ContentType.Password;
					}
					var interactable = box.AddComponent<VRTextInteractable>();
					interactable.vrKeyboard = keyboard;
					interactable.scramblePassword = password;
					return input;
				}
				field = Field("Field", 0f, "ab", true);
				plain = Field("Plain", 2f, "xy", false);
			});
			Program.Fire(1f);
			Assert.True(field.isFocused && keyboard.gameObject.activeSelf && keyboard.password);
			// The keyboard opens 140 below the field at (0, 0, 5).
			Assert.Equal(new Vector3(0f, -140f, 5f), keyboard.transform.localPosition);
			// The preview shows one asterisk per character of a password.
			Assert.Equal("**", keyboard.preview.text);
			Program.Fire(0f);
			Assert.Equal(2, field.caretPosition);
			// "\b" removes the last typed character: "ab" + "cd" becomes "abc", then "abce".
			foreach (var key in new[] { "c", "d", "\b", "e" }) {
				keyboard.PressKey(key);
			}
			Assert.Equal("abce", field.text);
			Assert.Equal("****", keyboard.preview.text);

			// The head turns to a second field: touched with the keyboard open, it shows its own text, unmasked.
			VRClient.Client.transform.localRotation = Quaternion.LookRotation(plain.transform.position);
			Program.Fire(1f);
			Assert.Equal("xy", keyboard.preview.text);
			Program.Fire(0f);
			keyboard.PressKey("Done");
			Assert.False(keyboard.gameObject.activeSelf);

			// Outside VR a touch only places the caret at the end and never opens the keyboard.
			VRSettings.enabled = false;
			plain.caretPosition = 0;
			Program.Fire(1f);
			Program.Fire(0f);
			Assert.Equal(2, plain.caretPosition);
			Assert.False(keyboard.gameObject.activeSelf);
		} finally {
			VRSettings.enabled = false;
		}
	}
}
