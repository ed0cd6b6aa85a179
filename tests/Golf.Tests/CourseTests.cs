using System.Collections.Generic;
using ElvoRa;
using RenreVan;
using UnityEngine;
using Xunit;

/// <summary>The splash, the generated course, its terrain, reflections, overlay fades and the next hole.</summary>
public class CourseTests {
	/// <summary>
	/// The overlay's material, whose _Tint the fades change.
	/// </summary>
	static Material Overlay() => VRClient.Client.transform.Find("Overlay").GetComponent<MeshRenderer>().sharedMaterial;

	[Fact]
	public void J1_SplashLoadsTheCourseAfterSevenAndAHalfSeconds() {
		Engine.Load(0);
		// These two waits fall on either side of the 7.5 s switch to the course.
		Play.Seconds(7.3f);
		Assert.NotNull(Play.Find("Splash"));
		Play.Seconds(0.2f);
		Assert.Null(Play.Find("Splash"));
		Assert.NotNull(Play.Find("Player"));
	}

	[Fact]
	public void J2_CourseIsGeneratedWithTeeAndHoleOnTheGroundThenFadesIn() {
		var game = Play.Course();
		var tee = CourseGeneration.teeOffHeight;
		// The tee marker sits 0.1 above the tee height, and the player sits exactly at it.
		Assert.Equal(tee + 0.1f, Play.Find("TeeOff").transform.position.y, 3);
		Assert.Equal(tee, game.transform.position.y, 3);
		// During loading the reflections refresh almost every frame. After 1.1 s they settle at
		// 0.1.
		Assert.Equal(0.0001f, QuaveRel.QuaveRel.quaveRel.reflectionUpdateDelay);
		Assert.True(Overlay().GetColor("_Tint").a > 0.9f);

		var hole = game.hole;
		// The hole is off so that the ray meets the terrain instead of the cup's box.
		hole.gameObject.SetActive(false);
		Assert.True(Physics.Raycast(new Ray(hole.position + Vector3.up * 50f, Vector3.down), out var ground, 100f, ~0));
		hole.gameObject.SetActive(true);
		Assert.InRange(hole.position.y - ground.point.y, 0.01f, 0.07f);
		// A dot above 0.95 means the hole leans no more than about 18° from the ground's normal.
		Assert.True(Vector3.Dot(hole.forward, ground.normal) > 0.95f);
		Assert.True(ground.collider is MeshCollider);
		Assert.NotNull(Play.Find("Course"));

		var terrain = Play.Find("Terrain").GetComponent<ProceduralTerrain>();
		Assert.NotEqual(default(Color), terrain.materials[0].GetColor("_DiffuseColor"));
		Assert.NotEqual(default(Color), terrain.materials[3].GetColor("_SpecularColor4"));
		Assert.InRange(Play.Find("Terrain").GetComponent<CourseGeneration>().mapBackground.GetFloat("_SunSize"), 0.6f, 0.9f);

		Play.Seconds(1.1f);
		Assert.Equal(0.1f, QuaveRel.QuaveRel.quaveRel.reflectionUpdateDelay);
		Assert.False(VRClient.Client.transform.Find("Overlay").gameObject.activeSelf);
	}

	[Fact]
	public void J20_TerrainHasOneMeshPerUsedMaterialPerChunkWithColliders() {
		Play.Course();
		var terrain = Play.Find("Terrain").GetComponent<ProceduralTerrain>();
		Assert.False(terrain.IsGenerating());
		var course = terrain.meshDestination.transform;
		var slots = new HashSet<(int, int, Material)>();
		var triangles = 0;
		for (var i = 0; i < course.childCount; i++) {
			var part = course.GetChild(i).gameObject;
			var mesh = part.GetComponent<MeshFilter>().sharedMesh;
			Assert.Same(mesh, part.GetComponent<MeshCollider>().sharedMesh);
			Assert.NotEmpty(mesh.triangles);
			triangles += mesh.triangles.Length / 3;
			// The grid spans x -96..96 and z -48..208: chunks of 64 cells.
			var v = (mesh.vertices[0] + mesh.vertices[1] + mesh.vertices[2]) / 3f;
			// The centroid of the first triangle picks the chunk: x -96 gives 0, x 95 gives 2. The
			// set refuses a second mesh of the same material in one chunk.
			Assert.True(slots.Add(((int) (v.x + 96f) / 64, (int) (v.z + 48f) / 64, part.GetComponent<MeshRenderer>().sharedMaterial)));
		}
		// 12 chunks × 64 × 64 cells × 2 triangles = 98304.
		Assert.Equal(12 * 64 * 64 * 2, triangles);
		Assert.All(slots, s => Assert.Contains(s.Item3, terrain.materials));

		terrain.StopGenerating();
		Assert.False(course.GetChild(0).gameObject.activeSelf);
	}

