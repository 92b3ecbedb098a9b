// Stand-in for the Unity engine's assets: Resources (reads <app folder>/Resources/), the
// plain-text stand-in AssetBundle file and its load requests, Material, Shader, TextAsset and
// Renderer (which instances its materials as Unity does), and UnityEngine.Rendering.BlendMode.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		static readonly string[] textExtensions = { ".xml", ".txt", ".json", ".csv", ".bytes" };

		internal static void Reset() { loaded.Clear(); }

		/// <summary>
		/// Loads Resources/&lt;path&gt;.mat as a Material (line 1 the shader name, line 2 "r,g,b,a"),
		/// or a text file as a TextAsset; null when there is no such file. A second load of the same
		/// path gives the same object until it is unloaded.
		/// </summary>
		public static Object Load(string path)
		{
			if (loaded.TryGetValue(path, out Object o) && o != null) return o;
			o = null;
			string basePath = Path.Combine(AppContext.BaseDirectory, "Resources", path.Replace('/', Path.DirectorySeparatorChar));
			string name = Path.GetFileName(path);
			if (File.Exists(basePath + ".mat"))
				o = ReadMaterial(basePath + ".mat", name);
			else
				foreach (string ext in textExtensions)
					if (File.Exists(basePath + ext))
					{
						o = new TextAsset(File.ReadAllText(basePath + ext)) { name = name };
						break;
					}
			if (o != null) loaded[path] = o;
			return o;
		}

		static Material ReadMaterial(string file, string name)
		{
			string[] lines = File.ReadAllLines(file);
			var m = new Material(Shader.Find(lines.Length > 0 ? lines[0].Trim() : "Standard")) { name = name };
			if (lines.Length > 1)
			{
				string[] c = lines[1].Split(',');
				float F(int i) { return i < c.Length ? float.Parse(c[i].Trim(), CultureInfo.InvariantCulture) : 1f; }
				m.color = new Color(F(0), F(1), F(2), F(3));
			}
			return m;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			if (assetToUnload is GameObject || assetToUnload is Component || assetToUnload is AssetBundle)
			{
				Debug.LogError("UnloadAsset may only be used on individual assets and can not be used on GameObject's / Components / AssetBundles or GameManagers");
				return;
			}
			foreach (var kv in new List<KeyValuePair<string, Object>>(loaded))
				if (ReferenceEquals(kv.Value, assetToUnload)) loaded.Remove(kv.Key);
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(false); }
	}

	public class TextAsset : Object
	{
		readonly string m_Text;
		public TextAsset(string text) { m_Text = text ?? ""; }
		public string text { get { return m_Text; } }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		Shader(string name) { this.name = name; }
		public static Shader Find(string name)
		{
			if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader(name);
			return s;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, int> ints = new Dictionary<string, int>();
		readonly HashSet<string> keywords = new HashSet<string>();
		int m_RenderQueue = -1;

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			colors = new Dictionary<string, Color>(source.colors);
			ints = new Dictionary<string, int>(source.ints);
			keywords = new HashSet<string>(source.keywords);
			m_RenderQueue = source.m_RenderQueue;
		}

		public Shader shader { get; set; }
		/// <summary>The main colour, the "_Color" property.</summary>
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public void SetColor(string name, Color value) { colors[name] = value; }
		/// <summary>A property never set reads as clear (0, 0, 0, 0).</summary>
		public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : new Color(0f, 0f, 0f, 0f); }
		public void SetInt(string name, int value) { ints[name] = value; }
		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
		/// <summary>-1 means the shader's own queue.</summary>
		public int renderQueue { set { m_RenderQueue = value; } }
	}

	/// <summary>
	/// Draws nothing. Reading material/materials gives this renderer its own instances of its
	/// materials, named "&lt;name&gt; (Instance)"; materials returns a copy of the array, which
	/// must be assigned back for a change of slot to take effect.
	/// </summary>
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		HashSet<Material> instances = new HashSet<Material>(ReferenceEqualityComparer.Instance);

		public bool enabled { get; set; } = true;

		public Material sharedMaterial { get { return m_Materials.Length > 0 ? m_Materials[0] : null; } }
		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0) return null;
				Instance(0);
				return m_Materials[0];
			}
		}
		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_Materials.Length; i++) Instance(i);
				return (Material[])m_Materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		void Instance(int i)
		{
			Material m = m_Materials[i];
			if (m == null || instances.Contains(m)) return;
			var inst = new Material(m) { name = m.name + " (Instance)" };
			instances.Add(inst);
			m_Materials[i] = inst;
		}

		internal override void OnClonedFrom(Component src)
		{
			instances = new HashSet<Material>(ReferenceEqualityComparer.Instance);
		}
	}

	/// <summary>
	/// The stand-in bundle file: plain text, a line per object of its prefabs, "path Component ...".
	/// </summary>
	public class AssetBundle : Object
	{
		readonly List<string[]> lines = new List<string[]>();
		readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Material> materials = new Dictionary<string, Material>();
		bool unloaded;

		AssetBundle() { }

		internal static AssetBundle Read(string path)
		{
			if (!File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			var b = new AssetBundle { name = Path.GetFileNameWithoutExtension(path) };
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				b.lines.Add(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
			}
			return b;
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest(path); }

		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public Object LoadAsset(string name, Type type)
		{
			if (unloaded)
			{
				Debug.LogError("AssetBundle " + this.name + " has been unloaded");
				return null;
			}
			if (!prefabs.TryGetValue(name, out GameObject go))
			{
				go = Build(name);
				if (go == null) return null;
				prefabs[name] = go;
			}
			return type.IsInstanceOfType(go) ? go : null;
		}
		public AssetBundleRequest LoadAssetAsync<T>(string name) { return new AssetBundleRequest(this, name, typeof(T)); }

		/// <summary>Frees the bundle; with true the prefabs loaded from it are destroyed too.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			unloaded = true;
			if (unloadAllLoadedObjects)
				foreach (GameObject go in prefabs.Values)
				{
					go.isAsset = false;
					Destroy(go);
				}
			prefabs.Clear();
		}

		// Builds the prefab tree named name (out of the scene); null if the file has no such root.
		GameObject Build(string name)
		{
			var byPath = new Dictionary<string, GameObject>();
			GameObject root = null;
			foreach (string[] words in lines)
			{
				// Object names may hold spaces: the components are the trailing words that all
				// name component types, as many as there are.
				int k = 1;
				while (k < words.Length && !Array.TrueForAll(words[k..], w => ResolveType(TypeName(w)) != null)) k++;
				string path = string.Join(" ", words[..k]).Trim('/');
				int slash = path.IndexOf('/');
				if (!string.Equals(slash < 0 ? path : path.Substring(0, slash), name, StringComparison.OrdinalIgnoreCase)) continue;
				GameObject go = Ensure(path, byPath);
				if (slash < 0) root = go;
				for (int i = k; i < words.Length; i++) AddComponent(go, words[i]);
			}
			if (root == null && byPath.Count > 0)
				foreach (GameObject go in byPath.Values) if (go.transform.parent == null) { root = go; break; }
			return root;
		}

		static GameObject Ensure(string path, Dictionary<string, GameObject> byPath)
		{
			if (byPath.TryGetValue(path, out GameObject go)) return go;
			int slash = path.LastIndexOf('/');
			go = new GameObject(slash < 0 ? path : path.Substring(slash + 1), false) { isAsset = true };
			if (slash >= 0) go.transform.SetParent(Ensure(path.Substring(0, slash), byPath).transform, false);
			byPath[path] = go;
			return go;
		}

		void AddComponent(GameObject go, string token)
		{
			string typeName = TypeName(token);
			string[] matNames = typeName.Length < token.Length
				? token.Substring(typeName.Length + 1, token.Length - typeName.Length - 2).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
				: null;
			Type type = ResolveType(typeName);
			if (type == typeof(Transform)) return;
			Component c = go.AddComponent(type);
			if (c is Renderer r)
			{
				string[] names = matNames ?? new[] { go.name };
				var mats = new Material[names.Length];
				for (int i = 0; i < names.Length; i++) mats[i] = SharedMaterial(names[i]);
				r.sharedMaterials = mats;
			}
		}

		// "Renderer(a,b)" names the type Renderer.
		static string TypeName(string token)
		{
			int open = token.IndexOf('(');
			return open > 0 && token.EndsWith(")") ? token.Substring(0, open) : token;
		}

		// Materials of one bundle are shared by name, as assets are.
		Material SharedMaterial(string matName)
		{
			if (!materials.TryGetValue(matName, out Material m))
				materials[matName] = m = new Material(Shader.Find("Standard")) { name = matName, color = Color.white };
			return m;
		}

		static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

		// A component type by full or short name, from every loaded assembly; UnityEngine's first.
		static Type ResolveType(string typeName)
		{
			if (typeCache.TryGetValue(typeName, out Type found)) return found;
			if (typeName.Contains('/')) return null;
			Type best = null;
			int bestRank = int.MaxValue;
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = asm.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
				{
					if (t == null || t.IsAbstract || !typeof(Component).IsAssignableFrom(t)) continue;
					int rank = t.FullName == typeName ? 0 : t.Name != typeName ? -1 : t.Namespace == "UnityEngine" ? 1 : t.Namespace == null ? 2 : 3;
					if (rank >= 0 && rank < bestRank) { best = t; bestRank = rank; }
				}
			}
			typeCache[typeName] = best;
			return best;
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		readonly string path;
		AssetBundle bundle;
		internal AssetBundleCreateRequest(string path) : base(true) { this.path = path; }
		internal override void OnComplete() { bundle = AssetBundle.Read(path); }
		/// <summary>The bundle, or null when the file could not be read.</summary>
		public AssetBundle assetBundle { get { return bundle; } }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		readonly AssetBundle bundle;
		readonly string assetName;
		readonly Type type;
		Object m_Asset;
		internal AssetBundleRequest(AssetBundle bundle, string name, Type type) : base(true)
		{
			this.bundle = bundle;
			assetName = name;
			this.type = type;
		}
		internal override void OnComplete() { m_Asset = bundle.LoadAsset(assetName, type); }
		public Object asset { get { return m_Asset; } }
	}
}

namespace UnityEngine.Rendering
{
	public enum BlendMode
	{
		Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10
	}
}
