// Stand-in for the Unity engine: Object, the base of every engine object, with Instantiate
// (clones a whole object tree, components and their field values) and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Makes a destroyed object compare equal to null, clones an object tree for Instantiate and
	/// destroys objects. Cloning builds the whole copy first, mapping each original to its copy,
	/// then copies the scripts' own fields so that references into the tree point at the copies,
	/// and adds the clone to the scene last.
	/// </summary>
	public class Object
	{
		string m_Name = "";
		internal bool m_Destroyed;

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string value) { m_Name = value ?? ""; }

		// A destroyed object compares equal to null, as in Unity.
		static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.m_Destroyed; }
		public static bool operator ==(Object x, Object y)
		{
			bool ax = Alive(x), ay = Alive(y);
			if (!ax || !ay) return !ax && !ay;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && !Alive(this); }
		public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// ---- Instantiate ----
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)CloneObject(original, position, rotation);
		}

		static Object CloneObject(Object original, Vector3 position, Quaternion rotation)
		{
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcRoot = original as GameObject ?? ((Component)original).gameObject;

			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(srcRoot, map, pairs);
			foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
			root.name = srcRoot.name + "(Clone)";
			Transform t = root.transform;
			t.localPosition = position;
			t.localRotation = rotation;
			PlayerLoop.AddToScene(root);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var dst = new GameObject(src.name, false);
			dst.tag = src.tag;
			dst.activeSelfRaw = src.activeSelf;
			map[src] = dst;
			map[src.transform] = dst.transform;
			dst.transform.CopyLocal(src.transform);
			foreach (Component comp in src.components)
			{
				if (comp is Transform) continue;
				Component copy = Component.Create(comp.GetType());
				dst.Attach(copy);
				map[comp] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(comp, copy));
			}
			foreach (Transform child in src.transform.children)
			{
				GameObject c = CloneTree(child.gameObject, map, pairs);
				c.transform.SetParent(dst.transform, false);
			}
			return dst;
		}

		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

		// Fields of the component's own classes (those of the engine's base classes are the engine's).
		static List<FieldInfo> CopiedFields(Type type)
		{
			if (fieldCache.TryGetValue(type, out var list)) return list;
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					list.Add(f);
			fieldCache[type] = list;
			return list;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
			foreach (FieldInfo f in CopiedFields(src.GetType()))
				f.SetValue(dst, Remap(f.GetValue(src), map));
			dst.OnClonedFrom(src);
		}

		// References into the cloned tree point to the clones; collections are copied, not shared.
		static object Remap(object v, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			Type t = v.GetType();
			if (v is Array a)
			{
				Array copy = (Array)a.Clone();
				if (typeof(Object).IsAssignableFrom(t.GetElementType()))
					for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			if (t.IsGenericType && t.Namespace == "System.Collections.Generic")
			{
				Type def = t.GetGenericTypeDefinition();
				if (def == typeof(List<>))
				{
					var list = (IList)Activator.CreateInstance(t);
					foreach (object e in (IList)v) list.Add(Remap(e, map));
					return list;
				}
				try { return Activator.CreateInstance(t, v); } catch (MissingMethodException) { }
			}
			return v;
		}

		// ---- Destroy ----
		public static void Destroy(Object obj)
		{
			// Destruction happens inside this call, with OnDisable and OnDestroy run at once,
			// unlike Unity, which defers it until after the current frame's update loop.
			if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
			if (obj is GameObject go)
			{
				if (go.isAsset)
				{
					Debug.LogError("Destroying assets is not permitted to avoid data loss.");
					return;
				}
				go.DestroyTree();
			}
			else if (obj is Transform)
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
			else if (obj is Component comp)
				comp.DestroyComponent();
			else
				obj.m_Destroyed = true;
		}
	}
}
