// Stands in for Unity's Animator, AnimatorStateInfo, StateMachineBehaviour and legacy Animation: parameters, triggers and the state last played are kept, nothing animates.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string name;

        /// <summary>
        /// Always 1 second here, where Unity gives the length of the playing state.
        /// </summary>
        public float length { get { return 1f; } }

        public bool IsName(string name)
        {
            return this.name != null && (this.name == name || "Base Layer." + this.name == name);
        }
    }

    public class Animator : Behaviour
    {
        // Replaced, never changed in place, so a copied animator keeps its own.
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        string state;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();

        public bool isInitialized
        {
            get { return isActiveAndEnabled && runtimeAnimatorController != null; }
        }

        void Set(string name, object value)
        {
            Dictionary<string, object> d = new Dictionary<string, object>(parameters);
            d[name] = value;
            parameters = d;
        }

        T Get<T>(string name)
        {
            object o;
            return parameters.TryGetValue(name, out o) && o is T ? (T)o : default(T);
        }

        /// <summary>
        /// The trigger stays set until it is overwritten, where Unity resets a trigger when a
        /// transition consumes it.
        /// </summary>
        public void SetTrigger(string name) { Set(name, true); }
        public bool WasTriggered(string name) { return Get<bool>(name); }
        public void SetBool(string name, bool value) { Set(name, value); }
        public bool GetBool(string name) { return Get<bool>(name); }
        public void SetInteger(string name, int value) { Set(name, value); }
        public int GetInteger(string name) { return Get<int>(name); }
        public void SetFloat(string name, float value) { Set(name, value); }
        public float GetFloat(string name) { return Get<float>(name); }

        /// <summary>
        /// Only the name is stored: layer and normalizedTime are ignored, and no
        /// StateMachineBehaviour callbacks run, unlike Unity.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            state = stateName;
        }

        public void CrossFade(string stateName, float transitionDuration)
        {
            state = stateName;
        }

        public void CrossFadeInFixedTime(string stateName, float transitionDuration)
        {
            state = stateName;
        }

        /// <summary>
        /// The layer index is ignored.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { name = state };
        }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            foreach (StateMachineBehaviour b in behaviours)
            {
                if (b is T)
                {
                    return (T)b;
                }
            }
            return null;
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
    }

    public class Animation : Behaviour
    {
    }
}
