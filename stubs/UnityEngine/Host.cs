// Stand-in for Unity's engine core: Host, the player's side (frames, scenes, reset, keys, log, prefs file).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        public static readonly List<string> log = new List<string>();
        public static event Action onFrame;
        public static event Action onReset;

        // True once Application.Quit has been called (until Reset).
        public static bool quitRequested { get { return Application.quit; } }

        public static string prefsFile
        {
            get { return PlayerPrefs.file; }
            set
            {
                PlayerPrefs.file = value;
                if (value != null) PlayerPrefs.Load(value);
            }
        }

        public static void Frame(float dt = 1f / 60f)
        {
            Time.Advance(dt);
            Input.BeginFrame();
            Invoke(onFrame);
            SceneManager.FinishLoads();
            Engine.RunFrame();
            Input.down.Clear();
        }

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            int frames = (int)Math.Ceiling((double)seconds / dt - 1e-4);
            for (int i = 0; i < frames; i++) Frame(dt);
        }

        public static void AddScene(string path, Action build)
        {
            if (path.StartsWith("Assets/")) path = path.Substring(7);
            if (path.EndsWith(".unity")) path = path.Substring(0, path.Length - 6);
            SceneManager.registered.Add(new KeyValuePair<string, Action>(path, build));
        }

        public static void PressKey(KeyCode key) { Input.pressed.Add(key); }

        public static void Reset()
        {
            Engine.DestroyAll();
            SceneManager.Clear();
            Time.Clear();
            PlayerPrefs.Clear();
            lock (log) log.Clear();
            Input.pressed.Clear();
            Input.down.Clear();
            Shader.globals.Clear();
            VR.VRSettings.Clear();
            Application.Clear();
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            Invoke(onReset);
        }

        static void Invoke(Action handlers)
        {
            if (handlers == null) return;
            foreach (Action a in handlers.GetInvocationList())
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
