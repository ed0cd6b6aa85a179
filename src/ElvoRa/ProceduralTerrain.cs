/*
 * Builds a flat grid of height-field terrain chunks on a worker thread and turns them into Unity
 * meshes on the main thread. UpdateMesh starts a coroutine that sizes the grid from the
 * transform's scale and launches updateMeshThread. The coroutine then uploads each chunk once the
 * thread's progress counter has reached it, one chunk per frame. Both sides share the per-chunk,
 * per-material buffers and that counter. StopGenerating and OnDestroy zero the grid size so the
 * thread's loops end, then join it.
 */
using System;
using System.Collections;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using System.Collections.Generic;

/// <summary>
/// Samples the height at (x, z) into distance. The colour passed by ref carries over between calls,
/// and this class picks a material from its strongest channel.
/// </summary>
public delegate void ProceduralTerrainFunction(float x, float z, out float distance, ref Color material);
/// <summary>
/// Returns the terrain function to use for one chunk, given the chunk's centre in x and z.
/// </summary>
public delegate ProceduralTerrainFunction ProceduralTerrainChunkFunction(float x, float z);
public delegate void ProceduralGeometryFunction(float x, float y, float z, out float distance, out int material);
public delegate ProceduralGeometryFunction ProceduralGeometryChunkFunction(float x, float y, float z);


namespace ElvoRa {
	
public class ProceduralTerrain : MonoBehaviour {
	/// <summary>
	/// Cells per chunk side. One chunk's mesh for one material holds at most 64 × 64 cells × 6
	/// vertices = 24576 vertices, within 16-bit index range.
	/// </summary>
	public const int CHUNK_SIZE = 64;

	public GameObject meshDestination;
	/// <summary>
	/// Only the first four can be chosen, one per colour channel r, g, b, a. When colliders are on,
	/// colliderMaterials is indexed the same way and needs an entry for each material used.
	/// </summary>
	public UnityEngine.Material[] materials;
	public float voxelSize = 1.0f;
	/// <summary>
	/// Finite-difference step for normals, as a fraction of voxelSize: 1 × 0.5 samples heights 0.5
	/// units away.
	/// </summary>
	public float normalEpsilon = 0.5f;
	public bool tangents = true;
	public bool receiveShadows = true;
	public ShadowCastingMode castShadows = ShadowCastingMode.On;
	public bool useLightProbes = true;
	public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
	public bool generateColliders = false;
	public PhysicMaterial[] colliderMaterials;

	/// <summary>
	/// Milliseconds the worker sleeps after each chunk.
	/// </summary>
	public int generationDelay = 0;
	/// <summary>
	/// Must be set before UpdateMesh. Both it and the functions it returns run on the worker
	/// thread.
	/// </summary>
	public ProceduralTerrainChunkFunction terrainChunkFunction = null;
	ProceduralTerrainFunction terrainFunction = null;
	
	/// <summary>
	/// Set by ResizeView. Zeroing both also ends the worker's loops, which reread them on each
	/// pass.
	/// </summary>
	int widthInChunks = 0, lengthInChunks = 0;
	/// <summary>
	/// Index of the last chunk the worker has finished, or -1 before the first; the coroutine
	/// uploads chunks up to it.
	/// </summary>
	int generationProgress = 0;
	
	/// <summary>
	/// Indexed chunk + material × chunkCount and kept across runs, so a run with the same layout
	/// reuses meshes and objects.
	/// </summary>
	MeshFilter[] oldMeshes = null;
	
	bool updatingMesh = false;
	
	/// <summary>
	/// Copied on the main thread, because the worker can't read transform.
	/// </summary>
	Vector3 worldOrigin;
	
	// vertices[chunkid][materialid]
	List<Vector3>[][] bvertices = null;
	/// <summary>
	/// Filled by the worker and emptied by the coroutine after upload; the lists keep their
	/// capacity for the next run.
	/// </summary>
	List<Vector3>[][] bnormals = null;
	List<Color>[][] bcolors = null;
	List<int>[][] btriangles = null;
	
	Thread thread;
	
	void OnDestroy () {
		if (thread != null) {
			widthInChunks = 0; // stop previous thread's computation, if any
			lengthInChunks = 0;
			updatingMesh = false;
			// Waits for the worker, which stops after its current chunk and delay, before its
			// meshes are destroyed.
			thread.Join();
		}
		if (oldMeshes != null) {
			for (int i = 0; i < oldMeshes.Length; i++) {
				MeshFilter mo = oldMeshes[i];
				if (mo != null) {
					Destroy(mo.sharedMesh);
					Destroy(mo.gameObject);
				}
			}
		}
	}
	
