/*
 * Runs the lineup menu item in a fresh project and checks the scene it builds: the stage tiles,
 * each character's height, place, facing, material, label and arm pose, the stage lights, the
 * walking camera and the volume. A second case deletes one character's texture first and expects
 * that character left out, its absence logged and the scene still written. Find, All and Near come
 * from the static Project import, and each test's Project is disposed when the test ends.
 */
using System.IO;
using System.Linq;
using IllOmen.Example;
using UnityEngine;
using Xunit;
using static IllOmen.Tests.Project;

namespace IllOmen.Tests
{
    public class CharacterLineupTests
    {
        const string Menu = "Ill Omen/Build Character Lineup";

        [Fact]
        public void StandsEachCharacterOnTheStageFacingTheWalkingCamera()
        {
            using var project = new Project();
            // The item has to be found and run for RunMenuItem to give true.
            Assert.True(Editor.RunMenuItem(Menu));

            Assert.Contains("[IllOmen] Built Assets/IllOmen/Scenes/CharacterLineup.unity",
                project.Log);
            // Any occurrence of the text "Error" anywhere in the log fails the test, not only
            // lines logged as errors.
            Assert.DoesNotContain("Error", project.Log);
            var stage = Find("Stage").gameObject.GetComponentsInChildren<Transform>();
            Assert.Equal(72, stage.Count(t => t.name == "Floor Thin"));
            Assert.Equal(6, stage.Count(t => t.name == "Wall A Plain"));
            // Each tuple is name, expected x of the body's centre, body height and whether the
            // arms are checked; the seven x values step by 1.5 from -5.25 to 3.75, so the line is
            // centred on x = -0.75.
            foreach (var (name, x, height, bones) in new[] {
                         ("Young Man", -5.25f, 1.75f, false), ("Ion Night 1", -3.75f, 1.76f, false),
                         ("Ion Night 2", -2.25f, 1.76f, false), ("Andrei", -0.75f, 1.75f, true),
                         ("Father Ilie", 0.75f, 1.82f, true), ("Ana", 2.25f, 1.7f, true),
                         ("Safta", 3.75f, 1.58f, true) })
            {
                var character = Find(name);
                var body = character.gameObject.GetComponentsInChildren<Renderer>().Single();
                Assert.Equal(height, body.bounds.size.y, 3);
                // The body box's centre sits at half its height, so its bottom is at y = 0:
                // Andrei, 1.75 tall, is centred at (-0.75, 0.875, 0.8).
                Near(new Vector3(x, height / 2, 0.8f), body.bounds.center);
                // A turn of 180 degrees about y makes the character face -z, toward the camera,
                // which stands at z = -0.9 in front of the line at z = 0.8.
                Assert.Equal(180, character.rotation.eulerAngles.y, 3);
                Assert.Equal(name, body.sharedMaterial.name);
                Assert.NotNull(Find($"{name} Label").GetComponent<TextMesh>());
                // The bool interpolates as True or False, so the log line must use that form.
                Assert.Matches($"Character {name}: size .*, arms lowered: {bones}", project.Log);
                if (!bones) continue;
                var arm = character.gameObject.GetComponentsInChildren<Transform>();
                foreach (var side in new[] { "L", "R" })
                    Assert.True((arm.Single(t => t.name == $"LowerArm.{side}").position -
                                 arm.Single(t => t.name == $"UpperArm.{side}").position)
                        .normalized.y < -0.98f);
            }
            Assert.NotNull(Find("Ana").GetComponent<Animator>().runtimeAnimatorController);
            Assert.Equal(4, All.Count(t => t.name == "Stage Light"));
            var camera = Camera.main;
            // The camera starts at Safta's x of 3.75, at eye height 1.5 and 1.7 in front of the
            // line.
            Near(new Vector3(3.75f, 1.5f, -0.9f), camera.transform.position);
            Assert.Equal(70, camera.fieldOfView);
            // IsType passing on what GetComponent<LookAround> returns means the camera's look
            // component is exactly a WalkAround, which is therefore a LookAround subtype.
            Assert.IsType<WalkAround>(camera.GetComponent<LookAround>());
            Assert.NotNull(Find("Global Volume"));
        }

        [Fact]
        public void LeavesOutACharacterWhoseTextureIsMissing()
        {
            using var project = new Project();
            // Removing the texture before the build leaves Safta's model file in place but the
            // character's assets incomplete.
            File.Delete("Assets/IllOmen/Textures/Characters/Safta.png");
            Editor.RunMenuItem(Menu);

            Assert.Contains("[IllOmen] Missing character asset for Safta. Model: True, " +
                            "texture: False", project.Log);
            Assert.DoesNotContain(All, t => t.name == "Safta");
            Assert.Contains(All, t => t.name == "Andrei");
            // A missing character does not stop the build: the scene file is still written.
            Assert.True(File.Exists("Assets/IllOmen/Scenes/CharacterLineup.unity"));
        }
    }
}
