// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour: parts attached to a
// GameObject; a MonoBehaviour gets Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy
// from the frame loop (Frames) and runs coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        public GameObject u_gameObject;

        public GameObject gameObject => u_gameObject;
        public Transform transform => u_gameObject?.u_transform;
        public override string name { get => u_gameObject != null ? u_gameObject.name : base.name; set { if (u_gameObject != null) u_gameObject.name = value; else base.name = value; } }

        public T GetComponent<T>() => u_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => u_gameObject.GetComponent(type);
        public T[] GetComponents<T>() => u_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => u_gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => u_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => u_gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => u_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => u_gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => u_gameObject.GetComponentInParent<T>(includeInactive);
    }

    public partial class Behaviour : Component
    {
        public bool u_enabled = true;
        public bool enabled
        {
            get => u_enabled;
            set { if (u_enabled == value) return; u_enabled = value; Frames.RefreshComponent(this); }
        }
        public bool isActiveAndEnabled => u_enabled && u_gameObject != null && u_gameObject.activeInHierarchy && !u_destroyed;
    }

    public partial class MonoBehaviour : Behaviour
    {
        public bool u_awoken, u_onEnabled, u_started;

        /// <summary>
        /// Starts the coroutine even on an inactive object, running it up to its first yield at
        /// once; Unity refuses to start a coroutine on an inactive GameObject and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Frames.StartCoroutine(this, routine);
        // Calls the named method after the delay (a coroutine on this behaviour).
        public void Invoke(string methodName, float time) => StartCoroutine(Frames.InvokeLater(this, methodName, time));
    }
}
