// Stand-in for Unity's QualitySettings: the project's two levels, the reduced one and the full one (1, which
// ParticleMachine.fullGraphics tests); the level is a plain holder, nothing is rendered.
namespace UnityEngine
{
	public static class QualitySettings
	{
		static int level = 1;

		/// <summary>
		/// Fixed here; Unity lists the project's own levels.
		/// </summary>
		public static string[] names { get { return new[] { "Low", "High" }; } }

		public static int GetQualityLevel() { return level; }

		public static void SetQualityLevel(int index) { level = Mathf.Clamp(index, 0, names.Length - 1); }
	}
}