	public void	UpdateMesh () {
		StartCoroutine(UpdateMesh_BE()); // begin execution
	}
	
	IEnumerator	UpdateMesh_BE () {
		int i;
	
		if (updatingMesh) {
			yield break;
		}
		updatingMesh = true;
		
		ResizeView();
		
		int newLen = widthInChunks * lengthInChunks;
		
		// Buffers are reallocated only when the chunk count changes; otherwise the worker clears
		// and refills the existing lists.
		if ((bvertices == null) || (bvertices.Length != newLen)) {
			// discard old cached vertices
			bvertices = new List<Vector3>[newLen][];
			bnormals = new List<Vector3>[newLen][];
			bcolors = new List<Color>[newLen][];
			btriangles = new List<int>[newLen][];
		}
		
		// now we cache the values on the CPU
		worldOrigin = transform.position;
		
		generationProgress = -1;
		thread = new Thread(updateMeshThread);
		thread.Start();
		
		// With a 2 × 2 grid and 2 materials, newLen is 4 and mLen is 8, and chunk 3's second
		// material sits at 3 + 1 × 4 = 7.
		int nMaterials = materials.Length;
		int mLen = newLen * nMaterials;
		
		bool newGO = false;
		
		// A different layout discards every old mesh. The same layout only hides them until their
		// chunk is refilled.
		if ((oldMeshes == null) || (oldMeshes.Length != mLen)) {
			if (oldMeshes != null) {
				for (i = 0; i < oldMeshes.Length; i++) {
					MeshFilter m = oldMeshes[i];
					if (m != null) {
						Destroy(m.sharedMesh);
						Destroy(m.gameObject);
					}
				}
			}
			oldMeshes = new MeshFilter[mLen];
			newGO = true;
		} else {
			for(i = 0; i < oldMeshes.Length; i++) {
				if (oldMeshes[i] != null) {
					oldMeshes[i].gameObject.SetActive(false);
				}
			}
		}
		

		// wait for next meshes
		int lid = 0;
		// Polls the worker's counter each frame and uploads at most one chunk per frame.
		// StopGenerating ends the loop through updatingMesh.
		while (updatingMesh && (lid < newLen)) {
			if (lid <= generationProgress) {
				int id = lid++;
				for (int m = 0; m < nMaterials; m++) {
					// A material with no cells in this chunk gets no mesh, and a reused object for
					// it stays hidden.
					if (btriangles[id][m].Count == 0) {
						continue;
					}
					Mesh mesh;
					bool newMesh;
					if (newGO) {
						mesh = new Mesh();
						newMesh = true;
					} else {
						MeshFilter mf = oldMeshes[id + m * newLen];
						if (mf == null) {
							mesh = new Mesh();
							newMesh = true;
						} else {
							mesh = mf.sharedMesh;
							// Cleared so the old triangles don't refuse fewer vertices.
							mesh.Clear();
							newMesh = false;
						}
					}
		
					List<Vector3> va = bvertices[id][m];
					// Vertices are set before triangles so the indices refer to existing vertices.
					mesh.SetVertices(va);
					va.Clear();
					
					List<Color> ca = bcolors[id][m];
					mesh.SetColors(ca);
					ca.Clear();
					
					List<int> ta = btriangles[id][m];
					mesh.SetTriangles(ta, 0);
					ta.Clear();
					
					mesh.RecalculateBounds();
					
					va = bnormals[id][m];
					mesh.SetNormals(va);
					va.Clear();

					if (tangents) {
						TangentSolver.SolveTangents(mesh);
					}
					
					mesh.UploadMeshData(false); // makeNoLongerReadable = false
	
					if (newMesh) {
						GameObject meshObj = new GameObject();
						MeshFilter mof = meshObj.AddComponent<MeshFilter>();
						mof.sharedMesh = mesh;
		
						MeshRenderer mr = meshObj.AddComponent<MeshRenderer>();
						mr.useLightProbes = useLightProbes;
						mr.reflectionProbeUsage = reflectionProbeUsage;
						mr.shadowCastingMode = castShadows;
						mr.receiveShadows = receiveShadows;
						mr.sharedMaterial = materials[m];
		
						if (generateColliders) {
							MeshCollider mc = meshObj.AddComponent<MeshCollider>();
							mc.sharedMesh = mesh;
							mc.sharedMaterial = colliderMaterials[m];
						}
						
						// put all of the object's meshes in one gameObject
						meshObj.transform.SetParent(meshDestination.transform, true);
						
						oldMeshes[id + m * newLen] = mof;
					} else {
						oldMeshes[id + m * newLen].gameObject.SetActive(true);
					}
				}
			}
			yield return null;
		}
		
		updatingMesh = false;
	}
	
