// Stand-in for Unity's Animator component, AnimatorStateInfo and StateMachineBehaviour (parameters only; no state machine runs).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Parameters by hash. A trigger is a bool parameter that stays set until reset. The map is
        // copied on write, so a clone sharing the reference keeps its own values.
        private Dictionary<int, object> _params;

        public float speed { get; set; } = 1f;

        /// <summary>CRC-32 of the name's UTF-8 bytes: stable across runs.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        public void SetFloat(string name, float value) { Set(StringToHash(name), value); }
        public void SetFloat(int id, float value) { Set(id, value); }
        public float GetFloat(string name) { return Get(StringToHash(name), 0f); }
        public float GetFloat(int id) { return Get(id, 0f); }

        public void SetBool(int id, bool value) { Set(id, value); }
        public bool GetBool(string name) { return Get(StringToHash(name), false); }

        public void SetInteger(string name, int value) { Set(StringToHash(name), value); }
        public int GetInteger(string name) { return Get(StringToHash(name), 0); }

        public void SetTrigger(string name) { Set(StringToHash(name), true); }
        public void SetTrigger(int id) { Set(id, true); }
        public void ResetTrigger(string name) { Set(StringToHash(name), false); }
        public void ResetTrigger(int id) { Set(id, false); }
        /// <summary>Whether the trigger is set (set and not since reset or rebound).</summary>
        public bool IsTriggerSet(string name) { return GetBool(name); }

        /// <summary>Clears every parameter and trigger.</summary>
        public void Rebind() { _params = null; }

        private void Set(int id, object value)
        {
            var p = _params == null ? new Dictionary<int, object>() : new Dictionary<int, object>(_params);
            p[id] = value;
            _params = p;
        }

        private T Get<T>(int id, T fallback)
        {
            object v;
            return _params != null && _params.TryGetValue(id, out v) && v is T t ? t : fallback;
        }
    }

    public struct AnimatorStateInfo
    {
        public AnimatorStateInfo(float normalizedTime, float length)
        {
            this.normalizedTime = normalizedTime;
            this.length = length;
        }

        /// <summary>Time in the state in loops of its length (0.5 is halfway through the first loop).</summary>
        public float normalizedTime { get; set; }
        /// <summary>Length of the state in seconds.</summary>
        public float length { get; set; }
    }

    /// <summary>Its callbacks are called by the host (or a test) acting as the animator.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
