// Stand-in for Unity's ParticleSystem (with its main module) and ParticleSystemRenderer: plain holders; no particle
// is simulated. A system plays from its creation (play on awake) or Play until Stop, or until its duration has passed
// when it doesn't loop.
namespace UnityEngine
{
	public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }

	public class ParticleSystem : Component
	{
		bool playing = true;
		float startTime = Time.time;
		Color color = Color.white;
		float length = 5f;
		bool looping = true;

		// a view of its system, as in Unity: setting a property on a copy changes the system
		public struct MainModule
		{
			readonly ParticleSystem system;

			internal MainModule(ParticleSystem system) { this.system = system; }

			public Color startColor { get { return system.color; } set { system.color = value; } }
			public float duration { get { return system.length; } set { system.length = value; } }
			public bool loop { get { return system.looping; } set { system.looping = value; } }
		}

		public MainModule main { get { return new MainModule(this); } }

		public bool isPlaying { get { return playing && (looping || Time.time - startTime < length); } }
		public bool isStopped { get { return !isPlaying; } }

		public void Play()
		{
			playing = true;
			startTime = Time.time;
		}

		public void Stop() { playing = false; }
	}

	public class ParticleSystemRenderer : Renderer
	{
		public ParticleSystemRenderMode renderMode { get; set; }
		public Mesh mesh { get; set; }
		public Material trailMaterial { get; set; }
	}
}
