/*
 * Generates two editor scenes from model, texture and shader-stack assets: a dim, candlelit mill
 * room with an animated villager, and a brightly lit lineup stage of scaled, labelled characters.
 * Each menu entry loads the kit model and the base material into static fields, starts a fresh
 * scene, then calls builder helpers in sequence, and finally saves the scene and assets. Kit
 * pieces go through Place, which clones a piece, swaps its materials and sets it on the floor.
 * Every material comes from GetMaterial, which reuses or creates a .mat under the generated folder
 * and caches it by name for the rest of that build. Both scenes share one volume profile asset and
 * one animator controller asset.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ColbyO.VNTG.CRT;
using ColbyO.VNTG.PSX;
using UnityEditor;
using UnityEditor.Animations;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace IllOmen.EditorTools
{
    /// <summary>
    /// Builds the first test set: one small chamber of the old mill, furnished from
    /// the RetroMedievalKit, lit by a candle, with a rigged PSX villager in it, behind
    /// the PSX + CRT shader stack. Every material is DUPLICATED from the WoodMat
    /// example material. Menu: Ill Omen ▸ Build Mill Test Scene.
    /// </summary>
    public static class MillTestSceneBuilder
    {
        /// <summary>
        /// Model file holding every kit piece; Place finds pieces by exact child name inside it.
        /// </summary>
        const string KitPath = "Assets/ThirdParty/Models/RetroMedievalKit/" +
            "3D Retro Medieval Fantasy Kit/3D Retro Medieval Fantasy Kit.blend";
        const string VillagerPath = "Assets/ThirdParty/Models/VillagerWoman/" +
            "PSX Villager Woman/PSX_Villager_Woman_Model_And_Animations.fbx";
        const string VillagerTexturePath = "Assets/ThirdParty/Models/VillagerWoman/" +
            "PSX Villager Woman/VillageWomanTexture.png";
        const string BaseMaterialPath = "Assets/ColbyO/VNTG/Example/Material/PSX/WoodMat.mat";
        const string GeneratedFolder = "Assets/IllOmen/Generated";
        const string ScenePath = "Assets/IllOmen/Scenes/MillTest.unity";
        const string LineupScenePath = "Assets/IllOmen/Scenes/CharacterLineup.unity";

        /// <summary>
        /// Keyed by plain name, so kit texture names and character names share one key space; a
        /// character named like a kit texture would get that texture's material. It is cleared at
        /// the start of each build, so materials are reloaded and reset from disk once per build.
        /// </summary>
        static readonly Dictionary<string, Material> MaterialCache = new();

        /// <summary>
        /// Set by Build and BuildLineup before any helper runs; Place and GetMaterial read these
        /// and must not be called before one of those entry points has loaded them.
        /// </summary>
        static GameObject kit;
        static Material baseMaterial;

        [MenuItem("Ill Omen/Build Mill Test Scene")]
        public static void Build()
        {
            // Returns false when the user cancels the save prompt, which aborts the build without
            // touching the open scenes.
            if (!EditorSceneManager.SaveCurrentModifiedScenesIfUserWantsTo()) return;

            MaterialCache.Clear();
            kit = AssetDatabase.LoadAssetAtPath<GameObject>(KitPath);
            baseMaterial = AssetDatabase.LoadAssetAtPath<Material>(BaseMaterialPath);
            if (kit == null || baseMaterial == null)
            {
                Debug.LogError($"[IllOmen] Missing asset. Kit found: {kit != null}, " +
                               $"base material found: {baseMaterial != null}");
                return;
            }

            // Folders are made on disk and then Refresh makes the asset database see them, so the
            // later CreateAsset calls have a destination.
            Directory.CreateDirectory($"{GeneratedFolder}/Materials");
            Directory.CreateDirectory(Path.GetDirectoryName(ScenePath));
            AssetDatabase.Refresh();

            // Single mode closes whatever was open, so the scene contains only what the builders
            // below add.
            var scene = EditorSceneManager.NewScene(NewSceneSetup.EmptyScene,
                NewSceneMode.Single);
            // No skybox and a flat, near-black ambient leave the candle and fill lights as almost
            // the only illumination.
            RenderSettings.skybox = null;
            RenderSettings.ambientMode = AmbientMode.Flat;
            RenderSettings.ambientLight = new Color(0.02f, 0.02f, 0.03f);

            // The room, furniture and villager come first; the lights, camera, volume and audio do
            // not depend on them and only add scene objects.
            BuildRoom();
            BuildCounter();
            BuildProps();
            BuildVillager();
            BuildCandleLight();
            BuildCamera();
            BuildVolume();
            BuildAmbience();

            // SaveScene writes the scene, and SaveAssets flushes the materials and the controller
            // created along the way.
            EditorSceneManager.SaveScene(scene, ScenePath);
            AssetDatabase.SaveAssets();
            Debug.Log($"[IllOmen] Built {ScenePath}");
        }

        [MenuItem("Ill Omen/Build Character Lineup")]
        public static void BuildLineup()
        {
            // Same preparation as Build; see there for the save prompt, folder and asset checks.
            if (!EditorSceneManager.SaveCurrentModifiedScenesIfUserWantsTo()) return;

            MaterialCache.Clear();
            kit = AssetDatabase.LoadAssetAtPath<GameObject>(KitPath);
            baseMaterial = AssetDatabase.LoadAssetAtPath<Material>(BaseMaterialPath);
            if (kit == null || baseMaterial == null)
            {
                Debug.LogError($"[IllOmen] Missing asset. Kit found: {kit != null}, " +
                               $"base material found: {baseMaterial != null}");
                return;
            }
            Directory.CreateDirectory($"{GeneratedFolder}/Materials");
            Directory.CreateDirectory(Path.GetDirectoryName(LineupScenePath));
            AssetDatabase.Refresh();

            var scene = EditorSceneManager.NewScene(NewSceneSetup.EmptyScene,
                NewSceneMode.Single);
            RenderSettings.skybox = null;
            RenderSettings.ambientMode = AmbientMode.Flat;
            RenderSettings.ambientLight = new Color(0.25f, 0.25f, 0.28f);

            // Floor loop covers x from -6 to 5 and z from -3 to 2, so tile centres run from -5.5
            // to 5.5 by -2.5 to 2.5, a 12 by 6 stage.
            var stage = new GameObject("Stage").transform;
            for (var x = -6; x < 6; x++)
                for (var z = -3; z < 3; z++)
                    Place("Floor Thin", new Vector3(x + 0.5f, 0, z + 0.5f), 0,
                        stage, "Wood-Dark", "Wood-Dark", "Wood-Dark");
            // Six back-wall pieces at x = -5, -3, …, 5 along z = 3, spaced two units apart.
            for (var i = 0; i < 6; i++)
                Place("Wall A Plain", new Vector3(-5 + i * 2, 0, 3), 0,
                    stage, "Wood-Dark", "Wood-Mid", "Wood-Pale");

            const string VillagerMenFolder = "Assets/ThirdParty/Models/VillagerMen/";
            const string IonFbx = VillagerMenFolder + "adultman__/FBX_mixamo/AdultMan___.fbx";
            const string IonDirty = "Assets/IllOmen/Textures/Characters/" +
                                    "Ion_Dirty.png";
            const string IonClean = "Assets/IllOmen/Textures/Characters/" +
                                    "Ion_Clean.png";
            const string YoungFbx = VillagerMenFolder + "youngman__/FBX_Mixamo/YoungMan___.fbx";
            const string YoungTex = VillagerMenFolder + "youngman__/textures/Texture_LOWRES.jpg";
            // Characters stand 1.5 units apart from x = -5.25 to 3.75; the height argument is the
            // target height in world units each model is scaled to.
            PlaceCharacter(IonFbx, IonDirty, "Ion Night 1", -3.75f, 1.76f,
                Color.white, "Ion, night 1\n(dirty)");
            PlaceCharacter(IonFbx, IonClean, "Ion Night 2", -2.25f, 1.76f,
                Color.white, "Ion, night 2\n(clean)");
            PlaceCharacter(YoungFbx, YoungTex, "Young Man", -5.25f, 1.75f,
                Color.white, "Young man\n(Toma)");
            PlaceCharacter("Assets/IllOmen/Models/Characters/Andrei.fbx",
                "Assets/IllOmen/Textures/Characters/Andrei.png",
                "Andrei", -0.75f, 1.75f, Color.white,
                "Andrei");
            PlaceCharacter("Assets/IllOmen/Models/Characters/FatherIlie.fbx",
                "Assets/IllOmen/Textures/Characters/FatherIlie.png",
                "Father Ilie", 0.75f, 1.82f, Color.white,
                "Father Ilie");
            PlaceCharacter(VillagerPath,
                "Assets/IllOmen/Textures/Characters/Ana_TestOnly.png",
                "Ana", 2.25f, 1.7f, Color.white,
                "Ana, test only");
            PlaceCharacter("Assets/IllOmen/Models/Characters/Safta.fbx",
                "Assets/IllOmen/Textures/Characters/Safta.png",
                "Safta", 3.75f, 1.58f, Color.white,
                "Safta");

            // This brighter value overrides the one set just after the scene was created and is
            // the one saved with the scene.
            RenderSettings.ambientLight = new Color(0.45f, 0.45f, 0.47f);
            // Four unshadowed point lights at x = ±3, high and low, on the camera side of the
            // characters, which stand at z = 0.8.
            foreach (var spot in new[] {
                    new Vector3(-3, 2.6f, -1.2f), new Vector3(3, 2.6f, -1.2f),
                    new Vector3(-3, 0.8f, -1.2f), new Vector3(3, 0.8f, -1.2f) })
            {
                var lamp = new GameObject("Stage Light") { transform = { position = spot } };
                var light = lamp.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = new Color(1f, 0.9f, 0.78f);
                light.range = 10;
                light.intensity = 8;
                light.shadows = LightShadows.None;
            }
            // BuildCamera tags its camera MainCamera, which is what lets Camera.main find it in
            // the next lines.
            BuildCamera();
            // Starts at the right-hand end of the row, facing +z toward the characters.
            Camera.main.transform.SetPositionAndRotation(
                new Vector3(3.75f, 1.5f, -0.9f), Quaternion.identity);
            Camera.main.fieldOfView = 70f;
            // The look-only component added by BuildCamera is swapped for a walking one in this
            // scene.
            Object.DestroyImmediate(Camera.main.GetComponent<LookAround>());
            Camera.main.gameObject.AddComponent<WalkAround>();
            // Rewrites the shared profile, so the mill scene picks up the same settings.
            BuildVolume();

            // Saved to its own path, so building the lineup does not overwrite the mill scene.
            EditorSceneManager.SaveScene(scene, LineupScenePath);
            AssetDatabase.SaveAssets();
            Debug.Log($"[IllOmen] Built {LineupScenePath}");
        }

        /// <summary>
        /// Loads a model and its texture, gives every renderer one shared material, scales the
        /// model to the given height, stands it on y = 0 centred at (x, 0.8) facing -z, lowers its
        /// arms and adds a floating text label. If either asset is missing it logs and places
        /// nothing, label included.
        /// </summary>
        static void PlaceCharacter(string modelPath, string texturePath, string name,
            float x, float height, Color tint, string label)
        {
            var prefab = AssetDatabase.LoadAssetAtPath<GameObject>(modelPath);
            var tex = AssetDatabase.LoadAssetAtPath<Texture2D>(texturePath);
            if (prefab == null || tex == null)
            {
                Debug.LogError($"[IllOmen] Missing character asset for {name}. Model: " +
                               $"{prefab != null}, texture: {tex != null}");
                return;
            }
            var character = (GameObject)PrefabUtility.InstantiatePrefab(prefab);
            character.name = name;
            // Cached by character name, so each character gets its own material even when two
            // share a texture file.
            var material = GetMaterial(tex, name);
            // The tint is written to whichever colour properties the shader exposes; absent ones
            // are skipped.
            foreach (var property in new[] { "_BaseColor", "_Color", "_TintColor" })
                if (material.HasProperty(property)) material.SetColor(property, tint);
            EditorUtility.SetDirty(material);
            // Every slot of every renderer gets the same material, keeping each renderer's slot
            // count.
            foreach (var renderer in character.GetComponentsInChildren<Renderer>())
                renderer.sharedMaterials = Enumerable.Repeat(material,
                    renderer.sharedMaterials.Length).ToArray();

            // Worked example: a model 180 units tall with height 1.76 is scaled by 1.76 / 180 ≈
            // 0.0098. Models under 0.01 units tall are left at their import scale to avoid a huge
            // factor.
            var bounds = GetBounds(character);
            if (bounds.size.y > 0.01f)
                character.transform.localScale *= height / bounds.size.y;
            // Bounds are measured again after scaling, because the offsets below must use the
            // scaled size.
            bounds = GetBounds(character);
            // Moves the bounds centre to x and z = 0.8 and lifts the lowest point to y = 0.
            character.transform.position += new Vector3(
                x - bounds.center.x, -bounds.min.y, 0.8f - bounds.center.z);
            // Face the camera.
            character.transform.Rotate(0, 180, 0);
            // The non-short-circuit & makes sure both arms are attempted even when the left one
            // fails; the result is true only if both bones were found on both sides.
            var lowered = LowerArm(character, "UpperArm.L", "LowerArm.L") &
                          LowerArm(character, "UpperArm.R", "LowerArm.R");
            // Only the villager model gets the idle controller; the other characters keep their
            // lowered-arm static pose.
            if (modelPath == VillagerPath) AttachIdle(character);
            Debug.Log($"[IllOmen] Character {name}: size {bounds.size}, " +
                      $"arms lowered: {lowered}");

            // The label sits 0.32 units above the target height, at the same x and z as the
            // character.
            var tag = new GameObject($"{name} Label")
            {
                transform = { position = new Vector3(x, height + 0.32f, 0.8f) }
            };
            var text = tag.AddComponent<TextMesh>();
            text.text = label;
            text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            // A large font size drawn at a small character size gives sharper glyphs at the same
            // world size.
            text.fontSize = 48;
            text.characterSize = 0.022f;
            text.anchor = TextAnchor.LowerCenter;
            text.alignment = TextAlignment.Center;
            // The renderer needs the font's own material, or the glyphs do not draw with that
            // font's texture.
            tag.GetComponent<MeshRenderer>().sharedMaterial = text.font.material;
        }

        /// <summary>Angles an A-pose character's upper arm down by rotating the
        /// upper-arm bone only. Returns false when either bone is missing.</summary>
        static bool LowerArm(GameObject character, string upperName, string lowerName)
        {
            // Includes inactive children, so bones under disabled objects are still found; the
            // first bone with a matching name wins.
            var bones = character.GetComponentsInChildren<Transform>(true);
            var upper = bones.FirstOrDefault(bone => bone.name == upperName);
            var lower = bones.FirstOrDefault(bone => bone.name == lowerName);
            if (upper == null || lower == null) return false;
            // The current world direction of the upper arm, from its joint toward the elbow.
            var from = (lower.position - upper.position).normalized;
            // Point the arm down, tilted slightly outward toward its own side.
            var outward = Mathf.Sign(Vector3.Dot(from, character.transform.right));
            // Worked example: with right = (1, 0, 0) and sign +1, to = (0.12, -1, 0) normalized ≈
            // (0.119, -0.993, 0), about 7° off straight down.
            var to = (Vector3.down + character.transform.right * outward * 0.12f)
                .normalized;
            // Multiplying on the left applies the world-space swing from the current direction to
            // the target on top of the bone's existing rotation.
            upper.rotation = Quaternion.FromToRotation(from, to) * upper.rotation;
            return true;
        }

        /// <summary>
        /// Builds a 6 by 6 room spanning -3 to 3 on x and z: walls, a door, floor and ceiling
        /// tiles, and ceiling beams.
        /// </summary>
        static void BuildRoom()
        {
            var room = new GameObject("Room").transform;
            // Only the back wall (z = 3) uses these three pieces; the other three sides are plain.
            var walls = new[] { "Wall A Window Small", "Wall A Door", "Wall A Plain" };
            for (var i = 0; i < 3; i++)
            {
                // p = -2, 0, 2 gives three wall pieces per side at two-unit spacing.
                var p = -2 + i * 2;
                PlaceWall(walls[i], new Vector3(p, 0, 3), 0, room);
                // Yaw 180 turns the front wall to face into the room; the side walls at x = ±3 use
                // 90.
                PlaceWall("Wall A Plain", new Vector3(p, 0, -3), 180, room);
                PlaceWall("Wall A Plain", new Vector3(-3, 0, p), 90, room);
                PlaceWall("Wall A Plain", new Vector3(3, 0, p), 90, room);
            }
            // Sits in the door-wall piece's opening at the back-wall centre.
            Place("Door", new Vector3(0, 0, 3), 0, room, "Wood-Dark", "Wood-Dark", "Wood-Dark");
            for (var x = 0; x < 6; x++)
                for (var z = 0; z < 6; z++)
                {
                    // Tile centres from -2.5 to 2.5, one per unit square.
                    var spot = new Vector3(x - 2.5f, 0, z - 2.5f);
                    Place("Floor Thin", spot, 0, room, "Wood-Dark", "Wood-Dark", "Wood-Dark");
                    // Ceiling tiles reuse the floor piece, raised 3.45 units.
                    Place("Floor Thin", spot + Vector3.up * 3.45f, 0, room,
                        "Wood-Mid", "Wood-Mid", "Wood-Mid");
                }
            // A 3 by 3 grid of beams at x and z = -2, 0, 2, set at 3.25, below the ceiling.
            for (var z = -1; z <= 1; z++)
                for (var x = 0; x < 3; x++)
                    Place("Beam Long", new Vector3(-2 + x * 2, 3.25f, z * 2), 0, room,
                        "Wood-Dark", "Wood-Dark", "Wood-Dark");
        }

        /// <summary>
        /// Walls use the three-tone wood set; the kit's secondary and tertiary material slots get
        /// the mid and pale woods.
        /// </summary>
        static void PlaceWall(string piece, Vector3 position, float yaw, Transform parent)
        {
            Place(piece, position, yaw, parent, "Wood-Dark", "Wood-Mid", "Wood-Pale");
        }

        /// <summary>
        /// Two large tables side by side at z = -0.5, between the camera and the villager, with a
        /// candle and a bowl set on them at y = 0.68.
        /// </summary>
        static void BuildCounter()
        {
            var counter = new GameObject("Counter").transform;
            Place("Table Large", new Vector3(-0.75f, 0, -0.5f), 90, counter,
                "Wood-Pale", "Wood-Mid", "Wood-Mid");
            Place("Table Large", new Vector3(0.75f, 0, -0.5f), 90, counter,
                "Wood-Pale", "Wood-Mid", "Wood-Mid");
            // The candle's x and z match the candle light made in BuildCandleLight.
            Place("Candle", new Vector3(0.5f, 0.68f, -0.5f), 0, counter,
                "Wood-Mid", "Fabric-Cotton", "Wood-Pale");
            Place("Cooking Bowl", new Vector3(-0.5f, 0.68f, -0.4f), 0, counter,
                "Wood-Mid", "Wood-Mid", "Wood-Mid");
        }

        /// <summary>
        /// Extra furniture near the room's corners plus a stacked pair of millstones.
        /// </summary>
        static void BuildProps()
        {
            var props = new GameObject("Props").transform;
            // The second crate sits 0.5 units above the first at the same x and z, with a
            // different yaw and colour.
            Place("Crate", new Vector3(2.3f, 0, 2.2f), 15, props,
                "Wood-Mid", "Wood-Dark", "Wood-Dark");
            Place("Crate", new Vector3(2.3f, 0.5f, 2.2f), -10, props,
                "Wood-Pale", "Wood-Dark", "Wood-Dark");
            Place("Trunk", new Vector3(-2.4f, 0, 1.8f), 90, props,
                "Wood-Dark", "Fabric-Cord", "Wood-Mid");
            Place("Logs", new Vector3(2.4f, 0, -1.2f), 30, props,
                "Wood-Dark", "Wood-Dark", "Wood-Dark");

            // One cached stone material is shared by both millstones.
            var stone = GetMaterial("Brick-Stone");
            CreateMillstone("Millstone Lower", new Vector3(-2, 0.13f, -1.8f), stone, props);
            CreateMillstone("Millstone Upper", new Vector3(-2, 0.39f, -1.8f), stone, props);
        }

        /// <summary>
        /// The unit cylinder primitive is two units tall with radius 0.5, so the scale used here
        /// gives a disc 1.2 across and 0.26 tall.
        /// </summary>
        static void CreateMillstone(string name, Vector3 position, Material material,
            Transform parent)
        {
            var disc = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            disc.name = name;
            // The collider is removed; the built scene's objects carry no colliders.
            Object.DestroyImmediate(disc.GetComponent<Collider>());
            disc.transform.SetParent(parent);
            disc.transform.position = position;
            // Worked example: centres at y = 0.13 and 0.39 with half-height 0.13 give discs
            // spanning 0 to 0.26 and 0.26 to 0.52, stacked with no gap.
            disc.transform.localScale = new Vector3(1.2f, 0.13f, 1.2f);
            disc.GetComponent<Renderer>().sharedMaterial = material;
        }

        /// <summary>
        /// Places the villager model for the mill scene: one shared material, scaled to 1.65 units
        /// tall, standing at z = 0.6 behind the counter, turned to face the camera, with an idle
        /// animation.
        /// </summary>
        static void BuildVillager()
        {
            var prefab = AssetDatabase.LoadAssetAtPath<GameObject>(VillagerPath);
            if (prefab == null)
            {
                Debug.LogError("[IllOmen] Villager model not found");
                return;
            }
            // Makes the model's takes loop before the prefab is instantiated and before AttachIdle
            // looks for an idle clip.
            MakeClipsLoop();
            var villager = (GameObject)PrefabUtility.InstantiatePrefab(prefab);
            villager.name = "Villager (private test only)";
            var material = GetMaterial(
                AssetDatabase.LoadAssetAtPath<Texture2D>(VillagerTexturePath), "Villager");
            foreach (var renderer in villager.GetComponentsInChildren<Renderer>())
                renderer.sharedMaterials = Enumerable.Repeat(material,
                    renderer.sharedMaterials.Length).ToArray();

            var bounds = GetBounds(villager);
            Debug.Log($"[IllOmen] Villager size: {bounds.size}");
            // Same scaling rule as PlaceCharacter, with a fixed height of 1.65.
            if (bounds.size.y > 0.01f)
                villager.transform.localScale *= 1.65f / bounds.size.y;
            bounds = GetBounds(villager);
            // Centres the model on x = 0 and z = 0.6 and puts its lowest point on the floor.
            villager.transform.position += new Vector3(
                -bounds.center.x, -bounds.min.y, 0.6f - bounds.center.z);
            // Rotating after centring turns the model about its pivot to face the camera at
            // negative z.
            villager.transform.Rotate(0, 180, 0);
            AttachIdle(villager);
        }

        /// <summary>
        /// Gives the model an Animator that plays the chosen clip, reusing the generated controller
        /// if it already exists. If no clip is found, nothing is added.
        /// </summary>
        static void AttachIdle(GameObject villager)
        {
            // Repeated here so the lineup path, which does not run BuildVillager, also gets
            // looping clips; after the first call it returns early.
            MakeClipsLoop();
            var clip = FindIdleClip();
            if (clip == null) return;
            var animator = villager.GetComponent<Animator>();
            // Reuses an Animator the prefab already has and adds one only when there is none.
            if (animator == null) animator = villager.AddComponent<Animator>();
            var path = $"{GeneratedFolder}/VillagerTest.controller";
            var controller = AssetDatabase.LoadAssetAtPath<AnimatorController>(path);
            // The controller is only made when the asset is absent, so it keeps whatever clip it
            // was first made with; deleting the asset lets the next build pick the clip again.
            if (controller == null)
                controller = AnimatorController.CreateAnimatorControllerAtPathWithClip(path, clip);
            animator.runtimeAnimatorController = controller;
            Debug.Log($"[IllOmen] Villager idle clip: {clip.name}");
        }

        /// <summary>
        /// Turns on looping for every default take of the villager model by writing them back as
        /// explicit clip settings and reimporting. Once explicit clips exist it does nothing, which
        /// keeps repeat calls cheap and leaves hand-made clip settings alone.
        /// </summary>
        static void MakeClipsLoop()
        {
            // The reimport changes the model asset on disk, so the clips loaded afterward carry
            // the loop flag.
            var importer = (ModelImporter)AssetImporter.GetAtPath(VillagerPath);
            var takes = importer.defaultClipAnimations;
            if (takes == null || takes.Length == 0 || importer.clipAnimations.Length > 0)
                return;
            foreach (var take in takes) take.loopTime = true;
            importer.clipAnimations = takes;
            importer.SaveAndReimport();
        }

        /// <summary>
        /// Returns the first clip whose name contains "idle" in any case, otherwise the first clip,
        /// and null when the model has none. The clip names are logged for checking.
        /// </summary>
        static AnimationClip FindIdleClip()
        {
            // Clips whose names start with __preview__ are the editor's preview copies and are
            // filtered out.
            var clips = AssetDatabase.LoadAllAssetsAtPath(VillagerPath)
                .OfType<AnimationClip>()
                .Where(clip => !clip.name.StartsWith("__preview__"))
                .ToArray();
            Debug.Log($"[IllOmen] Villager clips: " +
                      string.Join(", ", clips.Select(clip => clip.name)));
            return clips.FirstOrDefault(clip =>
                       clip.name.ToLowerInvariant().Contains("idle")) ??
                   clips.FirstOrDefault();
        }

        /// <summary>
        /// Adds a warm point light above the candle with a flicker component, plus a weak cool-blue
        /// fill light near the back wall. Both have shadows off.
        /// </summary>
        static void BuildCandleLight()
        {
            // Same x and z as the candle prop on the counter, 0.37 units above the tabletop height
            // used there.
            var flame = new GameObject("Candle Light")
            {
                transform = { position = new Vector3(0.5f, 1.05f, -0.5f) }
            };
            var light = flame.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(1.0f, 0.78f, 0.55f);
            light.range = 9;
            light.intensity = 6;
            light.shadows = LightShadows.None;
            flame.AddComponent<CandleFlicker>();

            // Placed near the back wall at z = 1.6 and 2.6 high, with about a quarter of the
            // candle's intensity.
            var moonGlow = new GameObject("Fill Light")
            {
                transform = { position = new Vector3(0, 2.6f, 1.6f) }
            };
            var fill = moonGlow.AddComponent<Light>();
            fill.type = LightType.Point;
            fill.color = new Color(0.55f, 0.65f, 0.9f);
            fill.range = 8;
            fill.intensity = 1.5f;
            fill.shadows = LightShadows.None;
        }

        /// <summary>
        /// Creates the tagged main camera at standing eye height (1.5) in front of the counter,
        /// pitched 4° downward, with a black background, an audio listener and a look-around
        /// component.
        /// </summary>
        static void BuildCamera()
        {
            // The MainCamera tag makes this the camera that Camera.main returns in BuildLineup.
            var camera = new GameObject("Main Camera")
            {
                tag = "MainCamera",
                transform =
                {
                    position = new Vector3(0, 1.5f, -1.6f),
                    rotation = Quaternion.Euler(4f, 0, 0)
                }
            };
            var cam = camera.AddComponent<Camera>();
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = Color.black;
            cam.fieldOfView = 60;
            cam.nearClipPlane = 0.05f;
            // Without post-processing enabled on the camera, the volume's PSX and CRT effects
            // would not render.
            cam.GetUniversalAdditionalCameraData().renderPostProcessing = true;
            camera.AddComponent<AudioListener>();
            camera.AddComponent<LookAround>();
        }

        /// <summary>
        /// Rebuilds the shared volume profile asset with fresh PSX and CRT components and adds a
        /// global volume that uses it. Both scenes point at this one asset, so a rebuild of either
        /// changes both.
        /// </summary>
        static void BuildVolume()
        {
            // The profile is created only once and then reused, so its asset reference stays the
            // same across builds.
            var profilePath = $"{GeneratedFolder}/MillVolumeProfile.asset";
            var profile = AssetDatabase.LoadAssetAtPath<VolumeProfile>(profilePath);
            if (profile == null)
            {
                profile = ScriptableObject.CreateInstance<VolumeProfile>();
                AssetDatabase.CreateAsset(profile, profilePath);
            }
            // Each old component is detached from the profile asset and destroyed with asset
            // destruction allowed, so no orphaned sub-assets pile up in the file.
            foreach (var old in profile.components.ToArray())
            {
                AssetDatabase.RemoveObjectFromAsset(old);
                Object.DestroyImmediate(old, true);
            }
            // Clears the list so the removed components leave no dangling entries.
            profile.components.Clear();

            // Passing true enables the override state on every parameter, so each value set below
            // applies rather than falling back to defaults.
            var psx = profile.Add<PSXEffectSettings>(true);
            psx.name = "PSX";
            psx.AmbientColor.value = new Color(0.10f, 0.10f, 0.13f);
            // The effect resolution is fixed at 640 by 360 regardless of screen size.
            psx.PixelResolution.value = new Vector2(640, 360);
            psx.EnableColorPrecision.value = false;
            psx.ColorPrecision.value = 256;
            psx.EnableFog.value = false;

            // Most CRT effects are switched off, leaving a light vignette, faint scan lines and
            // gamma/clamp settings.
            var crt = profile.Add<CRTSettings>(true);
            crt.name = "CRT";
            crt.EnableScreenBend.value = false;
            crt.EnableInterlacedRendering.value = false;
            crt.VignetteOpacity.value = 0.3f;
            crt.ScanLineStrength.value = 0.05f;
            crt.EnableNoise.value = false;
            crt.EnableVhs.value = false;
            crt.EnableTrackerLine.value = false;
            crt.EnableGlitch.value = false;
            crt.EnableSignalInterference.value = false;
            crt.EnableChromaticAberration.value = false;
            crt.EnableSubPixels.value = false;
            crt.EnableUnsharp.value = false;
            crt.ClampBlack.value = 0f;
            crt.ClampWhite.value = 1f;
            crt.Gamma.value = 0.5f;

            // The new components are stored inside the profile asset, or they would not be saved
            // with it.
            AssetDatabase.AddObjectToAsset(psx, profile);
            AssetDatabase.AddObjectToAsset(crt, profile);
            EditorUtility.SetDirty(profile);
            AssetDatabase.SaveAssets();

            // A global volume affects cameras everywhere in the scene, so no blend bounds are
            // needed.
            var volume = new GameObject("Global Volume").AddComponent<Volume>();
            volume.isGlobal = true;
            volume.sharedProfile = profile;
        }

        /// <summary>
        /// Adds a looping background audio source using the first audio clip found by that name
        /// search; if none is found it only logs a warning.
        /// </summary>
        static void BuildAmbience()
        {
            // The search string combines a name filter with a type filter, and only the first
            // result is used.
            var guid = AssetDatabase.FindAssets("Those_Who_Wait t:AudioClip").FirstOrDefault();
            if (guid == null) { Debug.LogWarning("[IllOmen] Ambience clip not found"); return; }
            var source = new GameObject("Ambience").AddComponent<AudioSource>();
            source.clip = AssetDatabase.LoadAssetAtPath<AudioClip>(
                AssetDatabase.GUIDToAssetPath(guid));
            source.loop = true;
            source.volume = 0.35f;
            source.playOnAwake = true;
        }

        /// <summary>
        /// Clones a kit piece into the scene, swaps its materials for generated test
        /// materials, sets its base on the floor at the given position/yaw, and parents
        /// it. primary = default slot, secondary = "Plum" slots, tertiary =
        /// "LightGreen" slots.
        /// </summary>
        static GameObject Place(string piece, Vector3 position, float yaw, Transform parent,
            string primary, string secondary, string tertiary)
        {
            // Match the piece name exactly, not by substring.
            var source = kit.GetComponentsInChildren<Transform>(true)
                .FirstOrDefault(t => t.name == piece);
            // Callers ignore the return value, so a missing piece only logs and leaves a gap.
            if (source == null)
            {
                Debug.LogError($"[IllOmen] Kit piece not found: {piece}");
                return null;
            }
            // The clone is a world-space copy of that piece's subtree, without the kit's parent
            // objects.
            var clone = Object.Instantiate(source.gameObject);
            clone.name = "Model";
            // Takes the piece's world rotation and scale from inside the kit so the copy looks as
            // it does there; only the position is reset.
            clone.transform.SetPositionAndRotation(Vector3.zero, source.rotation);
            clone.transform.localScale = source.lossyScale;

            // Works on a copy of each renderer's array and assigns it back, since changing the
            // returned array alone does not update the renderer.
            foreach (var renderer in clone.GetComponentsInChildren<Renderer>())
            {
                var mats = renderer.sharedMaterials;
                for (var i = 0; i < mats.Length; i++)
                {
                    // An empty slot has no name and falls through to the primary material.
                    var name = mats[i] != null ? mats[i].name : string.Empty;
                    // A slot name containing both words gets the secondary material, because Plum
                    // is tested first.
                    var texture = name.Contains("Plum") ? secondary :
                                  name.Contains("LightGreen") ? tertiary : primary;
                    mats[i] = GetMaterial(texture);
                }
                // Reassigns the edited array so the renderer picks up the swapped materials.
                renderer.sharedMaterials = mats;
            }

            // Centre the model on the holder's pivot, with its base at y = 0.
            var bounds = GetBounds(clone);
            // Worked example: with the clone at the origin and bounds centre (0.4, 1, -0.1) and
            // min y -0.2, the clone moves to (-0.4, 0.2, 0.1).
            clone.transform.position = new Vector3(
                -bounds.center.x, -bounds.min.y, -bounds.center.z);
            // The holder is named after the piece and starts at the origin with no rotation, so
            // parenting keeps the centred offset as the clone's local position.
            var holder = new GameObject(piece);
            clone.transform.SetParent(holder.transform, true);
            // The yaw therefore turns the piece about its own bottom centre rather than about the
            // kit's pivot.
            holder.transform.SetPositionAndRotation(position, Quaternion.Euler(0, yaw, 0));
            // Passing true keeps the world placement the holder has just been given under the
            // parent.
            holder.transform.SetParent(parent, true);
            return holder;
        }

        /// <summary>
        /// Switches off alpha clipping and alpha-to-mask, tags the material as opaque and moves it
        /// to the geometry queue, so texture alpha no longer cuts holes in surfaces.
        /// </summary>
        static void MakeOpaque(Material material)
        {
            material.DisableKeyword("_ALPHATEST_ON");
            material.SetFloat("_AlphaClip", 0);
            material.SetFloat("_AlphaToMask", 0);
            material.SetOverrideTag("RenderType", "Opaque");
            // RenderQueue.Geometry is 2000, the standard queue for opaque objects.
            material.renderQueue = (int)RenderQueue.Geometry;
        }

        /// <summary>
        /// Returns the world-space box enclosing every renderer under the target, inactive ones
        /// excluded. It expects at least one renderer.
        /// </summary>
        static Bounds GetBounds(GameObject target)
        {
            var renderers = target.GetComponentsInChildren<Renderer>();
            // Seeding with the first renderer avoids a box that wrongly includes the world origin;
            // encapsulating it again in the loop changes nothing.
            var bounds = renderers[0].bounds;
            foreach (var renderer in renderers) bounds.Encapsulate(renderer.bounds);
            return bounds;
        }

        /// <summary>Duplicates WoodMat with a kit texture, one shared instance per texture.</summary>
        static Material GetMaterial(string kitTexture)
        {
            // A hit returns the same instance, so every piece using one kit texture shares a
            // single material.
            if (MaterialCache.TryGetValue(kitTexture, out var cached)) return cached;
            // The search is limited to the kit's folder, and the first matching texture is used.
            var guid = AssetDatabase.FindAssets(kitTexture + " t:Texture2D",
                new[] { "Assets/ThirdParty/Models/RetroMedievalKit" }).FirstOrDefault();
            if (guid == null)
                Debug.LogError($"[IllOmen] Kit texture not found: {kitTexture}");
            // Falls through to the texture overload, which creates or updates the material and
            // caches it under the kit texture name.
            return GetMaterial(guid == null ? null :
                AssetDatabase.LoadAssetAtPath<Texture2D>(AssetDatabase.GUIDToAssetPath(guid)),
                kitTexture);
        }

        /// <summary>
        /// Returns the cached material for this name, or makes one from the base material's
        /// settings plus the given texture and the retro-shader values below. It writes the result
        /// to the generated materials folder and caches it.
        /// </summary>
        static Material GetMaterial(Texture2D texture, string name)
        {
            if (MaterialCache.TryGetValue(name, out var cached)) return cached;
            var path = $"{GeneratedFolder}/Materials/{name}.mat";
            // An existing .mat at this path is updated in place, so scenes and objects referencing
            // it keep pointing to the same asset.
            var existing = AssetDatabase.LoadAssetAtPath<Material>(path);
            var material = existing;
            if (material == null)
            {
                // A new material copies the base material's shader and properties and takes the
                // cache name.
                material = new Material(baseMaterial) { name = name };
            }
            // Resets an existing asset to the base material's current values, so edits made to the
            // generated file do not survive a rebuild.
            if (existing != null) material.CopyPropertiesFromMaterial(baseMaterial);
            // Set under both texture names, because the base shader may read either; _BaseMap only
            // when that property exists.
            material.SetTexture("_MainTex", texture);
            if (material.HasProperty("_BaseMap"))
                material.SetTexture("_BaseMap", texture);
            MakeOpaque(material);
            // Fixed per-material shader values applied on every build, overriding whatever the
            // base material holds for them.
            material.SetFloat("_VertexPrecision", 64f);
            material.SetFloat("_AffineWrapStrength", 0.25f);
            material.SetFloat("_UseColorQuantization", 0f);
            // Only new materials need CreateAsset; existing ones are marked dirty and saved by the
            // caller's SaveAssets.
            if (existing == null) AssetDatabase.CreateAsset(material, path);
            EditorUtility.SetDirty(material);
            // Cached under the given name whether the material is new or reused, so later calls in
            // this build skip the disk work.
            MaterialCache[name] = material;
            return material;
        }
    }
}
