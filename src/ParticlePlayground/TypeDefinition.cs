/*
 * Declares the option enumerations for the particle playground: velocity bending, turbulence,
 * threading, thread pools, value methods, tracking and trail rendering.
 */
namespace ParticlePlayground
{
    public enum VELOCITYBENDINGTYPEC { SourcePosition, ParticleDeltaPosition };
    public enum TURBULENCETYPE { None, Simplex, Perlin };
    public enum ThreadMethod { NoThreads, OnePerSystem, OneForAll, Automatic };
    public enum ThreadMethodComponent { InsideParticleCalculation, OnePerSystem, OneForAll };
    /// <summary>
    /// Offers the same choices as ThreadMethod except Automatic, and adds Inherit as the first
    /// member, so Inherit is the default value.
    /// </summary>
    public enum ThreadMethodLocal { Inherit, NoThreads, OnePerSystem, OneForAll };
    public enum ThreadPoolMethod { ThreadPool, PlaygroundPool }
    public enum VALUEMETHOD { Constant, RandomBetweenTwoValues };
    public enum TrackingMethod { ManipulatorId, ParticleId };
    public enum TrailRenderMode { Billboard, Horizontal, Vertical, CustomRenderScale };
    public enum TrailUvMode { Lifetime, PointArray }
    public enum TrailColorMode { Lifetime, PointArray }
}
