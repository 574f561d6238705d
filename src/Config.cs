/*
 * Publishes the started Config as a static instance; a second start logs an error.
 */
using UnityEngine;
using UnityEngine.UI;

public class Config : MonoBehaviour {

	public static Config instance ; 
	
	void Start () {
		if(instance != null){
			Debug.LogError("Not a null singleton!");
		}
		instance = this ; 
	}
}
