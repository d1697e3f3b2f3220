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

    // модули — структуры, пишущие в саму систему (как в Unity)
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        bool playing;
        public int particleCount;
        public bool isPlaying => playing;
        public void Play(bool withChildren = true) { playing = true; }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior b = ParticleSystemStopBehavior.StopEmitting)
        {
            playing = false;
            if (b == ParticleSystemStopBehavior.StopEmittingAndClear) particleCount = 0;
        }
        public void Emit(int count) { particleCount = Math.Min(mMax, particleCount + count); }

        int mMax = 1000;
        ParticleSystemSimulationSpace mSpace;
        bool mPlayOnAwake = true, mLoop = true, mPrewarm;
        ParticleSystemScalingMode mScaling = ParticleSystemScalingMode.Local;
        MinMaxCurve mRotation, mLifetime = 5f, mSpeed = 5f, mSize = 1f, mGravity;
        MinMaxGradient mColor = Color.white;
        MinMaxCurve eRate = 10f;
        ParticleSystemShapeType sType = ParticleSystemShapeType.Cone;
        float sRadius = 1f, sAngle = 25f;
        Vector3 sRotation, sScale = Vector3.one;
        bool colOn, sizeOn, rotOn, noiseOn, collOn, limOn;
        MinMaxGradient colColor = Color.white;
        MinMaxCurve sizeSize = 1f, rotZ = Mathf.PI / 4f;
        MinMaxCurve nStrength = 1f, nScroll;
        float nFrequency = 0.5f;
        bool nDamping = true;
        ParticleSystemNoiseQuality nQuality = ParticleSystemNoiseQuality.High;
        ParticleSystemCollisionType cType;
        MinMaxCurve cDampen, cBounce = 1f, cLoss;
        ParticleSystemCollisionQuality cQuality;
        float lDampen;
        MinMaxCurve lLimit = 1f;

        public MainModule main => new(this);
        public EmissionModule emission => new(this);
        public ShapeModule shape => new(this);
        public ColorOverLifetimeModule colorOverLifetime => new(this);
        public SizeOverLifetimeModule sizeOverLifetime => new(this);
        public RotationOverLifetimeModule rotationOverLifetime => new(this);
        public NoiseModule noise => new(this);
        public CollisionModule collision => new(this);
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new(this);

        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }
            public ref int maxParticles => ref s.mMax;
            public ref ParticleSystemSimulationSpace simulationSpace => ref s.mSpace;
            public ref bool playOnAwake => ref s.mPlayOnAwake;
            public ref bool loop => ref s.mLoop;
            public ref bool prewarm => ref s.mPrewarm;
            public ref ParticleSystemScalingMode scalingMode => ref s.mScaling;
            public ref MinMaxCurve startRotation => ref s.mRotation;
            public ref MinMaxCurve startLifetime => ref s.mLifetime;
            public ref MinMaxCurve startSpeed => ref s.mSpeed;
            public ref MinMaxCurve startSize => ref s.mSize;
            public ref MinMaxCurve gravityModifier => ref s.mGravity;
            public ref MinMaxGradient startColor => ref s.mColor;
        }
        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem s) { this.s = s; }
            public ref MinMaxCurve rateOverTime => ref s.eRate;
        }
        public struct ShapeModule
        {
            readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem s) { this.s = s; }
            public ref ParticleSystemShapeType shapeType => ref s.sType;
            public ref float radius => ref s.sRadius;
            public ref float angle => ref s.sAngle;
            public ref Vector3 rotation => ref s.sRotation;
            public ref Vector3 scale => ref s.sScale;
        }
        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal ColorOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public ref bool enabled => ref s.colOn;
            public ref MinMaxGradient color => ref s.colColor;
        }
        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal SizeOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public ref bool enabled => ref s.sizeOn;
            public ref MinMaxCurve size => ref s.sizeSize;
        }
        public struct RotationOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal RotationOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public ref bool enabled => ref s.rotOn;
            public ref MinMaxCurve z => ref s.rotZ;
        }
        public struct NoiseModule
        {
            readonly ParticleSystem s;
            internal NoiseModule(ParticleSystem s) { this.s = s; }
            public ref bool enabled => ref s.noiseOn;
            public ref MinMaxCurve strength => ref s.nStrength;
            public ref float frequency => ref s.nFrequency;
            public ref MinMaxCurve scrollSpeed => ref s.nScroll;
            public ref ParticleSystemNoiseQuality quality => ref s.nQuality;
            public ref bool damping => ref s.nDamping;
        }
        public struct CollisionModule
        {
            readonly ParticleSystem s;
            internal CollisionModule(ParticleSystem s) { this.s = s; }
            public ref bool enabled => ref s.collOn;
            public ref ParticleSystemCollisionType type => ref s.cType;
            public ref MinMaxCurve dampen => ref s.cDampen;
            public ref MinMaxCurve bounce => ref s.cBounce;
            public ref MinMaxCurve lifetimeLoss => ref s.cLoss;
            public ref ParticleSystemCollisionQuality quality => ref s.cQuality;
        }
        public struct LimitVelocityOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal LimitVelocityOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public ref bool enabled => ref s.limOn;
            public ref float dampen => ref s.lDampen;
            public ref MinMaxCurve limit => ref s.lLimit;
        }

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
