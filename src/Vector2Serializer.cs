using UnityEngine;

/// <summary>
/// Vector2 is not serializable, so positions kept in .llv and .dat files use this class.
/// </summary>
[System.Serializable]
public class Vector2Serializer {
	public float x;
	public float y;

	public Vector2Serializer (float _x, float _y)
	{
		x = _x;
		y = _y;
	}

	public override string ToString ()
	{
		return "(" + x + ", " + y + ")";
	}
}
