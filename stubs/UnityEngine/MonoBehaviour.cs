// Stand-in for UnityEngine.MonoBehaviour: coroutines, Invoke, print.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> running = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Begin(routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            return Begin(Engine.Call(this, methodName, value, true) as IEnumerator, methodName);
        }

        Coroutine Begin(IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                return null;
            }
            if (gameObjectRef == null || !gameObjectRef.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + (gameObjectRef == null ? "" : gameObjectRef.name) + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine, methodName);
            running.Add(co);
            Engine.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                routine.Finish();
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.root == routine)
                {
                    co.Finish();
                }
            }
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.method == methodName)
                {
                    co.Finish();
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in running.ToArray())
            {
                co.Finish();
            }
        }

        public void Invoke(string methodName, float time)
        {
            InvokeRepeating(methodName, time, 0f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, due = Time.timeD + time, rate = repeatRate });
        }

        public void CancelInvoke()
        {
            Engine.invokes.RemoveAll(i => i.owner == (object)this);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName);
        }

        public bool IsInvoking()
        {
            return Engine.invokes.Exists(i => i.owner == (object)this);
        }

        public bool IsInvoking(string methodName)
        {
            return Engine.invokes.Exists(i => i.owner == (object)this && i.method == methodName);
        }
    }
}
