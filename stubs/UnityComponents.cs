// Stand-in for Unity's built-in components (renderers, sprites, camera, colliders and Physics2D,
// audio, particles, meshes, text, textures). Nothing is drawn or heard: each keeps the state that
// the scripts set and read, and answers geometry questions (bounds, visibility, overlap, rays).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Unity gives Sprite no public constructor and builds sprites through Sprite.Create from a
	/// texture; here a sprite is only a size, and its bounds are always centred on the origin.
	/// </summary>
	public class Sprite : Object
	{
		Vector2 m_Size;
		/// <summary>A blank placeholder sprite of the given size in world units.</summary>
		public Sprite(float width, float height) { m_Size = new Vector2(width, height); }
		public Bounds bounds => new Bounds(Vector3.zero, m_Size);
	}

	public class Renderer : Component
	{
		bool m_Enabled = true;
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		public int sortingOrder;
		public string sortingLayerName = "Default";
		protected virtual Vector3 LocalSize => Vector3.zero;
		/// <summary>
		/// Unity's renderer bounds enclose the rotated object, but this box ignores rotation, so a
		/// quarter turn keeps the same width and height.
		/// </summary>
		public Bounds bounds => new Bounds(transform.position, Vector3.Scale(LocalSize, Abs(transform.lossyScale)));
		static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
		public bool isVisible
		{
			get
			{
				Camera cam = Camera.main;
				if (!m_Enabled || !gameObject.activeInHierarchy || !cam) return false;
				// Unity counts a renderer as visible when any camera sees it, the scene view
				// included; here only Camera.main's orthographic view rectangle in x and y is
				// tested, and z and perspective are ignored.
				Bounds view = new Bounds(new Vector3(cam.transform.position.x, cam.transform.position.y, 0), new Vector3(cam.orthographicSize * 2 * cam.aspect, cam.orthographicSize * 2, 0));
				Bounds b = bounds;
				b.center = new Vector3(b.center.x, b.center.y, 0);
				b.extents = new Vector3(b.extents.x, b.extents.y, 0);
				return view.Intersects(b);
			}
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		protected override Vector3 LocalSize => sprite ? sprite.bounds.size : Vector3.zero;
	}

	public class MeshRenderer : Renderer
	{
		protected override Vector3 LocalSize { get { MeshFilter f = GetComponent<MeshFilter>(); return f && f.sharedMesh ? f.sharedMesh.Bounds().size : Vector3.zero; } }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public Color32[] colors32 = new Color32[0];
		public int vertexCount => vertices.Length;
		public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; colors32 = new Color32[0]; }
		internal Bounds Bounds()
		{
			if (vertices.Length == 0) return new Bounds();
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			return b;
		}
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;
		bool m_Own;
		public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Own = false; } }
		/// <summary>The first read gives this filter its own copy of the shared mesh.</summary>
		public Mesh mesh
		{
			get
			{
				if (!m_Own) { m_Mesh = m_Mesh ? Instantiate(m_Mesh) : new Mesh(); m_Own = true; }
				return m_Mesh;
			}
		}
	}

	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5f;
		/// <summary>The active camera tagged MainCamera, else the first active one made.</summary>
		public static Camera main
		{
			get
			{
				var cams = Host.Live().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).Where(c => c && c.enabled).ToList();
				// Unity's Camera.main gives null when no enabled camera carries the MainCamera
				// tag; this stub falls back to the first active camera instead.
				return cams.FirstOrDefault(c => c.tag == "MainCamera") ?? cams.FirstOrDefault();
			}
		}
		public float aspect => (float)Screen.width / Screen.height;
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			// Unlike Unity, both conversions always use an orthographic projection and ignore the
			// camera's rotation, whatever the orthographic field says.
			return new Vector3(c.x + (p.x / Screen.width * 2 - 1) * orthographicSize * aspect, c.y + (p.y / Screen.height * 2 - 1) * orthographicSize, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 v = WorldToViewportPoint(w);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}
		public Vector3 WorldToViewportPoint(Vector3 w)
		{
			Vector3 c = transform.position;
			return new Vector3(((w.x - c.x) / (orthographicSize * aspect) + 1) / 2, ((w.y - c.y) / orthographicSize + 1) / 2, w.z - c.z);
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point;
		public float distance;
	}

	public abstract class Collider2D : Behaviour
	{
		public Vector2 offset;
		protected Vector2 Center => transform.TransformPoint(offset);
		public abstract bool OverlapPoint(Vector2 point);
		public abstract Bounds bounds { get; }
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		float WorldRadius => radius * Math.Max(Math.Abs(transform.lossyScale.x), Math.Abs(transform.lossyScale.y));
		public override bool OverlapPoint(Vector2 p) => (p - Center).sqrMagnitude <= WorldRadius * WorldRadius;
		public override Bounds bounds => new Bounds(Center, new Vector3(WorldRadius * 2, WorldRadius * 2, 0));
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1, 1);
		public override bool OverlapPoint(Vector2 p)
		{
			Vector2 local = transform.InverseTransformPoint(p);
			local -= offset;
			return Math.Abs(local.x) <= size.x / 2 && Math.Abs(local.y) <= size.y / 2;
		}
		public override Bounds bounds
		{
			get
			{
				Vector2 h = size / 2;
				var b = new Bounds(transform.TransformPoint(offset - h), Vector3.zero);
				b.Encapsulate(transform.TransformPoint(offset + h));
				b.Encapsulate(transform.TransformPoint(offset + new Vector2(h.x, -h.y)));
				b.Encapsulate(transform.TransformPoint(offset + new Vector2(-h.x, h.y)));
				return b;
			}
		}
	}

	public class EdgeCollider2D : Collider2D
	{
		public Vector2[] points = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };
		internal IEnumerable<(Vector2, Vector2)> Segments()
		{
			for (int i = 0; i + 1 < points.Length; i++)
				yield return (transform.TransformPoint(points[i] + offset), transform.TransformPoint(points[i + 1] + offset));
		}
		// A line has no inside: a point counts when it lies on the edge.
		public override bool OverlapPoint(Vector2 p) => Segments().Any(s => Physics2D.DistanceToSegment(p, s.Item1, s.Item2) < 1e-3f);
		public override Bounds bounds
		{
			get
			{
				var b = new Bounds(transform.TransformPoint(points[0] + offset), Vector3.zero);
				foreach (Vector2 p in points) b.Encapsulate(transform.TransformPoint(p + offset));
				return b;
			}
		}
	}

	public static class Physics2D
	{
		internal static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
		{
			Vector2 ab = b - a;
			float t = ab.sqrMagnitude == 0 ? 0 : Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude);
			return (p - (a + ab * t)).magnitude;
		}

		/// <summary>The nearest enabled collider that the ray meets within distance, found in steps of at most 1/100 of the distance.</summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
		{
			direction = direction.normalized;
			var colliders = Host.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider2D>()).Where(c => c.enabled).ToList();
			// Unity's query is exact and unbounded, but here an infinite distance stops at 1000
			// units. The hit point is the first sample found inside a collider rather than the
			// surface, and ties within one sample go to list order. For a distance of 10, the step
			// is 0.01, which gives 1000 steps.
			float max = float.IsInfinity(distance) ? 1000f : distance;
			int steps = Math.Max(1, (int)Math.Ceiling(max / Math.Min(0.01f, max / 100f)));
			for (int i = 0; i <= steps; i++)
			{
				float d = max * i / steps;
				Vector2 p = origin + direction * d;
				foreach (Collider2D c in colliders)
				{
					bool hit = c is EdgeCollider2D e ? e.Segments().Any(s => DistanceToSegment(p, s.Item1, s.Item2) <= max / steps) : c.OverlapPoint(p);
					if (hit) return new RaycastHit2D { collider = c, point = p, distance = d };
				}
			}
			return new RaycastHit2D();
		}
	}

	/// <summary>A 3D box collider around the transform, of the given size.</summary>
	public class Collider : Component
	{
		public Vector3 size = Vector3.one;
		public Bounds bounds => new Bounds(transform.position, Vector3.Scale(size, transform.lossyScale));
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			Bounds b = bounds;
			if (b.Contains(ray.origin)) return false;
			float tMin = 0, tMax = maxDistance;
			float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
			float[] lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-8f) { if (o[i] < lo[i] || o[i] > hi[i]) return false; continue; }
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				tMin = Math.Max(tMin, Math.Min(t1, t2));
				tMax = Math.Min(tMax, Math.Max(t1, t2));
				if (tMin > tMax) return false;
			}
			hitInfo = new RaycastHit { point = ray.GetPoint(tMin), distance = tMin };
			return true;
		}
	}

	public class AudioClip : Object
	{
		public float length;
		/// <summary>A silent placeholder clip of the given length in seconds.</summary>
		public AudioClip(string name, float length) { this.name = name; this.length = length; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		bool m_Playing, m_Paused;
		float m_StartedAt;
		/// <summary>Clips played by PlayClipAtPoint, newest last.</summary>
		public static readonly List<AudioClip> clipsAtPoint = new List<AudioClip>();
		// A clip that is not looping ends after its length, at its pitch.
		public bool isPlaying => m_Playing && !m_Paused && (loop || clip == null || Time.time - m_StartedAt < clip.length / Math.Max(0.01f, Math.Abs(pitch)));
		public void Play() { m_Playing = true; m_Paused = false; m_StartedAt = Time.time; }
		public void Stop() { m_Playing = false; m_Paused = false; }
		public void Pause() => m_Paused = true;
		// A one-shot leaves the source's own clip and play state as they are.
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
		/// <summary>
		/// Unity plays the clip from a temporary object at the position; here the position and
		/// volume are ignored and the clip is only recorded.
		/// </summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) => clipsAtPoint.Add(clip);
	}

	public class ParticleSystem : Component
	{
		public struct Particle { public Vector3 position; public Color32 startColor; }
		public struct MinMaxGradient
		{
			public Color color;
			public MinMaxGradient(Color color) { this.color = color; }
			public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
		}
		/// <summary>Writes through to its system, as Unity's module wrappers do.</summary>
		public struct MainModule
		{
			readonly ParticleSystem ps;
			internal MainModule(ParticleSystem ps) { this.ps = ps; }
			public float startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
			public MinMaxGradient startColor { get => ps.m_StartColor; set => ps.m_StartColor = value; }
		}
		public struct EmissionModule
		{
			readonly ParticleSystem ps;
			internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
			public float rateOverTime { get => ps.m_Rate; set => ps.m_Rate = value; }
		}
		public float duration = 5f;
		public float startLifetime = 5f;
		internal MinMaxGradient m_StartColor = Color.white;
		internal float m_Rate = 10f;
		Particle[] m_Particles = new Particle[0];
		bool m_Playing;
		public bool isPlaying => m_Playing;
		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		/// <summary>
		/// Play only sets the flag, and unlike Unity no particles are ever emitted, so GetParticles
		/// returns only what SetParticles stored.
		/// </summary>
		public void Play() => m_Playing = true;
		public void Stop() => m_Playing = false;
		public int GetParticles(Particle[] particles)
		{
			int n = Math.Min(particles.Length, m_Particles.Length);
			Array.Copy(m_Particles, particles, n);
			return n;
		}
		public void SetParticles(Particle[] particles, int size) => m_Particles = particles.Take(size).ToArray();
	}

	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
	}

	public class GUIText : Behaviour
	{
		public string text = "";
		public Color color = Color.white;
		public Vector2 pixelOffset;
	}

	public class GUITexture : Behaviour
	{
		public Color color = Color.white;
	}

	public class CanvasGroup : Component
	{
		public float alpha = 1f;
		public bool interactable = true;
	}

	public enum TextureFormat { RGB24, RGBA32 }

	/// <summary>Holds pixels; nothing renders, so ReadPixels gives blank ones.</summary>
	public class Texture2D : Object
	{
		public int width { get; }
		public int height { get; }
		Color32[] pixels;
		public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
		{
			this.width = width; this.height = height;
			pixels = new Color32[width * height];
		}
		public void ReadPixels(Rect source, int destX, int destY)
		{
			// Unity copies pixels from the active render target; here every pixel in range becomes
			// opaque black.
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					if (destX + x < width && destY + y < height) pixels[(destY + y) * width + destX + x] = new Color32(0, 0, 0, 255);
		}
		/// <summary>
		/// Unity uploads the changed pixels to the GPU here; this stub has nothing to upload, so
		/// the body is empty.
		/// </summary>
		public void Apply() { }

		/// <summary>The pixels as an RGBA PNG file.</summary>
		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++) { Color32 c = pixels[y * width + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
			}
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			var ihdr = new MemoryStream();
			WriteInt(ihdr, width); WriteInt(ihdr, height);
			ihdr.Write(new byte[] { 8, 6, 0, 0, 0 });
			Chunk(png, "IHDR", ihdr.ToArray());
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void WriteInt(Stream s, int v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
		static void Chunk(Stream s, string type, byte[] data)
		{
			WriteInt(s, data.Length);
			byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			s.Write(body);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in body)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			WriteInt(s, (int)~crc);
		}
	}
}
