using UnityEngine;

/// <summary>
/// What the build screens hand on to one another: the picture file, the level and page it goes
/// to (null for a new level or a new page), and whether the picture is a page's backscreen.
/// </summary>
public class Scenario {
	public enum STATUS {
		NONE,
		BACKSCREEN
	}

	public string filename;
	public PW_Level level;
	public PW_Page page;
	public STATUS status = STATUS.NONE;
}
