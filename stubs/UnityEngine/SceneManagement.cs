// Stand-in for Unity's engine core: SceneManagement (Scene, SceneManager; scene files are builds the host registers).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        static int nextHandle;
        internal readonly int handle = ++nextHandle;
        internal string path = "", name = "";   // path as registered: "Levels/Kitchen"
        internal int buildIndex = -1;
        internal bool loaded, valid = true;
        internal readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }

        public int handle { get { return data?.handle ?? 0; } }
        public string name { get { return data?.name; } }
        public string path { get { return data == null ? null : data.path == "" ? "" : "Assets/" + data.path + ".unity"; } }
        public bool isLoaded { get { return data != null && data.valid && data.loaded; } }
        public bool IsValid() { return data != null && data.valid; }
        public int rootCount { get { return data == null || !data.valid ? 0 : data.roots.Count; } }

        public GameObject[] GetRootGameObjects()
        {
            var r = new List<GameObject>();
            GetRootGameObjects(r);
            return r.ToArray();
        }
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            if (!IsValid()) throw new ArgumentException("The scene is invalid.");
            rootGameObjects.Clear();
            rootGameObjects.AddRange(data.roots);
        }

        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public override bool Equals(object other) { return other is Scene s && s.handle == handle; }
        public override int GetHashCode() { return handle; }
        public override string ToString() { return name; }
    }

    public static class SceneManager
    {
        internal static readonly List<KeyValuePair<string, Action>> registered = new List<KeyValuePair<string, Action>>();
        static readonly List<SceneData> loadedScenes = new List<SceneData>();
        internal static SceneData active, ddol, building;

        sealed class Load
        {
            internal int index, frame;
            internal LoadSceneMode mode;
            internal SceneData scene;
            internal AsyncOperation op;
        }
        static readonly List<Load> loads = new List<Load>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        static SceneManager() { Clear(); }

        // After Host.Reset: one empty untitled active scene, outside the build list, and the DontDestroyOnLoad scene.
        internal static void Clear()
        {
            registered.Clear();
            loads.Clear();
            loadedScenes.Clear();
            active = new SceneData { loaded = true };
            loadedScenes.Add(active);
            ddol = new SceneData { name = "DontDestroyOnLoad", loaded = true };
            building = null;
        }

        internal static SceneData defaultScene { get { return building ?? active; } }

        internal static IEnumerable<SceneData> AllScenes()
        {
            var all = new List<SceneData>(loadedScenes) { ddol };
            return all;
        }

        public static int sceneCount { get { return loadedScenes.Count; } }
        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= loadedScenes.Count) throw new ArgumentException("Invalid scene index " + index);
            return new Scene(loadedScenes[index]);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (var s in loadedScenes) if (Matches(s.path, name)) return new Scene(s);
            return new Scene();
        }

        static bool Matches(string path, string name)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(name)) return false;
            return name == path || name == "Assets/" + path + ".unity" || name == "Assets/" + path
                || name == path.Substring(path.LastIndexOf('/') + 1);
        }

        static int BuildIndexOf(string name)
        {
            for (int i = 0; i < registered.Count; i++) if (Matches(registered[i].Key, name)) return i;
            return -1;
        }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Request(sceneBuildIndex, mode, "" + sceneBuildIndex); }

        /// <summary>
        /// An async load goes through the same Request path as LoadScene, so it finishes in the
        /// same frame a LoadScene call would. Unity instead loads asynchronously in the background
        /// over as many frames as the scene needs.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return Request(BuildIndexOf(sceneName), mode, sceneName);
        }

        // Loads finish in the next frame (Host.Frame calls FinishLoads).
        static AsyncOperation Request(int index, LoadSceneMode mode, string asked)
        {
            if (index < 0 || index >= registered.Count)
            {
                Debug.LogError("Scene '" + asked + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var path = registered[index].Key;
            var load = new Load
            {
                index = index, mode = mode, frame = Time.frameCount, op = new AsyncOperation(),
                scene = new SceneData { path = path, name = path.Substring(path.LastIndexOf('/') + 1), buildIndex = index },
            };
            if (mode == LoadSceneMode.Additive) loadedScenes.Add(load.scene);
            loads.Add(load);
            return load.op;
        }

        internal static void FinishLoads()
        {
            foreach (var load in loads.ToArray())
            {
                if (load.frame >= Time.frameCount) continue;
                loads.Remove(load);
                var s = load.scene;
                if (load.mode == LoadSceneMode.Single)
                {
                    foreach (var old in loadedScenes.ToArray()) Unload(old);
                    loadedScenes.Add(s);
                    active = s;
                }
                else if (!s.valid)
                {
                    load.op.done = true;
                    continue;
                }
                var outer = building;
                building = s;
                try { registered[load.index].Value?.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
                finally { building = outer; }
                foreach (var root in s.roots.ToArray())
                    foreach (var c in root.GetComponentsInChildren<ISerializationCallbackReceiver>(true)) Clone.Deserialize(c);
                s.loaded = true;
                load.op.done = true;
                sceneLoaded?.Invoke(new Scene(s), load.mode);
            }
        }

        [Obsolete("Use SceneManager.UnloadSceneAsync. This function is not safe to use during triggers and under other circumstances.")]
        public static bool UnloadScene(Scene scene)
        {
            var s = scene.data;
            if (s == null || !s.valid || !loadedScenes.Contains(s)) return false;
            if (!s.loaded)
            {
                Debug.LogWarning("Unloading a scene that is still loading is not supported.");
                return false;
            }
            if (loadedScenes.Count == 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + scene.path + "(build index: " + s.buildIndex
                    + "), is not supported. Please use SceneManager.LoadScene() to switch to another scene.");
                return false;
            }
            Unload(s);
            return true;
        }
        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(int sceneBuildIndex)
        {
            foreach (var s in loadedScenes) if (s.buildIndex == sceneBuildIndex) return UnloadScene(new Scene(s));
            return false;
        }

        static void Unload(SceneData s)
        {
            foreach (var root in s.roots.ToArray()) Engine.DestroyNow(root);
            loadedScenes.Remove(s);
            s.roots.Clear();
            bool wasLoaded = s.loaded;
            s.loaded = false;
            s.valid = false;
            if (active == s && loadedScenes.Count > 0) active = loadedScenes[0];
            if (wasLoaded) sceneUnloaded?.Invoke(new Scene(s));
        }
    }
}
