// Stand-in for the engine's volume framework (UnityEngine.Rendering) and the Universal render
// pipeline's camera data: only the members that the project's code calls. Nothing is rendered.
using System.Collections.Generic;
using System.Linq;
using UnityEditor;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Flat }

    public enum RenderQueue { Geometry = 2000 }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new();

        /// <summary>
        /// Unlike the engine's VolumeProfile.Add, which throws when the profile already holds a
        /// component of type T, this stub never checks and appends a second one.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            var component = CreateInstance<T>();
            foreach (var parameter in component.GetType().GetFields()
                         .Select(field => field.GetValue(component)).OfType<VolumeParameter>())
                parameter.overrideState = overrides;
            components.Add(component);
            return component;
        }
    }

    public class VolumeComponent : ScriptableObject { }

    public abstract class VolumeParameter
    {
        public bool overrideState;
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        public T value;

        public VolumeParameter(T value) => this.value = value;

        public override string ToString() =>
            $"{AssetText.Format(value)} (override: {overrideState})";
    }

    public class IntParameter : VolumeParameter<int> { public IntParameter(int v) : base(v) { } }

    public class BoolParameter : VolumeParameter<bool>
    {
        public BoolParameter(bool v) : base(v) { }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float v) : base(v) { }
    }

    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color v) : base(v) { }
    }

    public class Vector2Parameter : VolumeParameter<Vector2>
    {
        public Vector2Parameter(Vector2 v) : base(v) { }
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal;
        public VolumeProfile sharedProfile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(
            this Camera camera) =>
            camera.GetComponent<UniversalAdditionalCameraData>() ??
            camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }
}
