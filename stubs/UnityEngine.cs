/*
 * Stand-in for the Unity engine, which no registry serves and which is not rebuilt here: only the
 * members that the mod, the example and the other stand-ins call. Instantiate, the component
 * look-ups and the frames of Engine.RunFrame do their real work; there is no rendering, physics
 * or asset pipeline, and a transform keeps its local values when it is reparented.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
    {
    /// <summary>
    /// Unlike Unity, Object has no == overload here, so a destroyed object or component still
    /// compares unequal to null.
    /// </summary>
    public class Object
        {
        public string name { get; set; }
        public static void Destroy(Object obj) => Engine.doomed.Add(obj);
        /// <summary>The live components of a type, on objects active in the hierarchy.</summary>
        public static T[] FindObjectsOfType<T>() where T : Component =>
            Engine.scene.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).ToArray();
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
            {
            var copy = Clone(original);
            copy.transform.SetParent(parent, worldPositionStays);
            return copy;
            }
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
            {
            var copy = Clone(original);
            copy.transform.localPosition = position;
            copy.transform.localRotation = rotation;
            return copy;
            }
        // Copies the object with its children and components. A field that points inside the
        // original points at the copy's counterpart, arrays and plain objects are copied, and
        // assets (materials, meshes, textures, shaders) and outside objects stay shared.
        static GameObject Clone(GameObject original)
            {
            var map = new Dictionary<object, object>();
            var copy = CopyTree(original, map);
            copy.name = original.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, typeof(Component), map);
            return copy;
            }
        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
            {
            var copy = new GameObject(source.name);
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var component in source.components.Where(c => !(c is Transform)))
                map[component] = copy.Add((Component)Activator.CreateInstance(component.GetType()));
            foreach (var child in source.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
            }
        static void CopyFields(object from, object to, Type stop, Dictionary<object, object> map)
            {
            // Every instance field down to Component is copied, private ones included, whereas
            // Unity's Instantiate copies only serialized fields and leaves the rest at their
            // defaults.
            for (var type = from.GetType(); type != stop; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(to, CopyValue(field.GetValue(from), map));
            }
        static object CopyValue(object value, Dictionary<object, object> map)
            {
            if (value == null) return null;
            if (map.TryGetValue(value, out var mapped)) return mapped;
            if (value is Object || value is string || value.GetType().IsValueType) return value;
            if (value is Array array)
                {
                var copiedArray = (Array)array.Clone();
                map[value] = copiedArray;
                for (int i = 0; i < array.Length; i++) copiedArray.SetValue(CopyValue(array.GetValue(i), map), i);
                return copiedArray;
                }
            var copy = Activator.CreateInstance(value.GetType());
            map[value] = copy;
            CopyFields(value, copy, typeof(object), map);
            return copy;
            }
        }

    public class GameObject : Object
        {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public GameObject(string name)
            {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.scene.Add(this);
            }
        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
        internal Component Add(Component component)
            {
            component.gameObject = this;
            components.Add(component);
            return component;
            }
        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() where T : class => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() where T : class => GetComponentInChildren<T>(false);
        /// <summary>This object, then its children depth first; inactive ones only when asked.</summary>
        public T GetComponentInChildren<T>(bool includeInactive) where T : class =>
            !includeInactive && !activeInHierarchy ? null :
            GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>(includeInactive)).FirstOrDefault(c => c != null);
        }

    public class Component : Object
        {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) where T : class => (component = GetComponent<T>()) != null;
        public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
        }

    public class Transform : Component
        {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation;
        /// <summary>
        /// Only positions add up along the parent chain; parent rotation and scale are ignored,
        /// unlike Unity.
        /// </summary>
        public Vector3 position => parent == null ? localPosition : parent.position + localPosition;
        /// <summary>
        /// Rotations combine by adding Euler angles rather than by quaternion product, which
        /// matches Unity only for turns about a single axis.
        /// </summary>
        public Quaternion rotation => parent == null ? localRotation : parent.rotation.Turn(localRotation.eulerAngles);
        public void SetParent(Transform newParent) => SetParent(newParent, true);
        /// <summary>
        /// worldPositionStays is ignored and local values are always kept, whereas Unity, given
        /// true, changes them to keep the world pose.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
            {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            }
        /// <summary>
        /// Only a direct child's exact name matches here; Unity's Find also takes a slash-separated
        /// path.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);
        public void Rotate(float x, float y, float z) => localRotation = localRotation.Turn(new Vector3(x, y, z));
        }

    public class Behaviour : Component
        {
        public bool enabled { get; set; } = true;
        }

    public class MonoBehaviour : Behaviour { }

    public class Renderer : Component
        {
        public bool enabled = true;
        public Material material;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage;
        }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
        {
        public Mesh mesh;
        }

    public class Mesh : Object { }

    public class Collider : Component
        {
        public bool enabled = true;
        }

    public class Texture : Object { }

    public class Shader : Object
        {
        /// <summary>
        /// Any name gives a new Shader here, whereas Unity gives null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string shaderName) => new Shader { name = shaderName };
        }

    public class Material : Object
        {
        public Shader shader;
        public Texture mainTexture;
        public Color color = Color.white;
        public int renderQueue;
        /// <summary>What the Set calls stored, by property name, and the enabled keywords.</summary>
        public readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public readonly HashSet<string> keywords = new HashSet<string>();
        public Material(Shader shader) => this.shader = shader;
        public Material(Material source)
            {
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
            color = source.color;
            renderQueue = source.renderQueue;
            values = new Dictionary<string, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
            }
        public void SetFloat(string property, float value) => values[property] = value;
        public void SetInt(string property, int value) => values[property] = value;
        /// <summary>
        /// The Set calls only fill values, so SetColor("_Color") leaves color unchanged here,
        /// unlike Unity.
        /// </summary>
        public void SetColor(string property, Color value) => values[property] = value;
        public void SetTexture(string property, Texture value) => values[property] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        }

    public struct Color
        {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1)
            {
            this.r = r; this.g = g; this.b = b; this.a = a;
            }
        public static readonly Color white = new Color(1, 1, 1), black = new Color(0, 0, 0), red = new Color(1, 0, 0), grey = new Color(0.5f, 0.5f, 0.5f);
        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);
        /// <summary>
        /// Unity prints each channel with three decimals; this uses the default float format, so
        /// the example prints white as RGBA(1, 1, 1, 1).
        /// </summary>
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
        }

    public struct Vector3
        {
        public float x, y, z;
        public Vector3(float x, float y, float z)
            {
            this.x = x; this.y = y; this.z = z;
            }
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

    /// <summary>A turn, held as degrees about x, y and z.</summary>
    public struct Quaternion
        {
        /// <summary>
        /// A default Quaternion here means no turn, whereas Unity's default has all four components
        /// zero and is not the identity.
        /// </summary>
        public Vector3 eulerAngles;
        internal Quaternion Turn(Vector3 by) =>
            new Quaternion { eulerAngles = new Vector3((eulerAngles.x + by.x) % 360, (eulerAngles.y + by.y) % 360, (eulerAngles.z + by.z) % 360) };
        }

    public static class Debug
        {
        public static void Log(object message) => Console.WriteLine(message);
        }

    public class DisallowMultipleComponentAttribute : Attribute { }

    /// <summary>The engine's player loop: the live objects, and one frame a call.</summary>
    public static class Engine
        {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Object> doomed = new List<Object>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        /// <summary>
        /// Start on each enabled, active MonoBehaviour not yet started (those made by another's
        /// Start included), Update on each started one, then the Destroy calls take effect.
        /// </summary>
        public static void RunFrame()
            {
            // Only Start and Update are called; Awake, OnEnable and OnDisable never are, and
            // SetActive runs no callbacks, unlike Unity.
            for (bool more = true; more;)
                {
                more = false;
                foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                    if (behaviour.enabled && behaviour.gameObject.activeInHierarchy && started.Add(behaviour))
                        {
                        more = true;
                        Call(behaviour, "Start");
                        }
                }
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                if (behaviour.enabled && started.Contains(behaviour)) Call(behaviour, "Update");
            foreach (var obj in doomed)
                {
                if (obj is Component component) component.gameObject.components.Remove(component);
                else if (obj is GameObject gameObject)
                    {
                    gameObject.transform.SetParent(null, false);
                    Forget(gameObject.transform);
                    }
                }
            doomed.Clear();
            }
        /// <summary>Takes an object and its children out of the scene, as assets that never run.</summary>
        internal static void Forget(Transform transform)
            {
            scene.Remove(transform.gameObject);
            foreach (var child in transform.children) Forget(child);
            }
        static void Call(MonoBehaviour behaviour, string method)
            {
            try { behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null); }
            catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
            }
        /// <summary>Empties the scene, for a new game.</summary>
        internal static void Reset()
            {
            scene.Clear();
            doomed.Clear();
            started.Clear();
            }
        }
    }

namespace UnityEngine.Rendering
    {
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum ReflectionProbeUsage { Off = 0 }
    public enum RenderQueue { Transparent = 3000 }
    }
