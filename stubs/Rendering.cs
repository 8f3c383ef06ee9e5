// Stand-in for the game engine's rendering, written for these scripts: renderers, meshes,
// materials, shaders, textures and lights as data only (nothing is drawn); GL records the
// primitives it is given so they can be checked.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		// The same shader for the same name; none of them runs here.
		public static Shader Find(string name)
		{
			if (!found.TryGetValue(name, out Shader s) || !s) found[name] = s = new Shader { name = name };
			return s;
		}
		public bool isSupported { get { return false; } }
	}

	// Keeps what is set on it, by property name; colours and vectors share their slots, as in the engine.
	public class Material : Object
	{
		Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

		public Material(Shader shader) { name = shader ? shader.name : ""; }

		public int passCount { get { return 1; } }
		public bool SetPass(int pass) { return pass >= 0 && pass < passCount; }
		public Vector2 mainTextureScale
		{
			get { return scales.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.one; }
			set { scales["_MainTex"] = value; }
		}
		public void SetColor(string propertyName, Color color) { vectors[propertyName] = color; }
		public void SetVector(string propertyName, Vector4 vector) { vectors[propertyName] = vector; }
		public Vector4 GetVector(string propertyName) { return vectors.TryGetValue(propertyName, out Vector4 v) ? v : default(Vector4); }
		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }

		internal override Object CloneAsset()
		{
			var copy = (Material)base.CloneAsset();
			copy.vectors = new Dictionary<string, Vector4>(vectors);
			copy.floats = new Dictionary<string, float>(floats);
			copy.textures = new Dictionary<string, Texture>(textures);
			copy.scales = new Dictionary<string, Vector2>(scales);
			return copy;
		}
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	// The host's placeholders: new Texture2D(4, 4).
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public int depth;
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
	}

	// A mesh's arrays are only ever replaced, never changed in place (getters and setters copy), so the
	// asset copy Instantiate makes may share them with the original.
	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		Color[] cols = new Color[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])verts.Clone(); }
			set
			{
				verts = (Vector3[])(value ?? new Vector3[0]).Clone();
				if (cols.Length != verts.Length) cols = new Color[0];
			}
		}
		// Empty, or one colour per vertex.
		public Color[] colors { get { return (Color[])cols.Clone(); } set { cols = PerVertex(value, cols, "colors"); } }

		T[] PerVertex<T>(T[] value, T[] old, string what)
		{
			value = value ?? new T[0];
			if (value.Length == 0 || value.Length == verts.Length) return (T[])value.Clone();
			Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
			return old;
		}
	}

	public class MeshFilter : Component, IEngineClone
	{
		Mesh shared;
		bool owned;

		public Mesh sharedMesh { get { return shared; } set { shared = value; owned = false; } }
		// This filter's own mesh: the first read copies the shared mesh, as the engine does.
		public Mesh mesh
		{
			get
			{
				if (!owned && shared)
				{
					string n = shared.name;
					shared = (Mesh)shared.CloneAsset();
					shared.name = n + " Instance";
					owned = true;
				}
				return shared;
			}
			set { shared = value; owned = true; }
		}
		void IEngineClone.AfterClone(Func<object, object> remap) { owned = false; }
	}

	public class Renderer : Component, IEngineClone
	{
		public bool enabled = true;
		Material shared;
		bool owned;

		public Material sharedMaterial { get { return shared; } set { shared = value; owned = false; } }
		// This renderer's own material: the first read copies the shared material, as the engine does.
		public Material material
		{
			get
			{
				if (!owned && shared)
				{
					string n = shared.name;
					shared = (Material)shared.CloneAsset();
					shared.name = n + " (Instance)";
					owned = true;
				}
				return shared;
			}
			set { shared = value; owned = true; }
		}
		void IEngineClone.AfterClone(Func<object, object> remap) { owned = false; }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
	}

	// Immediate-mode drawing: nothing is drawn; each Begin..End is kept in Drawn with its vertices,
	// texture coordinates and the matrices in force.
	public static class GL
	{
		public const int QUADS = 7;

		public sealed class Primitive
		{
			public int mode;
			public List<Vector3> vertices = new List<Vector3>();
			public List<Vector3> texCoords = new List<Vector3>();
			public Matrix4x4 modelView, projection;
			public RenderTexture target;
		}

		static readonly Stack<(Matrix4x4, Matrix4x4)> stack = new Stack<(Matrix4x4, Matrix4x4)>();
		static Matrix4x4 modelView = Matrix4x4.identity, projection = Matrix4x4.identity;
		static Primitive current;
		static Vector3 texCoord;

		// Every completed Begin..End, oldest first (clear it between checks).
		public static readonly List<Primitive> Drawn = new List<Primitive>();

		public static void PushMatrix() { stack.Push((modelView, projection)); }
		public static void PopMatrix()
		{
			if (stack.Count == 0) { Debug.LogError("Matrix stack empty"); return; }
			(modelView, projection) = stack.Pop();
		}
		public static void LoadIdentity() { modelView = Matrix4x4.identity; }
		public static void LoadOrtho()
		{
			modelView = Matrix4x4.identity;
			projection = Matrix4x4.Ortho(0f, 1f, 0f, 1f, -1f, 100f);
		}
		public static void LoadProjectionMatrix(Matrix4x4 mat) { projection = mat; }

		public static void Begin(int mode)
		{
			if (current != null) Debug.LogError("GL.Begin inside another GL.Begin");
			current = new Primitive { mode = mode, modelView = modelView, projection = projection, target = RenderTexture.active };
		}
		public static void End()
		{
			if (current == null) { Debug.LogError("GL.End without GL.Begin"); return; }
			Drawn.Add(current);
			current = null;
		}
		public static void TexCoord2(float x, float y) { texCoord = new Vector3(x, y, 0f); }
		public static void Vertex3(float x, float y, float z)
		{
			if (current == null) { Debug.LogError("GL.Vertex outside GL.Begin/End"); return; }
			current.vertices.Add(new Vector3(x, y, z));
			current.texCoords.Add(texCoord);
		}
	}
}
