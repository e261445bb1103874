/*
 * Builds a scene through its menu item, then plays it with input axes held fixed for every frame
 * and checks what the camera scripts and the candle flicker did. The look test expects turning
 * without moving, the candle test samples the light after each frame, and the walk test expects
 * one second of travel on each axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IllOmen.Example;
using UnityEngine;
using Xunit;
using static IllOmen.Tests.Project;

namespace IllOmen.Tests
{
    /// <summary>Each component at play in the scene that its builder makes, through the
    /// example's play loop: 60 frames of 1/60 s.</summary>
    public class PlayModeTests
    {
        /// <summary>
        /// A no-op callback stands in when none is passed, so Editor.Play always gets one.
        /// </summary>
        static void Play(Dictionary<string, float> axes, Action<int> afterFrame = null) =>
            Editor.Play(60, axes, afterFrame ?? (_ => { }));

        [Fact]
        public void LookAroundTurnsTheCameraInPlaceAndStopsAtThePitchLimit()
        {
            using var project = new Project();
            Editor.RunMenuItem("Ill Omen/Build Mill Test Scene");
            var camera = Camera.main.transform;
            var look = camera.GetComponent<LookAround>();
            // Mouse X of 1 each frame turns the yaw by sensitivity per frame, so 60 frames give 60
            // times sensitivity degrees; Mouse Y of 5 drives the pitch past its limit, where it
            // must stop.
            Play(new() { ["Mouse X"] = 1, ["Mouse Y"] = 5 });

            // Turning must not move the camera from its built place at (0, 1.5, -1.6).
            Near(new Vector3(0, 1.5f, -1.6f), camera.position);
            Assert.Equal(60 * look.sensitivity, camera.rotation.eulerAngles.y, 2);
            // eulerAngles gives 0 to 360, so a pitch of -maxPitch reads as 360 - maxPitch; with a
            // limit of 80 it would read 280.
            Assert.Equal(360 - look.maxPitch, camera.rotation.eulerAngles.x, 2);
        }

        [Fact]
        public void CandleFlickersEachFrameAroundItsIntensity()
        {
            using var project = new Project();
            Editor.RunMenuItem("Ill Omen/Build Mill Test Scene");
            var candle = Find("Candle Light").GetComponent<Light>();
            var intensities = new List<float>();
            // One intensity is recorded after every frame, 60 in all.
            Play(new(), _ => intensities.Add(candle.intensity));

            // Each pair of neighbouring frames must give different intensities.
            Assert.All(intensities.Zip(intensities.Skip(1)),
                pair => Assert.NotEqual(pair.First, pair.Second));
            // Every sample must stay between 3 and 9 inclusive.
            Assert.All(intensities, intensity => Assert.InRange(intensity, 3, 9));
        }

        [Fact]
        public void WalkAroundWalksAlongAndTowardTheLineAtEyeHeight()
        {
            using var project = new Project();
            Editor.RunMenuItem("Ill Omen/Build Character Lineup");
            var camera = Camera.main.transform;
            var speed = camera.GetComponent<WalkAround>().speed;
            // The camera starts at (3.75, 1.5, -0.9); holding both axes fully for the 60 frames
            // must move it speed units along each of x and z, so movement is per axis and not
            // scaled down along the diagonal.
            Play(new() { ["Horizontal"] = -1, ["Vertical"] = 1 });

            // One second of walking: left along the line and forward toward it.
            Near(new Vector3(3.75f - speed, 1.5f, -0.9f + speed), camera.position);
        }
    }
}
