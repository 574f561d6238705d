// Part of the stand-in for the Unity engine: Texture, Texture2D (a real RGBA pixel buffer, PNG/JPEG through StbImage), Sprite.
using System;
using System.IO;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	/// <summary>Pixels are kept as RGBA32, index x + y * width, y = 0 the bottom row (as Unity).</summary>
	public sealed class Texture2D : Texture
	{
		int m_Width;
		int m_Height;
		Color32[] m_Pixels;

		public Texture2D(int width, int height)
		{
			m_Width = width;
			m_Height = height;
			m_Pixels = new Color32[width * height];
		}

		public override int width
		{
			get { return m_Width; }
		}

		public override int height
		{
			get { return m_Height; }
		}

		internal override Object CloneAsset()
		{
			Texture2D copy = (Texture2D)base.CloneAsset();
			copy.m_Pixels = (Color32[])m_Pixels.Clone();
			return copy;
		}

		/// <summary>Out-of-range pixels are left alone.</summary>
		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
				return;
			m_Pixels[x + y * m_Width] = color;
		}

		public void SetPixels(Color[] colors)
		{
			int n = Math.Min(colors.Length, m_Pixels.Length);
			for (int i = 0; i < n; i++)
				m_Pixels[i] = colors[i];
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])m_Pixels.Clone();
		}

		public void SetPixels32(Color32[] colors)
		{
			Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length));
		}

		public void Apply()
		{
		}

		/// <summary>New size; the content is undefined afterwards, as in Unity (cleared here).</summary>
		public bool Resize(int width, int height)
		{
			m_Width = width;
			m_Height = height;
			m_Pixels = new Color32[width * height];
			return true;
		}

		/// <summary>Decodes PNG or JPEG data; the texture takes the image's size. False (texture
		/// unchanged) when the data is not an image.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0)
				return false;
			StbImageSharp.ImageResult image;
			try
			{
				image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			if (image == null || image.Data == null)
				return false;
			m_Width = image.Width;
			m_Height = image.Height;
			m_Pixels = new Color32[m_Width * m_Height];
			byte[] d = image.Data;
			for (int y = 0; y < m_Height; y++)
			{
				int row = (m_Height - 1 - y) * m_Width * 4;
				for (int x = 0; x < m_Width; x++)
				{
					int s = row + x * 4;
					m_Pixels[x + y * m_Width] = new Color32(d[s], d[s + 1], d[s + 2], d[s + 3]);
				}
			}
			return true;
		}

		// RGBA rows from the top, as image files keep them.
		byte[] TopDownBytes()
		{
			byte[] d = new byte[m_Width * m_Height * 4];
			for (int y = 0; y < m_Height; y++)
			{
				int row = (m_Height - 1 - y) * m_Width * 4;
				for (int x = 0; x < m_Width; x++)
				{
					Color32 c = m_Pixels[x + y * m_Width];
					int s = row + x * 4;
					d[s] = c.r;
					d[s + 1] = c.g;
					d[s + 2] = c.b;
					d[s + 3] = c.a;
				}
			}
			return d;
		}

		public byte[] EncodeToPNG()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(TopDownBytes(), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
				return stream.ToArray();
			}
		}
	}

	public sealed class Sprite : Object
	{
		Texture2D m_Texture;
		Rect m_Rect;
		Vector2 m_Pivot;
		float m_PixelsPerUnit;

		Sprite()
		{
		}

		/// <summary>pivot is relative to the rect (0..1); the sprite is rect / pixelsPerUnit world units.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return Create(texture, rect, pivot, 100f);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite sprite = new Sprite();
			sprite.m_Texture = texture;
			sprite.m_Rect = rect;
			sprite.m_Pivot = pivot;
			sprite.m_PixelsPerUnit = pixelsPerUnit;
			return sprite;
		}

		public Texture2D texture
		{
			get { return m_Texture; }
		}

		public Rect rect
		{
			get { return m_Rect; }
		}

		/// <summary>In pixels from the rect's bottom-left corner, as Unity.</summary>
		public Vector2 pivot
		{
			get { return new Vector2(m_Pivot.x * m_Rect.width, m_Pivot.y * m_Rect.height); }
		}

		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0.2f);
				Vector3 center = new Vector3((0.5f - m_Pivot.x) * size.x, (0.5f - m_Pivot.y) * size.y, 0f);
				return new Bounds(center, size);
			}
		}
	}
}
