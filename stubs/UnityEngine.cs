/*
 * Stand-in for the Unity engine: only the members that the plug-in, its start and its tests call.
 * Objects live in plain memory: a GameObject holds its components and child transforms, every
 * GameObject made is listed for Resources.FindObjectsOfTypeAll, and a texture's pixels are a
 * Color32 array, bottom row first, that Blit, ReadPixels, GetPixels32 and SetPixels32 really copy.
 * Nothing is drawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Object
    {
        private static readonly MethodInfo s_memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public virtual string name { get; set; }

        // A GameObject is cloned with its hierarchy and components, each named as the engine does
        // ("name(Clone)" at the root), and its components' Awake runs. Any other object is copied
        // with its arrays and lists, so changing the copy leaves the original alone.
        public static T Instantiate<T>(T original) where T : Object
        {
            var map = new Dictionary<object, object>();
            if (original is GameObject source)
            {
                var clone = CloneTree(source, null, map);
                foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
                {
                    CopyFields(pair.Value, pair.Key.GetType(), map);
                }
                clone.name = source.name + "(Clone)";
                foreach (var component in clone.GetComponentsInChildren<Component>(true))
                {
                    GameObject.Awake(component);
                }
                return (T)(Object)clone;
            }
            object copy = s_memberwiseClone.Invoke(original, null);
            CopyFields(copy, copy.GetType(), map);
            ((Object)copy).name = original.name + "(Clone)";
            return (T)copy;
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name);
            go.transform.parent = parent;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var component in source.m_components)
            {
                var copy = (Component)s_memberwiseClone.Invoke(component, null);
                copy.gameObject = go;
                go.m_components.Add(copy);
                map[component] = copy;
            }
            foreach (var child in source.transform.m_children)
            {
                CloneTree(child.gameObject, go.transform, map);
            }
            return go;
        }

        /// <summary>
        /// Every instance field is copied here, private and non-serialized ones included, whereas
        /// Unity's Instantiate copies only serialized fields and leaves the rest at the values the
        /// new object starts with.
        /// </summary>
        private static void CopyFields(object target, Type type, Dictionary<object, object> map)
        {
            for (; type != typeof(Component) && type != typeof(Object) && type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(target, CloneValue(field.GetValue(target), map));
                }
            }
        }

        // References inside the cloned hierarchy point at the clones; assets and outside objects
        // are shared; arrays, lists and plain serializable classes are copied.
        private static object CloneValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            if (map.TryGetValue(value, out object mapped))
            {
                return mapped;
            }
            if (value is Object || value is Delegate)
            {
                return value;
            }
            if (value is Array array)
            {
                var arrayCopy = (Array)array.Clone();
                for (int i = 0; i < arrayCopy.Length; i++)
                {
                    arrayCopy.SetValue(CloneValue(array.GetValue(i), map), i);
                }
                return arrayCopy;
            }
            if (value is IList list)
            {
                var listCopy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    listCopy.Add(CloneValue(item, map));
                }
                return listCopy;
            }
            object copy = s_memberwiseClone.Invoke(value, null);
            map[value] = copy;
            CopyFields(copy, copy.GetType(), map);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            // The transform is not put in m_components, so GetComponent<Transform>() gives null
            // here, unlike Unity, which returns the object's Transform.
            transform = new Transform { gameObject = this };
            s_all.Add(this);
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // As in the engine, the new component's Awake runs before AddComponent returns.
        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            m_components.Add(component);
            Awake(component);
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        // The stand-in has no inactive objects, so includeInactive changes nothing.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>(m_components.OfType<T>());
            foreach (var child in transform.m_children)
            {
                found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            }
            return found.ToArray();
        }

        internal static void Awake(Component component)
        {
            for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
            {
                var awake = type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (awake != null)
                {
                    awake.Invoke(component, null);
                    return;
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> m_children = new List<Transform>();
        private Transform m_parent;

        public Transform parent
        {
            get => m_parent;
            set
            {
                m_parent?.m_children.Remove(this);
                m_parent = value;
                m_parent?.m_children.Add(this);
            }
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public static class Resources
    {
        /// <summary>
        /// Only GameObjects are listed, so asking for another type, such as a component or a
        /// material, gives an empty array here, unlike Unity, which returns loaded objects of that
        /// type.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => GameObject.s_all.OfType<T>().ToArray();
    }

    public class Renderer : Component
    {
        private Material[] m_materials = new Material[0];

        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set => m_materials = (Material[])value.Clone();
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Mesh : Object
    {
        private Color32[] m_colors = new Color32[0];
        private Vector2[] m_uv = new Vector2[0];

        public Color32[] colors32 { get => (Color32[])m_colors.Clone(); set => m_colors = (Color32[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])m_uv.Clone(); set => m_uv = (Vector2[])value.Clone(); }
    }

    public class Shader : Object
    {
        private readonly (string Name, ShaderPropertyType Type)[] m_properties;

        // The engine compiles shaders from source; the stand-in is given its property list.
        public Shader(string name, params (string Name, ShaderPropertyType Type)[] properties)
        {
            this.name = name;
            m_properties = properties;
        }

        public int GetPropertyCount() => m_properties.Length;
        public ShaderPropertyType GetPropertyType(int propertyIndex) => m_properties[propertyIndex].Type;
        public string GetPropertyName(int propertyIndex) => m_properties[propertyIndex].Name;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_values;

        public Material(Shader shader)
        {
            this.shader = shader;
            m_values = new Dictionary<string, object>();
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            m_values = new Dictionary<string, object>(source.m_values);
        }

        public Shader shader { get; set; }

        public Texture mainTexture
        {
            get => m_values.TryGetValue("_MainTex", out object texture) ? (Texture)texture : null;
            set => m_values["_MainTex"] = value;
        }

        public bool HasProperty(string name) =>
            shader != null && Enumerable.Range(0, shader.GetPropertyCount()).Any(i => shader.GetPropertyName(i) == name);

        /// <summary>
        /// A color never set gives default(Color), transparent black, and the name is not checked
        /// against the shader, whereas Unity gives the default value the shader declares for that
        /// property.
        /// </summary>
        public Color GetColor(string name) => m_values.TryGetValue(name, out object color) ? (Color)color : default;
        public void SetColor(string name, Color value) => m_values[name] = value;
    }

    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public abstract class Texture : Object
    {
        internal Color32[] m_pixels;

        protected Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color32[width * height];
        }

        public int width { get; }
        public int height { get; }
    }

    public class Texture2D : Texture
    {
        private bool m_readable = true;

        /// <summary>
        /// The texture format and mip chain are ignored here; pixels are always kept as Color32.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height)
        {
        }

        // A texture uploaded with makeNoLongerReadable keeps its pixels on the GPU side only, as
        // the game's own textures do: a Blit still reads them, GetPixels32 no longer can.
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) => m_readable &= !makeNoLongerReadable;

        public Color32[] GetPixels32()
        {
            if (!m_readable)
            {
                throw new InvalidOperationException($"Texture '{name}' is not readable.");
            }
            return (Color32[])m_pixels.Clone();
        }

        /// <summary>
        /// The array is taken whatever its length and even on an unreadable texture, and a Blit
        /// sees it at once without Apply, whereas Unity rejects a wrong length or an unreadable
        /// texture and sends the pixels to the GPU only on Apply.
        /// </summary>
        public void SetPixels32(Color32[] colors) => m_pixels = (Color32[])colors.Clone();

        public void ReadPixels(Rect source, int destX, int destY)
        {
            var active = RenderTexture.active;
            for (int row = 0; row < (int)source.height; row++)
            {
                Array.Copy(active.m_pixels, ((int)source.y + row) * active.width + (int)source.x,
                    m_pixels, (destY + row) * width + destX, (int)source.width);
            }
        }
    }

    public class RenderTexture : Texture
    {
        private RenderTexture(int width, int height) : base(width, height)
        {
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// A new texture is made on every call, and depthBuffer and format are ignored, unlike
        /// Unity, which may hand back a pooled one.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
            new RenderTexture(width, height);

        public static void ReleaseTemporary(RenderTexture temp) => temp.m_pixels = null;
    }

    public static class Graphics
    {
        // Copies the source into the target, scaled to its size by the nearest pixel.
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Unlike Unity, this Blit neither filters by the source's filter mode nor makes dest
            // the active render texture, so RenderTexture.active has to be set on its own before
            // ReadPixels reads from it.
            for (int y = 0; y < dest.height; y++)
            {
                for (int x = 0; x < dest.width; x++)
                {
                    dest.m_pixels[y * dest.width + x] =
                        source.m_pixels[y * source.height / dest.height * source.width + x * source.width / dest.width];
                }
            }
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct RectInt
    {
        public int x, y, width, height;

        public RectInt(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Abs(float f) => Math.Abs(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }
}

namespace UnityEngine.Rendering
{
    public enum ShaderPropertyType { Color, Vector, Float, Range, Texture }
}
