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
        public string tag { get => u_gameObject.tag; set => u_gameObject.tag = value; }
        public bool CompareTag(string t) => u_gameObject.CompareTag(t);

        public T GetComponent<T>() => u_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => u_gameObject.GetComponent(type);
        public Component GetComponent(string type) => u_gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => u_gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => u_gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => u_gameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => u_gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => u_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => u_gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => u_gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => u_gameObject.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => u_gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => u_gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => u_gameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => u_gameObject.SendMessage(methodName, value, options);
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
        public bool useGUILayout = true;

        public Coroutine StartCoroutine(IEnumerator routine) => Frames.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName)
        {
            var m = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            return m?.Invoke(this, null) is IEnumerator e ? StartCoroutine(e) : null;
        }
        public void StopCoroutine(Coroutine routine) => Frames.StopCoroutine(this, routine, null);
        public void StopCoroutine(IEnumerator routine) => Frames.StopCoroutine(this, null, routine);
        public void StopAllCoroutines() => Frames.StopCoroutine(this, null, null);

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Frames.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Frames.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Frames.CancelInvoke(this, methodName);
        public bool IsInvoking(string methodName) => Frames.IsInvoking(this, methodName);
        public static void print(object message) => Debug.Log(message);
    }
}
