// Stand-in for the Unity editor (UnityEditor): only the members that the project's code calls.
// Assets are the files under the current folder, which stands for the Unity project folder; what
// the editor would serialize is written as plain text that a person can read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MenuItem : Attribute
    {
        public string menuItem;

        public MenuItem(string itemName) => menuItem = itemName;
    }

    public static class AssetDatabase
    {
        // Keyed by full path, so projects in two folders never share an object.
        static readonly Dictionary<string, Object> Assets = new();
        static readonly Dictionary<Object, List<Object>> SubAssets = new();
        static readonly Dictionary<string, string> Paths = new();
        internal static readonly HashSet<Object> Dirty = new();

        public static T LoadAssetAtPath<T>(string path) where T : Object => Load(path) as T;

        public static Object[] LoadAllAssetsAtPath(string path) =>
            Load(path) is { } asset ? SubAssetsOf(asset).Prepend(asset).ToArray() : new Object[0];

        /// <summary>Finds files whose names hold every word of the filter, of the type that a
        /// "t:Type" word names, under the folders (all of Assets by default).</summary>
        public static string[] FindAssets(string filter, string[] searchInFolders = null)
        {
            var words = filter.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var type = words.FirstOrDefault(word => word.StartsWith("t:"))?[2..];
            var names = words.Where(word => !word.StartsWith("t:")).ToList();
            return (searchInFolders ?? new[] { "Assets" }).Where(Directory.Exists)
                .SelectMany(folder => Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                .Select(path => path.Replace('\\', '/'))
                .OrderBy(path => path, StringComparer.Ordinal)
                .Where(path => names.All(name => Path.GetFileNameWithoutExtension(path)
                    .Contains(name, StringComparison.OrdinalIgnoreCase)))
                .Where(path => type == null || Kind(path) == type)
                .Select(Guid).ToArray();
        }

        public static string GUIDToAssetPath(string guid) => Paths.GetValueOrDefault(guid, "");

        public static void CreateAsset(Object asset, string path)
        {
            asset.name = Path.GetFileNameWithoutExtension(path);
            Assets[Path.GetFullPath(path)] = asset;
            Save(path, asset);
        }

        public static void AddObjectToAsset(Object objectToAdd, Object assetObject) =>
            SubAssetsOf(assetObject).Add(objectToAdd);

        public static void RemoveObjectFromAsset(Object objectToRemove)
        {
            foreach (var subAssets in SubAssets.Values) subAssets.Remove(objectToRemove);
        }

        // The stand-in reads each file when it is first loaded, so there is nothing to import.
        public static void Refresh() { }

        public static void SaveAssets()
        {
            foreach (var (path, asset) in Assets.Where(a => Dirty.Contains(a.Value)).ToList())
                Save(path, asset);
            Dirty.Clear();
        }

        internal static void Forget(string path) => Assets.Remove(Path.GetFullPath(path));

        static Object Load(string path)
        {
            var key = Path.GetFullPath(path);
            if (Assets.TryGetValue(key, out var asset) || !File.Exists(path)) return asset;
            asset = Kind(path) switch
            {
                nameof(GameObject) => ((ModelImporter)AssetImporter.GetAtPath(path)).Import(),
                nameof(Texture2D) => new Texture2D(),
                nameof(AudioClip) => new AudioClip(),
                _ => AssetText.Read(path)
            };
            asset.name = Path.GetFileNameWithoutExtension(path);
            return Assets[key] = asset;
        }

        static string Kind(string path) => Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".fbx" or ".blend" => nameof(GameObject),
            ".png" or ".jpg" => nameof(Texture2D),
            ".ogg" or ".wav" => nameof(AudioClip),
            _ => null
        };

        static string Guid(string path)
        {
            var guid = Convert.ToHexString(MD5.HashData(
                Encoding.UTF8.GetBytes(Path.GetFullPath(path)))).ToLowerInvariant();
            Paths[guid] = path;
            return guid;
        }

        static List<Object> SubAssetsOf(Object asset) =>
            SubAssets.TryGetValue(asset, out var list) ? list : SubAssets[asset] = new();

        static void Save(string path, Object asset) =>
            AssetText.Write(path, SubAssetsOf(asset).Prepend(asset));
    }

    public static class EditorUtility
    {
        public static void SetDirty(Object target) => AssetDatabase.Dirty.Add(target);
    }

    public static class PrefabUtility
    {
        public static Object InstantiatePrefab(Object assetComponentOrGameObject) =>
            Object.Instantiate(assetComponentOrGameObject);
    }

    public class AssetImporter
    {
        static readonly Dictionary<string, AssetImporter> Importers = new();

        public string assetPath { get; private set; }

        /// <summary>Every importer that the builders ask for is a model's. Its settings live in
        /// memory only.</summary>
        public static AssetImporter GetAtPath(string path) =>
            Importers.TryGetValue(Path.GetFullPath(path), out var importer) ? importer :
            Importers[Path.GetFullPath(path)] = new ModelImporter { assetPath = path };

        /// <summary>The next load reads the asset again, under the importer's settings.</summary>
        public void SaveAndReimport() => AssetDatabase.Forget(assetPath);
    }

    public class ModelImporterClipAnimation
    {
        public string name;
        public bool loopTime;
    }

    /// <summary>Reads the placeholder models: a line a node, "name | parent | x y z | w h d |
    /// slot, slot" (size and slots only on a node with a mesh), and "take | name" a take.</summary>
    public class ModelImporter : AssetImporter
    {
        public ModelImporterClipAnimation[] clipAnimations { get; set; } =
            new ModelImporterClipAnimation[0];

        public ModelImporterClipAnimation[] defaultClipAnimations => Lines()
            .Where(line => line[0] == "take")
            .Select(line => new ModelImporterClipAnimation { name = line[1] }).ToArray();

        internal GameObject Import()
        {
            var root = new GameObject(Path.GetFileNameWithoutExtension(assetPath), null);
            foreach (var line in Lines().Where(line => line[0] != "take"))
            {
                var node = new GameObject(line[0], null).transform;
                node.SetParent(line[1] == "" ? root.transform :
                    root.transform.Walk().First(t => t.name == line[1]), false);
                node.localPosition = Vector(line[2]);
                if (line.Length < 4) continue;
                var renderer = node.gameObject.AddComponent<MeshRenderer>();
                renderer.mesh = Vector(line[3]);
                renderer.sharedMaterials = line[4].Split(',')
                    .Select(slot => new Material { name = slot.Trim() }).ToArray();
            }
            // Clip settings, once made, stand in place of the takes.
            var clips = clipAnimations.Length > 0 ? clipAnimations : defaultClipAnimations;
            foreach (var clip in clips)
                AssetDatabase.AddObjectToAsset(
                    new AnimationClip { name = clip.name, isLooping = clip.loopTime }, root);
            return root;
        }

        IEnumerable<string[]> Lines() => File.ReadLines(assetPath)
            .Where(line => line.Trim() != "" && !line.StartsWith("#"))
            .Select(line => line.Split('|').Select(part => part.Trim()).ToArray());

        static Vector3 Vector(string text)
        {
            var n = text.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(number => float.Parse(number, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(n[0], n[1], n[2]);
        }
    }

    /// <summary>The stand-in's asset and scene files: plain text that a person can read.</summary>
    internal static class AssetText
    {
        const string Header = "# Written by the Unity stand-in: ";

        /// <summary>Each public field and property below Object and Component, as "name =
        /// value".</summary>
        internal static IEnumerable<string> Dump(object target)
        {
            const BindingFlags members = BindingFlags.Public | BindingFlags.Instance;
            var type = target.GetType();
            return type.GetFields(members).Select(f => (f.Name, Value: f.GetValue(target)))
                .Concat(type.GetProperties(members)
                    .Where(p => p.DeclaringType != typeof(Object) &&
                                p.DeclaringType != typeof(Component))
                    .Select(p => (p.Name, Value: p.GetValue(target))))
                .Select(member => $"{member.Name} = {Format(member.Value)}");
        }

        internal static string Format(object value) => value switch
        {
            null => "None",
            Object asset => asset.name,
            string text => text.Replace("\n", "\\n"),
            float number => number.ToString("0.###", CultureInfo.InvariantCulture),
            IEnumerable list => $"[{string.Join(", ", list.Cast<object>().Select(Format))}]",
            _ => value.ToString()
        };

        /// <summary>An asset, then its sub-assets: a line with the type and name of each, then
        /// its values, indented.</summary>
        internal static void Write(string path, IEnumerable<Object> assets) =>
            File.WriteAllLines(path, assets
                .SelectMany(asset => asset.Describe().Select(line => "  " + line)
                    .Prepend($"{asset.GetType().Name} {asset.name}"))
                .Prepend(Header + "each object's type and name, then its values."));

        internal static Object Read(string path)
        {
            var lines = File.ReadLines(path).Where(line => !line.StartsWith("#")).ToList();
            var typeName = lines[0].Split(' ')[0];
            var asset = (Object)Activator.CreateInstance(
                typeof(Object).Assembly.GetTypes().First(type => type.Name == typeName), true);
            asset.Read(lines.Skip(1).TakeWhile(line => line.StartsWith(" "))
                .Select(line => line.Trim()));
            return asset;
        }

        /// <summary>A line a GameObject (its path, world pose and scale), then a line a
        /// component with the values set on it.</summary>
        internal static void WriteScene(string path, Scene scene) =>
            File.WriteAllLines(path, scene.GetRootGameObjects()
                .SelectMany(root => root.transform.Walk())
                .SelectMany(t => t.gameObject.components.Skip(1)
                    .Select(c => $"  {c.GetType().Name}: {string.Join("; ", c.Describe())}")
                    .Prepend($"{t.Path} | position {t.position} | rotation " +
                             $"{t.rotation.eulerAngles} | scale {t.lossyScale}"))
                .Prepend(Header + "a GameObject a line, its components below it."));
    }
}

namespace UnityEditor.Animations
{
    public class AnimatorController : RuntimeAnimatorController
    {
        AnimationClip clip;

        public static AnimatorController CreateAnimatorControllerAtPathWithClip(string path,
            AnimationClip clip)
        {
            var controller = new AnimatorController { clip = clip };
            AssetDatabase.CreateAsset(controller, path);
            return controller;
        }

        internal override IEnumerable<string> Describe() =>
            new[] { $"clip = {AssetText.Format(clip)}; looping = {clip?.isLooping}" };
    }
}

namespace UnityEditor.SceneManagement
{
    public enum NewSceneSetup { EmptyScene }

    public enum NewSceneMode { Single }

    public class EditorSceneManager : SceneManager
    {
        // There is no dialog to ask: the answer is always to go on.
        public static bool SaveCurrentModifiedScenesIfUserWantsTo() => true;

        public static Scene NewScene(NewSceneSetup setup, NewSceneMode mode) => active = new();

        public static bool SaveScene(Scene scene, string path)
        {
            AssetText.WriteScene(path, scene);
            return true;
        }
    }
}
