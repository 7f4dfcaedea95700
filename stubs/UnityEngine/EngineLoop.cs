// Stand-in for Unity's player loop. Not a Unity API: the host (player/ or a test) drives frames through it.
// A frame runs pending Starts, FixedUpdate (one fixed step a frame), Update, coroutines and Invokes, LateUpdate,
// OnGUI, end-of-frame coroutines, then the Destroys and a pending scene load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static partial class EngineLoop
	{
		// the behaviour whose message runs now, null outside the loop (NetworkTransport keeps hosts apart by it)
		internal static object current;

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
		static readonly List<Invocation> invocations = new List<Invocation>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static string pendingScene;

		class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
		}

		// set by Application.Quit: the host stops running frames
		public static bool quitRequested { get; internal set; }

		// builds the objects of a scene by name; called by SceneManager.LoadScene after the old objects are gone
		public static Action<string> sceneBuilder;

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static void Unregister(GameObject go) { objects.Remove(go); }

		static readonly HashSet<Assembly> booted = new HashSet<Assembly>();
		static readonly List<MethodInfo> afterSceneLoad = new List<MethodInfo>();

		// the host calls it once before it builds the first scene: the static methods marked
		// [RuntimeInitializeOnLoadMethod(BeforeSceneLoad)] run now, the others (AfterSceneLoad, the default) at the start
		// of the next frame, after the scene's objects have woken and before their Start, as in Unity. Each assembly once
		public static void Boot(params Assembly[] assemblies)
		{
			List<MethodInfo> before = new List<MethodInfo>();
			foreach (Assembly assembly in assemblies)
			{
				if (!booted.Add(assembly))
					continue;
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = Array.FindAll(e.Types, t => t != null);
				}
				foreach (Type type in types)
				{
					foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						RuntimeInitializeOnLoadMethodAttribute a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
						if (a != null)
							(a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad ? before : afterSceneLoad).Add(m);
					}
				}
			}
			foreach (MethodInfo m in before)
				RunStatic(m);
		}

		static void RunStatic(MethodInfo m)
		{
			try
			{
				m.Invoke(null, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		internal static List<GameObject> Objects() { return objects.FindAll(o => !o.destroyed); }

		static MethodInfo Method(Type type, string name)
		{
			if (!methods.TryGetValue((type, name), out MethodInfo m))
			{
				for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
				methods[(type, name)] = m;
			}
			return m;
		}

		internal static object Send(MonoBehaviour b, string message)
		{
			MethodInfo m = Method(b.GetType(), message);
			if (m == null)
				return null;
			object previous = current;
			current = b;
			try
			{
				return m.Invoke(b, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
			finally
			{
				current = previous;
			}
		}

		// a message with one argument (OnTriggerEnter2D(Collider2D) ...), to an active, started behaviour that has it
		internal static void Send(MonoBehaviour b, string message, object argument)
		{
			if (!b.started || !b.isActiveAndEnabled || b.destroyed)
				return;
			MethodInfo m = null;
			for (Type t = b.GetType(); t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (candidate.Name == message && candidate.GetParameters().Length == 1 && candidate.GetParameters()[0].ParameterType.IsInstanceOfType(argument))
						m = candidate;
			if (m == null)
				return;
			object previous = current;
			current = b;
			try
			{
				m.Invoke(b, new[] { argument });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			finally
			{
				current = previous;
			}
		}

		internal static void Awaken(Component c)
		{
			if (c is MonoBehaviour b && !b.awoken)
			{
				b.awoken = true;
				Send(b, "Awake");
				if (b.enabled && !b.destroyed)
					Send(b, "OnEnable");
			}
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			foreach (Component c in new List<Component>(go.components))
			{
				if (c is MonoBehaviour b)
				{
					if (nowActive && !b.awoken)
						Awaken(b);
					else if (b.enabled && b.awoken)
						Send(b, nowActive ? "OnEnable" : "OnDisable");
					if (!nowActive)
						StopCoroutines(b, x => true);
				}
			}
			foreach (Transform child in new List<Transform>(go.transform.children))
				if (child.gameObject.activeSelf)
					ActiveChanged(child.gameObject, nowActive);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b is MonoBehaviour m)
			{
				if (!m.awoken)
					Awaken(m);
				else
					Send(m, m.enabled ? "OnEnable" : "OnDisable");
			}
		}

		static List<MonoBehaviour> Running()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
				if (go.activeInHierarchy)
					foreach (Component c in go.components.ToArray())
						if (c is MonoBehaviour b && b.enabled && !b.destroyed)
							list.Add(b);
			return list;
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour b in Running())
				if (b.started && b.isActiveAndEnabled && !b.destroyed)
					Send(b, message);
		}

		public static void Frame()
		{
			Time.Advance();
			foreach (MethodInfo m in afterSceneLoad.ToArray())
				RunStatic(m);
			afterSceneLoad.Clear();
			// as in Unity, what a Start adds starts in the same frame, before the updates
			for (bool more = true; more; )
			{
				more = false;
				foreach (MonoBehaviour b in Running())
				{
					if (!b.started && b.isActiveAndEnabled)
					{
						more = true;
						b.started = true;
						if (Send(b, "Start") is IEnumerator routine)
							StartCoroutine(b, routine);
					}
				}
			}
			Broadcast("FixedUpdate");
			Physics2D.Step();
			StepCoroutines(w => w is WaitForFixedUpdate);
			Broadcast("Update");
			RunInvokes();
			StepCoroutines(w => w == null || (w is WaitForSeconds s && s.seconds <= Time.time) || (w is Coroutine c && c.done));
			Broadcast("LateUpdate");
			GUI.BeginFrame();
			Broadcast("OnGUI");
			GUI.EndFrame();
			StepCoroutines(w => w is WaitForEndOfFrame);
			RunDestroys();
			if (pendingScene != null)
			{
				string scene = pendingScene;
				pendingScene = null;
				foreach (GameObject go in Objects())
					if (go.transform.parent == null && !go.dontDestroyOnLoad)
						DestroyNow(go);
				SceneManagement.SceneManager.activeScene = new SceneManagement.Scene { name = scene };
				sceneBuilder?.Invoke(scene);
			}
		}

		// forgets every object and input: a new empty world (tests)
		public static void Reset()
		{
			foreach (GameObject go in Objects())
				if (go.transform.parent == null)
					DestroyNow(go);
			objects.Clear();
			coroutines.Clear();
			invocations.Clear();
			pendingDestroy.Clear();
			pendingScene = null;
			quitRequested = false;
			GUI.Reset();
			Random.Reset();
		}

		internal static void LoadScene(string name) { pendingScene = name; }

		internal static void ScheduleDestroy(Object obj, float time) { pendingDestroy.Add((obj, time)); }

		static void RunDestroys()
		{
			foreach ((Object obj, float time) in pendingDestroy.ToArray())
			{
				if (time <= Time.time)
				{
					pendingDestroy.Remove((obj, time));
					DestroyNow(obj);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.destroyed)
				return;
			if (obj is GameObject go)
			{
				foreach (Transform child in new List<Transform>(go.transform.children))
					DestroyNow(child.gameObject);
				bool active = go.activeInHierarchy;
				foreach (Component c in new List<Component>(go.components))
					DestroyComponent(c, active);
				go.destroyed = true;
				go.transform.parent?.children.Remove(go.transform);
				objects.Remove(go);
			}
			else if (obj is Component c)
			{
				DestroyComponent(c, c.gameObject.activeInHierarchy);
				c.gameObject.components.Remove(c);
			}
			else
				obj.destroyed = true;
		}

		static void DestroyComponent(Component c, bool active)
		{
			if (c.destroyed)
				return;
			if (c is MonoBehaviour b && b.awoken)
			{
				if (active && b.enabled)
					Send(b, "OnDisable");
				Send(b, "OnDestroy");
				StopCoroutines(b, x => true);
				CancelInvoke(b);
			}
			c.destroyed = true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { owner = owner, routine = routine };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.owner == (object)owner && which(co))
				{
					co.done = true;
					coroutines.Remove(co);
				}
			}
		}

		static void StepCoroutines(Predicate<object> ready)
		{
			foreach (Coroutine co in coroutines.ToArray())
				if (!co.done && ready(co.waitingOn))
					Step(co);
		}

		static void Step(Coroutine co)
		{
			object previous = current;
			current = co.owner;
			try
			{
				while (co.stack.Count > 0 && !co.done)
				{
					IEnumerator top = co.stack.Peek();
					if (!top.MoveNext())
					{
						co.stack.Pop();
						continue;
					}
					object y = top.Current;
					if (y is IEnumerator nested)
					{
						co.stack.Push(nested);
						continue;
					}
					co.waitingOn = y is WaitForSeconds w ? new WaitForSeconds(Time.time + w.seconds) : y;
					return;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				current = previous;
			}
			co.done = true;
			coroutines.Remove(co);
		}

		internal static void Invoke(MonoBehaviour owner, string method, float time)
		{
			invocations.Add(new Invocation { owner = owner, method = method, time = Time.time + time });
		}

		internal static void CancelInvoke(MonoBehaviour owner)
		{
			invocations.RemoveAll(i => i.owner == (object)owner);
		}

		static void RunInvokes()
		{
			foreach (Invocation i in invocations.ToArray())
			{
				if (i.time > Time.time || !invocations.Contains(i))
					continue;
				invocations.Remove(i);
				if (i.owner && i.owner.isActiveAndEnabled)
				{
					MethodInfo m = Method(i.owner.GetType(), i.method);
					if (m != null && m.ReturnType == typeof(IEnumerator))
						StartCoroutine(i.owner, (IEnumerator)m.Invoke(i.owner, null));
					else
						Send(i.owner, i.method);
				}
			}
		}

		// player input: a click on a button or a field by its label, then text typed into the focused field; uGUI
		// controls under an active Canvas answer at once (UI/UIInput.cs), else the next frame's OnGUI does
		public static void Click(string label)
		{
			if (!UI.UIInput.Click(label))
				GUI.pendingClick = label;
		}

		public static bool Hover(string label)
		{
			return UI.UIInput.Hover(label);
		}

		public static void Type(string text)
		{
			if (!UI.UIInput.Type(text))
				GUI.pendingText = text;
		}

		// the active uGUI elements under active Canvases, then what OnGUI showed in the last frame, a line an element
		public static IReadOnlyList<string> Screen()
		{
			List<string> lines = UI.UIInput.Screen();
			lines.AddRange(GUI.shown);
			return lines;
		}
	}
}
