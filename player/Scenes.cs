using ElvoRa;
using RenreVan;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the game's two scenes in code: the objects, components and inspector values the scene files
/// would hold. The engine wakes their behaviours once a builder returns.
/// </summary>
public static class Scenes {
	/// <summary>
	/// Unity's built-in UI layer. The VR client raycasts only this layer (mask 1 &lt;&lt; 5 = 32).
	/// Make copies a parent's layer onto each new child, so anything built under MenuButtons can be
	/// hit.
	/// </summary>
	const int UILayer = 5;
	static readonly Vector3 ButtonSize = new Vector3(0.5f, 0.15f, 0.05f);

	public static void Register() {
		// The ids are fixed: Splash passes 1 as its next scene, so renumbering here means changing
		// that value too.
		Engine.Register(0, Splash);
		Engine.Register(1, Course);
	}

	/// <summary>Scene 0: a camera and the splash, which loads the course.</summary>
	public static void Splash() {
		Make("Camera", null, Vector3.zero).AddComponent<Camera>();
		Make("Splash", null, Vector3.zero).AddComponent<ESSplash>().nextSceneId = 1;
	}

	/// <summary>Scene 1: the player's rig, the course generator with its terrain, the ball and hole, and the menus.</summary>
	public static void Course() {
		var player = Make("Player", null, Vector3.zero);
		var game = player.AddComponent<Game>();
		var camera = Make("Camera", player.transform, new Vector3(0f, 2f, 0f));
		camera.AddComponent<Camera>();
		camera.AddComponent<VRClient>().InteractableRaycastLayerMask = 1 << UILayer;
		Make("Reticle", camera.transform, Vector3.forward).AddComponent<MeshRenderer>().sharedMaterial = new Material();
		// Built inactive. The client turns it on for fades and hides it again when a fade ends
		// clear, as the course tests show.
		Make("Overlay", camera.transform, Vector3.forward * 0.1f, false).AddComponent<MeshRenderer>().sharedMaterial = new Material();
		Make("Reflections", null, Vector3.zero).AddComponent<QuaveRel.QuaveRel>().reflectionShader = new Material();

		// Scale 3 by 4 gives 12 chunks of 64 cells. With the centre at z 80 they span x -96..96
		// and z 80 ± 128 = -48..208, and the terrain tests depend on these figures.
		var terrain = Make("Terrain", null, new Vector3(0f, 0f, 80f));
		terrain.transform.localScale = new Vector3(3f, 1f, 4f);
		var pt = terrain.AddComponent<ProceduralTerrain>();
		pt.materials = new[] { new Material { name = "Rough" }, new Material { name = "Fairway" }, new Material { name = "Green" }, new Material { name = "Sand" } };
		pt.meshDestination = Make("Course", null, Vector3.zero, false);
		pt.tangents = false;
		pt.generateColliders = true;
		// Four, the same count as the terrain materials above.
		pt.colliderMaterials = new[] { new PhysicMaterial(), new PhysicMaterial(), new PhysicMaterial(), new PhysicMaterial() };
		var generation = terrain.AddComponent<CourseGeneration>();
		generation.mapBackground = new Material { name = "Sky" };
		generation.teeOff = Make("TeeOff", null, Vector3.zero, false).transform;
		var hole = Make("Hole", null, Vector3.zero, false);
		var cup = hole.AddComponent<BoxCollider>();
		cup.isTrigger = true;
		cup.size = new Vector3(0.4f, 0.2f, 0.4f);
		hole.AddComponent<Hole>();
		// The generator and the game share one hole transform, so both see the same placement.
		generation.hole = game.hole = hole.transform;
		var ground = Make("Ground", null, Vector3.zero);
		var floor = ground.AddComponent<BoxCollider>();
		// A 1-high box centred 0.5 down puts its top face at y 0. At 2000 wide it reaches far past
		// the course.
		floor.center = new Vector3(0f, -0.5f, 0f);
		floor.size = new Vector3(2000f, 1f, 2000f);
		generation.ground = ground.transform;
		generation.clouds = Make("Clouds", null, new Vector3(0f, 60f, 80f), false).AddComponent<ParticleSystem>();
		generation.sunLight = Make("Sun", null, Vector3.zero).AddComponent<Light>();
		// The three arrays are listed in the same order, tree then rock, so keep their lengths
		// equal.
		generation.detailObjects = new[] { Scenery("Tree"), Scenery("Rock") };
		generation.detailObjectScales = new[] { new Vector2(3f, 8f), new Vector2(0.5f, 2f) };
		generation.detailObjectRanges = new[] { new Vector2(20f, 60f), new Vector2(10f, 30f) };

		var ball = Make("Ball", null, Vector3.zero, false);
		ball.AddComponent<SphereCollider>().radius = 0.1f;
		// Frozen on every axis, so physics cannot move the ball on its own.
		ball.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
		game.ballHitSfx = ball.AddComponent<AudioSource>();
		game.golfBall = ball.transform;
		game.shotDirection = Make("ShotDirection", null, Vector3.zero, false).transform;
		game.powerBar = Make("PowerBar", camera.transform, new Vector3(0.6f, -0.3f, 1f), false).transform;
		game.powerBarArrow = Make("PowerBarArrow", game.powerBar, Vector3.zero).transform;
		game.golfClub = Make("Club", null, Vector3.zero, false).transform;
		var wind = Make("Wind", player.transform, Vector3.zero);
		game.wind = wind.transform;
		game.windSfx = wind.AddComponent<AudioSource>();
		game.scoreBeam = Make("ScoreBeam", hole.transform, Vector3.zero, false);

		var menu = Make("MenuButtons", null, new Vector3(0f, 2f, 0f), false);
		// Set before any child is made, because Make copies the layer only when a child is
		// created.
		menu.layer = UILayer;
		game.menuButtons = menu.transform;
		game.tipText = Label("Tip", menu.transform, new Vector3(0f, 0.5f, 2f), "Look at the course and click to place the ball.");
		Box("MenuButton", menu.transform, new Vector3(-0.4f, -0.9f, 2f), ButtonSize).AddComponent<VRClickButton>().OnClick = Click(game.OpenMenu);
		game.backButton = Box("Back", menu.transform, new Vector3(0.4f, -0.9f, 2f), ButtonSize, false);
		game.backButton.AddComponent<VRClickButton>().OnClick = Click(game.OnClickBack);
		game.backButtonText = Label("BackText", game.backButton.transform, Vector3.zero, "Back");
		game.endMenu = Make("EndMenu", menu.transform, new Vector3(0f, -0.5f, 2f), false);
		game.scoreText = Label("Score", game.endMenu.transform, new Vector3(0f, 0.3f, 0f), "");
		Box("Next", game.endMenu.transform, Vector3.zero, ButtonSize).AddComponent<VRLookButton>().OnClick = Click(game.NextCourse);

		game.menu = Make("Settings", menu.transform, new Vector3(0f, -0.1f, 2f), false);
		var settings = game.menu.transform;
		Box("Close", settings, new Vector3(0.6f, 0f, 0f), ButtonSize).AddComponent<VRClickButton>().OnClick = Click(game.CloseMenu);
		Box("Credits", settings, new Vector3(0.6f, -0.2f, 0f), ButtonSize).AddComponent<VRClickButton>().OnClick = Click(game.OpenCredits);
		Box("Forum", settings, new Vector3(0.6f, -0.4f, 0f), ButtonSize).AddComponent<VRClickButton>().OnClick = Click(game.OpenForum);
		// Step counts follow Unity's Scrollbar: 0 lets the value move freely, and any other count
		// snaps it to that many positions.
		game.shadowQuality = Bar("ShadowQuality", settings, 0f, 6, game.OnShadowQualityChange);
		game.aaQuality = Bar("AntiAliasing", settings, -0.2f, 4, game.OnAntiAliasingChange);
		game.mouseSensitivity = Bar("MouseSensitivity", settings, -0.4f, 0, game.OnMouseSensitivityChange);
		game.fieldOfView = Bar("FieldOfView", settings, -0.6f, 10, game.OnFieldOfViewChange);
	}

