// Stand-in for the Unity namespaces that src/ imports without using any of their types (UnityEngine.Rendering,
// UnityEngine.AI, UnityEngine.Playables, UnityEngine.Animations): one small real type each, so that the namespace exists.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.AI
{
	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
}

namespace UnityEngine.Playables
{
	public enum PlayState { Paused, Playing }
}

namespace UnityEngine.Animations
{
	[System.Flags]
	public enum Axis { None = 0, X = 1, Y = 2, Z = 4 }
}
