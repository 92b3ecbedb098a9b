// Stand-in for the Unity engine's player loop: the scene's objects, the Awake/OnEnable/Start/
// FixedUpdate/Update/LateUpdate/OnDisable/OnDestroy messages, coroutines (Coroutine,
// WaitForSeconds, AsyncOperation) and Time. The host and the tests run it frame by frame with
// PlayerLoop.Step; PlayerLoop.Reset empties everything for a fresh scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Keeps the scene's objects, their behaviours and running coroutines in static lists and
	/// advances them one fixed 0.02 s frame per Step. A frame finishes any asynchronous operations
	/// that are due, wakes new components, and runs Start until no new script starts. It then runs
	/// FixedUpdate, Update, the coroutines, the engine components' EngineUpdate and LateUpdate.
	/// Scene changes in GameObject, Behaviour and Object call back in here to send Awake, OnEnable,
	/// OnDisable and OnDestroy.
	/// </summary>
	public static class PlayerLoop
	{
		internal const float FrameTime = 0.02f;

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Behaviour> behaviours = new List<Behaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<AsyncOperation> pending = new List<AsyncOperation>();
		static bool begun;
		static bool vuforiaStarted;

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			begun = true;
			Time.frameCount++;
			foreach (AsyncOperation op in pending.ToArray())
				if (op.startFrame + 1 < Time.frameCount)
				{
					pending.Remove(op);
					op.Complete();
				}

			// Awake for every component of the scene before any Start, as when a scene loads.
			foreach (Behaviour b in Snapshot())
				if (!b.m_Awoken && !b.m_Destroyed && b.gameObject.activeInHierarchy) Wake(b);

			// Start, before a component's first update (also for those that Start itself adds).
			bool any = true;
			while (any)
			{
				any = false;
				foreach (Behaviour b in Snapshot())
				{
					if (!(b is MonoBehaviour mb) || mb.m_Started || !mb.m_Awoken || mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
					mb.m_Started = true;
					any = true;
					if (Call(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
				}
			}

			if (!vuforiaStarted)
			{
				vuforiaStarted = true;
				Vuforia.VuforiaARController.NotifyStarted();
			}

			// FixedUpdate runs exactly once per Step here, whereas Unity runs it as many times,
			// possibly none, as fixed steps fit in the elapsed time.
			CallAll("FixedUpdate");
			CallAll("Update");
			StepCoroutines();
			foreach (Behaviour b in Snapshot())
				if (!(b is MonoBehaviour) && !b.m_Destroyed && b.isActiveAndEnabled) b.EngineUpdate(Time.deltaTime);
			CallAll("LateUpdate");
		}

		public static void Step(int frames)
		{
			for (int i = 0; i < frames; i++) Step();
		}

		/// <summary>Empties the scene and resets the engine, Android and Vuforia singletons and Time.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects)
			{
				foreach (Component c in go.components) c.m_Destroyed = true;
				go.m_Destroyed = true;
				go.inScene = false;
			}
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pending.Clear();
			begun = false;
			vuforiaStarted = false;
			Time.frameCount = 0;
			Random.Reset();
			Resources.Reset();
			Application.targetFrameRate = -1;
			AndroidJavaClass.Reset();
			Vuforia.VuforiaBehaviour.Reset();
			Vuforia.VuforiaARController.Reset();
			Vuforia.TrackerManager.Reset();
			Vuforia.CameraDevice.Reset();
		}

		// ---- scene membership ----
		internal static GameObject[] SceneObjects() { return objects.ToArray(); }

		internal static void AddToScene(GameObject root)
		{
			var added = new List<Component>();
			AddTree(root, added);
			foreach (Component c in added) Register(c, false);
			if (begun)
				foreach (Component c in added)
					if (c is Behaviour b && !b.m_Awoken && !b.m_Destroyed && b.gameObject.activeInHierarchy) Wake(b);
		}
		static void AddTree(GameObject go, List<Component> added)
		{
			go.inScene = true;
			go.isAsset = false;
			objects.Add(go);
			added.AddRange(go.components);
			foreach (Transform child in go.transform.children) AddTree(child.gameObject, added);
		}

		internal static void RemoveFromScene(GameObject go)
		{
			if (go.inScene) objects.Remove(go);
			go.inScene = false;
		}

		internal static void Register(Component c, bool wake)
		{
			if (!(c is Behaviour b)) return;
			behaviours.Add(b);
			if (wake && begun && b.gameObject.activeInHierarchy) Wake(b);
		}

		static Behaviour[] Snapshot()
		{
			behaviours.RemoveAll(b => b.m_Destroyed);
			return behaviours.ToArray();
		}

		// ---- messages ----
		static void Wake(Behaviour b)
		{
			b.m_Awoken = true;
			if (b is MonoBehaviour mb)
			{
				Call(mb, "Awake");
				if (!mb.m_Destroyed && mb.m_Enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
			}
		}

		internal static void ActivationChanged(GameObject go, bool nowActive) { ActivationChanged(go, nowActive, true); }
		static void ActivationChanged(GameObject go, bool nowActive, bool top)
		{
			if (!top && !go.activeSelf) return;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is Behaviour b) || b.m_Destroyed) continue;
				if (nowActive && !b.m_Awoken) { if (begun) Wake(b); }
				else if (b.m_Awoken && b.m_Enabled && b is MonoBehaviour mb)
				{
					Call(mb, nowActive ? "OnEnable" : "OnDisable");
					if (!nowActive) StopCoroutines(mb);
				}
			}
			foreach (Transform child in go.transform.children.ToArray()) ActivationChanged(child.gameObject, nowActive, false);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b is MonoBehaviour mb && mb.m_Awoken && mb.gameObject != null && mb.gameObject.inScene && mb.gameObject.activeInHierarchy)
				Call(mb, mb.m_Enabled ? "OnEnable" : "OnDisable");
		}

		internal static void Destroying(Behaviour b)
		{
			if (!(b is MonoBehaviour mb)) return;
			if (mb.m_Awoken && mb.gameObject.inScene)
			{
				if (mb.isActiveAndEnabled) Call(mb, "OnDisable");
				Call(mb, "OnDestroy");
			}
			StopCoroutines(mb);
		}

		static void CallAll(string message)
		{
			foreach (Behaviour b in Snapshot())
				if (b is MonoBehaviour mb && mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled) Call(mb, message);
		}

		static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

		// The parameterless method of that name, public or not, declared by the script's classes.
		static object Call(MonoBehaviour mb, string message)
		{
			Type type = mb.GetType();
			if (!messageCache.TryGetValue((type, message), out MethodInfo m))
			{
				for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
						null, Type.EmptyTypes, null);
				messageCache[(type, message)] = m;
			}
			return m == null ? null : Invoke(mb, m, null);
		}

		/// <summary>Calls a script method; an exception is logged and the loop goes on, as in Unity.</summary>
		internal static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine(owner, routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in coroutines) if (ReferenceEquals(co.owner, owner)) co.done = true;
		}

		static void Advance(Coroutine co)
		{
			bool more;
			try
			{
				more = co.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more || co.done)
			{
				co.done = true;
				return;
			}
			object yielded = co.routine.Current;
			co.yieldFrame = Time.frameCount;
			co.wait = yielded;
			if (yielded is WaitForSeconds w) co.resumeAt = Time.timeAsDouble + w.seconds;
			else if (yielded is IEnumerator nested) co.wait = StartCoroutine(co.owner, nested);
		}

		static bool Ready(Coroutine co)
		{
			if (Time.frameCount <= co.yieldFrame) return false;
			switch (co.wait)
			{
				case WaitForSeconds _:
					return Time.timeAsDouble >= co.resumeAt - 1e-6;
				case AsyncOperation op:
					return op.isDone;
				case Coroutine c:
					return c.done;
				default:
					return true;
			}
		}

		static void StepCoroutines()
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner.m_Destroyed || !co.owner.gameObject.activeInHierarchy) co.done = true;
				else if (Ready(co)) Advance(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		// ---- asynchronous operations ----
		internal static void Enqueue(AsyncOperation op)
		{
			op.startFrame = Time.frameCount;
			pending.Add(op);
		}
	}

	public static class Time
	{
		/// <summary>Frames begun so far; frame n (1-based) runs at time (n - 1) * 0.02 s.</summary>
		public static int frameCount { get; internal set; }
		/// <summary>
		/// Time here is counted in frames, so deltaTime is always 0.02 s, unlike Unity, where it
		/// follows the measured frame duration.
		/// </summary>
		internal static double timeAsDouble { get { return Math.Max(0, frameCount - 1) * (double)PlayerLoop.FrameTime; } }
		public static float deltaTime { get { return PlayerLoop.FrameTime; } }
		public static float fixedDeltaTime { get { return PlayerLoop.FrameTime; } }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal object wait;
		internal int yieldFrame;
		internal double resumeAt;
		internal bool done;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>
	/// An operation that runs through one whole frame (progress 0) and is done (progress 1) at the
	/// start of the frame after that.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		internal int startFrame;
		bool m_Done;
		float m_Progress;

		internal AsyncOperation(bool runsNow)
		{
			if (runsNow) PlayerLoop.Enqueue(this);
			else { m_Done = true; m_Progress = 1f; }
		}

		public bool isDone { get { return m_Done; } }
		public float progress { get { return m_Progress; } }

		internal void Complete()
		{
			OnComplete();
			m_Progress = 1f;
			m_Done = true;
		}
		internal virtual void OnComplete() { }
	}
}
