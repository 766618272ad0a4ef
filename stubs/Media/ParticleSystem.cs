// Stand-in for the Unity engine: ParticleSystem and the modules and structs the game uses (inert, storing what is set).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool emissionEnabled = true;
        // Unity's default emission: 10 particles a second.
        private MinMaxCurve emissionRate = new MinMaxCurve(10f);

        // A view on this system, as in Unity: setting a property on a copy changes the system.
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public void Play() { }

        public void Emit(int count) { }
        public void Emit(EmitParams emitParams, int count) { }
        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color) { }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }

            public MinMaxCurve rateOverTime
            {
                get { return system.emissionRate; }
            }

            public MinMaxCurve rate
            {
                get { return rateOverTime; }
            }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) : this(constant, constant) { }

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
            }

            public float constantMin { get; set; }
            public float constantMax { get; set; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
        }
    }
}
