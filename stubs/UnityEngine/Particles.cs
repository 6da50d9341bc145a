// Stand-in for the Unity engine's particle system and gradients: modules store their settings on the system, nothing is simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemAnimationType { WholeSheet }
    public enum ParticleSystemRenderMode { Billboard, Stretch }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear }

    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha; public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
    }

    public sealed class ParticleSystem : Component
    {
        Dictionary<string, object> set = new Dictionary<string, object>();
        internal bool playing;
        T Get<T>(string key, T d) => set.TryGetValue(key, out var v) ? (T)v : d;
        void Put(string key, object v) { set = new Dictionary<string, object>(set) { [key] = v }; }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new LimitVelocityOverLifetimeModule(this);
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);
        public void Play() { playing = true; }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { playing = false; }
        public void Emit(EmitParams emitParams, int count) { }

        public struct MainModule
        {
            readonly ParticleSystem p; internal MainModule(ParticleSystem p) { this.p = p; }
            public bool loop { get => p.Get("main.loop", true); set => p.Put("main.loop", value); }
            public bool playOnAwake { get => p.Get("main.playOnAwake", true); set => p.Put("main.playOnAwake", value); }
            public int maxParticles { get => p.Get("main.maxParticles", 1000); set => p.Put("main.maxParticles", value); }
            public MinMaxCurve gravityModifier { get => p.Get("main.gravityModifier", new MinMaxCurve(0f)); set => p.Put("main.gravityModifier", value); }
            public MinMaxCurve startSpeed { get => p.Get("main.startSpeed", new MinMaxCurve(5f)); set => p.Put("main.startSpeed", value); }
            public ParticleSystemSimulationSpace simulationSpace { get => p.Get("main.simulationSpace", ParticleSystemSimulationSpace.Local); set => p.Put("main.simulationSpace", value); }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem p; internal EmissionModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.Get("emission.enabled", true); set => p.Put("emission.enabled", value); }
        }
        public struct ShapeModule
        {
            readonly ParticleSystem p; internal ShapeModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.Get("shape.enabled", true); set => p.Put("shape.enabled", value); }
        }
        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem p; internal ColorOverLifetimeModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.Get("color.enabled", false); set => p.Put("color.enabled", value); }
            public MinMaxGradient color { get => p.Get("color.color", new MinMaxGradient(new Gradient())); set => p.Put("color.color", value); }
        }
        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem p; internal SizeOverLifetimeModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.Get("size.enabled", false); set => p.Put("size.enabled", value); }
            public MinMaxCurve size { get => p.Get("size.size", new MinMaxCurve(1f)); set => p.Put("size.size", value); }
        }
        public struct LimitVelocityOverLifetimeModule
        {
            readonly ParticleSystem p; internal LimitVelocityOverLifetimeModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.Get("limit.enabled", false); set => p.Put("limit.enabled", value); }
            public float dampen { get => p.Get("limit.dampen", 0f); set => p.Put("limit.dampen", value); }
            public MinMaxCurve limit { get => p.Get("limit.limit", new MinMaxCurve(1f)); set => p.Put("limit.limit", value); }
        }
        public struct TextureSheetAnimationModule
        {
            readonly ParticleSystem p; internal TextureSheetAnimationModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.Get("sheet.enabled", false); set => p.Put("sheet.enabled", value); }
            public int numTilesX { get => p.Get("sheet.numTilesX", 1); set => p.Put("sheet.numTilesX", value); }
            public int numTilesY { get => p.Get("sheet.numTilesY", 1); set => p.Put("sheet.numTilesY", value); }
            public ParticleSystemAnimationType animation { get => p.Get("sheet.animation", ParticleSystemAnimationType.WholeSheet); set => p.Put("sheet.animation", value); }
            public MinMaxCurve frameOverTime { get => p.Get("sheet.frameOverTime", new MinMaxCurve(0f)); set => p.Put("sheet.frameOverTime", value); }
            public MinMaxCurve startFrame { get => p.Get("sheet.startFrame", new MinMaxCurve(0f)); set => p.Put("sheet.startFrame", value); }
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }
            public MinMaxCurve(float constant) : this() { this.constant = constant; }
            public MinMaxCurve(float min, float max) : this() { constantMin = min; constantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Gradient gradient { get; set; }
            public MinMaxGradient(Gradient gradient) : this() { this.gradient = gradient; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
            public float rotation { get; set; }
            public float angularVelocity { get; set; }
        }
    }
}
