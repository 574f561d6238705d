/*
 * Holds a user's profile and persists most fields to PlayerPrefs under fixed keys. Load reads each
 * key back with empty-string or -1 defaults and rebuilds favorites from a semicolon-joined string
 * that Save writes. Save never stores the password, and Load resets it to empty, so it lives only
 * in memory. The session, version, campaign and loggedAt fields are not stored.
 */
using UnityEngine;
using System.Collections.Generic;

public class DescUser {

	public string name;
	public string ID;
	public string mail;
	public string password;
	public USER_ROLE role ;
	public string country;
	public int year;
	public int session;
	public string version;
	public List<string> favorites;
	public Campaign campaign;
	public System.DateTime loggedAt;
	
	public DescUser (USER_ROLE userRole){
		name = string.Empty;
		ID = string.Empty;
		mail = string.Empty;
		password = string.Empty ;
		role = userRole ;
		country = string.Empty;
		// A year of -1 marks it as unset, matching the default Load uses when the key is absent.
		year = -1 ; 
		loggedAt = new System.DateTime();
		campaign = null ; 
		favorites = new List<string>();
	}
	
	/// <summary>
	/// Admins count as moderators too, so checks for moderator rights also pass for ADMIN.
	/// </summary>
	public bool IsModerator(){
		return this.role == USER_ROLE.MODERATOR || this.role == USER_ROLE.ADMIN ;
	}
	
	public bool IsAdmin(){
		return this.role == USER_ROLE.ADMIN ;
	}
	
	public override string ToString()
	{
		string res = "{" ;
		res += "\"ID\":\""+ID+"\","; 
		res += "\"name\":\""+name+"\","; 
		res += "\"password\":\""+password+"\",";
		res += "\"email\":\""+mail+"\",";
		res += "\"country\":\""+country+"\",";
		res += "\"year\":\""+year+"\",";
		res += "\"role\":\""+role+"\"";
		res += "}" ;
		return res ; 
	}
	
	public void Load (){
		this.name = PlayerPrefs.GetString("userName", string.Empty);
		this.mail = PlayerPrefs.GetString("mail", string.Empty);
		this.role = Game.GetUserRole(PlayerPrefs.GetString("role", string.Empty));
		this.ID = PlayerPrefs.GetString("userID", string.Empty);
		this.password = string.Empty ;
		this.country = PlayerPrefs.GetString("country", string.Empty);
		this.year = PlayerPrefs.GetInt("year", -1);
		
		// Empty pieces are skipped below, so an absent key gives an empty list and "a;;b" gives
		// [a, b].
		string[] favs = PlayerPrefs.GetString("favorites", string.Empty).Split(';');
		this.favorites = new List<string>();
		foreach(string fav in favs){
			if(string.IsNullOrEmpty(fav))
				continue ; 
			this.favorites.Add(fav);
		}
	}
	
	public void Save(){
		PlayerPrefs.SetString("userName", this.name);
		PlayerPrefs.SetString("userID", this.ID);
		PlayerPrefs.SetString("mail", this.mail);
		PlayerPrefs.SetString("role", this.role.ToString());
		PlayerPrefs.SetString("country", this.country);
		PlayerPrefs.SetInt("year", this.year);
		
		string favs = string.Empty;
		foreach(string fav in favorites){
			// The separator goes before every item but the first, so [a, b] is stored as "a;b",
			// which Load's Split restores.
			if(favs.Length != 0)
				favs += ";";
			favs += fav;
		}
		PlayerPrefs.SetString("favorites",favs);
	}
}
