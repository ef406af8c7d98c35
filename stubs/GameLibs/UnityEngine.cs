// Stand-in for UnityEngine, the Unity engine's scripting API. It is not Unity: it is a small
// in-memory object model written from the calls that the plugin and the game start make (objects,
// the GameObject hierarchy, transforms, components, colliders, meshes, sprites and textures).
// PNG decoding is handed on to the StbImageSharp package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine
{
    public class Object
    {
        private static int lastId;
        private int id = ++lastId;
        private bool destroyed;
        public virtual string name { get; set; } = "";
        public int GetInstanceID() => id;

        // As in Unity, a destroyed object compares equal to null and tests false.
        private static bool Alive(Object o) => o is not null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => id;

        /// <summary>
        /// No scenes are loaded or unloaded here, so every object already outlives scene changes.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Deep-copies the hierarchy and its components; the copy of the root is named "X(Clone)".
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            // The copy gets no Awake, although Unity wakes the behaviours of an active clone.
            GameObject copy = original.CloneTree();
            copy.name = original.name + "(Clone)";
            if (worldPositionStays)
            {
                copy.transform.localPosition = original.transform.position;
                copy.transform.localRotation = original.transform.rotation;
            }
            copy.transform.SetParent(parent, worldPositionStays);
            return copy;
        }

        /// <summary>
        /// Removes a component, or a whole GameObject subtree at once; OnDestroy runs on each
        /// MonoBehaviour removed.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject root)
            {
                // OnDestroy reaches every MonoBehaviour in the subtree, even on objects that were
                // never active, and no OnDisable comes first; Unity calls OnDestroy only on
                // objects that were once active, and only after OnDisable.
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                {
                    foreach (Component c in t.gameObject.components) c.Destroyed();
                    t.gameObject.destroyed = true;
                }
                root.transform.SetParent(null, false);
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                component.Destroyed();
            }
            else obj.destroyed = true;
        }

        internal void Destroyed()
        {
            destroyed = true;
            if (this is MonoBehaviour behaviour) behaviour.Send("OnDestroy");
        }

        internal Object Copy()
        {
            // MemberwiseClone is shallow: the copy shares lists, arrays and other reference fields
            // with the original, and references into the cloned hierarchy still lead to the
            // original objects. Unity's Instantiate copies serialized collections and points such
            // references at the clone.
            var copy = (Object)MemberwiseClone();
            copy.id = ++lastId;
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
        }

        public Transform transform => (Transform)components[0];
        public int layer { get; set; }
        /// <summary>
        /// Any string is taken as a tag; Unity throws when the tag is not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes: no Awake, OnEnable or OnDisable is sent, whereas Unity wakes
        /// components that never ran Awake once the object becomes active in the hierarchy.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public bool CompareTag(string value) => tag == value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Depth-first in hierarchy order, this object first; inactive objects only when asked.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Awake runs at once when the object is active in the hierarchy, as in Unity.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // Only Awake is sent; Unity also sends OnEnable to an enabled behaviour and honours
            // RequireComponent and DisallowMultipleComponent, which are ignored here.
            if (activeInHierarchy) component.Send("Awake");
            return component;
        }

        internal GameObject CloneTree()
        {
            var copy = new GameObject(name) { layer = layer, tag = tag, activeSelf = activeSelf };
            Transform from = transform, to = copy.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            foreach (Component c in components.Skip(1)) copy.components.Add(c.CopyTo(copy));
            foreach (Transform child in from.children) child.gameObject.CloneTree().transform.SetParent(to, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        internal Component CopyTo(GameObject owner)
        {
            var copy = (Component)Copy();
            copy.gameObject = owner;
            return copy;
        }

        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public sealed class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 position => parent is null ? localPosition : parent.TransformPoint(localPosition);
        public Quaternion rotation => parent is null ? localRotation : parent.rotation * localRotation;
        public Vector3 lossyScale => parent is null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        /// <summary>
        /// With worldPositionStays, position and rotation are kept but localScale is not adjusted,
        /// unlike Unity, which also rescales to keep the world scale.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (!worldPositionStays) return;
            localPosition = newParent is null ? worldPosition : newParent.InverseTransformPoint(worldPosition);
            localRotation = newParent is null ? worldRotation : Quaternion.Inverse(newParent.rotation) * worldRotation;
        }

        /// <summary>
        /// Matches only a direct child by exact name; Unity's Transform.Find also walks a
        /// slash-separated path.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localRotation * Vector3.Scale(localScale, point) + localPosition;
            return parent is null ? p : parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if (parent is not null) point = parent.InverseTransformPoint(point);
            Vector3 p = Quaternion.Inverse(localRotation) * (point - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public float sqrMagnitude => x * x + y * y + z * z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        /// <summary>
        /// Degrees; applied about z, then x, then y.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => Axis(new Vector3(0, 1, 0), y) * Axis(new Vector3(1, 0, 0), x) * Axis(new Vector3(0, 0, 1), z);

        private static Quaternion Axis(Vector3 axis, float degrees)
        {
            float half = degrees * (float)Math.PI / 360f, s = (float)Math.Sin(half);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
        public Vector3 extents => size * 0.5f;

        /// <summary>
        /// The world-space box around the eight corners of a box given in t's local space.
        /// </summary>
        internal static Bounds World(Bounds local, Transform t)
        {
            var min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            Vector3 max = -min;
            for (int x = -1; x <= 1; x += 2) for (int y = -1; y <= 1; y += 2) for (int z = -1; z <= 1; z += 2)
                    {
                        Vector3 p = t.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3(x, y, z)));
                        min = Vector3.Min(min, p);
                        max = Vector3.Max(max, p);
                    }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        internal virtual Bounds LocalBounds => default;

        /// <summary>
        /// World bounds; empty while the collider is inactive or disabled, as in Unity.
        /// </summary>
        public Bounds bounds => gameObject.activeInHierarchy && enabled ? Bounds.World(LocalBounds, transform) : default;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBounds => sharedMesh ? sharedMesh.bounds : default;
    }

    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>
        /// World bounds of the mesh beside it; empty while inactive or disabled.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return gameObject.activeInHierarchy && enabled && filter && filter.sharedMesh ? Bounds.World(filter.sharedMesh.bounds, transform) : default;
            }
        }
    }

    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Clamp }
    public enum FilterMode { Bilinear }

    public sealed class Texture2D : Object
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // The format and mipmap flag are ignored, and pixels stays null until LoadImage fills
            // it.
            this.width = width;
            this.height = height;
        }

        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
        internal byte[] pixels;
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// Null when the rectangle does not lie inside the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            texture && rect.x >= 0 && rect.y >= 0 && rect.x + rect.width <= texture.width && rect.y + rect.height <= texture.height
                ? new Sprite { texture = texture, rect = rect }
                : null;
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Decodes the image into the texture and resizes it; false, with the texture unchanged,
        /// when the data is not an image.
        /// </summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            ImageResult image;
            // StbImageSharp also decodes BMP, TGA, GIF and other formats that Unity's LoadImage
            // rejects, and its rows run top first, while Unity textures store the bottom row
            // first.
            try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            tex.width = image.Width;
            tex.height = image.Height;
            tex.pixels = image.Data;
            return true;
        }
    }
}
