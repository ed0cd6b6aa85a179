/*
 * Waits 7.4 seconds after the scene starts, then loads the scene with build index nextSceneId.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ESSplash : MonoBehaviour {
	public int nextSceneId = 1;
	
    void Start() {
		StartCoroutine(nextScene());
    }
	
	IEnumerator nextScene() {
		yield return new WaitForSeconds(7.4f);
		SceneManager.LoadScene(nextSceneId);
	}
}
