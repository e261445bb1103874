/*
 * Runs the mill scene menu item twice in one project and checks the chamber the builder lays out,
 * with its furniture, villager, lights, camera and ambience. Assets loaded after the first run are
 * compared by reference with those the second run leaves in use, so the second run must reuse the
 * generated material and volume profile. A second case deletes the kit's base material and expects
 * only a log line and no scene file.
 */
using System.IO;
using System.Linq;
using IllOmen.Example;
using UnityEditor;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;
using static IllOmen.Tests.Project;

namespace IllOmen.Tests
{
    public class MillTestSceneTests
    {
        const string Menu = "Ill Omen/Build Mill Test Scene";
        /// <summary>
        /// Folder the builder writes its generated materials, volume profile and controller into.
        /// </summary>
        const string Generated = "Assets/IllOmen/Generated";

        [Fact]
        public void BuildsTheChamberAndReusesItsAssetsOnASecondBuild()
        {
            using var project = new Project();
            Assert.True(Editor.RunMenuItem(Menu));
            // Loaded between the two runs, so the Assert.Same checks below hold only if the second
            // run hands out these same objects rather than new ones.
            var woodDark = AssetDatabase.LoadAssetAtPath<Material>(
                $"{Generated}/Materials/Wood-Dark.mat");
            var profile = AssetDatabase.LoadAssetAtPath<VolumeProfile>(
                $"{Generated}/MillVolumeProfile.asset");
            Assert.True(Editor.RunMenuItem(Menu));

            Assert.Contains("[IllOmen] Built Assets/IllOmen/Scenes/MillTest.unity", project.Log);
            Assert.DoesNotContain("Error", project.Log);
            Assert.True(File.Exists("Assets/IllOmen/Scenes/MillTest.unity"));
            var room = Find("Room").gameObject.GetComponentsInChildren<Transform>();
            Assert.Equal(12, room.Count(t => t.name.StartsWith("Wall A")));
            Assert.Equal(72, room.Count(t => t.name == "Floor Thin"));
            // Exactly half of the 72 thin floor pieces must lie at y = 3.45, within 0.001.
            Assert.Equal(36, room.Count(t =>
                t.name == "Floor Thin" && System.Math.Abs(t.position.y - 3.45f) < 0.001f));
            Assert.Equal(9, room.Count(t => t.name == "Beam Long"));
            // The doorway wall piece and the door both have to stand at (0, 0, 3).
            Near(new Vector3(0, 0, 3), Find("Wall A Door").position);
            Near(new Vector3(0, 0, 3), Find("Door").position);
            Assert.Equal(2, Find("Counter").gameObject.GetComponentsInChildren<Transform>()
                .Count(t => t.name == "Table Large"));
            Near(new Vector3(-2, 0.39f, -1.8f), Find("Millstone Upper").position);
            Assert.Null(Find("Millstone Lower").GetComponent<Collider>());

            // The name is looked up exactly as it stands, brackets included.
            var villager = Find("Villager (private test only)");
            var bounds = villager.gameObject.GetComponentsInChildren<Renderer>().Single().bounds;
            Assert.Equal(1.65f, bounds.size.y, 3);
            // A bottom at y = 0 with a height of 1.65 puts the villager's feet at floor level and
            // its top at 1.65.
            Assert.Equal(0, bounds.min.y, 3);
            Assert.NotNull(villager.GetComponent<Animator>().runtimeAnimatorController);
            // The controller file is plain text, so its clip and looping flag are checked as a
            // substring of the file.
            Assert.Contains("clip = Idle; looping = True",
                File.ReadAllText($"{Generated}/VillagerTest.controller"));

            Assert.NotNull(Find("Candle Light").GetComponent<CandleFlicker>());
            Assert.Equal(1.5f, Find("Fill Light").GetComponent<Light>().intensity);
            var camera = Camera.main;
            Assert.NotNull(camera.GetComponent<LookAround>());
            // GetUniversalAdditionalCameraData adds the component with renderPostProcessing false
            // when it is missing, so this passes only if the build added it and set the flag.
            Assert.True(camera.GetUniversalAdditionalCameraData().renderPostProcessing);
            Assert.Equal("Those_Who_Wait", Find("Ambience").GetComponent<AudioSource>().clip.name);

            // The second build finds the same assets again and leaves two volume components.
            Assert.Same(profile, Find("Global Volume").GetComponent<Volume>().sharedProfile);
            // The stub's VolumeProfile.Add never checks for duplicates, so a second run that added
            // its components again would leave four, not two.
            Assert.Equal(new[] { "PSX", "CRT" }, profile.components.Select(c => c.name));
            // The door's first renderer must use the very material object that was loaded after
            // the first run.
            Assert.Same(woodDark,
                Find("Door").gameObject.GetComponentsInChildren<Renderer>()[0].sharedMaterial);
            // File names without extension, sorted by Order before comparing, so the directory's
            // own listing order does not matter.
            var materials = Directory.GetFiles($"{Generated}/Materials")
                .Select(Path.GetFileNameWithoutExtension).ToList();
            Assert.Equal(new[] { "Brick-Stone", "Fabric-Cord", "Fabric-Cotton", "Villager",
                "Wood-Dark", "Wood-Mid", "Wood-Pale" }, materials.Order());
            // The Villager material is left out of the texture and wrap checks.
            foreach (var name in materials.Where(name => name != "Villager"))
            {
                var text = File.ReadAllText($"{Generated}/Materials/{name}.mat");
                // Each kit material's file must name a _MainTex matching its own name, e.g.
                // Wood-Dark.mat holding "_MainTex = Wood-Dark".
                Assert.Contains($"_MainTex = {name}", text);
                Assert.Contains("_AffineWrapStrength = 0.25", text);
            }
        }

        [Fact]
        public void WithoutTheBaseMaterialLogsTheMissingAssetAndWritesNoScene()
        {
            using var project = new Project();
            // Removes the kit's base wood material while leaving the kit itself, so the log must
            // report the kit found and the material not.
            File.Delete("Assets/ColbyO/VNTG/Example/Material/PSX/WoodMat.mat");
            Editor.RunMenuItem(Menu);
            Assert.Contains("[IllOmen] Missing asset. Kit found: True, base material found: False",
                project.Log);
            // With the base material missing the build stops before writing the scene.
            Assert.False(File.Exists("Assets/IllOmen/Scenes/MillTest.unity"));
        }
    }
}
