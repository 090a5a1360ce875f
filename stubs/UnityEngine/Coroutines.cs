// Stand-in for Unity's coroutine machinery: Coroutine and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly string method;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        int yieldFrame;
        double until;

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string method)
        {
            this.owner = owner;
            this.root = root;
            this.method = method;
            stack.Push(root);
        }

        internal void Finish()
        {
            done = true;
            owner.running.Remove(this);
        }

        internal bool Ready(Type phase)
        {
            if (wait is WaitForEndOfFrame || wait is WaitForFixedUpdate)
            {
                return wait.GetType() == phase;
            }
            if (phase != null || Time.frameCount <= yieldFrame)
            {
                return false;
            }
            if (wait is WaitForSeconds)
            {
                return Time.timeD >= until - 1e-6;
            }
            if (wait is Coroutine)
            {
                return ((Coroutine)wait).done;
            }
            if (wait is AsyncOperation)
            {
                return ((AsyncOperation)wait).isDone;
            }
            return true;
        }

        internal void Step()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Engine.Report(e);
                    Finish();
                    return;
                }
                if (done)
                {
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Finish();
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator)
                {
                    stack.Push((IEnumerator)y);
                    continue;
                }
                wait = y;
                yieldFrame = Time.frameCount;
                if (y is WaitForSeconds)
                {
                    until = Time.timeD + ((WaitForSeconds)y).seconds;
                }
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly double until;

        public WaitForSecondsRealtime(float time)
        {
            until = Time.realtimeD + time;
        }

        public override bool keepWaiting
        {
            get { return Time.realtimeD < until - 1e-6; }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool finished;

        public bool isDone
        {
            get { return finished; }
        }

        /// <summary>
        /// Stays at 0.5 until finished, unlike Unity, whose progress reports the actual loading
        /// progress from 0 to 1.
        /// </summary>
        public float progress
        {
            get { return finished ? 1f : 0.5f; }
        }
    }
}
