// Stand-in for Unity's ParticleSystem component (play state and settings only; no particles are simulated).
using System;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private enum State { Stopped, Playing, Paused }
        private State _state = State.Stopped;

        public bool isPlaying { get { return _state == State.Playing; } }
        public bool isPaused { get { return _state == State.Paused; } }
        public bool isStopped { get { return _state == State.Stopped; } }

        [Obsolete("playbackSpeed property is deprecated. Use main.simulationSpeed instead.")]
        public float playbackSpeed { get; set; } = 1f;
        [Obsolete("startLifetime property is deprecated. Use main.startLifetime or main.startLifetimeMultiplier instead.")]
        public float startLifetime { get; set; } = 5f;

        // As Unity, the calls without arguments act on the child systems too.
        public void Play() { Play(true); }
        public void Play(bool withChildren) { Each(withChildren, p => p._state = State.Playing); }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { Each(withChildren, p => p._state = State.Paused); }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { Each(withChildren, p => p._state = State.Stopped); }
        /// <summary>Removes the live particles. This stand-in simulates none, so there is nothing to
        /// remove and the play state is kept, as in Unity.</summary>
        public void Clear() { }

        private void Each(bool withChildren, Action<ParticleSystem> act)
        {
            if (!withChildren) { act(this); return; }
            foreach (var p in gameObject.GetComponentsInChildren<ParticleSystem>(true)) act(p);
        }
    }
}
