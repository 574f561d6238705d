// Part of the stand-in for the Unity engine: the frame loop (EngineLoop), Time, Debug, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Runs frames: FixedUpdate, physics, Update, input events, coroutines, LateUpdate, OnGUI
	/// (each after the Start of what has not started), then the pending Destroys. Time is virtual:
	/// each frame is FixedStep long, so runs repeat exactly.</summary>
	public static class EngineLoop
	{
		/// <summary>
		/// Each frame advances time by exactly this step and runs FixedUpdate once. Unity is
		/// different: its fixed step defaults to 0.02 s and it can run FixedUpdate zero or several
		/// times per frame.
		/// </summary>
		public const float FixedStep = 1f / 30f;

		/// <summary>Set by Application.Quit.</summary>
		public static bool quitRequested;

		/// <summary>Input events (a typed click) for the next frame's Update phase.</summary>
		public static List<Action> inputEvents = new List<Action>();

		/// <summary>Where Debug.Log/LogWarning/LogError lines go.</summary>
		public static Action<string> logSink = Console.WriteLine;

		static int m_FrameCount;
		static List<GameObject> objects = new List<GameObject>();
		static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
		static Dictionary<(Type, string, Type, bool), MethodInfo> methodCache = new Dictionary<(Type, string, Type, bool), MethodInfo>();

		public static int frameCount
		{
			get { return m_FrameCount; }
		}

		/// <summary>Every live scene GameObject, active or not (prefab assets are not in the scene).</summary>
		public static IEnumerable<GameObject> AllObjects()
		{
			List<GameObject> live = new List<GameObject>();
			foreach (GameObject go in objects)
			{
				if (!go.destroyed && go.InScene)
					live.Add(go);
			}
			return live;
		}

		/// <summary>One frame.</summary>
		public static void Frame()
		{
			m_FrameCount++;
			WebRequestJob.WaitPending();
			Time.Advance(FixedStep);

			CallAll("FixedUpdate");
			Physics2D.Step(Time.deltaTime);
			CallAll("Update");
			RunInputEvents();
			PumpCoroutines();
			CallAll("LateUpdate");
			CallAll("OnGUI");

			ProcessDestroys();
			behaviours.RemoveAll(b => b.destroyed);
			objects.RemoveAll(o => o.destroyed);
			Input.EndFrame();
		}

		/// <summary>Destroys every object and clears the engine's state, for a fresh scene.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects)
			{
				foreach (Component c in go.components)
					c.destroyed = true;
				go.destroyed = true;
			}
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroys.Clear();
			inputEvents.Clear();
			Physics2D.Reset();
			Physics.Reset();
			Camera.allCamerasList.Clear();
			m_FrameCount = 0;
			Time.Reset();
			Input.Reset();
			Random.Reset();
			quitRequested = false;
			Application.ResetSettings();
		}

		// ----------------------------------------------------------------- registration

		internal static void RegisterObject(GameObject go)
		{
			objects.Add(go);
		}

		internal static void RegisterBehaviour(MonoBehaviour mb)
		{
			behaviours.Add(mb);
		}

		static bool IsRunning(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.awoken && mb.enabled && mb.go.activeInHierarchy;
		}

		// ----------------------------------------------------------------- messages by reflection

		/// <summary>The method of that name on the type or its bases, any visibility; with a value,
		/// a one-parameter method that takes it is preferred.</summary>
		internal static MethodInfo FindMethod(Type type, string name, object value, bool noParameter = false)
		{
			var key = (type, name, value == null ? null : value.GetType(), noParameter);
			MethodInfo found;
			lock (methodCache)
			{
				if (methodCache.TryGetValue(key, out found))
					return found;
			}
			MethodInfo noArg = null, oneArg = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
						continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 && noArg == null)
						noArg = m;
					else if (ps.Length == 1 && oneArg == null && (value == null || ps[0].ParameterType.IsInstanceOfType(value)))
						oneArg = m;
				}
			}
			if (noParameter)
				found = noArg;
			else
				found = value != null ? (oneArg ?? noArg) : (noArg ?? oneArg);
			lock (methodCache)
				methodCache[key] = found;
			return found;
		}

		/// <summary>Calls the named method if the behaviour has it; an exception is logged, as Unity does.</summary>
		internal static bool CallMessage(MonoBehaviour mb, string name, object value, bool noParameter = false)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, value, noParameter);
			if (m == null)
				return false;
			object[] args = m.GetParameters().Length == 1 ? new object[] { value } : null;
			try
			{
				object result = m.Invoke(mb, args);
				IEnumerator routine = result as IEnumerator;
				if (routine != null && m.ReturnType == typeof(IEnumerator) && mb.go.activeInHierarchy)
					StartCoroutine(mb, routine, name);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			return true;
		}

		static void Call(MonoBehaviour mb, string name)
		{
			CallMessage(mb, name, null, true);
		}

		// Those running when the loop begins, as Unity's: the ones not started yet start first; one
		// enabled or made during the loop waits for the next.
		static void CallAll(string name)
		{
			List<MonoBehaviour> list = behaviours.FindAll(IsRunning);
			foreach (MonoBehaviour mb in list)
			{
				if (IsRunning(mb))
					EnsureStarted(mb);
			}
			foreach (MonoBehaviour mb in list)
			{
				if (IsRunning(mb))
					Call(mb, name);
			}
		}

		// A button's click, run in the Update phase as the EventSystem does; an exception in a
		// handler is logged and the game goes on.
		static void RunInputEvents()
		{
			foreach (Action action in inputEvents.ToArray())
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
				}
			}
			inputEvents.Clear();
		}

		static void EnsureStarted(MonoBehaviour mb)
		{
			if (mb.started)
				return;
			mb.started = true;
			Call(mb, "Start");
		}

		// ----------------------------------------------------------------- activation

		internal static void AwakeAndEnable(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Call(mb, "Awake");
			}
			if (!mb.destroyed && mb.enabled && !mb.enabledSent && mb.go.activeInHierarchy)
			{
				mb.enabledSent = true;
				Call(mb, "OnEnable");
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			if (mb.enabledSent)
			{
				mb.enabledSent = false;
				Call(mb, "OnDisable");
			}
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (mb.destroyed || !mb.awoken || !mb.go.InScene || !mb.go.activeInHierarchy)
				return;
			if (mb.enabled)
				AwakeAndEnable(mb);
			else
				Disable(mb);
		}

		/// <summary>After SetActive or SetParent: Awake/OnEnable for what became active, OnDisable
		/// (and the end of its coroutines) for what became inactive.</summary>
		internal static void UpdateActivation(GameObject root)
		{
			if (root == null || !root.InScene)
				return;
			List<GameObject> tree = new List<GameObject>();
			CollectTree(root, tree);
			foreach (GameObject go in tree)
			{
				bool active = go.activeInHierarchy;
				if (active == go.wasActive)
					continue;
				go.wasActive = active;
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.destroyed)
						continue;
					if (active)
						AwakeAndEnable(mb);
					else
					{
						Disable(mb);
						StopCoroutines(mb, co => true);
					}
				}
			}
		}

		internal static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform.children.ToArray())
				CollectTree(child.go, tree);
		}

		// ----------------------------------------------------------------- destroy

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			pendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.preciseTime + delay));
		}

		static void ProcessDestroys()
		{
			if (pendingDestroys.Count == 0)
				return;
			double now = Time.preciseTime + 1e-6;
			List<KeyValuePair<Object, double>> due = pendingDestroys.FindAll(p => p.Value <= now);
			pendingDestroys.RemoveAll(p => p.Value <= now);
			foreach (KeyValuePair<Object, double> p in due)
			{
				if (!p.Key.destroyed)
					DestroyNow(p.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				if (c is Transform)
				{
					Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
					return;
				}
				DestroyComponent(c);
				c.go.components.Remove(c);
				return;
			}
			obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				Disable(mb);
				if (mb.awoken)
					Call(mb, "OnDestroy");
				StopCoroutines(mb, co => true);
			}
			c.OnRemoved();
			c.destroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			foreach (Transform child in go.transform.children.ToArray())
				DestroyGameObject(child.go);
			foreach (Component c in go.components.ToArray())
			{
				if (!c.destroyed)
					DestroyComponent(c);
			}
			Transform parent = go.transform.parentTransform;
			if (parent != null)
				parent.children.Remove(go.transform);
			go.transform.parentTransform = null;
			go.destroyed = true;
		}

		// ----------------------------------------------------------------- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine();
			c.owner = owner;
			c.routine = routine;
			c.methodName = methodName;
			c.stack.Push(routine);
			c.lastFrame = m_FrameCount;
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in coroutines)
			{
				if ((object)c.owner == (object)owner && match(c))
					c.done = true;
			}
		}

		// A coroutine waiting for another one goes on in the frame that one ends.
		static void PumpCoroutines()
		{
			bool someEnded = true;
			while (someEnded)
			{
				someEnded = false;
				foreach (Coroutine c in coroutines.ToArray())
				{
					if (c.done || c.lastFrame == m_FrameCount)
						continue;
					if (c.owner.destroyed)
					{
						c.done = true;
						continue;
					}
					if (!IsReady(c))
						continue;
					c.lastFrame = m_FrameCount;
					Step(c);
					if (c.done)
						someEnded = true;
				}
			}
			coroutines.RemoveAll(c => c.done);
		}

		static bool IsReady(Coroutine c)
		{
			object wait = c.waitFor;
			if (wait is WaitForSeconds)
				return Time.preciseTime + 1e-6 >= c.resumeTime;
			Coroutine other = wait as Coroutine;
			if (other != null)
				return other.done;
			AsyncOperation op = wait as AsyncOperation;
			if (op != null)
				return op.isDone;
			return true;
		}

		// Runs the coroutine to its next yield; a yielded IEnumerator (a CustomYieldInstruction too)
		// runs nested at once.
		static void Step(Coroutine c)
		{
			c.waitFor = null;
			while (!c.done)
			{
				if (c.stack.Count == 0)
				{
					c.done = true;
					return;
				}
				IEnumerator top = c.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					c.done = true;
					return;
				}
				if (!moved)
				{
					c.stack.Pop();
					continue;
				}
				object yielded = top.Current;
				IEnumerator nested = yielded as IEnumerator;
				if (nested != null)
				{
					c.stack.Push(nested);
					continue;
				}
				c.waitFor = yielded;
				WaitForSeconds w = yielded as WaitForSeconds;
				if (w != null)
					c.resumeTime = Time.preciseTime + w.seconds;
				return;
			}
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitFor;
		internal double resumeTime;
		internal int lastFrame;
		internal bool done;

		internal Coroutine()
		{
		}
	}

	/// <summary>Waits while keepWaiting is true (checked once a frame).</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public void Reset()
		{
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// This is always true here. In Unity it stays false until the operation finishes. A
		/// coroutine that yields one therefore goes on at its next step.
		/// </summary>
		public virtual bool isDone
		{
			get { return true; }
		}
	}

	/// <summary>Virtual time: each frame advances EngineLoop.FixedStep (times timeScale).</summary>
	public sealed class Time
	{
		static double m_Time;
		static float m_DeltaTime;
		static float m_TimeScale = 1f;

		internal static double preciseTime
		{
			get { return m_Time; }
		}

		/// <summary>
		/// Time.time and deltaTime come only from this virtual step times timeScale, not from the
		/// real clock as in Unity. With timeScale 1, each frame adds 1/30 s.
		/// </summary>
		internal static void Advance(float step)
		{
			m_DeltaTime = step * m_TimeScale;
			m_Time += m_DeltaTime;
		}

		internal static void Reset()
		{
			m_Time = 0;
			m_DeltaTime = 0f;
			m_TimeScale = 1f;
		}

		public static float time { get { return (float)m_Time; } }
		public static float deltaTime { get { return m_DeltaTime; } }
		public static int frameCount { get { return EngineLoop.frameCount; } }

		public static float timeScale
		{
			get { return m_TimeScale; }
			set { m_TimeScale = value; }
		}
	}

	/// <summary>Lines go to EngineLoop.logSink; warnings and errors say so at the start.</summary>
	public sealed class Debug
	{
		/// <summary>
		/// Warnings, errors and exceptions get a text prefix here, while Unity keeps each entry's
		/// type apart from its text. The context argument of the overloads below is ignored here,
		/// while Unity uses it to point at that object in the editor.
		/// </summary>
		static void Write(string prefix, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			Action<string> sink = EngineLoop.logSink;
			if (sink != null)
				sink(prefix + text);
		}

		public static void Log(object message) { Write("", message); }
		public static void Log(object message, Object context) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }
		public static void LogException(Exception exception, Object context) { Write("Exception: ", exception); }

		/// <summary>
		/// This does nothing here, unlike Unity, which pauses the editor.
		/// </summary>
		public static void Break()
		{
		}

		/// <summary>
		/// No line is drawn here in any overload, unlike Unity, which draws it in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}
	}
}
