using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using RenreVan;
using UnityEngine;

/// <summary>
/// The start: loads the splash and plays the game from typed commands, one a line, in place of the
/// mouse. Frames run only inside a command, 60 a second of real time.
/// </summary>
public static class Program {
	const string Usage = "commands: wait S, mouse X Y, aim NAME, press, release, click, quit";

	public static void Main() {
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Scenes.Register();
		Engine.Load(0);
		Console.WriteLine(Usage);
		string line;
		while ((line = Console.ReadLine()) != null) {
			var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) {
				continue;
			}
			if (words[0] == "quit") {
				break;
			}
			try {
				switch (words[0]) {
					case "wait": Run((int) Math.Round(float.Parse(words[1]) * 60f)); break;
					case "mouse": Look(float.Parse(words[1]), float.Parse(words[2])); break;
					case "aim": Aim(words[1]); break;
					case "press": Fire(1f); break;
					case "release": Fire(0f); break;
					case "click": Fire(1f); Fire(0f); break;
					default: Console.WriteLine(Usage); continue;
				}
			} catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) {
				Console.WriteLine(Usage);
				continue;
			}
			Report();
		}
		// The Unity player writes the preferences when it quits.
		PlayerPrefs.Save();
	}

	static void Run(int frames) {
		var clock = Stopwatch.StartNew();
		for (var i = 1; i <= frames; i++) {
			Engine.Step();
			var ahead = TimeSpan.FromSeconds(i / 60.0) - clock.Elapsed;
			if (ahead > TimeSpan.Zero) {
				Thread.Sleep(ahead);
			}
		}
	}

	public static void Look(float x, float y) {
		Input.SetAxis("Mouse X", x);
		Input.SetAxis("Mouse Y", y);
		Run(1);
		Input.SetAxis("Mouse X", 0f);
		Input.SetAxis("Mouse Y", 0f);
	}

	public static void Fire(float down) {
		Input.SetAxis("Fire1", down);
		Run(1);
	}

	/// <summary>One frame of the mouse movement that turns the camera onto the named active object.</summary>
	public static void Aim(string name) {
		var target = GameObject.Find(name);
		var client = VRClient.Client;
		if (target == null || client == null) {
			Console.WriteLine("nothing active is named " + name);
			return;
		}
		var to = target.transform.position - client.transform.position;
		var pitch = (float) (-Math.Atan2(to.y, Math.Sqrt(to.x * to.x + to.z * to.z)) * 180.0 / Math.PI);
		var yaw = (float) (Math.Atan2(to.x, to.z) * 180.0 / Math.PI);
		var angles = client.transform.localEulerAngles;
		Look(Mathf.DeltaAngle(angles.y, yaw) / client.MouseSensitivity, Mathf.DeltaAngle(pitch, angles.x) / client.MouseSensitivity);
	}

	static void Report() {
		var game = Game.game;
		var viewed = VRClient.Client == null ? null : VRClient.Client.ViewedObject;
		var ball = game == null || !game.golfBall.gameObject.activeInHierarchy ? "hidden"
			: string.Format("{0:F2} {1:F2} {2:F2}", game.golfBall.position.x, game.golfBall.position.y, game.golfBall.position.z);
		Console.WriteLine("state {0}, view {1}, ball {2}", game == null ? "-" : game.state.ToString(), viewed == null ? "-" : viewed.name, ball);
	}
}
