using UnityEngine;

/// <summary>
/// A pixel of the picture being processed. Float coordinates are truncated, as the processing
/// does with (int)position.x.
/// </summary>
[System.Serializable]
public class Point2D {
	public int x;
	public int y;

	public Point2D (int _x, int _y)
	{
		x = _x;
		y = _y;
	}

	public Point2D (float _x, float _y)
	{
		x = (int)_x;
		y = (int)_y;
	}

	public Point2D (Vector2 v)
	{
		x = (int)v.x;
		y = (int)v.y;
	}

	public static implicit operator Vector2 (Point2D p)
	{
		return new Vector2 (p.x, p.y);
	}
}
