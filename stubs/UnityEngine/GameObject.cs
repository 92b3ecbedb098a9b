// Stand-in for the Unity engine: GameObject, Component, Behaviour and MonoBehaviour: the object
// tree, component look-up, activation, GameObject.Find and SendMessage, and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Keeps each object's components in the order they were attached, with its Transform first,
	/// and reports activation changes and added components to PlayerLoop only once the object is in
	/// the scene. Component look-ups walk the Transform tree depth first and skip inactive branches
	/// unless asked to include them. Find checks scene objects by name and then checks their
	/// parents against the rest of the path. SendMessage finds methods by reflection on script
	/// classes only. Destroying a tree detaches it, destroys children before parents and takes each
	/// object out of the scene.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfRaw = true;
		internal bool inScene;
		/// <summary>True for a prefab built from an asset bundle (it lives outside the scene).</summary>
		internal bool isAsset;
		Transform m_Transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool addToScene)
		{
			this.name = name;
			m_Transform = new Transform();
			Attach(m_Transform);
			if (addToScene) PlayerLoop.AddToScene(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return activeSelfRaw; } }
		public bool activeInHierarchy
		{
			get { return activeSelfRaw && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); }
		}

		internal void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfRaw) return;
			bool before = activeInHierarchy;
			activeSelfRaw = value;
			if (before != activeInHierarchy && inScene) PlayerLoop.ActivationChanged(this, !before);
		}

		// ---- components ----
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform) || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent: cannot add " + type + " to " + name);
				return null;
			}
			Component c = Component.Create(type);
			Attach(c);
			// Before the first PlayerLoop.Step, Awake and OnEnable of the new component wait for
			// that Step, whereas Unity runs Awake inside AddComponent on an active object.
			if (inScene) PlayerLoop.Register(c, true);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in components) if (c is T t) list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component GetComponentInChildren(Type type)
		{
			var list = new List<Component>();
			Collect(type, false, list, true);
			return list.Count > 0 ? list[0] : null;
		}
		public T[] GetComponentsInChildren<T>()
		{
			var list = new List<Component>();
			Collect(typeof(T), false, list, false);
			var result = new T[list.Count];
			for (int i = 0; i < result.Length; i++) result[i] = (T)(object)list[i];
			return result;
		}
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var list = new List<Component>();
			Collect(type, includeInactive, list, false);
			return list.ToArray();
		}

		// Depth first, this object first; inactive objects (and what is under them) are skipped
		// unless includeInactive.
		bool Collect(Type type, bool includeInactive, List<Component> into, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy) return false;
			foreach (Component c in components)
				if (type.IsInstanceOfType(c))
				{
					into.Add(c);
					if (firstOnly) return true;
				}
			foreach (Transform child in m_Transform.children)
				if (child.gameObject.Collect(type, includeInactive, into, firstOnly) && firstOnly) return true;
			return false;
		}

		// ---- look-up by name or path ----
		/// <summary>Finds an active object of the scene by name, "Parent/Child" or "/Root/Child" path.</summary>
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool rooted = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in PlayerLoop.SceneObjects())
			{
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
				Transform t = go.transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0 && match; i--)
				{
					t = t.parent;
					match = t != null && t.name == parts[i];
				}
				if (match && (!rooted || t.parent == null)) return go;
			}
			return null;
		}

		// ---- messages ----
		public void SendMessage(string methodName) { Deliver(methodName, null, false); }
		public void SendMessage(string methodName, object value) { Deliver(methodName, value, true); }

		/// <summary>
		/// Calls the method of that name (public or not) on every component of this object, with
		/// the value if it takes one parameter, with nothing if it takes none; a method that
		/// returns IEnumerator is started as a coroutine.
		/// </summary>
		void Deliver(string methodName, object value, bool hasValue)
		{
			if (!activeInHierarchy)
			{
				Debug.Log("SendMessage " + methodName + ": " + name + " is inactive");
				return;
			}
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				if (c.m_Destroyed || !(c is MonoBehaviour mb)) continue;
				MethodInfo m = FindMessageMethod(c.GetType(), methodName, value, hasValue);
				if (m == null) continue;
				received = true;
				object[] args = m.GetParameters().Length == 1 ? new[] { value } : null;
				object result = PlayerLoop.Invoke(mb, m, args);
				if (result is IEnumerator routine) mb.StartCoroutine(routine);
			}
			// A missing receiver is logged as a plain message here, while Unity's default
			// SendMessage logs it as an error.
			if (!received) Debug.Log("SendMessage " + methodName + " has no receiver!");
		}

		static MethodInfo FindMessageMethod(Type type, string methodName, object value, bool hasValue)
		{
			MethodInfo none = null, one = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != methodName || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 && none == null) none = m;
					else if (ps.Length == 1 && one == null && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
						one = m;
				}
			return hasValue && value != null ? one ?? none : none ?? one;
		}

		// ---- destruction ----
		internal void DestroyTree()
		{
			m_Transform.Detach();
			DestroySubtree();
		}
		void DestroySubtree()
		{
			foreach (Transform child in m_Transform.children.ToArray()) child.gameObject.DestroySubtree();
			foreach (Component c in components.ToArray()) c.DestroyComponent(true);
			m_Destroyed = true;
			PlayerLoop.RemoveFromScene(this);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject?.transform; } }

		internal override string GetName() { return gameObject != null ? gameObject.name : base.GetName(); }
		internal override void SetName(string value)
		{
			if (gameObject != null) gameObject.name = value; else base.SetName(value);
		}

		internal static Component Create(Type type)
		{
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? (Component)ctor.Invoke(null) : (Component)RuntimeHelpers.GetUninitializedObject(type);
		}

		/// <summary>Fix-ups after Instantiate copied the fields of src into this clone.</summary>
		internal virtual void OnClonedFrom(Component src) { }

		internal void DestroyComponent(bool wholeObject = false)
		{
			if (m_Destroyed) return;
			if (this is Behaviour b) PlayerLoop.Destroying(b);
			m_Destroyed = true;
			if (!wholeObject) gameObject.components.Remove(this);
		}

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;
		internal bool m_Awoken;
		internal bool m_Started;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (value == m_Enabled) return;
				m_Enabled = value;
				PlayerLoop.EnabledChanged(this);
			}
		}
		/// <summary>Per-frame work of an engine component (the player loop calls it after the coroutines).</summary>
		internal virtual void EngineUpdate(float deltaTime) { }

		public bool isActiveAndEnabled { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (gameObject == null || !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return PlayerLoop.StartCoroutine(this, routine);
		}
		/// <summary>Starts the script's parameterless IEnumerator method of that name, public or not.</summary>
		public Coroutine StartCoroutine(string methodName)
		{
			for (Type t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
					null, Type.EmptyTypes, null);
				if (m != null && typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
					return StartCoroutine((IEnumerator)m.Invoke(this, null));
			}
			Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
			return null;
		}
	}
}
