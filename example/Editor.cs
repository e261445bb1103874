using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IllOmen.Example
{
    /// <summary>
    /// Does the editor's part: runs a menu item of the project's editor tools, as the editor's
    /// menu does, then with --play N plays the scene it built for N frames, each --axis NAME=VALUE
    /// holding an input axis. Usage: Example "MENU/PATH" [--play N] [--axis NAME=VALUE]...
    /// </summary>
    public static class Editor
    {
        static readonly MethodInfo[] MenuItems = typeof(LookAround).Assembly.GetTypes()
            .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic |
                                                BindingFlags.Static))
            .Where(method => method.GetCustomAttribute<MenuItem>() != null).ToArray();

        public static int Main(string[] args)
        {
            var frames = 0;
            var axes = new Dictionary<string, float>();
            for (var i = 1; i + 1 < args.Length; i += 2)
            {
                var (option, value) = (args[i], args[i + 1]);
                if (option == "--play") frames = int.Parse(value);
                else if (option == "--axis")
                    axes[value[..value.IndexOf('=')]] = float.Parse(
                        value[(value.IndexOf('=') + 1)..], CultureInfo.InvariantCulture);
            }
            if (!RunMenuItem(args.FirstOrDefault()))
            {
                Console.WriteLine($"No menu item \"{args.FirstOrDefault()}\". The menu items are:");
                foreach (var method in MenuItems)
                    Console.WriteLine("  " + method.GetCustomAttribute<MenuItem>().menuItem);
                return 1;
            }
            if (frames > 0) Play(frames, axes, PrintFrame);
            return 0;
        }

        /// <summary>Calls the static method whose [MenuItem] path this is; false when none is.
        /// </summary>
        public static bool RunMenuItem(string path)
        {
            var method = MenuItems.FirstOrDefault(m =>
                m.GetCustomAttribute<MenuItem>().menuItem == path);
            method?.Invoke(null, null);
            return method != null;
        }

        /// <summary>Plays the open scene as the editor's play mode does: Awake, then Start, once
        /// for every MonoBehaviour, then Update each frame of 1/60 s.</summary>
        public static void Play(int frames, IDictionary<string, float> axes, Action<int> afterFrame)
        {
            Input.ResetInputAxes();
            foreach (var (name, value) in axes) Input.SetAxis(name, value);
            var behaviours = InScene<MonoBehaviour>().ToList();
            Send(behaviours, "Awake");
            Send(behaviours, "Start");
            Time.time = 0;
            Time.deltaTime = 1 / 60f;
            for (var frame = 1; frame <= frames; frame++)
            {
                Time.time += Time.deltaTime;
                Send(behaviours, "Update");
                afterFrame(frame);
            }
        }

        /// <summary>Every component of this type in the open scene.</summary>
        public static IEnumerable<T> InScene<T>() => SceneManager.GetActiveScene()
            .GetRootGameObjects().SelectMany(root => root.GetComponentsInChildren<T>());

        static void Send(IEnumerable<MonoBehaviour> behaviours, string message)
        {
            const BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic |
                                     BindingFlags.Instance;
            foreach (var behaviour in behaviours)
                behaviour.GetType().GetMethod(message, any, Type.EmptyTypes)
                    ?.Invoke(behaviour, null);
        }

        static void PrintFrame(int frame)
        {
            var camera = Camera.main.transform;
            var lights = InScene<Light>()
                .Select(light => $"{light.gameObject.name} {light.intensity:F3}");
            Console.WriteLine($"frame {frame}: camera at {camera.position} turned " +
                              $"{camera.rotation.eulerAngles}; {string.Join(", ", lights)}");
        }
    }
}
