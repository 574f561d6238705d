/*
 * Serializable record of one user's result on a level, with score, vote, rating, like and update
 * time. The level reference is excluded from serialization.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class LevelStat {
	public class CompareLevel : IComparer<LevelStat>
	{
		public int Compare(LevelStat x, LevelStat y)
		{
			// The arguments are swapped, so sorting with this comparer puts the most recently
			// updated stats first.
			return System.DateTime.Compare(y.updatedAt, x.updatedAt);
		}
	}
	public static string GetScoreString(float score){
		
		// Hundredths of a second. Example: 75.437 gives "1:15.43".
		int duration_hundredth = (int)(score * 100f) % 100;
		
		// Whole seconds past the minute; with 75.437, 75 % 60 gives 15.
		int duration_second = (int)score % 60;
		
		// With 75.437, 75 / 60 gives 1; minutes are not padded or wrapped into hours.
		int duration_minute = (int)score / 60;
		
		return duration_minute.ToString()+":"+duration_second.ToString("00")+"."+duration_hundredth.ToString("00");
	}
	
	public string parse_id;
	
	public float score ; 
	
	public string userName;
	public string userID;
	
	public Level.DIFFICULTY vote; 
	public float rating ; 
	public bool like; 

	[System.NonSerialized]
	public PW_Level level ; 
	public System.DateTime updatedAt ; 
	
	public override string ToString ()
	{
		return "levelStat["+parse_id+"]="+vote+" ("+userName+")";
	}
}
