/*
 * Loads a list of scenes additively and drives the ComposerProbe roots inside them. LoadScene
 * records matching scenes that are already open, queues async loads for the rest, waits for them,
 * then maps each path to the probe in its roots. The sceneLoaded handler fills waitingLoadedScenes
 * during loading and sceneUnloaded drops entries, so Awake must subscribe before LoadScene runs.
 * UnloadScene unloads only the scenes no other Composer still holds.
 */
using System.Collections.Generic;

using System.IO;
using System.Linq;
using System;

using UnityEngine;
using UnityEngine.SceneManagement;

[AddComponentMenu("Lanritro/Manager/Composer")]
public class Composer : MonoBehaviour
{
	public List<string> scenes = new List<string>();
	public string devModeScene;
	Dictionary<string, ComposerProbe> loadedScenes = new Dictionary<string, ComposerProbe>();
	Dictionary<string, Scene> waitingLoadedScenes = new Dictionary<string, Scene>();

	/// <summary>
	/// Turns a runtime path into an asset path; for example, Levels/Kitchen becomes
	/// Assets/Levels/Kitchen.unity, with any backslashes turned into slashes.
	/// </summary>
	public static string GetSceneAssetPath(string scenePath)
	{
		var assetPath = scenePath;
		if (!assetPath.StartsWith("Assets")) assetPath = Path.Combine("Assets", assetPath);
		if (!assetPath.EndsWith(".unity")) assetPath = Path.ChangeExtension(assetPath, ".unity");
		assetPath = assetPath.Replace('\\', '/');
		return assetPath;
	}

	/// <summary>
	/// Strips the 7-character Assets/ prefix and the 6-character .unity suffix, so
	/// Assets/Levels/Kitchen.unity becomes Levels/Kitchen; entries in scenes must use this form.
	/// </summary>
	public static string GetSceneRuntimePath(string assetPath)
	{
		var runtimePath = assetPath;
		if (runtimePath.StartsWith("Assets/") || runtimePath.StartsWith("Assets\\"))
			runtimePath = runtimePath.Substring(7);
		if (runtimePath.EndsWith(".unity")) runtimePath = runtimePath.Substring(0, runtimePath.Length - 6);
		return runtimePath;
	}

	[ContextMenu("Load Scene")]
	void _LoadScene() {
		StartCoroutine(LoadScene(true));
	}

	private struct SceneLoadOp {
		public string scene;
		public AsyncOperation op;
	}

	private static Predicate<SceneLoadOp> pendingIsLoaded = 
		(SceneLoadOp loadOp) => loadOp.op.isDone;

	/// <summary>
	/// Skips paths already mapped to a probe, or already reported loaded but not yet mapped.
	/// </summary>
	void EnqueueLoadWork(Queue<SceneLoadOp> work, string scenePath)
	{
		if (loadedScenes.ContainsKey(scenePath)) return;
		if (waitingLoadedScenes.ContainsKey(scenePath)) return;
		var op = SceneManager.LoadSceneAsync(scenePath, LoadSceneMode.Additive);
		work.Enqueue(new SceneLoadOp() {
			scene = scenePath,
			op = op
		});
	}

	public System.Collections.IEnumerator LoadScene(bool devMode = false)
	{
		var work = new Queue<SceneLoadOp>(scenes.Count);

		// Detect pre-loaded scenes as well.
		for (var i = 0; i < SceneManager.sceneCount; i++) {
			var loadedScene = SceneManager.GetSceneAt(i);
			if (!loadedScene.isLoaded) continue;
			var scenePath = GetSceneRuntimePath(loadedScene.path);
			if (scenes.Contains(scenePath) || scenePath == this.devModeScene) {
				var probe = Walk.GetRoot<ComposerProbe>(loadedScene);
				if (probe != null) loadedScenes[scenePath] = probe;
			}
		}

		foreach (var scenePath in scenes) EnqueueLoadWork(work, scenePath);
		if (devMode && !string.IsNullOrEmpty(devModeScene))
			EnqueueLoadWork(work, devModeScene);

		// Step 1: Sequentially load everything.
		var pending = new List<SceneLoadOp>(scenes.Count + (devMode ? 1 : 0));
		while (work.Count > 0) {
			var nextOp = work.Dequeue();
			if (nextOp.op.isDone) continue;
			// Yields each unfinished load's path to the caller, one at a time.
			yield return nextOp.scene;
			pending.Add(nextOp);
		}

		// Step 2: Move each loaded scene to loadedScene.
		while (pending.Count > 0) {
			// Drops finished loads each frame until none remain.
			pending.RemoveAll(pendingIsLoaded);
			yield return null;
		}

		// By now sceneLoaded has recorded the newly loaded matching scenes; a scene without a
		// ComposerProbe in its roots gets a warning and stays unmapped.
		foreach (var sceneInfo in waitingLoadedScenes) {
			var scenePath = sceneInfo.Key;
			var scene = sceneInfo.Value;
			var probe = Walk.GetRoot<ComposerProbe>(scene);
			if (probe == null) {
				Debug.LogWarning($"Composer found a known scene ({scenePath}) without a ComposerProbe in the roots.", this);
				continue;
			}

			loadedScenes[scenePath] = probe;
		}
		waitingLoadedScenes.Clear();

		// Registers this Composer with every mapped probe, including those found already open, so
		// UnloadScene can tell when a scene is no longer shared.
		foreach (var probe in loadedScenes.ValuesExt()) probe.composers.Add(this);
	}
    
    [ContextMenu("Begin Scene")]
	public void BeginScene()
	{
		foreach (var probe in loadedScenes.ValuesExt()) {
			probe.LoadRoots();
		}
	}

    [ContextMenu("End Scene")]
	public void EndScene()
	{
		foreach (var probe in loadedScenes.ValuesExt()) {
			probe.UnloadRoots();
		}
	}

	[ContextMenu("Unload Scene")]
	public void UnloadScene()
	{
		// A copy is iterated because the sceneUnloaded handler removes entries from loadedScenes.
		foreach (var probe in loadedScenes.ValuesExt().ToList()) {
			probe.composers.Remove(this);
            if (probe.composers.Count == 0)
                SceneManager.UnloadScene(probe.gameObject.scene);
		}
		loadedScenes.Clear();
	}

	void SceneManager_sceneLoaded(Scene scene, LoadSceneMode loadMode)
	{
		// Ignores this Composer's own scene and keeps other scenes only when their path is listed
		// in scenes or equals devModeScene.
		if (scene == gameObject.scene) return;

		var scenePath = GetSceneRuntimePath(scene.path);
		if (scenes.Contains(scenePath) || scenePath == devModeScene)
			waitingLoadedScenes[scenePath] = scene;
	}

	void SceneManager_sceneUnloaded(Scene scene) {
		var scenePath = GetSceneRuntimePath(scene.path);
		loadedScenes.Remove(scenePath);
	}

	void Awake()
	{
		SceneManager.sceneLoaded += SceneManager_sceneLoaded;
		SceneManager.sceneUnloaded += SceneManager_sceneUnloaded;
	}

	void OnDestroy()
	{
		SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
		SceneManager.sceneUnloaded -= SceneManager_sceneUnloaded;
	}
}
