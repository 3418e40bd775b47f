// Stand-in for Unity's engine core: Time, Application, Screen, Input, Resources, Shader, VRSettings, UnityException.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// In this stub it advances only by the step passed to Advance, unlike Unity, where it
        /// follows the real clock.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            time += dt;
            deltaTime = unscaledDeltaTime = dt;
            realtimeSinceStartup += dt;
        }
        internal static void Clear() { time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0f; frameCount = 0; }
    }

    public static class Application
    {
        internal static bool quit;
        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false in edit mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Only sets a flag in this stub, unlike Unity, which closes the player.
        /// </summary>
        public static void Quit() { quit = true; }
        internal static void Clear() { quit = false; targetFrameRate = -1; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        internal static void BeginFrame()
        {
            var t = down;
            down = pressed;
            pressed = t;
            pressed.Clear();
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var r = new List<T>();
            foreach (var o in Engine.objects) if (!o.destroyed && o is T t) r.Add(t);
            return r.ToArray();
        }
        public static AsyncOperation UnloadUnusedAssets()
        {
            Engine.UnloadUnused();
            return new AsyncOperation { doneFrame = Time.frameCount + 1 };
        }
    }

    public static class Shader
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal static readonly Dictionary<int, float> globals = new Dictionary<int, float>();

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                int id;
                if (!ids.TryGetValue(name, out id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
        public static void SetGlobalFloat(int nameID, float value) { globals[nameID] = value; }
        public static float GetGlobalFloat(int nameID) { float v; return globals.TryGetValue(nameID, out v) ? v : 0f; }
        public static float GetGlobalFloat(string name) { return GetGlobalFloat(PropertyToID(name)); }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}

namespace UnityEngine.VR
{
    public static class VRSettings
    {
        static float viewportScale = 1f;
        public static float renderScale { get; set; } = 1f;
        public static float renderViewportScale
        {
            get { return viewportScale; }
            set { viewportScale = Mathf.Clamp01(value); }
        }
        internal static void Clear() { renderScale = 1f; viewportScale = 1f; }
    }
}
