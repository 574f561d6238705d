/*
 * Keeps campaign progress (diamonds, unlocks, season, episode, slots) and round-trips it through a
 * brace-wrapped, comma-separated key:value string that ToString writes and Load parses back. Both
 * sides compute a CHECK value with MagicValue, a hash of the device's Android ID plus a number
 * built from the counters. Load keeps the data only when the stored CHECK matches its own and
 * diamonds is at most 9999; otherwise it resets to defaults.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameFlow
{
	public int createSlot = 2;
	public int diamonds = 0;
	public int consumedDiamonds = 0;
	public Dictionary <string, bool> unlocks = new Dictionary<string, bool> ();
	public int season = 1;
	public int episode = 1;

	public GameFlow ()
	{
	}

	private string MagicValue (int offset)
	{
		// Example: diamonds 10, consumedDiamonds 0, createSlot 2, season 1 and episode 1 give
		// offset + 0+1+3 + 0 + 2 + 1+1 + 1+1 = offset + 10. The sum is appended to the Android ID
		// as text before hashing.
		int val = offset + diamonds % 2 + diamonds % 3 + diamonds % 7 + consumedDiamonds % 5 + createSlot + episode % 2 + episode % 3 + season % 3 + season % 5;
		return Encoder.CalculateMD5Hash (NativeInterface.instance.GetAndroidID () + val);
	}

	public bool IsUnlocked (string flowStr)
	{
		if (this.unlocks.ContainsKey (FLOW.FULL_VERSION.ToString ()))
			return true;
		return (this.unlocks.ContainsKey (flowStr) && this.unlocks [flowStr] == true);
	}

	public bool Load (string json)
	{
		if (json == null || json.Length < 5 || !json.StartsWith ("{") || !json.EndsWith ("}")) {
			this.season = 1;
			this.episode = 1;
			return false;
		}

		json = json.Substring (1, json.Length - 2); // Strip Brackets
		string[] keys = json.Split (new char[]{ ',' });
		// keys holds six fixed fields, so subtracting five leaves the unlock count plus one, and
		// the slots entry removes the extra one to match unlocks.Count in ToString. Example:
		// A:True,B:False gives 8 keys, so check starts at 3, drops to 2 after slots and reaches 13
		// after A, the same as 2 + 11 in ToString.
		int check = keys.Length - 5; // Minus static values

		string CHECK = string.Empty;
		try {
			for (int i = 0; i < keys.Length; i++) {
				string[] keyVal = keys [i].Split (new char[]{ ':' }, 2);
				if (keyVal.Length != 2) {
					continue;
				}
				switch (keyVal [0]) {
				case "CHECK":
					{
						CHECK = keyVal [1];
						continue;
					}
				case "diamonds":
					{
						this.diamonds = int.Parse (keyVal [1]);
						continue;  
					}

				case "consumedDiamonds":
					{
						this.consumedDiamonds = int.Parse (keyVal [1]);
						continue;
					}
				case "season":
					{
						this.season = int.Parse (keyVal [1]);
						continue;
					}
				case "episode":
					{
						this.episode = int.Parse (keyVal [1]);
						continue;
					}
				case "slots":
					{
						this.createSlot = int.Parse (keyVal [1]);
						check--;
						continue;
					}
				}

				// Entries whose value is exactly "False" are neither stored nor counted, which
				// mirrors how bool.ToString writes a false unlock.
				if (keyVal [1] != "False") {
					check += 11;
					this.unlocks [keyVal [0]] = true;
				}
			}
		} catch (Exception e) {
			Debug.LogError ("Invalid parsing:" + e.ToString ());
		}

		if (CHECK != MagicValue (check) || this.diamonds > 9999) {
			Debug.LogError ("Hack detected : check = " + check);
			this.unlocks.Clear ();
			this.diamonds = 1;
			this.consumedDiamonds = 0;
			this.season = 1;
			this.episode = 1;
			this.createSlot = 2;
			return false;
		} else {
			if (this.createSlot < 2)
				this.createSlot = 2;
			GameFlowService.instance.refreshRequest = true;
			return true;
		}
	}

	public override string ToString ()
	{
		int check = unlocks.Count;

		string json = "{";
		bool isFirst = true;
		foreach (KeyValuePair<string, bool> entry in this.unlocks) {
			json += (!isFirst ? "," : string.Empty) + entry.Key + ":" + entry.Value;
			isFirst = false;
			if (entry.Value)
				check += 11;
		}

		json += (!isFirst ? "," : string.Empty) + "diamonds:" + this.diamonds;
		json += ",consumedDiamonds:" + this.consumedDiamonds;
		json += ",season:" + this.season;
		json += ",episode:" + this.episode;
		json += ",slots:" + this.createSlot;
		json += ",CHECK:" + MagicValue (check) + "}";

		return json;
	}
}
