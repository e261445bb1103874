// Stand-in for the Unity engine (UnityEngine): only the members that the project's code and the
// example call. Objects live in memory; the editor stand-in writes them out as plain text.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        string ownName = "";

        public virtual string name { get => ownName; set => ownName = value; }

        /// <summary>
        /// The engine names a copy after its original with "(Clone)" added and, for a component,
        /// copies its whole GameObject; here a GameObject's copy keeps the plain name and any other
        /// object is copied alone by MemberwiseClone.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)original.Clone();

        /// <summary>
        /// The engine removes a destroyed GameObject and its children from the scene; here only a
        /// component is taken off its GameObject, and a destroyed GameObject stays in its scene's
        /// object list.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) =>
            obj.Destroy();

        internal virtual Object Clone() => (Object)MemberwiseClone();

        // Only components leave anything behind to remove; other objects are simply dropped.
        internal virtual void Destroy() { }

        // The object's values as "name = value" lines, for the stand-in's text files.
        internal virtual IEnumerable<string> Describe() => AssetText.Dump(this);

        internal virtual void Read(IEnumerable<string> lines) { }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();

        public GameObject(string name) : this(name, SceneManager.active) { }

        // A null scene makes an asset's object, which no scene holds.
        internal GameObject(string name, Scene scene)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            scene?.objects.Add(this);
        }

        /// <summary>
        /// The engine throws when a tag is set that the project's tag list does not define; this
        /// stub takes any string.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform => (Transform)components[0];

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // The engine's cylinder is 1 wide and 2 tall.
            var primitive = new GameObject(type.ToString());
            // The engine's cylinder carries a MeshFilter and a CapsuleCollider; this stub gives it
            // only a MeshRenderer holding a box size and a plain Collider.
            primitive.AddComponent<MeshRenderer>().mesh = new Vector3(1, 2, 1);
            primitive.AddComponent<Collider>();
            return primitive;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            component.Added();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            transform.Walk().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();

        // Copies the hierarchy into the open scene, keeping each local pose.
        internal override Object Clone()
        {
            var copy = new GameObject(name) { tag = tag };
            foreach (var component in components.Skip(1))
            {
                var clone = (Component)component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (var child in transform.children)
                ((GameObject)child.gameObject.Clone()).transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        // A component's name is its GameObject's.
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal virtual void Added() { }

        internal override void Destroy() => gameObject.components.Remove(this);
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        internal Vector3 localPosition;
        internal Quaternion localRotation = Quaternion.identity;

        public Transform parent { get; private set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation =
                parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 lossyScale =>
            parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 right => rotation * Vector3.right;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var (oldPosition, oldRotation, oldScale) = (position, rotation, lossyScale);
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (!worldPositionStays) return;
            position = oldPosition;
            rotation = oldRotation;
            localScale = newParent == null ? oldScale :
                Vector3.Divide(oldScale, newParent.lossyScale);
        }

        public void SetPositionAndRotation(Vector3 newPosition, Quaternion newRotation)
        {
            position = newPosition;
            rotation = newRotation;
        }

        // Turns about the object's own axes, as the engine does by default.
        public void Rotate(float x, float y, float z) =>
            localRotation = localRotation * Quaternion.Euler(x, y, z);

        internal Vector3 TransformPoint(Vector3 point)
        {
            var local = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent == null ? local : parent.TransformPoint(local);
        }

        Vector3 InverseTransformPoint(Vector3 point)
        {
            var local = parent == null ? point : parent.InverseTransformPoint(point);
            return Vector3.Divide(Quaternion.Inverse(localRotation) * (local - localPosition),
                localScale);
        }

        internal IEnumerable<Transform> Walk() => children.SelectMany(c => c.Walk()).Prepend(this);

        internal string Path => parent == null ? name : $"{parent.Path}/{name}";
    }

    public class Renderer : Component
    {
        Material[] materials = Array.Empty<Material>();

        // The stand-in's mesh: a box of this size, centred on the transform.
        internal Vector3 mesh;

        public Material sharedMaterial
        {
            get => materials.FirstOrDefault();
            set => materials = new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set => materials = value;
        }

        public Bounds bounds
        {
            get
            {
                var box = new Bounds(transform.TransformPoint(Vector3.zero), Vector3.zero);
                for (var i = 0; i < 8; i++)
                    box.Encapsulate(new Bounds(transform.TransformPoint(Vector3.Scale(mesh,
                        new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f))),
                        Vector3.zero));
                return box;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component { }

    public class Light : Component
    {
        public LightType type;
        public Color color = Color.white;
        public float range = 10, intensity = 1;
        public LightShadows shadows;
    }

    public class Camera : Component
    {
        public CameraClearFlags clearFlags;
        public Color backgroundColor;
        public float fieldOfView = 60, nearClipPlane = 0.3f;

        public static Camera main => SceneManager.active.objects
            .Where(o => o.tag == "MainCamera")
            .Select(o => o.GetComponent<Camera>())
            .FirstOrDefault(camera => camera != null);
    }

    public class AudioListener : Component { }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop, playOnAwake = true;
        public float volume = 1;
    }

    public class Font : Object
    {
        public Material material;
    }

    public class TextMesh : Component
    {
        public string text;
        public Font font;
        public int fontSize;
        public float characterSize = 1;
        public TextAnchor anchor;
        public TextAlignment alignment;

        // The engine draws a TextMesh through a MeshRenderer on the same object.
        internal override void Added()
        {
            if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>();
        }
    }

    public static class Resources
    {
        /// <summary>
        /// The engine looks the path up among its built-in resources; this stub ignores the path
        /// and returns this one font, or null when T is not a Font.
        /// </summary>
        static readonly Font BuiltinFont = new()
        {
            name = "LegacyRuntime", material = new Material { name = "Font Material" }
        };

        // The engine's built-in font is the only built-in resource asked for.
        public static T GetBuiltinResource<T>(string path) where T : Object => BuiltinFont as T;
    }

    public class Texture2D : Object { }

    public class Material : Object
    {
        // Keywords and override tags are kept among the properties, under "keyword " and "tag "
        // names, so that one table holds all that a material file shows.
        readonly Dictionary<string, object> properties = new();

        internal Material() { }

        public Material(Material source)
        {
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public int renderQueue { get; set; } = (int)RenderQueue.Geometry;

        /// <summary>
        /// The engine answers from the material's shader, which lists every property it declares;
        /// here only properties set on this material or copied into it count.
        /// </summary>
        public bool HasProperty(string property) => properties.ContainsKey(property);
        public void SetColor(string property, Color value) => properties[property] = value;
        public void SetTexture(string property, Texture2D value) => properties[property] = value;
        public void SetFloat(string property, float value) => properties[property] = value;
        public void DisableKeyword(string keyword) => properties.Remove("keyword " + keyword);
        public void SetOverrideTag(string tag, string value) => properties["tag " + tag] = value;

        public void CopyPropertiesFromMaterial(Material source)
        {
            properties.Clear();
            foreach (var (key, value) in source.properties) properties[key] = value;
            renderQueue = source.renderQueue;
        }

        internal override IEnumerable<string> Describe() => base.Describe()
            .Concat(properties.Select(p => $"{p.Key} = {AssetText.Format(p.Value)}"));

        // Reads the lines that Describe writes; values stay as the text they were.
        internal override void Read(IEnumerable<string> lines)
        {
            foreach (var line in lines.Select(line => line.Split(" = ")))
                if (line[0] == nameof(renderQueue)) renderQueue = int.Parse(line[1]);
                else properties[line[0]] = line[1];
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new();
    }

    public class AnimationClip : Object
    {
        public bool isLooping { get; internal set; }
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Component
    {
        public RuntimeAnimatorController runtimeAnimatorController;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientLight { get; set; }
    }

    // Play mode's clock and input: the example sets them.
    public static class Time
    {
        /// <summary>
        /// The engine's Time.time and Time.deltaTime are read-only and advance by themselves; here
        /// they change only when set and start at 0.
        /// </summary>
        public static float time { get; set; }
        public static float deltaTime { get; set; }
    }

    public static class Input
    {
        static readonly Dictionary<string, float> Axes = new();

        /// <summary>
        /// The engine throws for an axis name its input settings do not define and has no SetAxis;
        /// here an axis never set reads 0.
        /// </summary>
        public static float GetAxis(string axisName) => Axes.GetValueOrDefault(axisName);
        public static void SetAxis(string axisName, float value) => Axes[axisName] = value;
        public static void ResetInputAxes() => Axes.Clear();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine($"Warning: {message}");
        public static void LogError(object message) => Console.Error.WriteLine($"Error: {message}");
    }

    public enum PrimitiveType { Cylinder }
    public enum LightType { Point }
    public enum LightShadows { None }
    public enum CameraClearFlags { SolidColor }
    public enum TextAnchor { LowerCenter }
    public enum TextAlignment { Center }
}

namespace UnityEngine.SceneManagement
{
    public class Scene
    {
        // Every GameObject made while the scene was open, roots and children alike.
        internal readonly List<GameObject> objects = new();

        public GameObject[] GetRootGameObjects() =>
            objects.Where(o => o.transform.parent == null).ToArray();
    }

    public class SceneManager
    {
        internal static Scene active = new();

        public static Scene GetActiveScene() => active;
    }
}
