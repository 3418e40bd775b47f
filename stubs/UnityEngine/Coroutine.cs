// Stand-in for Unity's engine core: yield instructions (Coroutine, AsyncOperation).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;   // what it last yielded
        internal int frame;     // frame of that yield
        internal bool done;
        internal Coroutine() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal int doneFrame = int.MaxValue;   // done from this frame on, when not set explicitly
        internal AsyncOperation() { }

        public bool isDone { get { return done || Time.frameCount >= doneFrame; } }
    }
}
