using UnityEngine;

/// <summary>
/// What is left of the old level class: its DIFFICULTY enum, whose type name "Level+DIFFICULTY"
/// is written in every .llv file, and the hex form of old level ids.
/// </summary>
public class Level {
	public enum DIFFICULTY {
		EASY,
		NORMAL,
		HARD,
		UNTESTED,
		REJECTED,
		COUNT
	}

	/// <summary>
	/// Each character becomes two hex digits, e.g. "Ab" gives "4162". PW_ListLevels.FromHex turns
	/// it back.
	/// </summary>
	public static string ToHex (string str)
	{
		string hexString = string.Empty;
		foreach (char c in str) {
			hexString += ((int)c).ToString ("x2");
		}
		return hexString;
	}
}
