// Stand-in for Unity's RuntimeInitializeOnLoadMethodAttribute: EngineLoop.Boot calls the static methods that carry it.
using System;

namespace UnityEngine
{
	public enum RuntimeInitializeLoadType
	{
		AfterSceneLoad = 0,
		BeforeSceneLoad = 1,
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class RuntimeInitializeOnLoadMethodAttribute : Attribute
	{
		public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }

		public RuntimeInitializeLoadType loadType { get; }
	}
}
