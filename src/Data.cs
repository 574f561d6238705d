using UnityEngine;
using System.Collections.Generic;

public class Data {
	
	private List<PW_ListLevels> allListLevels;
	/// <summary>
	/// Created eagerly once; the private constructor keeps every caller on this shared cache.
	/// </summary>
	public static Data instance = new Data () ; 
	public GameObject player;
	
	Data () {
		allListLevels = new List<PW_ListLevels>() ;
		player = null ; 
	}
	
	/// <summary>
	/// Goes through LoadListLevels so an existing list is reused or read from file before adding.
	/// </summary>
	public bool AddNewLevel(PW_Level newLevel, LIST_LEVEL_TYPE levelType) {
		if(newLevel == null){
			Debug.LogError("null newLevel");
			return false ;
		}
		PW_ListLevels listLevels = LoadListLevels(levelType);
		// LoadListLevels registers every list it hands back, so this branch is kept for a null
		// result.
		if(listLevels == null){
			listLevels = new PW_ListLevels(levelType);
			allListLevels.Add(listLevels);
		}
		
		listLevels.AddOrReplace(newLevel);
		
		return true ; 
	}
	
	public bool SetListLevels(PW_ListLevels newListLevels){
		if(newListLevels == null){
			Debug.LogError("null newListLevels");
			return false ;
		}
		// Keeps at most one list per level type: an existing entry is swapped in place.
		int newListLevelIndex = FindListLevelsIndex(newListLevels.levelType) ;
		if(newListLevelIndex != -1)
			allListLevels[newListLevelIndex] = newListLevels;
		else
			allListLevels.Add(newListLevels);
		
		return true ;
	}
	
	public bool EmptyLevel(){
		if(this.allListLevels == null || this.allListLevels.Count == 0){
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Returns the first match; null entries are skipped rather than failing.
	/// </summary>
	public PW_ListLevels FindListLevels(LIST_LEVEL_TYPE listType){
		foreach(PW_ListLevels listLevels in allListLevels) {
			if(listLevels == null)
				continue ; 
			if(listLevels.levelType == listType) {
				return listLevels ; 
			}
		}
		return null ; 
	}
	
	public int FindListLevelsIndex(LIST_LEVEL_TYPE levelType){
		for(int index = 0 ; index < allListLevels.Count ; index++) {
			PW_ListLevels listLevels = allListLevels[index] ;
			if(listLevels == null)
				continue ; 
			if(listLevels.levelType == levelType) {
				return index ; 
			}
		}
		return -1 ; 
	}
	
	public void ClearCache(){
		
		// free memory
		this.CleanMemory();
		
		// Walks enum values 0 to 9 by integer, so it assumes every type to erase lies below 10.
		// Types with no cached list are skipped by EraseFile.
		for(LIST_LEVEL_TYPE listType = LIST_LEVEL_TYPE.CAMPAIGN ; (int)listType < 10 ; listType++){
			EraseFile(listType);
		}
	}
	
	public bool EraseFile(LIST_LEVEL_TYPE levelType){
		PW_ListLevels listLevels = FindListLevels(levelType);
		if(listLevels == null){
			return false;
		}
		
		// The cache entry is dropped only after its files are erased, so a failed erase leaves it
		// cached.
		if(listLevels.EraseListLevelsFiles() == false){
			Debug.LogError("Failed to erase files from "+levelType);
			return false;
		}
		
		allListLevels.Remove(listLevels);
		
		return true ; 
	}
	
	public bool Save(LIST_LEVEL_TYPE levelType){
		PW_ListLevels listLevels = FindListLevels(levelType);
		if(listLevels == null){
			Debug.LogError ("Data.Save("+levelType+") = Cannot find listLevels");
			return false ;
		}
		return listLevels.SaveFile();
	}
	
	/**
	 * Load a listLevel
	 *
	 * Algo:
	 * 
	 * 1: Search in already loaded ones (else)
	 * 2: Load in preferences files
	 * 3: Create it
	 * 
	 * Returns:
	 * 		listLevels with with 
	 * 		IF not forceReload -> existing in datamemory
	 * 		ELSE -> loaded from files
	 * 		IF cannot load -> empty
	 */
	public PW_ListLevels LoadListLevels(LIST_LEVEL_TYPE leveltype, bool forceReload = false) {
		// find in data
		PW_ListLevels listLevels = FindListLevels(leveltype);
		
		// if already loaded
		if(forceReload == false 
			&& listLevels != null && listLevels.GetNumberOfLevels() > 0 ) {
			// A cached list with zero levels counts as not loaded and is read again.
			return listLevels;
		}
		
		PW_ListLevels loadListLevels = PW_ListLevels.LoadFile (leveltype);
		if(loadListLevels == null) {
			if(listLevels != null){
				// An unreadable file is erased and loading tried once more before falling back to
				// a new list.
				listLevels.EraseListLevelsFiles();
			}
			loadListLevels = PW_ListLevels.LoadFile(leveltype);
			// cannot load -> new
			if(loadListLevels == null){
				// This fresh list is added to the cache below, so a Save finds it.
				loadListLevels = new PW_ListLevels(leveltype);
			}
		}
		
		// replace listLevels if already existed
		if(listLevels != null){
			allListLevels.Remove(listLevels);
		}
		allListLevels.Add(loadListLevels);
		
		return loadListLevels;
	}
	
	/**
	 * Clear levellist
	 */
	public void Clear(LIST_LEVEL_TYPE levelType){
		// ALL empties the whole cache without touching files.
		if(levelType == LIST_LEVEL_TYPE.ALL) {
			allListLevels.Clear();
		}
		else {
			int index = FindListLevelsIndex(levelType);
			if(index != -1) {
				allListLevels.RemoveAt(index);
			}
		}
	}
	
	/**
	 * Remove all data and load only when necessary the new levels
	 */
	public void CleanMemory(){
		// clear the data of every loaded level
		foreach (PW_ListLevels listLevel in allListLevels) {
			if(listLevel == null)
				continue ; 
			
			// Only level data is freed; the lists themselves stay cached.
			for (int i = 0 ; i < listLevel.GetNumberOfLevels ()  ; i++){
				PW_Level level = listLevel.GetLevel(i);
				if(level == null)
					continue ; 
				
				if(level.IsLoaded()){
					level.ClearData();
				}
			}
		}
	}
}
