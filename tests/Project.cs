/*
 * Sets up each test in a throwaway copy of the repository's Assets folder and routes console
 * output into one buffer. The constructor finds the repository root, copies the files and switches
 * the current folder and console. Dispose undoes those steps in reverse and deletes the copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IllOmen.Example;
using UnityEngine;
using Xunit;

// Each test changes the current folder and the console, so none runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IllOmen.Tests
{
    /// <summary>A temporary copy of the repository's placeholder Assets/ as the current folder,
    /// with the console caught in Log; generated output is left out of the copy.</summary>
    public sealed class Project : IDisposable
    {
        /// <summary>
        /// Saved before the constructor changes anything, so Dispose can put the folder and console
        /// writers back.
        /// </summary>
        readonly string home = Environment.CurrentDirectory;
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly (TextWriter, TextWriter) console = (Console.Out, Console.Error);
        readonly StringWriter log = new();

        public Project()
        {
            var root = AppContext.BaseDirectory;
            // Walks up one parent at a time from the build output, assuming IllOmen.slnx exists in
            // some ancestor.
            while (!File.Exists(Path.Combine(root, "IllOmen.slnx")))
                root = Path.GetDirectoryName(root);
            var assets = Path.Combine(root, "Assets");
            foreach (var file in Directory.GetFiles(assets, "*", SearchOption.AllDirectories)
                         .Where(file => !file.Contains("IllOmen/Generated") &&
                                        !file.Contains("IllOmen/Scenes")))
            {
                // For example, Assets/A/b.txt becomes folder/Assets/A/b.txt, with its parent
                // folders created first.
                var copy = Path.Combine(folder, "Assets", Path.GetRelativePath(assets, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Environment.CurrentDirectory = folder;
            Console.SetOut(log);
            Console.SetError(log);
        }

        public string Log => log.ToString();

        public static IEnumerable<Transform> All => Editor.InScene<Transform>();

        /// <summary>
        /// First throws if no transform has that name.
        /// </summary>
        public static Transform Find(string name) => All.First(t => t.name == name);

        /// <summary>
        /// Passes when the two points are less than 0.001 units apart.
        /// </summary>
        public static void Near(Vector3 expected, Vector3 actual) =>
            Assert.True((expected - actual).magnitude < 0.001f, $"{expected} != {actual}");

        public void Dispose()
        {
            Environment.CurrentDirectory = home;
            Console.SetOut(console.Item1);
            Console.SetError(console.Item2);
            // Runs after the original folder is restored, so the copy is no longer the current
            // folder when it is deleted.
            Directory.Delete(folder, true);
        }
    }
}