	static GameObject Make(string name, Transform parent, Vector3 position, bool active = true) {
		var g = new GameObject(name);
		if (parent != null) {
			// Local values are kept rather than world ones, so the localPosition set below is
			// relative to the parent.
			g.transform.SetParent(parent, false);
			g.layer = parent.gameObject.layer;
		}
		g.transform.localPosition = position;
		// Activation comes last, after parenting. Objects made inactive stay so until the game
		// turns them on.
		g.SetActive(active);
		return g;
	}

	static GameObject Box(string name, Transform parent, Vector3 position, Vector3 size, bool active = true) {
		var g = Make(name, parent, position, active);
		g.AddComponent<BoxCollider>().size = size;
		return g;
	}

	/// <summary>
	/// Each button gets its own event holding just this one listener.
	/// </summary>
	static UnityEvent Click(UnityAction action) {
		var e = new UnityEvent();
		e.AddListener(action);
		return e;
	}

	static Text Label(string name, Transform parent, Vector3 position, string text) {
		var label = Make(name, parent, position).AddComponent<Text>();
		label.text = text;
		return label;
	}

	/// <summary>A scrollbar and its handle, whose collider spans the bar.</summary>
	static Scrollbar Bar(string name, Transform panel, float y, int steps, UnityAction onChange) {
		var bar = Make(name, panel, new Vector3(-0.2f, y, 0f)).AddComponent<Scrollbar>();
		bar.numberOfSteps = steps;
		// The handle's collider is 1.2 wide so that it covers the whole bar and can be looked at
		// anywhere along it.
		Box(name + "Handle", bar.transform, Vector3.zero, new Vector3(1.2f, 0.15f, 0.05f)).AddComponent<VRScrollHandle>().onChange = Click(onChange);
		return bar;
	}

	/// <summary>A scenery template, kept out of view, that the course generator copies onto the rough.</summary>
	static GameObject Scenery(string name) {
		// At y -1000 the template sits far below the ground's top at 0, out of view.
		var g = Make(name, null, new Vector3(0f, -1000f, 0f));
		g.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = name };
		return g;
	}
}
