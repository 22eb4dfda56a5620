// Stand-in for the Unity engine: mesh data, materials, shader globals, textures, cameras and lights.
// Nothing is drawn: rendering calls keep their inputs and return.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Mesh : Object {
		Vector3[] vertexArray = new Vector3[0], normalArray = new Vector3[0];
		Vector2[] uvArray = new Vector2[0], uv2Array = new Vector2[0], uv3Array = new Vector2[0];
		Vector4[] tangentArray = new Vector4[0];
		Color[] colorArray = new Color[0];
		int[][] subMeshArray = { new int[0] };

		// Every array getter and setter copies, as the engine does.
		public Vector3[] vertices { get => (Vector3[])vertexArray.Clone(); set => vertexArray = (Vector3[])value.Clone(); }
		public Vector3[] normals { get => (Vector3[])normalArray.Clone(); set => normalArray = (Vector3[])value.Clone(); }
		public Vector2[] uv { get => (Vector2[])uvArray.Clone(); set => uvArray = (Vector2[])value.Clone(); }
		public Vector2[] uv2 { get => (Vector2[])uv2Array.Clone(); set => uv2Array = (Vector2[])value.Clone(); }
		public Vector2[] uv3 { get => (Vector2[])uv3Array.Clone(); set => uv3Array = (Vector2[])value.Clone(); }
		public Vector4[] tangents { get => (Vector4[])tangentArray.Clone(); set => tangentArray = (Vector4[])value.Clone(); }
		public Color[] colors { get => (Color[])colorArray.Clone(); set => colorArray = (Color[])value.Clone(); }
		public Color32[] colors32 { get => colorArray.Select(c => (Color32)c).ToArray(); set => colorArray = value.Select(c => (Color)c).ToArray(); }
		// All submeshes' triangles in turn; setting them leaves one submesh.
		public int[] triangles { get => subMeshArray.SelectMany(t => t).ToArray(); set => subMeshArray = new[] { (int[])value.Clone() }; }
		public int vertexCount => vertexArray.Length;
		public int subMeshCount {
			get => subMeshArray.Length;
			set => subMeshArray = Enumerable.Range(0, value).Select(i => i < subMeshArray.Length ? subMeshArray[i] : new int[0]).ToArray();
		}
		public void SetTriangles(int[] triangles, int submesh) {
			subMeshArray = (int[][])subMeshArray.Clone();
			subMeshArray[submesh] = (int[])triangles.Clone();
		}

		/// <summary>
		/// Appends every instance's vertices (moved by its matrix when useMatrices), normals, uvs and
		/// the triangles of its subMeshIndex into this mesh as one submesh; an attribute that a part
		/// lacks is zero there.
		/// </summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) {
			// The mergeSubMeshes argument is ignored and the result is always one submesh, unlike
			// Unity, which gives each instance its own submesh when it is false; tangents,
			// colours, uv2 and uv3 also keep this mesh's old arrays instead of being combined.
			var verts = new List<Vector3>();
			var norms = new List<Vector3>();
			var uvs = new List<Vector2>();
			var tris = new List<int>();
			foreach (CombineInstance ci in combine) {
				Matrix4x4 m = useMatrices ? ci.transform : Matrix4x4.identity;
				Mesh part = ci.mesh;
				tris.AddRange(part.subMeshArray[ci.subMeshIndex].Select(t => t + verts.Count));
				for (int i = 0; i < part.vertexCount; i++) {
					verts.Add(m.MultiplyPoint3x4(part.vertexArray[i]));
					norms.Add(i < part.normalArray.Length ? m.MultiplyVector(part.normalArray[i]).normalized : Vector3.zero);
					uvs.Add(i < part.uvArray.Length ? part.uvArray[i] : Vector2.zero);
				}
			}
			vertexArray = verts.ToArray();
			normalArray = norms.ToArray();
			uvArray = uvs.ToArray();
			subMeshArray = new[] { tris.ToArray() };
		}

		// Bounds serve only the renderer's culling, which the stand-in does not do.
		public void RecalculateBounds() { }
	}

	public struct CombineInstance {
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	public class MeshFilter : Component {
		Mesh shared;
		[NonSerialized] bool instanced;
		public Mesh sharedMesh { get => shared; set { shared = value; instanced = false; } }
		// The first read copies the shared mesh, so changes stay with this filter.
		public Mesh mesh {
			get {
				if (!instanced || !shared) {
					shared = shared ? Instantiate(shared) : new Mesh();
					instanced = true;
				}
				return shared;
			}
			set => sharedMesh = value;
		}
	}

	public class Renderer : Component {
		Material[] shared = new Material[0];
		[NonSerialized] bool instanced;
		public bool enabled { get; set; } = true;
		public Material[] sharedMaterials { get => (Material[])shared.Clone(); set { shared = (Material[])value.Clone(); instanced = false; } }
		public Material sharedMaterial { get => shared.FirstOrDefault(); set => sharedMaterials = new[] { value }; }
		// The first read copies the shared material, so changes stay with this renderer.
		public Material material {
			get {
				if (!instanced && shared.Length > 0 && shared[0]) {
					shared[0] = Instantiate(shared[0]);
					instanced = true;
				}
				return sharedMaterial;
			}
			set => sharedMaterial = value;
		}
	}

	public class MeshRenderer : Renderer { }

	public class Shader : Object {
		internal static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		public static Shader Find(string name) {
			// A name that no shader has gives a new Shader with that name, and the same one on
			// later calls, unlike Unity, which returns null.
			if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
			return s;
		}
		public static void SetGlobalFloat(string name, float value) => globals[name] = value;
		public static void SetGlobalVector(string name, Vector4 value) => globals[name] = value;
		public static void SetGlobalTexture(string name, Texture value) => globals[name] = value;
		public static void SetGlobalMatrix(string name, Matrix4x4 value) => globals[name] = value;
		public static float GetGlobalFloat(string name) => globals.TryGetValue(name, out object v) ? (float)v : 0;
		public static Texture GetGlobalTexture(string name) => globals.TryGetValue(name, out object v) ? (Texture)v : null;
		public static Vector4 GetGlobalVector(string name) => globals.TryGetValue(name, out object v) ? (Vector4)v : default;
	}

	public class Material : Object {
		Dictionary<string, object> values = new Dictionary<string, object>();
		public Shader shader { get; set; }
		public Material(Shader shader) { this.shader = shader; }
		public void SetColor(string name, Color value) => values[name] = value;
		public void SetFloat(string name, float value) => values[name] = value;
		public void SetTexture(string name, Texture value) => values[name] = value;
		public float GetFloat(string name) => values.TryGetValue(name, out object v) ? (float)v : 0;
		protected override Object Clone() {
			var copy = (Material)MemberwiseClone();
			copy.values = new Dictionary<string, object>(values);
			copy.name = name + " (Instance)";
			return copy;
		}
	}

	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { ARGB32 }

	public class Texture : Object {
		public int width { get; protected set; }
		public int height { get; protected set; }
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture {
		readonly Color[] pixels;
		public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
		public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
		// Uploads to the graphics card, which the stand-in does not have.
		public void Apply() { }
	}

	public class Cubemap : Texture {
		public Cubemap(int size, TextureFormat format, bool mipmap) { width = height = size; }
	}

	public class Sprite : Object { }

	public class Camera : Behaviour {
		public float fieldOfView { get; set; } = 60;
		public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

		// Screen space: pixels from the bottom left, z the distance along the view direction.
		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float tan = Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f), aspect = (float)Screen.width / Screen.height;
			return new Vector3((local.x / local.z / (tan * aspect) + 1) * 0.5f * Screen.width, (local.y / local.z / tan + 1) * 0.5f * Screen.height, local.z);
		}

		public Ray ScreenPointToRay(Vector3 position) {
			float tan = Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f), aspect = (float)Screen.width / Screen.height;
			Vector3 local = new Vector3((position.x / Screen.width * 2 - 1) * tan * aspect, (position.y / Screen.height * 2 - 1) * tan, 1);
			return new Ray(transform.position, transform.rotation * local);
		}

		/// <summary>
		/// Draws nothing and always returns true, unlike Unity, which renders the camera's view
		/// into the cubemap faces; the face mask is ignored too.
		/// </summary>
		public bool RenderToCubemap(Cubemap cubemap) => true;
		public bool RenderToCubemap(Cubemap cubemap, int faceMask) => true;
		/// <summary>
		/// Does nothing here, while Unity draws the camera with the replacement shader from then
		/// on.
		/// </summary>
		public void SetReplacementShader(Shader shader, string replacementTag) { }
	}

	public enum LightShadows { None, Hard, Soft }

	public class Light : Behaviour {
		public LightShadows shadows { get; set; } = LightShadows.Soft;
	}

	public struct UIVertex {
		public Vector3 position;
		public Vector3 normal;
		public Color32 color;
	}

	public class CanvasRenderer : Component {
		public List<UIVertex> vertices { get; private set; } = new List<UIVertex>();
		public Material material { get; private set; }
		public void Clear() => vertices = new List<UIVertex>();
		/// <summary>
		/// The texture is dropped here, while Unity's CanvasRenderer sets it along with the
		/// material.
		/// </summary>
		public void SetMaterial(Material material, Texture texture) => this.material = material;
		public void SetVertices(List<UIVertex> vertices) => this.vertices = new List<UIVertex>(vertices);
	}
}

namespace UnityEngine.UI {
	public class Image : Behaviour {
		public Sprite sprite { get; set; }
	}
}
