/*
 * Each test loads the course through Play and then steers the game only with Program's aim, look
 * and fire commands and by stepping frames. It checks the game's state number, which objects are
 * active, texts and saved preferences. As the asserts show, state 0 is aiming, 1 has the ball and
 * power bar shown, and 2 is a shot in flight. Settings and the score tally persist through
 * PlayerPrefs, so a reload of scene 1 within a test sees what earlier steps saved.
 */
using System;
using System.IO;
using RenreVan;
using UnityEngine;
using Xunit;

/// <summary>A turn of golf from the player's commands: placing, shooting, going back, sinking, settings and the menu.</summary>
public class PlayTests {
	/// <summary>
	/// Presses on a slider handle, turns the view and lets go. The look amount is divided by the
	/// mouse sensitivity read before the drag starts, so that a given degrees value moves the
	/// handle by the same amount whatever sensitivity is set.
	/// </summary>
	static void Drag(string handle, float degrees) {
		Program.Aim(handle);
		Program.Fire(1f);
		Program.Look(degrees / VRClient.Client.MouseSensitivity, 0f);
		Program.Fire(0f);
	}

	/// <summary>Waits for near full power and shoots.</summary>
	static void Shoot(Game game) {
		// The arrow sweeps between about -50 and 50, as J4 measures, so above 45 is the top of its
		// swing; Until's default of 30 seconds bounds the wait.
		Play.Until(() => game.powerBarArrow.localPosition.y > 45f);
		Play.Click();
	}

	[Fact]
	public void J3_AClickOffTheButtonsShowsTheBallPowerBarAndClub() {
		var game = Play.Course();
		var eye = Camera.main.transform.position;
		// No aim is set after loading, so this click lands off the menu buttons.
		Play.Click();
		Assert.Equal(1, game.state);
		Assert.Equal(eye.y - 1.9f, game.golfBall.position.y, 3);
		Assert.True(game.golfBall.gameObject.activeSelf && game.powerBar.gameObject.activeSelf);
		Assert.True(game.golfClub.gameObject.activeSelf && game.backButton.activeSelf);
		Assert.Equal("Click to shoot.", game.tipText.text);
	}

	[Fact]
	public void J4_AShotFliesRollsAndStopsThenThePlayerStandsBesideTheBallFacingTheHole() {
		var game = Play.Course();
		// Faces away from the hole, which lies ahead, so the shot cannot roll into the cup.
		Program.Look(180f / VRClient.Client.MouseSensitivity, 0f);
		Play.Click();
		// Sixty frames are one second at Play's 60 steps per second, long enough for the arrow to
		// reach both ends of its range.
		float low = 100f, high = -100f;
		for (var i = 0; i < 60; i++) {
			Engine.Step();
			low = Math.Min(low, game.powerBarArrow.localPosition.y);
			high = Math.Max(high, game.powerBarArrow.localPosition.y);
		}
		Assert.InRange(low, -50f, -47f);
		Assert.InRange(high, 47f, 50f);

		var tee = game.golfBall.position;
		Shoot(game);
		Assert.Equal(2, game.state);
		Assert.True(game.ballHitSfx.isPlaying);
		Play.Seconds(1f);
		Assert.True(game.golfBall.position.y > tee.y + 1f);
		Play.Until(() => game.state == 0);
		var ball = game.golfBall.position;
		Assert.True((ball - tee).magnitude > 10f);
		// Height is dropped so that both checks are horizontal: the player stands one unit from
		// the ball at right angles to the line to the hole.
		var toHole = game.hole.position - ball;
		toHole.y = 0f;
		var beside = game.transform.position - ball;
		Assert.Equal(1f, beside.magnitude, 3);
		Assert.Equal(0f, Vector3.Dot(beside, toHole.normalized), 3);
		Assert.True(Vector3.Dot(game.menuButtons.forward, toHole.normalized) > 0.999f);
		Assert.True(game.menuButtons.gameObject.activeSelf);

		// Back after the first shot leaves the ball where it stopped, once the menu has followed the player (each second).
		Play.Seconds(1f);
		// In state 0 a click shows the ball again (state 1), which gives Back something to undo.
		Play.Click();
		Program.Aim("Back");
		Play.Click();
		Assert.Equal(0, game.state);
		Assert.True(game.golfBall.gameObject.activeSelf);
	}

	[Fact]
	public void J5_BackBeforeTheFirstShotHidesTheBallAgain() {
		var game = Play.Course();
		var tip = game.tipText.text;
		Play.Click();
		Program.Aim("Back");
		Play.Click();
		Assert.Equal(0, game.state);
		Assert.False(game.golfBall.gameObject.activeSelf || game.backButton.activeSelf || game.powerBar.gameObject.activeSelf);
		Assert.Equal(tip, game.tipText.text);
	}

