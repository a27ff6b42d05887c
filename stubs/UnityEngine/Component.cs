// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour and ScriptableObject (Unity engine): components on a GameObject, enabled state, coroutines and Invoke by name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
        internal bool awoken;

        internal override string GetName() => gameObject != null ? gameObject.name : base.GetName();
        internal override void SetName(string value) { if (gameObject != null) gameObject.name = value; else base.SetName(value); }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    public class Behaviour : Component
    {
        internal bool enabledRaw = true;
        internal bool enableCalled, started;

        public bool enabled
        {
            get => enabledRaw;
            set
            {
                if (enabledRaw == value) return;
                enabledRaw = value;
                if (awoken && gameObject != null && gameObject.activeInHierarchy)
                {
                    if (value) PlayerLoopRunner.CallOnEnable(this);
                    else PlayerLoopRunner.CallOnDisable(this);
                }
            }
        }

        public bool isActiveAndEnabled => enabledRaw && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            PlayerLoopRunner.coroutines.Add(c);
            c.Step();
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var m = PlayerLoopRunner.FindMethod(GetType(), methodName);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        /// <summary>
        /// Unity also has StopCoroutine overloads that take an IEnumerator or a method name. This
        /// stub takes only the Coroutine handle that StartCoroutine returned.
        /// </summary>
        public void StopCoroutine(Coroutine routine)
        {
            routine?.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (var c in PlayerLoopRunner.coroutines.ToArray()) if (c.owner == this) c.Stop();
        }

        public void Invoke(string methodName, float time) => PlayerLoopRunner.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => PlayerLoopRunner.AddInvoke(this, methodName, time, repeatRate);
        /// <summary>
        /// Unity also has parameterless CancelInvoke() and IsInvoking() overloads that cover every
        /// invoked method of the behaviour. This stub has only the forms that take a method name.
        /// </summary>
        public void CancelInvoke(string methodName) => PlayerLoopRunner.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
        public bool IsInvoking(string methodName) => PlayerLoopRunner.invokes.Exists(i => i.owner == this && i.method == methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
    }
}
