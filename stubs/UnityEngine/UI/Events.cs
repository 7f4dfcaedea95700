// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction): listeners added at run time, called in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		// the runtime listeners (Instantiate points the ones whose target lies inside a clone at the clone)
		internal readonly List<Delegate> calls = new List<Delegate>();

		public void RemoveAllListeners() { calls.Clear(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { calls.Add(call); }

		public void Invoke()
		{
			foreach (Delegate d in calls.ToArray())
				((UnityAction)d)();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }

		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in calls.ToArray())
				((UnityAction<T0>)d)(arg0);
		}
	}
}
