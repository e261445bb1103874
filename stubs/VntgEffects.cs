// Stand-in for the bought PSX and CRT effects asset: only its two volume settings, with the
// parameters that the builder sets. The asset's shaders and render passes are not here.
using UnityEngine;
using UnityEngine.Rendering;

namespace ColbyO.VNTG.PSX
{
    public class PSXEffectSettings : VolumeComponent
    {
        public ColorParameter AmbientColor = new(Color.black);
        public Vector2Parameter PixelResolution = new(new Vector2(320, 240));
        public BoolParameter EnableColorPrecision = new(true);
        public IntParameter ColorPrecision = new(32);
        public BoolParameter EnableFog = new(true);
    }
}

namespace ColbyO.VNTG.CRT
{
    public class CRTSettings : VolumeComponent
    {
        public BoolParameter EnableScreenBend = new(true);
        public BoolParameter EnableInterlacedRendering = new(true);
        public FloatParameter VignetteOpacity = new(0.5f);
        public FloatParameter ScanLineStrength = new(0.5f);
        public BoolParameter EnableNoise = new(true);
        public BoolParameter EnableVhs = new(true);
        public BoolParameter EnableTrackerLine = new(true);
        public BoolParameter EnableGlitch = new(true);
        public BoolParameter EnableSignalInterference = new(true);
        public BoolParameter EnableChromaticAberration = new(true);
        public BoolParameter EnableSubPixels = new(true);
        public BoolParameter EnableUnsharp = new(true);
        public FloatParameter ClampBlack = new(0);
        public FloatParameter ClampWhite = new(1);
        public FloatParameter Gamma = new(1);
    }
}
