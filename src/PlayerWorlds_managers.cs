/*
 * Holds one page of a level: its placement, the border flags, the backscreen choice and the URLs
 * that are saved, plus runtime data and scene objects that are not serialized. A page joins its
 * level through the constructor that takes a level; the level's page list then gives it the index
 * used to name its objects and its cached image. GenerateMeshes needs pageData to be loaded first.
 * It creates the screen object from the game's prefab, picks the screen texture and colour, has
 * pageData build the shapes, then parents each shape under the page and registers it with the
 * level. ClearData and ClearMeshes undo this, and the get*Data methods encode textures to PNG
 * bytes for saving.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class PW_Page
{
	/// <summary>
	/// Bit flags that can be combined; SetBorderBlock tests each bit on its own, so TOP|LEFT (value
	/// 9) shows only Block_Top and Block_Left.
	/// </summary>
	[System.Flags]
	public  					enum BLOCK
	{
		NONE	=       0,
	    TOP		=   (1<< 0),
	    RIGHT	=   (1<< 1),
	    BOTTOM	=   (1<< 2), 
	    LEFT	=   (1<< 3),
	};
	
	/// <summary>
	/// Order matters: GetScreenType only scans values below COUNT, and GenerateMeshes treats every
	/// value strictly between _UNI and COUNT (PAPER to ABSTRACT) as a sprite backscreen.
	/// </summary>
	public  				enum BACKSCREEN_TYPE
   	{
        NONE,
    	_CUSTOM,
    	_UNI,
    	PAPER,
	    DECO,
	    BOARD,
	    ROSE,
	    ABSTRACT,
	    COUNT,
	    INVALID
    };

	[NonSerialized][SerializeField] public const float PAGE_SIZE = 195f;
	
	public Vector2Serializer	 position;
	
	public string 				backgroundUrl;
	[NonSerialized]public byte[] backgroundData;
	
	public string 				backscreenUrl;
	[NonSerialized]public byte[] backscreenData;
	[SerializeField]public PW_Color backscreenColor = new PW_Color();
	public BACKSCREEN_TYPE	 	backscreenType;
	
	public string 	dataUrl;

	[NonSerialized]public PW_Level		level		= null;
	public 		   BLOCK		block		= BLOCK.NONE;
	[NonSerialized]public PW_PageData 	pageData 	= null;

	[NonSerialized]public GameObject	gameObject	= null;
	[NonSerialized]public GameObject	screen		= null;

	/// <summary>
	/// Matches the exact, case-sensitive enum name, so "PAPER" gives PAPER while "paper", "COUNT",
	/// "INVALID" or null all fall through to NONE.
	/// </summary>
	public static BACKSCREEN_TYPE GetScreenType (string screenTypeStr)
    {
		for (BACKSCREEN_TYPE type = BACKSCREEN_TYPE.NONE; type < BACKSCREEN_TYPE.COUNT; ++type)
			if(screenTypeStr == type.ToString())
		       	return type;
		return BACKSCREEN_TYPE.NONE;
    }
     
    public PW_Page ()
    {
    }
    
    /// <summary>
    /// Registers the page in its level's list. A page built with a null level stays detached, so
    /// GetImageCacheFilename returns an empty string for it.
    /// </summary>
    public PW_Page (PW_Level _level)
    {
		if(_level != null)
		{
			level = _level;
		 	level.pages.Add (this);
		}
    }
    
    // respecter tous les pointeurs et affecter les attributs basique
    public PW_Page (PW_Page page)
    {
		// Copies only the saved fields and the cached PNG arrays, and the arrays are shared by
		// reference. level, pageData and both GameObjects stay null, so the copy has to be loaded
		// and attached again before GenerateMeshes does anything.
		position			= page.position;

		backgroundUrl		= page.backgroundUrl;
		backscreenUrl		= page.backscreenUrl;
	    dataUrl				= page.dataUrl;

		block				= page.block;
    	backscreenType		= page.backscreenType;
		backscreenColor		= page.backscreenColor; 
		backgroundData		= page.backgroundData;
		backscreenData		= page.backscreenData;
    }
    
    public void ClearData()
    {
		// Objects are only destroyed inside this branch, so a page whose pageData is already null
		// keeps its GameObjects.
		if(pageData != null)
		{
			pageData.Clear();
			pageData = null;
			
			if(gameObject != null)
			{
				GameObject.Destroy(gameObject);
				gameObject = null;
			}
			
			if(screen != null)
			{
				GameObject.Destroy(screen);
				screen = null;
			}
		}
    }
    
    // clear an ecran objet to clear all gameobject without pageData
    public void ClearMeshes()
    {
		// Destroys the page object with its shapes but keeps pageData, so GenerateMeshes can
		// rebuild from it without reloading.
		if(pageData != null)
		{
			pageData.ClearMeshes();
			if(gameObject != null)
			{
				GameObject.Destroy(gameObject);
				gameObject = null;
			}
			
		}
    }
    
    void SetBorderBlock(GameObject gameObjectScreen)
    {	
			GameObject go;
			// The ecran prefab must have children named Block_Top, Block_Right, Block_Bottom and
			// Block_Left; Find returns null for a missing child and the .gameObject access then
			// throws.
			go = gameObjectScreen.transform.Find("Block_Top").gameObject;
			go.SetActive((block & PW_Page.BLOCK.TOP) == PW_Page.BLOCK.TOP);

			go = gameObjectScreen.transform.Find("Block_Right").gameObject;
			go.SetActive((block & PW_Page.BLOCK.RIGHT) == PW_Page.BLOCK.RIGHT);

			go = gameObjectScreen.transform.Find("Block_Bottom").gameObject;
			go.SetActive((block & PW_Page.BLOCK.BOTTOM) == PW_Page.BLOCK.BOTTOM);

			go = gameObjectScreen.transform.Find("Block_Left").gameObject;
			go.SetActive((block & PW_Page.BLOCK.LEFT) == PW_Page.BLOCK.LEFT);
			
    }
    
    public bool GenerateMeshes(int pageIndex, COLLISION_TYPE collisonType = COLLISION_TYPE.COL_2D_POLYGON) // true if there is collision
    {
		if(pageData == null)
			return false;
		
		if(gameObject == null)
		{
			// The depth is pageIndex * 0.02, so page 3 sits at z 0.06 and pages do not share a
			// plane. The object is named after its index, which is what InstantiateEcran searches
			// for.
			gameObject = GameObject.Instantiate(Game.instance.ecran,
				                     new Vector3(position.x, position.y, pageIndex * 0.02f), 
				                     Game.instance.ecran.transform.rotation) as GameObject;
			if(gameObject != null)
			{
				gameObject.name = pageIndex.ToString();
				SetBorderBlock(gameObject);
			}
		}

		if(gameObject !=null)
		{
			screen = gameObject.transform.Find("Ecran").gameObject;
			// Priority: a loaded custom backscreen texture, then a plain _UNI colour, then a stock
			// sprite tinted by backscreenColor. Every other type (NONE, or _CUSTOM with no
			// texture) shows the background texture untinted.
			if(pageData.textureBackscreen != null)
			{
				screen.GetComponent<Renderer>().material.mainTexture = pageData.textureBackscreen;
				screen.GetComponent<Renderer>().material.color = Color.white;
			}
			else if(backscreenType == BACKSCREEN_TYPE._UNI)
			{
				screen.GetComponent<Renderer>().material.mainTexture = null;
				screen.GetComponent<Renderer>().material.color = backscreenColor.GetColor();
			}
			else if(backscreenType > BACKSCREEN_TYPE._UNI && backscreenType < BACKSCREEN_TYPE.COUNT)
			{
				screen.GetComponent<Renderer>().material.color = backscreenColor.GetColor();
				Sprite sprite = Game.instance.GetBackscreenSprite(backscreenType);
				if(sprite != null)
				{
					screen.GetComponent<Renderer>().material.mainTexture = sprite.texture;
				}
			}
			else
			{
				screen.GetComponent<Renderer>().material.mainTexture = pageData.textureBackground;
				screen.GetComponent<Renderer>().material.color = Color.white;
			}
		}
		
		// The last argument is true only when there is no backscreen at all.
		bool hasCollision = pageData.GenerateMeshes(new Vector3(position.x, position.y), collisonType, backscreenType == BACKSCREEN_TYPE.NONE);
		
		// Counts only valid shapes, so names skip null or INVALID entries; the third valid shape
		// on page 2 is named "<type>-2-2" and its mask "MASK-2-2".
		int shapeIndex = 0;
		foreach(PW_Shape shape in pageData.shapes)
		{
			if(shape == null || shape.type == PW_Shape.SHAPE_TYPE.INVALID)
				continue;
				
			if(shape.gameObject != null)
			{
				shape.gameObject.transform.SetParent(gameObject.transform);
				shape.gameObject.name = ""+shape.type+"-"+pageIndex+"-"+shapeIndex;
			}
			if(shape.maskGameObject != null)
			{
				shape.maskGameObject.transform.SetParent(gameObject.transform);
				shape.maskGameObject.name = "MASK-"+pageIndex+"-"+shapeIndex;
			}
			
			level.RegisterShapeRecon(shape);
			
			shapeIndex++;
		}
		
		return hasCollision;
    }

    public byte[] getBackgroundData()
    {
		// Encodes once and caches the result, so later texture changes are not picked up while
		// backgroundData is set. pageData must be loaded when nothing is cached yet.
		if(backgroundData == null && pageData.textureBackground != null)
			backgroundData = pageData.textureBackground.EncodeToPNG();
		
		return backgroundData;
    }

    public byte[] getLevelBackscreenData()
    {
		// Only a custom backscreen has its own bytes; stock and plain backscreens return null
		// because type and colour are enough to rebuild them.
		if(backscreenType == BACKSCREEN_TYPE._CUSTOM)
		{
			if(backscreenData == null && pageData.textureBackscreen != null) 
				backscreenData = pageData.textureBackscreen.EncodeToPNG();
			return backscreenData;
		}
		return null;
    }
    
    public byte[] getLevelData()
    {
		return pageData.getData();
    }
    // instantiate an ecran gameObject only
    public void InstantiateEcran(Vector3 gameObjectPosition)
    {
		GameObject go;
		// Any scene object already named with this page's index is destroyed first, so calling
		// this again replaces the old screen instead of duplicating it.
		string pageNumberstr = level.FindPageIndex(this).ToString();

		if(pageNumberstr != string.Empty)
		{
			go = GameObject.Find(pageNumberstr);
			if(go != null)
			{
				GameObject.Destroy(go);
			}
			
			gameObject = (GameObject)GameObject.Instantiate(	Game.instance.ecran,
                                      				gameObjectPosition,
                                      				Game.instance.ecran.transform.rotation);
			gameObject.name = pageNumberstr;
			screen = gameObject.transform.Find("Ecran").gameObject;
			screen.GetComponent<Renderer>().material = screen.GetComponent<Renderer>().sharedMaterial;
			
            SetBorderBlock(gameObject);
		}
    }
    
    /// <summary>
    /// Stores the texture in pageData so the next GenerateMeshes uses it, and also applies it to an
    /// existing screen, tinted by backscreenColor.
    /// </summary>
    public void SetBackscreen(Texture2D texture)
    {
		if(pageData != null)
		{
			pageData.textureBackscreen = texture;
		}
		
		if(screen != null)
		{
			screen.GetComponent<Renderer>().material.mainTexture = texture;
			screen.GetComponent<Renderer>().material.color = backscreenColor.GetColor();
		}

    }
    
    public Collider GetCollider()
    {
		if(gameObject == null)
			return null;
		
		return gameObject.GetComponent<Collider>();
	}
	
	public string GetImageCacheFilename()
	{
		if(level == null)
			return string.Empty;
			
		// FindPageIndex returns -1 for a page that is not in its level's list. For level id "abc"
		// and page 1 the result is the level type's path followed by "abc_1.png".
		int pageIndex = level.FindPageIndex(this);

		if(pageIndex != -1)
		{
			string path = PW_ListLevels.GetPath(level.type);
			return (path + level._id + '_' + pageIndex +".png");
		}
			
		return string.Empty;
	}

	public void AddBloc(PW_Bloc.TYPE type)
	{
		if(pageData != null)
		{
			pageData.AddBloc(type);
		}
	}

    /// <summary>
    /// Builds a multi-line, tab-separated dump that reports the textures only as LOADED or NULL
    /// rather than their contents.
    /// </summary>
    override public string ToString()
	{
		string result = string.Empty;
		result += "pageData : \t" 		+ (pageData == null ? "NULL" : "LOADED") +  "\n";
		
		if(pageData != null)
		{
			result += "pageData.textureBackground : \t" 			+ (pageData.textureBackground 		== null ? "NULL" : "LOADED") 	+  "\n";
			result += "pageData.textureBackscreen : \t" 			+ (pageData.textureBackscreen 		== null ? "NULL" : "LOADED") 	+  "\n";
		}
		
		result += "backgroundUrl : \t"
			+ backgroundUrl +  "\n";
		result += "backscreenUrl : \t"
			+ backscreenUrl +  "\n";
		result += "dataUrl : \t"
			+ dataUrl +  "\n";
		result += "backscreenType : \t"
			+ backscreenType +  "\n";
		result += "backscreenColor : \t"
			+ backscreenColor.ToHex() +  "\n";
		result += "block : \t"
			+ block +  "\n";
		result += "position : \t"
			+ position.ToString() +  "\n";
		
		return result;
    }

}




[System.Serializable]
public struct PW_SimpleUser
{
	public string name;
	public string ID;
	public string country;
	public int year;
}
