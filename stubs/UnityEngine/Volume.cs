// Заглушка движка Unity (stand-in): объёмы пост-обработки и их профили — только данные
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Rendering
{
    public sealed class Volume : Behaviour
    {
        public bool isGlobal = true;
        public float weight = 1f, priority, blendDistance;
        public VolumeProfile profile;
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new();

        /// <summary>
        /// Unlike Unity, which throws when the profile already holds a component of that type, this
        /// stub appends duplicates, and TryGet then returns the first match.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            var c = CreateInstance<T>();
            c.SetAllOverridesTo(overrides);
            components.Add(c);
            return c;
        }
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components) if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public void SetAllOverridesTo(bool state)
        {
            foreach (var f in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (f.GetValue(this) is VolumeParameter p) p.overrideState = state;
        }
    }

    public abstract class VolumeParameter { public bool overrideState; }

    public class VolumeParameter<T> : VolumeParameter
    {
        T v;
        public VolumeParameter(T value, bool overrideState = false) { v = value; this.overrideState = overrideState; }
        public virtual T value { get => v; set => v = value; }
        public void Override(T x) { overrideState = true; value = x; }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }
    public sealed class MinFloatParameter : FloatParameter
    {
        public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
        public override float value { get => base.value; set => base.value = Mathf.Max(value, min); }
    }
    public sealed class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        { this.min = min; this.max = max; }
        public override float value { get => base.value; set => base.value = Mathf.Clamp(value, min, max); }
    }
    public sealed class ClampedIntParameter : VolumeParameter<int>
    {
        public int min, max;
        public ClampedIntParameter(int value, int min, int max, bool overrideState = false) : base(value, overrideState)
        { this.min = min; this.max = max; }
        public override int value { get => base.value; set => base.value = Mathf.Clamp(value, min, max); }
    }
    public sealed class BoolParameter : VolumeParameter<bool>
    {
        public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum DepthOfFieldMode { Off, Gaussian, Bokeh }
    public sealed class DepthOfFieldModeParameter : VolumeParameter<DepthOfFieldMode>
    {
        public DepthOfFieldModeParameter(DepthOfFieldMode value, bool overrideState = false) : base(value, overrideState) { }
    }

    /// <summary>
    /// These components carry only some of the URP parameters; for example, contrast and color
    /// filter are absent here.
    /// </summary>
    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new(0f);
        public ClampedFloatParameter hueShift = new(0f, -180f, 180f), saturation = new(0f, -100f, 100f);
    }
    public sealed class LensDistortion : VolumeComponent
    {
        public ClampedFloatParameter intensity = new(0f, -1f, 1f), scale = new(1f, 0.01f, 5f);
    }
    public sealed class ChromaticAberration : VolumeComponent { public ClampedFloatParameter intensity = new(0f, 0f, 1f); }
    public sealed class Bloom : VolumeComponent { public MinFloatParameter intensity = new(0f, 0f); }
    public sealed class Vignette : VolumeComponent { public ClampedFloatParameter intensity = new(0f, 0f, 1f); }
    public sealed class SplitToning : VolumeComponent { public ClampedFloatParameter balance = new(0f, -100f, 100f); }
    public sealed class ChannelMixer : VolumeComponent
    {
        public ClampedFloatParameter redOutBlueIn = new(0f, -200f, 200f), greenOutRedIn = new(0f, -200f, 200f);
    }
    public sealed class DepthOfField : VolumeComponent
    {
        public DepthOfFieldModeParameter mode = new(DepthOfFieldMode.Off);
        public MinFloatParameter gaussianStart = new(10f, 0f), gaussianEnd = new(30f, 0f), focusDistance = new(10f, 0.1f);
        public ClampedFloatParameter gaussianMaxRadius = new(1f, 0.5f, 1.5f), aperture = new(5.6f, 1f, 32f),
            focalLength = new(50f, 1f, 300f), bladeCurvature = new(1f, 0f, 1f), bladeRotation = new(0f, -180f, 180f);
        public BoolParameter highQualitySampling = new(false);
        public ClampedIntParameter bladeCount = new(5, 3, 9);
    }
}
