/*
 * Builds one flat triangle with upward normals and u along x, then checks the tangent that
 * TangentSolver computes at its x vertex.
 */
using System.Collections.Generic;
using ElvoRa;
using UnityEngine;
using Xunit;

public class TangentSolverTests {
	static Vector4 Tangent(float vSign) {
		var mesh = new Mesh();
		mesh.SetVertices(new List<Vector3> { Vector3.zero, new Vector3(1f, 0f, 0f), Vector3.forward });
		mesh.SetNormals(new List<Vector3> { Vector3.up, Vector3.up, Vector3.up });
		// Flipping v's sign mirrors the mapping, so only the handedness in w should change.
		mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, vSign) };
		mesh.SetTriangles(new List<int> { 0, 2, 1 }, 0);
		TangentSolver.SolveTangents(mesh);
		Assert.Equal(3, mesh.tangents.Length);
		return mesh.tangents[1];
	}

	[Fact]
	public void J21_TangentRunsAlongUWithTheHandednessOfV() {
		var t = Tangent(1f);
		Assert.Equal(1f, t.x, 4);
		Assert.Equal(0f, t.y, 4);
		Assert.Equal(0f, t.z, 4);
		Assert.Equal(-1f, t.w);
		Assert.Equal(1f, Tangent(-1f).w);
	}
}
