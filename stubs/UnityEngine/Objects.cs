// Stand-in for the Unity engine: objects, components, transforms and the maths that the game's scripts use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class SerializeField : Attribute { }

    public class Object
    {
        internal bool destroyed;
        public string name { get; set; } = "";

        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object b && this == b;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Only a GameObject is queued for destruction here, so passing a component does nothing,
        /// while Unity removes that component.
        /// </summary>
        public static void Destroy(Object obj) { if (obj is GameObject g) Engine.destroying.Add(g); }
        public static void DontDestroyOnLoad(Object obj) => ((obj as Component)?.gameObject ?? (GameObject)obj).kept = true;
        public static T FindObjectOfType<T>() where T : class => Engine.All().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

        /// <summary>A prefab from Resources.Load: its builder makes the copy.</summary>
        public static Object Instantiate(Object original)
        {
            // Only a GameObject made with a builder can be copied here: a component fails the cast
            // and a plain new GameObject has no builder, while Unity clones any object.
            var prefab = (GameObject)original;
            var copy = prefab.build();
            copy.name = prefab.name + "(Clone)";
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal readonly Func<GameObject> build;
        internal bool kept;
        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name) : this(name, null) { }

        internal GameObject(string name, Func<GameObject> build)
        {
            this.name = name;
            this.build = build;
            transform = new Transform { gameObject = this };
            if (build == null) Engine.roots.Add(this);
        }

        public static GameObject Find(string name) => Engine.All().FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            if (activeInHierarchy) (c as MonoBehaviour)?.Awaken();
            return c;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Inactive children are searched too in this stub, while Unity's overload without
        /// includeInactive skips components on inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : class =>
            GetComponent<T>() ?? transform.children.Select(t => t.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (activeInHierarchy) Awaken();
        }

        void Awaken()
        {
            foreach (var c in components.OfType<MonoBehaviour>().ToList()) c.Awaken();
            foreach (var t in transform.children.ToList()) if (t.gameObject.activeSelf) t.gameObject.Awaken();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
        /// <summary>What `screen` prints of this component, or null.</summary>
        internal virtual string Describe() => null;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;
        readonly List<IEnumerator> coroutines = new();

        /// <summary>Calls one of the script's own methods (Awake, Start, Update, OnDestroy) by name; an exception is printed.</summary>
        internal void Call(string method)
        {
            try { GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null); }
            catch (TargetInvocationException e) { Engine.Print(e.InnerException); }
        }

        internal void Awaken()
        {
            if (awoken) return;
            awoken = true;
            Call("Awake");
        }

        public void StartCoroutine(IEnumerator routine)
        {
            coroutines.Add(routine);
            Step(routine);
        }

        internal void StepCoroutines() { foreach (var r in coroutines.ToList()) if (!(r.Current is YieldInstruction y && y.keepWaiting)) Step(r); }

        void Step(IEnumerator r)
        {
            try { if (r.MoveNext()) return; }
            catch (Exception e) { Engine.Print(e); }
            coroutines.Remove(r);
        }
    }

    public class YieldInstruction { internal virtual bool keepWaiting => false; }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool done;
        public bool isDone => done;
        internal override bool keepWaiting => !done;
    }

    public class WaitForSeconds : YieldInstruction
    {
        readonly float end;
        public WaitForSeconds(float seconds) => end = Time.time + seconds;
        internal override bool keepWaiting => Time.time < end;
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Transform parent { get; private set; }
        public bool hasChanged { get; set; } = true;

        public Vector3 position
        {
            get => parent is null ? localPosition : parent.position + parent.rotation * localPosition;
            set { localPosition = parent is null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); hasChanged = true; }
        }

        public Quaternion rotation
        {
            get => parent is null ? localRotation : parent.rotation * localRotation;
            set { localRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value; hasChanged = true; }
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value.x, value.y, value.z); }
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.GetEnumerator();

        /// <summary>
        /// A null parent throws here, and localPosition is kept, so the world position moves, while
        /// Unity's SetParent accepts null and keeps the world position.
        /// </summary>
        public void SetParent(Transform p)
        {
            if (parent is null) Engine.roots.Remove(gameObject); else parent.children.Remove(this);
            parent = p;
            p.children.Add(this);
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new(0, 0, 0, 1);

        static Quaternion Axis(float degrees, float ax, float ay, float az)
        {
            var s = MathF.Sin(degrees * Mathf.Deg2Rad / 2);
            return new(ax * s, ay * s, az * s, MathF.Cos(degrees * Mathf.Deg2Rad / 2));
        }

        /// <summary>As in Unity: z degrees around z, then x around x, then y around y.</summary>
        public static Quaternion Euler(float x, float y, float z) => Axis(y, 0, 1, 0) * Axis(x, 1, 0, 0) * Axis(z, 0, 0, 1);
        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var p = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
            return new(p.x, p.y, p.z);
        }

        public Vector3 eulerAngles => new(
            Degrees(MathF.Asin(Math.Clamp(-2 * (y * z - w * x), -1, 1))),
            Degrees(MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
            Degrees(MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));

        /// <summary>
        /// Angles are rounded to three decimals here, which Unity does not do.
        /// </summary>
        static float Degrees(float radians) => (MathF.Round(radians * Mathf.Rad2Deg, 3) % 360 + 360) % 360;
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180, Rad2Deg = 180 / MathF.PI;
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        /// <summary>
        /// Prints each channel as 0 to 255 joined by commas, while Unity's Color prints RGBA with
        /// fractions.
        /// </summary>
        public override string ToString() => string.Join(",", new[] { r, g, b, a }.Select(v => MathF.Round(v * 255)));
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }
}
