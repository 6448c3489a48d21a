// Stand-in for the Unity engine's rendering types: Shader, Material, Texture, Texture2D (with PNG
// encoding), RenderTexture, Mesh, TextAsset, GUITexture and the orthographic Camera. Art is blank:
// textures hold plain pixels and a camera renders an empty (black) picture.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		/// <summary>A shader by name (any name is found).</summary>
		public static Shader Find(string name)
		{
			return new Shader { objectName = name };
		}
	}

	public class Material : Object
	{
		public Material(Shader shader)
		{
			this.shader = shader;
			if (!(shader is null))
				objectName = shader.objectName;
		}

		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
	}

	public class Texture : Object
	{
		internal int w;
		internal int h;

		public int width { get { return w; } }
		public int height { get { return h; } }
	}

	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4
	}

	public class Texture2D : Texture
	{
		/// <summary>Rows from the bottom, as Unity's pixel order.</summary>
		internal Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			w = width;
			h = height;
			this.format = format;
			pixels = new Color[width * height];
		}

		public TextureFormat format { get; private set; }

		/// <summary>
		/// Copies the area of the active RenderTexture (or of the screen, which shows nothing: black)
		/// to this texture at destX, destY; what falls outside this texture is left out. An area
		/// reaching past its source is an error, as in the engine, and nothing is read.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture rt = RenderTexture.active;
			int sx0 = (int)source.x, sy0 = (int)source.y;
			int sw = rt is null ? Screen.width : rt.width, sh = rt is null ? Screen.height : rt.height;
			if (sx0 < 0 || sy0 < 0 || sx0 + (int)source.width > sw || sy0 + (int)source.height > sh)
			{
				Debug.LogError("ReadPixels: the area " + (int)source.width + "x" + (int)source.height + " lies outside its " + sw + "x" + sh + " source");
				return;
			}
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					int dx = destX + x, dy = destY + y;
					if (dx < 0 || dy < 0 || dx >= w || dy >= h)
						continue;
					pixels[dy * w + dx] = rt is null ? Color.black : rt.pixels[(sy0 + y) * rt.width + sx0 + x];
				}
			}
		}

		/// <summary>Pixels live only here (there is no graphics card copy to upload to).</summary>
		public void Apply()
		{
		}

		/// <summary>A PNG of the pixels: RGB for RGB24, RGBA otherwise; 8 bits a channel.</summary>
		public byte[] EncodeToPNG()
		{
			bool alpha = format != TextureFormat.RGB24;
			MemoryStream raw = new MemoryStream();
			for (int y = h - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < w; x++)
				{
					Color32 c = pixels[y * w + x];
					raw.WriteByte(c.r);
					raw.WriteByte(c.g);
					raw.WriteByte(c.b);
					if (alpha)
						raw.WriteByte(c.a);
				}
			}
			MemoryStream zipped = new MemoryStream();
			using (ZLibStream z = new ZLibStream(zipped, CompressionLevel.Optimal, true))
				raw.WriteTo(z);

			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			byte[] header = new byte[13];
			WriteBigEndian(header, 0, (uint)w);
			WriteBigEndian(header, 4, (uint)h);
			header[8] = 8;
			header[9] = (byte)(alpha ? 6 : 2);
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", zipped.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] len = new byte[4];
			WriteBigEndian(len, 0, (uint)data.Length);
			s.Write(len);
			byte[] typeAndData = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type).CopyTo(typeAndData, 0);
			data.CopyTo(typeAndData, 4);
			s.Write(typeAndData);
			byte[] crc = new byte[4];
			WriteBigEndian(crc, 0, Crc32(typeAndData));
			s.Write(crc);
		}

		static void WriteBigEndian(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static uint Crc32(byte[] data)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return ~crc;
		}
	}

	public class RenderTexture : Texture
	{
		internal Color[] pixels;

		public RenderTexture(int width, int height, int depth)
		{
			w = width;
			h = height;
			this.depth = depth;
			pixels = new Color[width * height];
		}

		public int depth { get; private set; }

		/// <summary>What ReadPixels reads from; null means the screen.</summary>
		public static RenderTexture active { get; set; }
	}

	public class Mesh : Object
	{
		public Bounds bounds { get; set; }
	}

	public class TextAsset : Object
	{
		readonly string content;

		public TextAsset(string text)
		{
			content = text ?? "";
		}

		public string text { get { return content; } }
	}

	/// <summary>A flat picture over the screen, tinted by color (the splash and menus' black screen).</summary>
	public class GUITexture : Behaviour
	{
		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	}

	/// <summary>
	/// An orthographic camera looking along +z from its world position: the view is 2 x
	/// orthographicSize high and aspect times that wide.
	/// </summary>
	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public RenderTexture targetTexture { get; set; }

		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (GameObject go in Runtime.objects)
				{
					if (go.tagValue != "MainCamera" || !go.activeInHierarchy)
						continue;
					foreach (Component c in go.components)
						if (c is Camera cam && cam.enabled)
							return cam;
				}
				return null;
			}
		}

		/// <summary>Screen pixels (z: distance in front of the camera) to a world point.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 p = transform.position;
			return new Vector3(
				p.x + (position.x / Screen.width * 2f - 1f) * orthographicSize * aspect,
				p.y + (position.y / Screen.height * 2f - 1f) * orthographicSize,
				p.z + position.z);
		}

		/// <summary>A world point to screen pixels (z: distance in front of the camera).</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 p = transform.position;
			return new Vector3(
				((position.x - p.x) / (orthographicSize * aspect) + 1f) * 0.5f * Screen.width,
				((position.y - p.y) / orthographicSize + 1f) * 0.5f * Screen.height,
				position.z - p.z);
		}

		/// <summary>Draws into targetTexture; with blank art the picture is all black.</summary>
		public void Render()
		{
			if (targetTexture is null)
				return;
			for (int i = 0; i < targetTexture.pixels.Length; i++)
				targetTexture.pixels[i] = Color.black;
		}
	}
}
