using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the engine's one static world for the tests, through the player's own scenes and commands.</summary>
static class Play {
	[ModuleInitializer]
	internal static void Start() {
		Environment.SetEnvironmentVariable("PLAYERPREFS", Path.GetTempFileName());
		Scenes.Register();
	}

	public static void Seconds(float seconds) {
		for (var i = 0; i < Math.Round(seconds * 60f); i++) {
			Engine.Step();
		}
	}

	public static void Until(Func<bool> done, float seconds = 30f) {
		for (var i = 0; i < seconds * 60f && !done(); i++) {
			Engine.Step();
		}
		Assert.True(done());
	}

	/// <summary>Loads a test's own scene.</summary>
	public static void Scene(Action build) {
		Input.SetAxis("Fire1", 0f);
		Engine.Register(99, build);
		Engine.Load(99);
	}

	/// <summary>Loads the course with no saved preferences and waits until the game is aiming.</summary>
	public static Game Course() {
		Input.SetAxis("Fire1", 0f);
		PlayerPrefs.DeleteAll();
		Engine.Load(1);
		return Aiming();
	}

	/// <summary>Steps frames until the game aims.</summary>
	public static Game Aiming() {
		Generating(() => Game.game.state == 0);
		Assert.Equal(0, Game.game.state);
		return Game.game;
	}

	/// <summary>Steps up to 5000 frames until done, giving the terrain's worker thread real time meanwhile.</summary>
	public static void Generating(Func<bool> done) {
		for (var i = 0; i < 5000 && !done(); i++) {
			Engine.Step();
			Thread.Sleep(1);
		}
	}

	/// <summary>Opens the settings once the menu has followed the player onto the tee.</summary>
	public static Game Menu() {
		var game = Course();
		Seconds(1f);
		Program.Aim("MenuButton");
		Click();
		return game;
	}

	public static void Click() {
		Program.Fire(1f);
		Program.Fire(0f);
	}

	public static GameObject Find(string name) => GameObject.Find(name);
}
