/*
 * Describes one block by type and serializable position. GenerateMesh spawns its prefab at that
 * position and parents it under the page's object.
 */
using UnityEngine;

[System.Serializable]
public class PW_Bloc {
	public enum TYPE {
		CRATE,
		KILL,
		COUNT
	}
	public Vector2Serializer position ; 
	[System.NonSerialized]
	public GameObject gameObject ;
	
	private TYPE type;

	public PW_Bloc (TYPE _type)
	{
		this.type = _type;
	}
	
	public bool GenerateMesh (PW_Page page)
	{
		// The enum's numeric value indexes blocList, so the enum order must match that list.
		Object objectPrefab = Game.instance.blocList [(int)this.type] ; 
		
		this.gameObject = Object.Instantiate( objectPrefab,new Vector3(position.x,position.y),Quaternion.identity ) as GameObject ;
		
		if(page != null && page.gameObject != null) {
			this.gameObject.transform.SetParent( page.gameObject.transform );
		} else {
			Debug.LogError("page == null");
			if(page != null && page.gameObject == null) {
				Debug.LogError("age.gameObject == null");
			}
		}
		
		// Returns true even when the page was missing and the object stayed unparented.
		return true ; 
	}
}
