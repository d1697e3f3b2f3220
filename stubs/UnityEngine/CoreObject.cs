// Заглушка движка Unity (stand-in): объекты, игровые объекты, компоненты и их сообщения
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum FindObjectsInactive { Exclude, Include }
    public enum Space { World, Self }

    public class Object
    {
        string objName = "";
        internal bool destroyed;
        public virtual string name { get => objName; set => objName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object o) => o is Object u ? this == u : o is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        // уничтожение в конце кадра или через t секунд игрового времени
        public static void Destroy(Object o, float t = 0f)
        {
            if (o) Engine.destroyQueue.Add((o, Time.time + t));
        }
        internal virtual void DestroyNow() { destroyed = true; }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            foreach (var o in Engine.Find(typeof(T), false)) return (T)o;
            return null;
        }
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive = FindObjectsInactive.Exclude) where T : Object
            => Engine.Find(typeof(T), inactive == FindObjectsInactive.Include).ConvertAll(o => (T)o).ToArray();
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs here; Unity also calls the new instance's Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        bool active = true;
        public Transform transform { get; }
        public int layer;
        public string tag = "Untagged";
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = Array.IndexOf(types, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.go = this;
            components.Add(transform);
            Engine.objects.Add(this);
            foreach (var t in types) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool on)
        {
            if (on == active) return;
            var was = GetComponentsInChildren<Behaviour>();
            active = on;
            var now = GetComponentsInChildren<Behaviour>();
            if (on) foreach (var b in now) Engine.Activate(b);
            else foreach (var b in was) b.Deactivate(true);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = this;
            components.Add(c);
            if (c is Behaviour b && activeInHierarchy) Engine.Activate(b);
            return c;
        }

        public Component GetComponent(Type t)
        {
            foreach (var c in components) if (!c.destroyed && t.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var a = GetComponentsInChildren<T>(includeInactive);
            return a.Length > 0 ? a[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>(); Gather(this, list, includeInactive);
            return list.ToArray();
        }
        static void Gather<T>(GameObject g, List<T> list, bool inactive)
        {
            if (!inactive && !g.activeInHierarchy) return;
            foreach (var c in g.components) if (!c.destroyed && c is T t) list.Add(t);
            foreach (var ch in g.transform.children) Gather(ch.gameObject, list, inactive);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        // первый активный объект с таким именем
        public static GameObject Find(string name)
        {
            // Compares the whole name, so "a/b" is not walked as a path, unlike Unity's
            // GameObject.Find.
            foreach (var g in Engine.objects) if (!g.destroyed && g.name == name && g.activeInHierarchy) return g;
            return null;
        }

        // примитив: сетка, рендерер и коллайдер-коробка по размеру сетки
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            var size = type == PrimitiveType.Cylinder || type == PrimitiveType.Capsule ? new Vector3(1, 2, 1)
                : type == PrimitiveType.Plane ? new Vector3(10, 0, 10) : type == PrimitiveType.Quad ? new Vector3(1, 1, 0) : Vector3.one;
            g.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            g.AddComponent<MeshRenderer>();
            // Every primitive gets a box collider here; Unity gives spheres a SphereCollider,
            // capsules a CapsuleCollider, and planes and quads a MeshCollider.
            g.AddComponent<BoxCollider>().size = size;
            return g;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (var ch in new List<Transform>(transform.children)) ch.gameObject.DestroyNow();
            foreach (var c in new List<Component>(components)) if (c != transform) c.DestroyNow();
            transform.Unlink();
            transform.destroyed = destroyed = true;
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Transform) { go.DestroyNow(); return; }
            if (this is Behaviour b) b.Deactivate(false);
            if (this is MonoBehaviour m && m.awoken) Engine.Send(m, "OnDestroy");
            destroyed = true;
            go.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool on = true;
        internal bool awoken, started, live;
        internal int order;
        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (!go.activeInHierarchy) return;
                if (value) Engine.Activate(this); else Deactivate(false);
            }
        }
        public bool isActiveAndEnabled => on && go.activeInHierarchy && !destroyed;

        internal void Deactivate(bool objectOff)
        {
            if (objectOff && this is MonoBehaviour mb) mb.StopAllCoroutines();
            if (!live) return;
            live = false;
            if (this is MonoBehaviour m) Engine.Send(m, "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> routines = new();
        public Coroutine StartCoroutine(IEnumerator e)
        {
            // Starts even when the object is inactive; Unity refuses to start a coroutine on an
            // inactive GameObject and logs an error.
            var c = new Coroutine(this, e);
            routines.Add(c); Engine.routines.Add(c);
            c.Step();
            return c;
        }
        public void StopAllCoroutines() { foreach (var c in routines) c.done = true; routines.Clear(); }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public readonly int order;
        public DefaultExecutionOrder(int order) { this.order = order; }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
}
