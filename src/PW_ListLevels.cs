/*
 * Keeps an in-memory list of PW_Level objects of one LIST_LEVEL_TYPE and persists it with
 * BinaryFormatter as a "<type>.llv" file under the folder given by GetPath. LoadFile rebuilds a
 * list from that file, or, for LOCAL while a PlayerPrefs flag is set, migrates older LOCAL*
 * folders through LoadOldLocalFile. OnDeserialized has to run on a loaded list before use so each
 * level is retyped and reinitialised. AddOrReplace is the only method that inserts levels: it
 * retypes foreign levels, keeps one level per stage in campaign lists and merges by id.
 * GetCustomListLevels derives filtered, sorted CUSTOM lists, which are never saved or loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;

[Serializable]
public class PW_ListLevels
{
	/**************************************************************************/
	/*! 
		@name Const Declaration
	*/
	/**************************************************************************/
	public const int CACHE_SIZE = 3;

	/**************************************************************************/
	/*! 
		@name Enum Declaration
	*/
	/**************************************************************************/
	public enum SORT_BY { RUNS, UPDATE_DATE, CREATE_DATE, REVERSE_CREATE_DATE, RATING, LIKE, CREATOR, NAME, CAMPAIGN, FAVORITES, COUNT, NONE };
	public enum SCOPE { ALL, CAMPAIGN_SEASON, ONLY_UNTESTED, ALL_BUT_UNTESTED };

	/**************************************************************************/
	/*! 
		@name Class Variables
	*/
	/**************************************************************************/
	private LIST_LEVEL_TYPE		_levelType;
	/// <summary>
	/// Entries may be null; every lookup below skips null entries. Order is insertion order until
	/// Sort is called.
	/// </summary>
	private List<PW_Level>	levels;
	[NonSerialized]
	private static string[] filePaths;

	/**************************************************************************/
	/*! 
		@name Constructor
	*/
	/**************************************************************************/
	public PW_ListLevels(LIST_LEVEL_TYPE m_levelType)
	{
		_levelType	= m_levelType;
		levels		= new List<PW_Level>();
	
	}

	public LIST_LEVEL_TYPE levelType
	{
		get { return _levelType; }
	}

	/**************************************************************************/
	/*! 
		@name Class Methods
	*/
	/**************************************************************************/

	/**
	 * Find Level in cache by level ID
	 */ 
	public int FindLevelIndex(string cache_id)
	{
		for(int l=0; l<levels.Count; ++l)
		{
			PW_Level level = levels[l];
			if(level != null && level._id == cache_id)
			{
				return l;
			}
		}
		return -1;
	}

	/**
	 * Find Level
	 */ 
	public PW_Level FindLevel(string _id)
	{
		for(int l=0; l<levels.Count; ++l)
		{
			PW_Level level = levels[l];
			if(level != null && level._id == _id)
			{
				return level;
			}
		}
		return null;
	}

	/**
	 * Find Level by Name
	 */ 
	public PW_Level FindLevelByName( string name )
	{
		for(int l=0; l<levels.Count; ++l)
		{
			PW_Level level = levels[l];
			if(level != null && level.name == name)
			{
				return level;
			}
		}
		return null;
	}

	/**
	 * Find Level by Status
	 */ 
	public PW_Level FindLevelByStatus( PW_Level.STATUS status )
	{
		for(int l=0; l<levels.Count; ++l)
		{
			PW_Level level = levels[l];
			if(level != null && level.status == status)
			{
				return level;
			}
		}
		return null;
	}

	/**
	 * Find Level by one of its stages
	 */ 
	public PW_Level FindLevelByStage( string stage , string skipID = null )
	{
		if(stage == null)
		{
			return null;
		}

		for(int l=0; l<levels.Count; ++l)
		{
			PW_Level level = levels[l];
			if(level != null && level.campaign == stage)
			{
				// check if we are in the loop of a stage change
				if(skipID == null || skipID != level._id)
				{
					return level;
				}
			}
		}
		return null;
	}
		
	/**
	 * Find Level by Id
	 */ 
	public PW_Level FindLevelById( string _id )
	{
		for(int l=0; l<levels.Count; ++l)
		{
			PW_Level level = levels[l];
			if(level != null && level._id == _id)
			{
				return level;
			}
		}
		return null;
	}

	/// <summary>
	/// Takes the highest season parsed by Campaign.GetSeasonEpisode from the stage of each
	/// CAMPAIGN-status level; stages that fail to parse are ignored, and 0 is returned when nothing
	/// parses.
	/// </summary>
	public int FindLatestSeason()
	{
		int season_return = 0;
		for(int l=0; l<levels.Count; ++l)
		{
			
			PW_Level level = levels[l];
			if(level != null && level.status == PW_Level.STATUS.CAMPAIGN)
			{
				string campaign		= level.campaign;
				int nSeason,nEpisode;
				if(Campaign.GetSeasonEpisode (campaign , out nSeason, out nEpisode))
				{
					if(season_return < nSeason)
						season_return = nSeason;
				}
					
			}
		}

		return season_return;
	}

	/// <summary>
	/// Same scan as FindLatestSeason, but keeps the highest episode among levels of the given
	/// season only; 0 when that season has no parsable stage.
	/// </summary>
	public int FindLatestEpisode(int season)
	{
		int episode_return = 0;
		for(int l=0; l<levels.Count; ++l)
		{
			PW_Level level = levels[l];
			if(level != null && level.status == PW_Level.STATUS.CAMPAIGN)
			{
				string campaign		= level.campaign;
				int nSeason,nEpisode;
				if(Campaign.GetSeasonEpisode (campaign , out nSeason, out nEpisode))
				{
					if(nSeason == season)
						if(episode_return < nEpisode)
							episode_return = nEpisode;
				}

			}
		}

		return episode_return;
	}
		

	/**
	 * Add Level to list
	 * @param newLevel: new level to add
	 */ 
	public PW_Level AddOrReplace( PW_Level newLevel )
	{
		bool bDbg = false;

		if(bDbg)
		{
			UnityEngine.Debug.Log ("AddOrReplace(" + newLevel.name + ", " + newLevel.status + ")");
		}

		if(newLevel == null)
		{
			Debug.LogError ("Null Level: Cannot AddOrReplace!");
			return null;
		}

		if(newLevel.createdAt == default(System.DateTime))
		{
			Debug.LogError ("Cannot Add level with NULL createdAt");
			return null;
		}

		// Levels of another type are copied before being retyped, so the caller's object keeps its
		// own type; CUSTOM lists skip this and store the very objects they are given.
		if(levelType != LIST_LEVEL_TYPE.CUSTOM && newLevel.type != levelType)
		{
			if(bDbg)
			{
				Debug.Log ("Change type to " + newLevel.type + " : duplicate level (" + levelType + ")");
			}
			newLevel		= new PW_Level(newLevel, true);
			newLevel.type	= levelType;
		}

		// A campaign list holds at most one level per stage: a different level already on that
		// stage is removed, which also erases its local file through Remove(string).
		if(levelType == LIST_LEVEL_TYPE.CAMPAIGN)
		{
			PW_Level lvl_for_stage = FindLevelByStage(newLevel.campaign , newLevel._id);
			if(lvl_for_stage != null)
			{
				UnityInterface.instance.SetNewScore(lvl_for_stage.campaign , -1); // remove past local score for given stage
				Remove(lvl_for_stage._id);
			}
		}

		int index = FindLevelIndex(newLevel._id);
		if( index == -1 )
		{
			if(bDbg)
			{
				Debug.Log ("Level not already registered => Add");
			}
			levels.Add(newLevel);
		}
		else
		{
			// When the incoming level has a higher version than the stored one, EraseLocalFile is
			// called on the incoming level before its data is merged into the stored instance,
			// which stays in place.
			if(levels[index].version < newLevel.version)
			{
				UnityEngine.Debug.Log ("levels[index].version=" + levels[index].version);
				UnityEngine.Debug.Log ("newLevel.version=" + newLevel.version);
				newLevel.EraseLocalFile();
			}
			levels[index].SetWithMerge( newLevel );

			newLevel			= levels[index];
		}


		if(bDbg)
		{
			Debug.Log ("NB Elems " + newLevel.status + " = " + GetNumberOfLevels (newLevel.status) );
			Debug.Log ("AddOrReplace() Done");
		}
		return newLevel;
	}

	/**
	 * Reorder list of levels
	 * @param sorBy: Sort criteria
	 */
	public void Sort( SORT_BY sortBy )
	{
		if(sortBy != SORT_BY.NONE)
		{
			PW_ListLevels.CompareLevel	compLevel = new PW_ListLevels.CompareLevel (sortBy);
			levels.Sort (compLevel);
		}
	}

	/// <summary>
	/// Orders levels for List.Sort. Dates and counts sort descending except REVERSE_CREATE_DATE,
	/// and ties fall back to name. For example with UPDATE_DATE, if x was updated later than y,
	/// Compare(y, x) is negative so x comes first. RATING, FAVORITES and COUNT have no case and use
	/// the default name order.
	/// </summary>
	public class CompareLevel : IComparer<PW_Level>
	{
		private SORT_BY sortBy;
		public CompareLevel(SORT_BY _sortBy)
		{
			sortBy	= _sortBy;
		}
		#region IComparer implementation
		public int Compare (PW_Level x, PW_Level y)
		{
			switch(sortBy)
			{
			// Reverse chronological order
			case PW_ListLevels.SORT_BY.CREATE_DATE	:		int dist = DateTime.Compare (y.createdAt, x.createdAt);
															if(dist != 0)
																return dist;
															return String.Compare (x.name,y.name);
			// Chronological order
			case PW_ListLevels.SORT_BY.REVERSE_CREATE_DATE	:	int dist2 = DateTime.Compare (x.createdAt, y.createdAt);
																if(dist2 != 0)
																	return dist2;
																return String.Compare (x.name,y.name);

			// Reverse chronological order
			case PW_ListLevels.SORT_BY.UPDATE_DATE	:	int dist3 = DateTime.Compare (y.updatedAt, x.updatedAt);
														if(dist3 != 0)
															return dist3;
														return String.Compare (x.name,y.name);
			// Number of likes, then number of runs
			case PW_ListLevels.SORT_BY.LIKE			:	if(y.likes != x.likes)
															return y.likes-x.likes;
														if(y.runs != x.runs)
															return y.runs-x.runs;
														return String.Compare (x.name,y.name);
			// Number of runs
			case PW_ListLevels.SORT_BY.RUNS		:		if(y.runs != x.runs)
														 	return y.runs-x.runs;
														return String.Compare (x.name,y.name);
			case PW_ListLevels.SORT_BY.CREATOR		:	return String.Compare (x.author.name,y.author.name);
			case PW_ListLevels.SORT_BY.NAME			:	return String.Compare (x.name,y.name);
			case PW_ListLevels.SORT_BY.CAMPAIGN		:	return String.Compare (x.campaign,y.campaign);

			default :	return String.Compare(x.name,y.name);
				
			}
		}
		#endregion


	}

	/**
	 * Remove level by index
	 * @param index: Level index
	 */ 
	public bool Remove( int index )
	{
		if( index != -1 )
		{
			levels.RemoveAt( index );
		}

		return true;
	}

	/**
	 * Remove level by id
	 * @param id: Level id
	 */ 
	public bool Remove( string id )
	{
		int index = FindLevelIndex( id );
		if( index != -1 )
		{
			PW_Level level = levels[index];
			if(level != null)
			{
				level.EraseLocalFile();
			}
			levels.RemoveAt(index);
		}

		return true;
	}

	/**
	 * @return Return number of levels in list
	 */ 
	public int GetNumberOfLevels()
	{
		return levels.Count;
	}

	/**
	 * @return Return number of levels in list with given status
	 * @param m_status: status of levels to count
	 */ 
	public int GetNumberOfLevels( PW_Level.STATUS status )
	{
		int count = 0;
		for(int l=0; l<levels.Count; ++l)
		{
			PW_Level level = levels[l];
			if(level != null && level.status == status)
			{
				++count;
			}
		}
		return count;
	}

	public string GetPath()
	{
		return GetPath(levelType);
	}
	/// <summary>
	/// Builds the folder from Game.instance.path: CAMPAIGN and LOCAL get their own folder named
	/// after the type, every other type shares "CLOUD". For example LOCAL gives
	/// "&lt;base&gt;LOCAL/", and SaveFile then writes "&lt;base&gt;LOCAL/LOCAL.llv".
	/// </summary>
	public static string GetPath( LIST_LEVEL_TYPE levelType )
	{
		string path = Game.instance.path;
		if (levelType == LIST_LEVEL_TYPE.CAMPAIGN || levelType == LIST_LEVEL_TYPE.LOCAL)
		{
			path += levelType;
		}
		else
		{
			path += "CLOUD";
		}
		return path + "/";
	}

	/// <summary>
	/// Bounds-checked access: out-of-range indexes log an error and return null instead of
	/// throwing.
	/// </summary>
	public PW_Level GetLevel( int index )
	{
		// Wrong index
		if(index < 0 || index >= levels.Count)
		{
			Debug.LogError ("index (" + index + ") out of bound");
			return null;
		}
		return levels[index];
	}

	/**
	 * Save list of levels to a file
	 */
	public bool SaveFile()
	{
		if(levelType == LIST_LEVEL_TYPE.CUSTOM)
		{
			return true;
		}
		string path = GetPath();
		if(!Directory.Exists (path))
		{
			Directory.CreateDirectory (path);
		}
		Stream stream = File.Open(path + levelType + ".llv", FileMode.Create);
		if(stream == null)
		{
			return false;
		}
		BinaryFormatter bformatter = new BinaryFormatter();
		try
		{
			bformatter.Serialize(stream, this);
		}
		finally
		{
			stream.Close();
		}
		return true;
	}

	/// <summary>
	/// Called by hand after deserialisation, not by the serializer. It stamps each level with the
	/// list's type, reapplies its config mode, and returns false if any level's own OnDeserialized
	/// returned false.
	/// </summary>
	private bool OnDeserialized()
	{
		bool returnval = true;
		for(int l=0; l<GetNumberOfLevels(); ++l)
		{
			PW_Level level = GetLevel(l);
			if(level != null)
			{
				level.type = levelType;
				level.config.SetMode( level.config.mode );
				returnval &= level.OnDeserialized();
			}
		}
		return returnval;
	}

	/// <summary>
	/// Reads "LOCAL.llv" from an older folder as a ListLevels, converts it with Get, then copies
	/// each level's files into the current LOCAL folder, renaming them from cache_id to _id. A file
	/// is copied only when the source exists and the target does not, so files already migrated are
	/// never overwritten.
	/// </summary>
	public static PW_ListLevels LoadOldLocalFile( string path ) {
		// For debug
		bool bDbg = false;

		// Open file
		string fullPath = path + "LOCAL.llv";
		if(bDbg)
		{
			Debug.Log ("######### HACK #### LoadFile(" + fullPath + ")");
		}
		ListLevels	data = new ListLevels();

		if( File.Exists(fullPath) )
		{
			Debug.Log ("Look " + fullPath);
			Stream stream = File.Open(fullPath, FileMode.Open);
			BinaryFormatter bformatter = new BinaryFormatter();
			try
			{
				data = (ListLevels)bformatter.Deserialize(stream);
				stream.Close();
			}
			catch(Exception e)
			{
				// An unreadable file yields an empty LOCAL list rather than null, so the caller's
				// migration loop can continue.
				Debug.LogError ("Invalid serialisation: " + e.Message);
				stream.Close();
				return  new PW_ListLevels (LIST_LEVEL_TYPE.LOCAL);
			}

			if(data != null)
			{
				PW_ListLevels localLevels = data.Get ();
				localLevels.OnDeserialized ();

				foreach(PW_Level l in localLevels.levels )
				{
					string srcPath = path;
					string dir = Game.instance.path + LIST_LEVEL_TYPE.LOCAL.ToString() + "/";
					string cache_id		= l.cache_id;
					string id			= l._id;


					if(!Directory.Exists (dir))
					{
						Directory.CreateDirectory (dir);
					}

					// Files copied per level: the "s.png" thumbnail, then for each page i the
					// "_i.dat" data, "_i.png" image and "_ibs.png" image.
					string thumb_full	= srcPath 	+ cache_id 	+ "s.png";
					string thumb_new	= dir 		+ id 		+ "s.png";
					if(File.Exists (thumb_full) && !File.Exists (thumb_new))
					{
						File.Copy (thumb_full, thumb_new);
					}

					for(int i=0; i<l.GetNumberOfPages(); ++i)
					{
						// Copy level files
						thumb_full	= srcPath 	+ cache_id 	+ "_" + i + ".dat";
						thumb_new	= dir		+ id		+ "_" + i + ".dat";
						if(File.Exists (thumb_full) && !File.Exists (thumb_new))
						{
							File.Copy (thumb_full, thumb_new);
						}

						// Copy level images
						thumb_full	= srcPath 	+ cache_id 	+ "_" + i + ".png";
						thumb_new	= dir		+ id		+ "_" + i + ".png";
						if(File.Exists (thumb_full) && !File.Exists (thumb_new))
						{
							File.Copy (thumb_full, thumb_new);
						}

						thumb_full	= srcPath 	+ cache_id 	+ "_" + i + "bs.png";
						thumb_new	= dir		+ id		+ "_" + i + "bs.png";
						if(File.Exists (thumb_full) && !File.Exists (thumb_new))
						{
							File.Copy (thumb_full, thumb_new);
						}
					}
				}
				return localLevels;
			}
		}
		else
		{
			Debug.Log ("Cannot find " + fullPath);
		}
		return  new PW_ListLevels (LIST_LEVEL_TYPE.LOCAL);

	}
	/**
	 * Load list of levels from a file
	 */
	public static PW_ListLevels LoadFile( LIST_LEVEL_TYPE _levelType )
	{
		// For debug
		bool bDbg = false;

		// While the "pureColor" PlayerPrefs key exists, LOCAL is built only from the older LOCAL*
		// folders and the current LOCAL.llv is not read in this branch. Deleting the key
		// afterwards makes this migration run once.
		if(_levelType == LIST_LEVEL_TYPE.LOCAL && PlayerPrefs.HasKey ("pureColor"))
		{
			// Load ancient local directory files (HACK)
			UnityEngine.Debug.Log("HACK DETECTED");
			filePaths = Directory.GetDirectories( Game.instance.path, "LOCAL*" );
			PW_ListLevels toReturn = new PW_ListLevels (LIST_LEVEL_TYPE.LOCAL);
			UnityEngine.Debug.Log("Nb Paths = " + filePaths.Length);
			if(filePaths.Length > 0)
			{
				
				foreach(string path in filePaths )
				{
					// The current LOCAL folder also matches the "LOCAL*" pattern and is skipped so
					// that only older folders are migrated.
					if(path.EndsWith ("/LOCAL"))
						continue;
					UnityEngine.Debug.Log("READ : " + path);

					if(Directory.Exists (path))
					{
						// Load la liste des niveaux
						PW_ListLevels oldLfile = LoadOldLocalFile(path + "/");

						// Ajouter ces niveaux a la liste locale Locale
						// Then add the level
						if(oldLfile != null)
						{
							
							foreach(PW_Level l in oldLfile.levels)
							{
								if(l != null)
								{
									
									UnityEngine.Debug.Log ("Migrate " + l.name);

									// AddOrReplace merges by id, so a level present in several old
									// folders ends up as a single entry.
									toReturn.AddOrReplace(l);
								}
							}
						}
						else
						{
							UnityEngine.Debug.Log ("LoadOldLocalFile NULL => " + path + "/");
						}
					}
					else
					{
						UnityEngine.Debug.Log ("Directory not exist! " + path);
					}
				}
				
			}
			
			// Update old list of LOCAL level
			PlayerPrefs.DeleteKey ("pureColor"); // indicate a clean out of a for a migration file
			return toReturn;
		
		}
		else if(_levelType == LIST_LEVEL_TYPE.CUSTOM)
		{
			return null;
		}
		else
		{
			
			string path = GetPath(_levelType) + _levelType.ToString() + ".llv";
			if(bDbg)
			{
				Debug.Log ("LoadFile(" + path + ")");
			}

			PW_ListLevels listLevels = new PW_ListLevels( _levelType );
			if( !File.Exists(path) )
			{
				Debug.Log ("Cannot find " + path);
				return listLevels;
			}

			Stream stream = File.Open(path, FileMode.Open);
			BinaryFormatter bformatter = new BinaryFormatter();
			try
			{
				listLevels = (PW_ListLevels)bformatter.Deserialize(stream);
				stream.Close();
			}
			catch(Exception e)
			{
				Debug.LogError ("Invalid " + _levelType + " serialisation: " + e.Message);
				stream.Close();

				// listLevels is still the empty list made above, so this deletes the .llv file and
				// every *.dat file in the folder without touching any level.
				listLevels.EraseListLevelsFiles();
				return null;
			}
			

			listLevels.OnDeserialized();
			
			if(bDbg)
			{
				Debug.Log ("LOADED: " + listLevels.GetNumberOfLevels() + " levels in " + listLevels.levelType);
			}
			return listLevels;
		}

		
	}

	/// <summary>
	/// Clears every level's local file and data, deletes the list's .llv file and every *.dat file
	/// in the list's folder, then empties the list. Because all non-CAMPAIGN, non-LOCAL types share
	/// the CLOUD folder, the *.dat deletion also removes files of other lists kept there. CUSTOM
	/// lists return false and do nothing.
	/// </summary>
	public bool EraseListLevelsFiles()
	{
		bool bDbg = false;
		if(levelType == LIST_LEVEL_TYPE.CUSTOM)
		{
			return false;
		}
		// Erase data from all level of the cache
		for(int l=0; l<GetNumberOfLevels(); ++l)
		{
			PW_Level level = GetLevel(l);
			if(level != null)
			{
				level.EraseLocalFile();
				level.ClearData();
			}
		}

		// Remove list of levels
		if(bDbg)
		{
			Debug.Log ("Remove " + GetPath() + levelType + ".llv");
		}
		File.Delete( GetPath() + levelType + ".llv");

		
		// Remove all files in cache folder 
		string[] filesName = Directory.GetFiles ( GetPath() , "*.dat" );
		foreach(string file in filesName)
		{
			if(bDbg)
			{
				Debug.Log ("Remove " + file);
			}
			File.Delete( file );
		}
		
		
	
		levels.Clear();
		return true;
	}

	/**
	 * Erase all tmp files of a level
	 */
	public bool EraseLevelFiles( string id )
	{
		if(levelType == LIST_LEVEL_TYPE.CUSTOM)
		{
			return false;
		}
		int index = FindLevelIndex(id);
		if(index != -1)
		{
			PW_Level level = GetLevel(index);
			if(level != null)
			{
				level.EraseLocalFile();
				level.ClearData();
			}
		}
		return true;
	}

	/// <summary>
	/// One line per non-null level, with its name and id.
	/// </summary>
	public override string ToString ()
	{
		string str = "listLevels \"" + levelType + "\" =\n";
		for(int l=0; l<GetNumberOfLevels(); ++l)
		{
			PW_Level level = GetLevel(l);
			if(level != null)
			{
				str += "- " + level.name + " (" + level._id + ")\n";
			}
		}
		return str;
	}

	// WARNING: works only for a list of levels without season info in stage
	public string NextStage(string stage)
	{
		string ret = null;
		
		for(int l=0; l<GetNumberOfLevels(); ++l)
		{
			PW_Level level = GetLevel(l);
			if(level != null && level.campaign != null)
			{
				if(level.campaign.CompareTo(stage) > 0)
				{
					if(ret == null || ret.CompareTo(level.campaign) > 0)
						ret = level.campaign;
				}
			}
		}
		
		return ret;
	}
	

	public PW_ListLevels GetCustomListLevels( SORT_BY sortParam, SCOPE scope )
	{
		// Passes season -1, which only matters for SCOPE.CAMPAIGN_SEASON.
		return GetCustomListLevels (sortParam, scope, -1);
	}

	/// <summary>
	/// Builds a new CUSTOM list of the levels in scope and sorts it. Since AddOrReplace does not
	/// copy levels for CUSTOM lists, the result shares the same PW_Level objects. With
	/// CAMPAIGN_SEASON, season 3 matches stages containing "S03". ONLY_UNTESTED also admits
	/// REJECTED levels in debug mode.
	/// </summary>
	public PW_ListLevels GetCustomListLevels( SORT_BY sortParam, SCOPE scope, int season )
	{
		PW_ListLevels listLevels = new PW_ListLevels (LIST_LEVEL_TYPE.CUSTOM);
		for(int l=0; l<levels.Count; ++l)
		{
			PW_Level level = levels[l];
			if(level != null)
			{
				bool bCheck = false;
				switch(scope)
				{
				case SCOPE.ALL 				: bCheck = true; break;
				case SCOPE.CAMPAIGN_SEASON 	: 	bCheck = level.status == PW_Level.STATUS.CAMPAIGN &&  level.campaign != null && level.campaign.Contains("S" + season.ToString("00")); 
												 break;
				case SCOPE.ONLY_UNTESTED 	:	
					if (Game.IsDebugMode) {
						bCheck = level.status == PW_Level.STATUS.UNTESTED ||
										level.status == PW_Level.STATUS.REJECTED;
					} else {
						bCheck = level.status == PW_Level.STATUS.UNTESTED; 
					}
					break;	// ONLY_UNTESTED
				case SCOPE.ALL_BUT_UNTESTED :	bCheck = level.status != PW_Level.STATUS.UNTESTED &&
												level.status != PW_Level.STATUS.REJECTED; break;
				}

				if(bCheck)
				{
					listLevels.AddOrReplace( level );
				}
			}
		}
		listLevels.Sort (sortParam);
		return listLevels;
	}

	/// <summary>
	/// Empties the in-memory list only; no file is touched, unlike EraseListLevelsFiles.
	/// </summary>
	public void Clear()
	{
		levels.Clear ();
	}

	private static string FromHex( string str )
	{
		string newString = string.Empty;

		for(int i=0; i < str.Length; i+=2)
		{
			
			string regularString = str.Substring (i, 2);
			int ordinaryCode = System.Convert.ToInt32 (regularString, 16);
			
			newString += char.ConvertFromUtf32( ordinaryCode );

		}

		return newString;	
		
	}
}