	[Fact]
	public void J20_TerrainWithTwoMaterialsRegeneratesWholeAfterAStopAndALayoutChange() {
		ProceduralTerrain terrain = null;
		var split = false;
		Play.Scene(() => {
			var g = new GameObject("Terrain");
			// A scale of 4 by 1 gives four chunks, so 4 × 64 × 64 × 2 = 32768 triangles.
			g.transform.localScale = new Vector3(4f, 1f, 1f);
			terrain = g.AddComponent<ProceduralTerrain>();
			terrain.materials = new[] { new Material(), new Material() };
			terrain.meshDestination = new GameObject("Course");
			// Blue leads at first (no material of its own); then each chunk is half red, half green.
			terrain.terrainChunkFunction = (x, z) => (float px, float pz, out float d, ref Color c) => {
				d = 0f;
				c = !split ? Color.blue : pz > 0f ? new Color(0f, 1f, 0f, 0f) : new Color(1f, 0f, 0f, 0f);
			};
		});
		void Generate() {
			terrain.UpdateMesh();
			Play.Generating(() => !terrain.IsGenerating());
			Assert.False(terrain.IsGenerating());
			var course = terrain.meshDestination.transform;
			var triangles = 0;
			for (var i = 0; i < course.childCount; i++) {
				var mesh = course.GetChild(i).GetComponent<MeshFilter>().sharedMesh;
				if (course.GetChild(i).gameObject.activeSelf) {
					// There are as many vertices as triangle corners, so no vertex is shared.
					Assert.Equal(mesh.triangles.Length, mesh.vertexCount);
					triangles += mesh.triangles.Length / 3;
				}
			}
			Assert.Equal(4 * 64 * 64 * 2, triangles);
		}

		// Stopped with three chunks shown and the fourth written, then started again at once.
		terrain.UpdateMesh();
		Play.Generating(() => terrain.meshDestination.transform.childCount >= 3);
		terrain.StopGenerating();
		Generate();
		split = true;
		Generate();
	}

	[Fact]
	public void J11_ReflectionsRenderOneFaceAWaitAndBlendIntoTheGlobalTexture() {
		Play.Course();
		var reflections = QuaveRel.QuaveRel.quaveRel;
		var texture = (RenderTexture) Shader.GetGlobalTexture("_ELReflection");
		Assert.Equal(128, texture.width);
		Assert.Equal(new Vector4(1000f, 1f, 1f, 0f), Shader.GetGlobalVector("_ELFogParams"));
		Play.Seconds(0.5f);
		var cube = (RenderTexture) reflections.reflectionShader.GetTexture("_MainCube");
		Assert.True(cube.isCubemap);
		Assert.True(texture.renders > 1);
		// Each blit into the global texture follows six cube faces, and the cube may be up to one
		// set of six ahead.
		Assert.InRange(cube.renders - 6 * texture.renders, 0, 6);
		Assert.Equal(0.1f, reflections.reflectionShader.GetFloat("_Alpha"), 4);

		reflections.reflectionUpdateDelay = 1.4f;
		Play.Seconds(0.2f);
		var faces = cube.renders;
		Play.Seconds(1f);
		Assert.InRange(cube.renders - faces, 4, 6);

		// Turned off and on again, it makes new textures and goes on refreshing them.
		reflections.reflectionUpdateDelay = 0.1f;
		reflections.gameObject.SetActive(false);
		reflections.gameObject.SetActive(true);
		Play.Seconds(0.3f);
		Assert.NotSame(cube, reflections.reflectionShader.GetTexture("_MainCube"));

		reflections.fogColor = Color.blue;
		reflections.ApplySettings();
		Assert.Equal(Color.blue, Shader.GetGlobalColor("_ELFogColor"));
	}

	[Fact]
	public void J13_OverlayTogglesTakesATextureAndFadesWithACallback() {
		Play.Course();
		var client = VRClient.Client;
		var overlay = client.transform.Find("Overlay").gameObject;
		client.ToggleOverlay(true);
		Assert.True(overlay.activeSelf);
		var texture = new RenderTexture(4, 4, 0, RenderTextureFormat.ARGB32);
		client.SetOverlay(texture, Color.blue);
		Assert.Same(texture, Overlay().GetTexture("_MainTex"));

		// A new fade takes the place of a running one: one callback.
		var finished = 0;
		client.LerpOverlayColor(Color.black, Color.clear, 2f, () => finished++);
		// This fade replaces the 2 s one. At 0.25 s into 0.5 s, clear to white puts r near 0.5.
		client.LerpOverlayColor(Color.clear, Color.white, 0.5f, () => finished++);
		Play.Seconds(0.25f);
		Assert.InRange(Overlay().GetColor("_Tint").r, 0.4f, 0.6f);
		Assert.Equal(0, finished);
		Play.Seconds(0.3f);
		Assert.Equal(1, finished);
		Assert.Equal(Color.white, Overlay().GetColor("_Tint"));
		Assert.True(overlay.activeSelf);

		client.LerpOverlayColor(Color.white, Color.clear, 0.1f, null);
		Play.Seconds(0.2f);
		// A fade that ends clear hides the overlay.
		Assert.False(overlay.activeSelf);
	}

	[Fact]
	public void J7_NextHoleFadesToBlackLoadsTheCourseAgainAndFadesIn() {
		var game = Play.Course();
		game.NextCourse();
		Play.Seconds(0.5f);
		// Halfway to black after 0.5 s. By 1.1 s a new game has replaced the old one.
		Assert.InRange(Overlay().GetColor("_Tint").a, 0.4f, 0.6f);
		Play.Seconds(0.6f);
		Assert.NotSame(game, Game.game);
		Assert.Equal(Color.black, Overlay().GetColor("_Tint"));
		Play.Aiming();
		Play.Seconds(1.1f);
		Assert.False(VRClient.Client.transform.Find("Overlay").gameObject.activeSelf);
	}
}
