using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The list of levels of the older LOCAL*/LOCAL.llv files, read once by
/// PW_ListLevels.LoadOldLocalFile. In that layout a level's files were named by its cache id,
/// which PW_Level no longer serializes, so the list keeps one cache id per level.
/// </summary>
[System.Serializable]
public class ListLevels {
	public List<PW_Level> levels;
	public List<string> cache_ids;

	public ListLevels ()
	{
		levels = new List<PW_Level> ();
		cache_ids = new List<string> ();
	}

	/// <summary>
	/// The levels as a LOCAL list, each with its old cache id in cache_id (its own _id when
	/// none was kept).
	/// </summary>
	public PW_ListLevels Get ()
	{
		PW_ListLevels listLevels = new PW_ListLevels (LIST_LEVEL_TYPE.LOCAL);
		for (int i = 0; i < levels.Count; i++) {
			PW_Level level = levels [i];
			if (level == null)
				continue;
			// Typed LOCAL first, so AddOrReplace keeps this instance rather than a copy without
			// the cache id.
			level.type = LIST_LEVEL_TYPE.LOCAL;
			level.cache_id = (cache_ids != null && i < cache_ids.Count && !string.IsNullOrEmpty (cache_ids [i])) ? cache_ids [i] : level._id;
			listLevels.AddOrReplace (level);
		}
		return listLevels;
	}
}