	void updateMeshThread () {
		// Normal sampling step in world units.
		float e = voxelSize * normalEpsilon;
		
		// Centres the grid on worldOrigin and shifts it half a voxel. With 2 × 2 chunks and
		// voxelSize 1, the offset is 64 - 0.5 = 63.5 in x and z, so the outer vertices span
		// exactly ±64 around the origin.
		Vector3 offset = (new Vector3(widthInChunks, 0, lengthInChunks) * CHUNK_SIZE * voxelSize) / 2.0f;
		float h = voxelSize * 0.5f;
		offset -= Vector3.one * h;
		
		// Passed by ref through every sample. The terrain function may leave it unchanged, so a
		// value can persist from an earlier cell or chunk.
		Color c = Color.white;
		
		int nMaterials = materials.Length;
		
		float d;
		
		Vector3 v1, v2, v3, v4, n1, n2, n3, n4;
		
		Color m1, m2, m3, m4;
		
		int mid;
		
		// Counts in the order the coroutine reads: z rows outer, x inner, so cid = z ×
		// widthInChunks + x.
		int cid = -1;

		for(int z = 0; z < lengthInChunks; z++) {
			for (int x = 0; x < widthInChunks; x++) {
				Vector3 cp = (worldOrigin + new Vector3(x, 0, z) * voxelSize * CHUNK_SIZE) - offset;
				Vector3 c2 = (cp + Vector3.one * voxelSize * CHUNK_SIZE / 2);
				
				terrainFunction = terrainChunkFunction(c2.x, c2.z);
				
				cid++;
				
				List<Vector3>[] mv = bvertices[cid];
				List<Vector3>[] mn = null;
				List<Color>[] mc;
				List<int>[] mta;

				// The first use of this slot allocates one list set per material.
				if (mv == null) {
					// allocate materials
					bvertices[cid] = mv = new List<Vector3>[nMaterials];
					bnormals[cid] = mn = new List<Vector3>[nMaterials];
					bcolors[cid] = mc = new List<Color>[nMaterials];
					btriangles[cid] = mta = new List<int>[nMaterials];
					for (int i = 0; i < nMaterials; i++) {
						mv[i] = new List<Vector3>();
						mn[i] = new List<Vector3>();
						mc[i] = new List<Color>();
						mta[i] = new List<int>();
					}
				} else {
					mn = bnormals[cid];
					mc = bcolors[cid];
					mta = btriangles[cid];
					// A stopped run can leave a chunk's lists unuploaded; they start empty again.
					for (int i = 0; i < nMaterials; i++) {
						mv[i].Clear();
						mn[i].Clear();
						mc[i].Clear();
						mta[i].Clear();
					}
				}
				
				for (int x2 = 0; x2 < CHUNK_SIZE; x2++) {
					for (int z2 = 0; z2 < CHUNK_SIZE; z2++) {
						// v is the cell centre. Its corners sit half a voxel away: v1 at (-x, -z),
						// v2 at (+x, -z), v3 at (-x, +z) and v4 at (+x, +z).
						Vector3 v = cp + new Vector3(x2, 0, z2) * voxelSize;
						
						v1 = v;
						v1.x -= h;
						v1.z -= h;
						terrainFunction(v1.x, v1.z, out d, ref c);
						v1.y = d;
						m1 = c;
						// Forward differences: (h - h(x+e), e, h - h(z+e)) is the upward normal of
						// the height field before normalising, so flat ground gives (0, 1, 0).
						n1 = new Vector3(d, e, d);
						terrainFunction(v1.x + e, v1.z, out d, ref c);
						n1.x -= d;
						terrainFunction(v1.x, v1.z + e, out d, ref c);
						n1.z -= d;
						n1.Normalize();
						
						v2 = v;
						v2.x += h;
						v2.z -= h;
						terrainFunction(v2.x, v2.z, out d, ref c);
						v2.y = d;
						m2 = c;
						n2 = new Vector3(d, e, d);
						terrainFunction(v2.x + e, v2.z, out d, ref c);
						n2.x -= d;
						terrainFunction(v2.x, v2.z + e, out d, ref c);
						n2.z -= d;
						n2.Normalize();

						v3 = v;
						v3.x -= h;
						v3.z += h;
						terrainFunction(v3.x, v3.z, out d, ref c);
						v3.y = d;
						m3 = c;
						n3 = new Vector3(d, e, d);
						terrainFunction(v3.x + e, v3.z, out d, ref c);
						n3.x -= d;
						terrainFunction(v3.x, v3.z + e, out d, ref c);
						n3.z -= d;
						n3.Normalize();

						v4 = v;
						v4.x += h;
						v4.z += h;
						terrainFunction(v4.x, v4.z, out d, ref c);
						v4.y = d;
						m4 = c;
						n4 = new Vector3(d, e, d);
						terrainFunction(v4.x + e, v4.z, out d, ref c);
						n4.x -= d;
						terrainFunction(v4.x, v4.z + e, out d, ref c);
						n4.z -= d;
						n4.Normalize();
						
						// determine the material the "stretched-voxel" is made of
						mid = 0;
						if (nMaterials > 1) {
							float max = c.r;
							float cur = c.g;
							if (cur > max) {
								max = cur;
								mid = 1;
							}
							cur = c.b;
							if (nMaterials > 2 && cur > max) {
								max = cur;
								mid = 2;
							}
							cur = c.a;
							if (nMaterials > 3 && cur > max) {
								max = cur;
								mid = 3;
							}
						}

						// add the vertices
												
						List<Vector3> va = mv[mid];
						List<Vector3> vn = mn[mid];
						List<Color> vc = mc[mid];
						List<int> vt = mta[mid];
						// Six unshared vertices per cell form triangles v3-v2-v1 and v3-v4-v2,
						// clockwise seen from above, so they face up in Unity.
						int trid = va.Count;
						
						vt.Add(trid++);
						va.Add(v3);
						vc.Add(m3);
						vn.Add(n3);
						
						vt.Add(trid++);
						va.Add(v2);
						vc.Add(m2);
						vn.Add(n2);
						
						vt.Add(trid++);
						va.Add(v1);
						vc.Add(m1);
						vn.Add(n1);

						vt.Add(trid++);
						va.Add(v3);
						vc.Add(m3);
						vn.Add(n3);
						
						vt.Add(trid++);
						va.Add(v4);
						vc.Add(m4);
						vn.Add(n4);
						
						vt.Add(trid++);
						va.Add(v2);
						vc.Add(m2);
						vn.Add(n2);
					}
				}
				// Published after this chunk's lists are filled; the coroutine reads only chunks
				// up to this index.
				generationProgress = cid;
				if (generationDelay > 0) {
					Thread.Sleep(generationDelay);
				}
			}
		}
		generationProgress = cid;
	}
	
