// Stands in for TextureScale, the texture resizing script from the Unity community wiki: Bilinear
// resizes a Texture2D in place with bilinear filtering.
using UnityEngine;

public class TextureScale
{
	/// <summary>
	/// Each new pixel samples the old picture at the same relative place (corners on corners)
	/// and blends its four neighbours.
	/// </summary>
	public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
	{
		int width = tex.width;
		int height = tex.height;
		Color32[] texColors = tex.GetPixels32();
		Color32[] newColors = new Color32[newWidth * newHeight];

		float ratioX = newWidth > 1 ? (float)(width - 1) / (newWidth - 1) : 0;
		float ratioY = newHeight > 1 ? (float)(height - 1) / (newHeight - 1) : 0;

		for (int y = 0; y < newHeight; y++)
		{
			float srcY = y * ratioY;
			int y0 = (int)srcY;
			int y1 = Mathf.Min(y0 + 1, height - 1);
			float yLerp = srcY - y0;

			for (int x = 0; x < newWidth; x++)
			{
				float srcX = x * ratioX;
				int x0 = (int)srcX;
				int x1 = Mathf.Min(x0 + 1, width - 1);
				float xLerp = srcX - x0;

				Color32 c00 = texColors[x0 + y0 * width];
				Color32 c10 = texColors[x1 + y0 * width];
				Color32 c01 = texColors[x0 + y1 * width];
				Color32 c11 = texColors[x1 + y1 * width];

				newColors[x + y * newWidth] = new Color32(
					Blend(c00.r, c10.r, c01.r, c11.r, xLerp, yLerp),
					Blend(c00.g, c10.g, c01.g, c11.g, xLerp, yLerp),
					Blend(c00.b, c10.b, c01.b, c11.b, xLerp, yLerp),
					Blend(c00.a, c10.a, c01.a, c11.a, xLerp, yLerp));
			}
		}

		tex.Resize(newWidth, newHeight);
		tex.SetPixels32(newColors);
		tex.Apply();
	}

	static byte Blend(byte c00, byte c10, byte c01, byte c11, float xLerp, float yLerp)
	{
		float bottom = c00 + (c10 - c00) * xLerp;
		float top = c01 + (c11 - c01) * xLerp;
		return (byte)(bottom + (top - bottom) * yLerp + 0.5f);
	}
}
