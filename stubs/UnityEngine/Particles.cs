// Заглушка движка Unity (stand-in): система частиц — настройки модулей хранятся, Emit считает частицы, симуляции нет
using System;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemScalingMode { Hierarchy, Local }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemShapeType { Sphere = 0, Cone = 4, Box = 5 }
    public enum ParticleSystemCollisionType { Planes, World }
    public enum ParticleSystemCollisionQuality { High, Low = 2 }
    public enum ParticleSystemNoiseQuality { Medium = 1, High }
    public enum ParticleSystemRenderMode { Billboard, Stretch }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
        public float velocityScale, lengthScale = 2f, sortingFudge;
    }

    // модули — объекты самой системы: запись через копию `var m = ps.main` доходит до неё, как в Unity
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        bool playing;
        /// <summary>
        /// This is a writable field that changes only through Emit and Stop, whereas Unity's
        /// particleCount is read-only and follows the running simulation.
        /// </summary>
        public int particleCount;
        public bool isPlaying => playing;
        /// <summary>
        /// Play only sets the flag and emits nothing at emission.rateOverTime, unlike a playing
        /// Unity system.
        /// </summary>
        public void Play() { playing = true; }
        /// <summary>
        /// withChildren is ignored here. With StopEmitting the count never falls, while in Unity
        /// the remaining particles die off over their lifetime.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior b = ParticleSystemStopBehavior.StopEmitting)
        {
            playing = false;
            if (b == ParticleSystemStopBehavior.StopEmittingAndClear) particleCount = 0;
        }
        public void Emit(int count) { particleCount = Math.Min(main.maxParticles, particleCount + count); }

        public MainModule main { get; } = new();
        public EmissionModule emission { get; } = new();
        public ShapeModule shape { get; } = new();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new();
        public SizeOverLifetimeModule sizeOverLifetime { get; } = new();
        public RotationOverLifetimeModule rotationOverLifetime { get; } = new();
        public NoiseModule noise { get; } = new();
        public CollisionModule collision { get; } = new();
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime { get; } = new();

        public sealed class MainModule
        {
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
            public bool playOnAwake = true, loop = true, prewarm;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public MinMaxCurve startRotation, startLifetime = 5f, startSpeed = 5f, startSize = 1f, gravityModifier;
            public MinMaxGradient startColor = Color.white;
        }
        public sealed class EmissionModule { public MinMaxCurve rateOverTime = 10f; }
        public sealed class ShapeModule
        {
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f, angle = 25f;
            public Vector3 rotation, scale = Vector3.one;
        }
        public sealed class ColorOverLifetimeModule { public bool enabled; public MinMaxGradient color = Color.white; }
        public sealed class SizeOverLifetimeModule { public bool enabled; public MinMaxCurve size = 1f; }
        public sealed class RotationOverLifetimeModule { public bool enabled; public MinMaxCurve z = Mathf.PI / 4f; }
        public sealed class NoiseModule
        {
            public bool enabled, damping = true;
            public MinMaxCurve strength = 1f, scrollSpeed;
            public float frequency = 0.5f;
            public ParticleSystemNoiseQuality quality = ParticleSystemNoiseQuality.High;
        }
        public sealed class CollisionModule
        {
            public bool enabled;
            public ParticleSystemCollisionType type;
            public MinMaxCurve dampen, bounce = 1f, lifetimeLoss;
            public ParticleSystemCollisionQuality quality;
        }
        public sealed class LimitVelocityOverLifetimeModule { public bool enabled; public float dampen; public MinMaxCurve limit = 1f; }

        public struct MinMaxCurve
        {
            public float constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; curveMultiplier = 0f; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constantMin = constantMax = 0f; curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float v) => new(v, v);
        }
        public struct MinMaxGradient
        {
            public Color colorMin, colorMax;
            public Gradient gradient;
            public MinMaxGradient(Color c) : this(c, c) { }
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; gradient = null; }
            public MinMaxGradient(Gradient g) { colorMin = colorMax = Color.white; gradient = g; }
            public static implicit operator MinMaxGradient(Color c) => new(c);
        }
    }
}