	public bool IsGenerating () {
		return updatingMesh;
	}
	
	public void StopGenerating () {
		// Zeroing the size ends the worker's loops after its current chunk. Meshes are hidden
		// rather than destroyed, so a later run with the same layout reuses them.
		widthInChunks = 0; // stop previous thread's computation, if any
		lengthInChunks = 0;
		updatingMesh = false;
		StopAllCoroutines();
		if (thread != null) {
			thread.Join();
		}
		
		if (oldMeshes != null) {
			for (int i = 0; i < oldMeshes.Length; i++) {
				if (oldMeshes[i] != null) {
					oldMeshes[i].gameObject.SetActive(false);
				}
			}
		}
	}
	
	public void ResizeView () {
		Vector3 size = transform.localScale;
		// Each started unit of scale is one chunk: scale 2.3 gives 3, and 0 or a negative scale
		// gives 1.
		widthInChunks = Mathf.Max(1, (int) Mathf.Ceil(size.x));
		lengthInChunks = Mathf.Max(1, (int) Mathf.Ceil(size.z));
	}
	
	public void OnDrawGizmosSelected () {
		Gizmos.color = Color.blue;
		ResizeView();
		// Outlines the generated area, 1 unit tall and centred on the transform, matching where
		// the worker's offset places the grid.
		Vector3 size = new Vector3((widthInChunks * CHUNK_SIZE) * voxelSize, 1, (lengthInChunks * CHUNK_SIZE) * voxelSize);
		Gizmos.DrawWireCube(transform.position, size);
	}
}
}
