// Stand-in for Unity's Shader, Material, Texture, Texture2D and RenderTexture: plain holders of what the code sets; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps shader, material and texture settings in memory and draws nothing: Shader hands out
	/// one object per name and numbers property names in static tables, and each Material stores
	/// its values under those numbers.
	/// </summary>
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

		// every shader name is found: the stand-in has no shader files to miss
		public static Shader Find(string name)
		{
			if (!shaders.TryGetValue(name, out Shader shader))
				shaders[name] = shader = new Shader { name = name };
			return shader;
		}

		public static int PropertyToID(string name)
		{
			if (!ids.TryGetValue(name, out int id))
				ids[name] = id = ids.Count + 1;
			return id;
		}

		public static void SetGlobalColor(string name, Color value) { globals[PropertyToID(name)] = value; }
		public static void SetGlobalFloat(string name, float value) { globals[PropertyToID(name)] = value; }
	}

	public class Material : Object
	{
		// shared with the clones that Instantiate makes by copying fields, until one of them writes (then it takes its own copy)
		Dictionary<int, object> properties = new Dictionary<int, object>();
		Material propertiesOwner;

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = -1;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader == null ? "" : shader.name;
			propertiesOwner = this;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			renderQueue = source.renderQueue;
			properties = new Dictionary<int, object>(source.properties);
			propertiesOwner = this;
		}

		void Set(int id, object value)
		{
			if (propertiesOwner != this)
			{
				properties = new Dictionary<int, object>(properties);
				propertiesOwner = this;
			}
			properties[id] = value;
		}

		T Get<T>(int id) { return properties.TryGetValue(id, out object v) && v is T t ? t : default(T); }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		/// <summary>
		/// This is true only for properties written to this material or copied from the material it
		/// was made from, unlike Unity, where it tells whether the material's shader declares the
		/// property.
		/// </summary>
		public bool HasProperty(string name) { return properties.ContainsKey(Shader.PropertyToID(name)); }

		public void SetFloat(int nameID, float value) { Set(nameID, value); }
		public float GetFloat(int nameID) { return Get<float>(nameID); }
		public void SetColor(string name, Color value) { Set(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { Set(nameID, value); }
		public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
		public Color GetColor(int nameID) { return properties.TryGetValue(nameID, out object v) && v is Color c ? c : Color.white; }
		public void SetVector(string name, Vector4 value) { Set(Shader.PropertyToID(name), value); }
		public void SetTexture(string name, Texture value) { Set(Shader.PropertyToID(name), value); }
		public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name)); }
		public void SetTextureScale(string name, Vector2 value) { Set(Shader.PropertyToID(name + "_ST.scale"), value); }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public TextureWrapMode wrapModeU { get; set; }
		public TextureWrapMode wrapModeV { get; set; }

		public TextureWrapMode wrapMode
		{
			get { return wrapModeU; }
			set { wrapModeU = value; wrapModeV = value; }
		}
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class RenderTexture : Texture
	{
		public int depth { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
		}
	}
}
