// Stand-in for the Unity engine's rendering and physics types (UnityEngine). Nothing is drawn:
// Camera.Render draws nothing and ReadPixels gives blank pixels, but sizes, materials, camera
// projection math and ray tests against box, sphere and mesh colliders are real.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		/// <summary>
		/// Any name yields a shader here, made on first request and reused after; Unity returns
		/// null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader s;
			if (!shaders.TryGetValue(name, out s)) shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;
		internal Dictionary<string, object> properties = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : string.Empty; }
		/// <summary>
		/// The value is only stored under its property name, so setting "_MainTex" leaves
		/// mainTexture unchanged here, while in Unity mainTexture is that same property for the
		/// usual shaders.
		/// </summary>
		public void SetTexture(string property, Texture t) { properties[property] = t; }
		public void SetFloat(string property, float v) { properties[property] = v; }
		internal override Object CloneAsset()
		{
			Material m = (Material)base.CloneAsset();
			m.properties = new Dictionary<string, object>(properties);
			m.name = name + " (Instance)";
			return m;
		}
	}

	public class Texture : Object
	{
		[SerializeField] internal int w = 4, h = 4;
		public int width { get { return w; } }
		public int height { get { return h; } }
	}

	public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { w = width; h = height; }
		/// <summary>
		/// The format and mipmap arguments are ignored; EncodeToPNG always writes 8-bit RGB without
		/// alpha, whereas Unity keeps the alpha channel of an RGBA32 or ARGB32 texture.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		// The pixels read are blank; the texture keeps its size.
		public void ReadPixels(Rect source, int x, int y) { }
		public void Apply() { }

		// A valid PNG of the texture's size with blank (black) pixels.
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
			{
				byte[] row = new byte[1 + w * 3];
				for (int i = 0; i < h; i++) z.Write(row, 0, row.Length);
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			Put(ihdr, 0, w); Put(ihdr, 4, h);
			ihdr[8] = 8; ihdr[9] = 2;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// Reads the image's size from its PNG header.
		public bool LoadImage(byte[] data)
		{
			// Only the signature's "PNG" letters are checked and only the width and height are
			// read, so JPG data gives false here, whereas Unity decodes PNG and JPG along with
			// their pixels.
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			w = Get(data, 16);
			h = Get(data, 20);
			return true;
		}

		internal static Texture2D FromBytes(byte[] data)
		{
			Texture2D t = new Texture2D(4, 4);
			t.LoadImage(data);
			return t;
		}

		static void Put(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
		static int Get(byte[] b, int o) { return (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3]; }

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] len = new byte[4], crc = new byte[4];
			Put(len, 0, data.Length);
			s.Write(len, 0, 4);
			byte[] td = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++) td[i] = (byte)type[i];
			Buffer.BlockCopy(data, 0, td, 4, data.Length);
			s.Write(td, 0, td.Length);
			uint c = 0xffffffff;
			foreach (byte b in td)
			{
				c ^= b;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
			}
			Put(crc, 0, (int)~c);
			s.Write(crc, 0, 4);
		}
	}

	public enum RenderTextureFormat { Default }
	public enum RenderTextureReadWrite { Default }

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public RenderTexture(int width, int height, int depth) { w = width; h = height; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat f, RenderTextureReadWrite rw) : this(width, height, depth) { }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Bounds bounds
		{
			get
			{
				if (vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
				Bounds b = new Bounds(vertices[0], Vector3.zero);
				foreach (Vector3 v in vertices) b.Encapsulate(v);
				return b;
			}
		}
		// A box of that centre and size.
		public static Mesh Box(string name, Vector3 center, Vector3 size)
		{
			Mesh m = new Mesh { name = name };
			Vector3 e = size * 0.5f;
			m.vertices = new Vector3[8];
			for (int i = 0; i < 8; i++)
				m.vertices[i] = center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
			return m;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		/// <summary>
		/// Reading mesh gives the shared mesh itself here; Unity gives this filter its own copy on
		/// first read, so only in this stub do edits through it reach every filter sharing the
		/// mesh.
		/// </summary>
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Renderer : Behaviour
	{
		public bool castShadows = true;
		public Material[] sharedMaterials = new Material[0];
		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set { sharedMaterials = new Material[] { value }; }
		}
		internal bool instanced;
		// As in Unity, reading the materials gives this renderer its own copies.
		public Material[] materials
		{
			get
			{
				if (!instanced)
				{
					for (int i = 0; i < sharedMaterials.Length; i++)
						if (sharedMaterials[i] != null) sharedMaterials[i] = (Material)sharedMaterials[i].CloneAsset();
					instanced = true;
				}
				return (Material[])sharedMaterials.Clone();
			}
			set { sharedMaterials = value; instanced = true; }
		}
		public Material material
		{
			get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
			set { sharedMaterial = value; instanced = true; }
		}
		public Bounds bounds
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				if (f == null || f.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				return Collider.WorldBounds(transform, f.sharedMesh.bounds);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class Collider : Behaviour
	{
		// The collider's box in its own space; subclasses give its shape.
		internal virtual Bounds LocalBox() { return new Bounds(Vector3.zero, Vector3.zero); }
		internal virtual bool Sphere(out Vector3 c, out float r) { c = Vector3.zero; r = 0; return false; }

		public Bounds bounds { get { return WorldBounds(transform, LocalBox()); } }

		internal static Bounds WorldBounds(Transform t, Bounds local)
		{
			Matrix4x4 m = t.localToWorldMatrix;
			Bounds b = new Bounds(m.MultiplyPoint3x4(local.min), Vector3.zero);
			for (int i = 0; i < 8; i++)
				b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? local.max.x : local.min.x, (i & 2) != 0 ? local.max.y : local.min.y, (i & 4) != 0 ? local.max.z : local.min.z)));
			return b;
		}

		public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
		{
			hit = new RaycastHit();
			if (!enabled) return false;
			Matrix4x4 w2l = transform.worldToLocalMatrix;
			Vector3 o = w2l.MultiplyPoint3x4(ray.origin), d = w2l.MultiplyVector(ray.direction);
			float t;
			Vector3 c;
			float r;
			// The box test starts at t = 0, so a ray whose origin lies inside a box hits at
			// distance 0, and one inside a sphere hits at its far side; Unity's raycasts do not
			// detect colliders that contain the ray's origin.
			bool ok = Sphere(out c, out r) ? HitSphere(o, d, c, r, out t) : HitBox(o, d, LocalBox(), out t);
			if (!ok) return false;
			Vector3 p = transform.localToWorldMatrix.MultiplyPoint3x4(o + d * t);
			float dist = Vector3.Distance(ray.origin, p);
			if (dist > maxDistance) return false;
			hit.distance = dist;
			hit.point = p;
			hit.collider = this;
			return true;
		}

		static bool HitBox(Vector3 o, Vector3 d, Bounds b, out float t)
		{
			float tmin = 0, tmax = float.MaxValue;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-8f)
				{
					if (o[i] < b.min[i] || o[i] > b.max[i]) { t = 0; return false; }
					continue;
				}
				float t1 = (b.min[i] - o[i]) / d[i], t2 = (b.max[i] - o[i]) / d[i];
				tmin = Math.Max(tmin, Math.Min(t1, t2));
				tmax = Math.Min(tmax, Math.Max(t1, t2));
			}
			t = tmin;
			return tmin <= tmax;
		}

		static bool HitSphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
		{
			Vector3 oc = o - c;
			float a = Vector3.Dot(d, d), b = 2 * Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r;
			float disc = b * b - 4 * a * cc;
			t = 0;
			if (disc < 0 || a == 0) return false;
			float s = Mathf.Sqrt(disc);
			t = (-b - s) / (2 * a);
			if (t < 0) t = (-b + s) / (2 * a);
			return t >= 0;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
		internal override Bounds LocalBox() { return new Bounds(center, size); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		internal override Bounds LocalBox() { return new Bounds(center, Vector3.one * radius * 2); }
		internal override bool Sphere(out Vector3 c, out float r) { c = center; r = radius; return true; }
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		/// <summary>
		/// Rays are tested against this box around the mesh's vertices, so they can hit empty space
		/// beside a concave or sloped mesh, unlike Unity, which tests the mesh's triangles.
		/// </summary>
		internal override Bounds LocalBox() { return sharedMesh != null ? sharedMesh.bounds : base.LocalBox(); }
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
		{
			hit = new RaycastHit();
			bool found = false;
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
				foreach (Collider c in go.GetComponents<Collider>())
				{
					RaycastHit h;
					if (c.Raycast(ray, out h, maxDistance) && (!found || h.distance < hit.distance)) { hit = h; found = true; }
				}
			}
			return found;
		}
	}

	public class Light : Behaviour { }

	public class GUITexture : Behaviour
	{
		public Texture texture;
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public int cullingMask = -1;
		public float depth;
		public RenderTexture targetTexture;

		// The first enabled camera tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (GameObject go in EngineHost.LiveObjects())
					if (go.activeInHierarchy && go.tag == "MainCamera")
						foreach (Camera c in go.GetComponents<Camera>()) if (c.enabled) return c;
				return null;
			}
		}

		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }

		// Draws nothing; a render target keeps its size.
		public void Render() { }
		public void ResetAspect() { }

		float TanHalf { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float z = l.z != 0 ? l.z : 1e-6f;
			float x = l.x / (z * TanHalf * aspect), y = l.y / (z * TanHalf);
			return new Vector3((x + 1) * 0.5f, (y + 1) * 0.5f, l.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 v = WorldToViewportPoint(p);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		Vector3 ScreenDirection(Vector3 s)
		{
			float x = (s.x / pixelWidth * 2 - 1) * TanHalf * aspect, y = (s.y / pixelHeight * 2 - 1) * TanHalf;
			return new Vector3(x, y, 1);
		}

		public Ray ScreenPointToRay(Vector3 s)
		{
			return new Ray(transform.position, transform.rotation * ScreenDirection(s));
		}

		// The point at distance s.z in front of the camera under the screen point.
		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			return transform.position + transform.rotation * (ScreenDirection(s) * s.z);
		}
	}
}