	[Fact]
	public void J6_SinkingScoresTheShotsKeepsTheAverageAndShowsTheEndMenu() {
		var game = Play.Course();
		// Seeds a saved tally of 1 hole in 7 shots. After this one-shot hole it reads 2:8, and 8
		// shots over 2 holes averages 4, which is shown as Par.
		PlayerPrefs.SetString("c", "1:7");
		Play.Click();
		Shoot(game);
		Play.Seconds(0.1f);
		// The ball is stopped just after the shot and put one unit above the cup, so it drops in
		// whatever the aim.
		game.golfBall.GetComponent<Rigidbody>().velocity = Vector3.zero;
		game.golfBall.position = game.hole.position + Vector3.up;
		Play.Until(() => game.endMenu.activeSelf);
		var nl = Environment.NewLine;
		Assert.Equal("You scored HOLE IN ONE!" + nl + "Holes Played: 2" + nl + "Average Score: Par.", game.scoreText.text);
		Assert.Equal("2:8", PlayerPrefs.GetString("c"));
		Assert.False(game.golfBall.gameObject.activeSelf || game.tipText.gameObject.activeSelf);
		Assert.True(game.scoreBeam.activeSelf);
		// While the end menu is up, asking for the settings menu leaves it closed.
		game.OpenMenu();
		Assert.False(game.menu.activeSelf);

		// Once a round is saved, the reloaded course reaches aiming with the tip hidden.
		Engine.Load(1);
		Assert.False(Play.Aiming().tipText.gameObject.activeSelf);
	}

	[Fact]
	public void J8_EachSettingAppliesIsSavedAndIsRestoredByTheNextCourse() {
		var game = Play.Menu();
		Assert.True(game.menu.activeSelf);
		Assert.Equal(0.2f, game.shadowQuality.value, 4);
		Assert.Equal(0f, game.aaQuality.value);
		Assert.Equal(0.2f, game.mouseSensitivity.value, 4);
		Assert.Equal(1f, game.fieldOfView.value);

		Drag("ShadowQualityHandle", 12f);
		Drag("AntiAliasingHandle", 12f);
		Drag("MouseSensitivityHandle", 3f);
		Drag("FieldOfViewHandle", -12f);
		// Twelve degrees on each quality handle gives level 2 and 2x antialiasing, 3 degrees takes
		// sensitivity to 6, and -12 on field of view saves fv 8, so 60 + 8/9·30 ≈ 86.67 degrees.
		Assert.Equal(2, QualitySettings.GetQualityLevel());
		Assert.Equal(2, QualitySettings.antiAliasing);
		Assert.Equal(6f, VRClient.Client.MouseSensitivity, 3);
		Assert.Equal(60f + 8f / 9f * 30f, Camera.main.fieldOfView, 3);
		Assert.Equal(8, PlayerPrefs.GetInt("fv"));
		Program.Aim("Close");
		Play.Click();
		Assert.Equal(0, game.state);
		Assert.False(game.menu.activeSelf);

		// Quality is reset by hand so that the checks after the reload show the course restoring
		// it from saved preferences by its first frame.
		QualitySettings.SetQualityLevel(0);
		QualitySettings.antiAliasing = 0;
		Engine.Load(1);
		Engine.Step();
		Assert.Equal(2, QualitySettings.GetQualityLevel());
		Assert.Equal(2, QualitySettings.antiAliasing);
		Assert.Equal(6f, VRClient.Client.MouseSensitivity, 3);
		Assert.Equal(60f + 8f / 9f * 30f, Camera.main.fieldOfView, 3);

		// A field of view saved on its own is restored too.
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetInt("fv", 3);
		Engine.Load(1);
		Engine.Step();
		// Saved fv 3 gives 60 + 3/9·30 = 70 degrees.
		Assert.Equal(70f, Camera.main.fieldOfView, 3);
	}

	[Fact]
	public void J9_CreditsAndForumOpenTheirAddresses() {
		Play.Menu();
		var shown = new StringWriter();
		var console = Console.Out;
		// Output is captured so the open line each button writes can be checked; the finally block
		// puts the console back even when a click fails.
		Console.SetOut(shown);
		try {
			Program.Aim("Credits");
			Play.Click();
			Program.Aim("Forum");
			Play.Click();
		} finally {
			Console.SetOut(console);
		}
		Assert.Contains("open https://quarilio.example/" + Environment.NewLine, shown.ToString());
		Assert.Contains("open https://quarilio.example/forum/index.php?board=4.0", shown.ToString());
	}

	[Fact]
	public void J10_WindGustsNearbyAndTheOpenMenuFollowsThePlayer() {
		var game = Play.Course();
		// Moves the player 5 units (3 by 4) from the start before waiting up to 60 seconds for a
		// gust.
		game.transform.position += new Vector3(3f, 0f, 4f);
		Play.Until(() => game.windSfx.isPlaying, 60f);
		Assert.InRange(game.wind.localPosition.magnitude, 0f, 17.4f);
		// Just over a second lets the menu's once-a-second follow run, after which it sits at the
		// camera.
		Play.Seconds(1.1f);
		Assert.Equal(Camera.main.transform.position, game.menuButtons.position);
	}
}
